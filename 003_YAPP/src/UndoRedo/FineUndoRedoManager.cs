using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace YAPP.UndoRedo
{
    /// <summary>
    /// The undo history of one image. Each command holds the state after its step, so with
    /// _position steps applied the image shows _stack[_position - 1]; the first entry is the
    /// image as opened.
    /// </summary>
    public class FineUndoRedoManager : IUndoRedoManager
    {
        /// <summary>
        /// The manager whose history was published last, so the one the history window lists;
        /// only it answers the window's move requests.
        /// </summary>
        private static FineUndoRedoManager _shown;
        private static bool _subscribed;

        private readonly LayersCanvas _lc;
        private readonly List<DrawingCommand> _stack = new List<DrawingCommand>();
        private int _position;
        private int _savedPoint;
        /// <summary>
        /// The layers present when the top command was pushed; null once it is populated.
        /// </summary>
        private PainterCanvas[] _pendingLayers;
        private PainterCanvas _pendingLayer;

        public FineUndoRedoManager(LayersCanvas owner)
        {
            _lc = owner;
            if (!_subscribed)
            {
                // One subscription for all images, so a closed image is not kept alive by it.
                DrawingToolsManager.Instance.EventAggregator.Subscribe<UndoRedoMessage>(MoveTo);
                _subscribed = true;
            }
        }

        private static void MoveTo(UndoRedoMessage message)
        {
            if (message.IsMoveReq && _shown != null)
            {
                // The window sends the clicked row, which is the state after that step.
                int row = (int)message.Properties[UndoRedoMessage.POSITIONPARAM];
                if (row >= 0 && row < _shown._stack.Count)
                {
                    _shown.GoTo(row + 1);
                }
            }
        }

        public bool HasUndo { get { return _position > 1; } }
        public bool HasRedo { get { return _position < _stack.Count; } }
        public bool HasChanges { get { return _position - 1 != _savedPoint; } }

        /// <summary>
        /// Called before the change; the command is populated by PopulateStep or, failing that,
        /// before the history is next used.
        /// </summary>
        public void PushStep(string name, PainterCanvas layer)
        {
            Populate();
            Truncate(_position);
            _stack.Add(new DrawingCommand(name, _lc, layer));
            _position = _stack.Count;
            _pendingLayer = layer;
            _pendingLayers = Layers();
        }

        public void PopulateStep(bool dirty)
        {
            if (dirty)
            {
                Populate();
                UpdateURGui();
            }
        }

        /// <summary>
        /// Like a step, populated when the history is next used, so a start image put in after
        /// the new layer still belongs to it.
        /// </summary>
        public void PushLayer(string label, PainterCanvas layer)
        {
            PushStep(label, layer);
            UpdateURGui();
        }

        /// <summary>
        /// Makes the image as it stands the start of the history, as an opened file of several
        /// layers is: only the last step is kept, and it was pushed with every layer present.
        /// </summary>
        public void Restart()
        {
            _stack.RemoveRange(0, _stack.Count - 1);
            _position = 1;
            _savedPoint = 0;
            UpdateURGui();
        }

        /// <summary>
        /// Drops the step still being made, as when a live filter is cancelled, and puts the
        /// image back as it was before that step.
        /// </summary>
        public void RemoveLastUndo()
        {
            if (_pendingLayers != null)
            {
                Truncate(_stack.Count - 1);
                _pendingLayers = null;
                _stack[_position - 1].Undo();
                UpdateURGui();
            }
        }

        public void Undo()
        {
            if (HasUndo)
            {
                GoTo(_position - 1);
            }
        }

        public void Redo()
        {
            if (HasRedo)
            {
                GoTo(_position + 1);
            }
        }

        public void MarkSaved()
        {
            _savedPoint = _position - 1;
            UpdateURGui();
        }

        public void UpdateURGui()
        {
            _shown = this;
            UndoRedoMessage.Publish(_stack, _position, _savedPoint);
        }

        /// <summary>
        /// Walks one step at a time, because a command adds or removes at most one layer when it
        /// is applied.
        /// </summary>
        private void GoTo(int position)
        {
            Populate();
            while (_position != position)
            {
                _position += position > _position ? 1 : -1;
                _stack[_position - 1].Redo();
            }
            if (!_lc.Children.Contains(_lc.CurrentCanvas))
            {
                // The current layer went with the steps undone; the top one takes its place.
                _lc.SelectLayer(Layers().Last());
            }
            UpdateURGui();
        }

        /// <summary>
        /// Populates the pending top command. If layers came or went during the step, it is
        /// rebuilt over the layers present now, since a command snapshots only the layers it was
        /// built with.
        /// </summary>
        private void Populate()
        {
            if (_pendingLayers == null)
            {
                return;
            }
            PainterCanvas[] layers = Layers();
            if (!layers.SequenceEqual(_pendingLayers))
            {
                PainterCanvas layer = layers.Contains(_pendingLayer) ? _pendingLayer : layers[layers.Length - 1];
                _stack[_stack.Count - 1] = new DrawingCommand(_stack[_stack.Count - 1].Name, _lc, layer);
            }
            _stack[_stack.Count - 1].Populate();
            _pendingLayers = null;
        }

        private void Truncate(int count)
        {
            _stack.RemoveRange(count, _stack.Count - count);
            _position = Math.Min(_position, count);
            if (_savedPoint >= count)
            {
                _savedPoint = -1;
            }
        }

        private PainterCanvas[] Layers()
        {
            return _lc.Children.Cast<PainterCanvas>().ToArray();
        }

        /// <summary>
        /// Bitmaps are made at 96 DPI, so their pixel size equals the canvas size in device
        /// independent units.
        /// </summary>
        public static Vector GetDPI()
        {
            return new Vector(96, 96);
        }

        public static BitmapSource ConvertToOurDPI(BitmapSource bms)
        {
            Vector dpi = GetDPI();
            if (bms.DpiX == dpi.X && bms.DpiY == dpi.Y)
            {
                return bms;
            }
            int stride = (bms.PixelWidth * bms.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * bms.PixelHeight];
            bms.CopyPixels(pixels, stride, 0);
            return BitmapSource.Create(bms.PixelWidth, bms.PixelHeight, dpi.X, dpi.Y, bms.Format, bms.Palette, pixels, stride);
        }

        public static BitmapFrame GetTopFrame(PainterCanvas pc)
        {
            return Render(new[] { pc }, pc.Width, pc.Height);
        }

        /// <summary>
        /// A writable Pbgra32 copy of the layer, 4 bytes a pixel in B, G, R, A order.
        /// </summary>
        public static WriteableBitmap GetTopFrameWriteable(PainterCanvas pc)
        {
            return new WriteableBitmap(GetTopFrame(pc));
        }

        /// <summary>
        /// All layers flattened, stacked as the canvas shows them (ZIndex, then child order), and
        /// without the canvas zoom.
        /// </summary>
        public static BitmapFrame GetTopFrameForSave(LayersCanvas lc)
        {
            return Render(lc.Children.Cast<PainterCanvas>().OrderBy(Panel.GetZIndex), lc.Width, lc.Height);
        }

        /// <summary>
        /// Each layer is drawn through a VisualBrush over a fixed viewbox, so content bounds
        /// smaller or larger than the canvas neither shift nor stretch the picture.
        /// </summary>
        private static BitmapFrame Render(IEnumerable<PainterCanvas> layers, double width, double height)
        {
            Vector dpi = GetDPI();
            Rect area = new Rect(0, 0, width, height);
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, dpi.X, dpi.Y, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                foreach (PainterCanvas layer in layers)
                {
                    VisualBrush brush = new VisualBrush(layer);
                    brush.Viewbox = area;
                    brush.ViewboxUnits = BrushMappingMode.Absolute;
                    dc.DrawRectangle(brush, null, area);
                }
            }
            rtb.Render(dv);
            return BitmapFrame.Create(rtb);
        }
    }
}
