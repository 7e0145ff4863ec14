/*
 * An undo entry that snapshots a LayersCanvas: which layers exist, each layer's size, each drawing
 * object's state and canvas environment, and the overall canvas size. The constructor records the
 * layers and their sizes at that moment; Populate records the rest. Undo and Redo both restore
 * this same snapshot, first the set of layers, then each layer's size and drawings, then the
 * canvas size and zoom. The state they bring back is the one present when Populate ran.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using YAPP.DrawingObjects;
using YAPP.Framework;

namespace YAPP.UndoRedo
{
    class DrawingCommand
    {

        public DrawingCommand(string name, LayersCanvas lc, PainterCanvas pc)
        {
            _pc = pc;

            _lc = lc;

            _name = name;
            
            // Only layers present now get an entry; Populate and the sync methods look layers up
            // in this dictionary.
            foreach (PainterCanvas canvas in _lc.Children)
            {
                _canviiStates[canvas] = new LayerState();
                _canviiStates[canvas]._sizeStart = new Size(canvas.Width, canvas.Height);
            }
        }

        internal void Populate()
        {
            _sizeEnd = new Size(_lc.Width, _lc.Height);

            foreach (PainterCanvas pc in _lc.Children)
            { 
                _canviiStates[pc]._sizeEnd = new Size(pc.Width, pc.Height);

                foreach (DrawingVisualAdapter dva in pc.DrawingObjects)
                {
                    _canviiStates[pc].dvas[dva] = dva.DrawingObject.State;
                    if (dva.DrawingObject.PainterCanvasEnvironment != null)
                    {
                        // The environment is cloned, so later changes to the object's own
                        // environment leave the snapshot as it was.
                        _canviiStates[pc].PainterCanvasEnvironments[dva] = dva.DrawingObject.PainterCanvasEnvironment.Clone();
                    }
                    else
                    {
                        _canviiStates[pc].PainterCanvasEnvironments[dva] = null;
                    }
                }
            }
        }


        private class LayerState
        {
            public Size _sizeStart;
            /// <summary>
            /// Starts Empty so that ToString reports no size change until Populate has recorded an
            /// end size.
            /// </summary>
            public Size _sizeEnd = Size.Empty;
            public Dictionary<DrawingVisualAdapter, object> dvas = new Dictionary<DrawingVisualAdapter, object>();
            public Dictionary<DrawingVisualAdapter, PainterCanvasEnvironment> PainterCanvasEnvironments = new Dictionary<DrawingVisualAdapter, PainterCanvasEnvironment>();
        }


        public string Name { get { return _name; } }

        public override string ToString()
        {
            // E.g. a command named Pen with three recorded objects and an unchanged size reads
            // "Pen : Elements 3 on Layer " followed by the layer name.
            return Name + " : Elements " + _canviiStates[_pc].dvas.Count.ToString() +
                (_canviiStates[_pc]._sizeEnd.IsEmpty || Size.Equals(_canviiStates[_pc]._sizeStart, _canviiStates[_pc]._sizeEnd) ? string.Empty : " Size Changed") + " on Layer " + _pc.LayerName;
        }

        public virtual void Undo()
        { 
            SyncLayers();
            SyncDrawings();
        }

        private void SyncDrawings()
        {
            foreach (PainterCanvas pc in _canviiStates.Keys)
            {
                Size sz = new Size(pc.Width, pc.Height);
                if (!Size.Equals(sz, _canviiStates[pc]._sizeEnd))
                    pc.InternalResize(_canviiStates[pc]._sizeEnd);


                List<DrawingVisualAdapter> lst = new List<DrawingVisualAdapter>();
                foreach (DrawingVisualAdapter dva in pc.DrawingObjects)
                    lst.Add(dva);

                // The canvas is cleared and refilled from the snapshot, so objects added after it
                // drop out and removed ones come back.
                pc.ClearDrawingObjects();

                foreach (DrawingVisualAdapter dva in _canviiStates[pc].dvas.Keys)
                {
                    pc.DrawingObjects.Add(dva);
                    dva.DrawingObject.PainterCanvasEnvironment = _canviiStates[pc].PainterCanvasEnvironments[dva];

                    // Only objects whose state differs from the recorded one are reset and
                    // redrawn.
                    if (dva.DrawingObject.HasStateChanged(_canviiStates[pc].dvas[dva]))
                    {
                        dva.DrawingObject.State = _canviiStates[pc].dvas[dva];
                        dva.Draw();
                    }
                }

            }

            Size sizeCanvas = new Size(_lc.Width, _lc.Height);
            if (!Size.Equals(sizeCanvas, _sizeEnd))
            {
                MyScrollViewer scroll = (MyScrollViewer)_lc.Parent;
                _lc.Width = _sizeEnd.Width;
                _lc.Height = _sizeEnd.Height;
                // Layout is updated after the size change so that Zoom, reapplied with the current
                // zoom choice, works on the new size.
                scroll.UpdateLayout();
                _lc.Zoom(ZoomMessage.GetCurrentChoice());

            }
        }

        private void SyncLayers()
        {
            foreach (PainterCanvas pc in _lc.Children)
            {
                // At most one extra layer is removed and one missing layer added per call; the
                // break also stops the loop once the collection it walks has changed.
                if (!_canviiStates.Keys.Contains(pc))
                { 
                    _lc.Children.Remove(pc);
                    break;
                }
            }

            foreach (PainterCanvas pc in _canviiStates.Keys)
            {
                if (!_lc.Children.Contains(pc))
                {
                    _lc.Children.Add(pc);
                    break;
                }
            }
        }

        public virtual void Redo()
        {
            Undo();
        }


        private string _name;
        protected PainterCanvas _pc;
        private LayersCanvas _lc;
        private Size _sizeEnd;
        private Dictionary<PainterCanvas, LayerState> _canviiStates = new Dictionary<PainterCanvas, LayerState>();
    }
}
