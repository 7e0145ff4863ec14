/*
 * Lets the user draw a freehand loop selection with the mouse. A press creates a LoopSelection,
 * wraps it in a DrawingVisualAdapter and adds that to the canvas. Moves extend the loop and redraw
 * it, and release takes the last point and discards a selection with no area. The loop field is
 * non-null only between press and release.
 */
using System.Windows;
using System.Windows.Input;
using YAPP.SelectionTools;
using System.ComponentModel.Composition;

namespace YAPP.SelectionObjects
{
    /// <summary>
    /// Exported through MEF as an ISelectionTool, so it can be found by composition rather than
    /// constructed by name.
    /// </summary>
    [Export(typeof(ISelectionTool))]
    public class LoopSelectionTool : ISelectionTool
    {
        public const string NAME = "LoopSelection";
        private LoopSelection loop;
        private DrawingVisualAdapter _adapter;
        public LoopSelectionTool()
        {
        }

        #region ISelectionTool Members

        /// <summary>
        /// Starts a new loop at the press point, replacing any previous one; the adapter must be
        /// added to the canvas before its first Draw.
        /// </summary>
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            loop = new LoopSelection(painterCanvas, e.GetPosition(painterCanvas), painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(loop);
            painterCanvas.AddNewSelection(_adapter);
            _adapter.Draw();
        }

        public void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr)
        {
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (loop != null)
            {
                loop.MouseMove(painterCanvas, e);
                _adapter.Draw();
            }
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (loop != null)
            {
                // Feeds the release point through MouseMove so the loop ends exactly where the
                // button was let go.
                loop.MouseMove(painterCanvas, e); // to get last point
                Rect rect = loop.SelBounds;
                // A loop with zero width or height, such as a click without dragging, is removed
                // from the canvas instead of being kept as a selection.
                if ((rect.Width <= 0) || (loop.SelBounds.Height <= 0))
                {
                    painterCanvas.RemoveDrawingObject(_adapter);
                }
            }
            // Cleared in every case, so later mouse moves are ignored until the next press;
            // _adapter is kept.
            loop = null;
        }

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return true; }
        }

        /// <summary>
        /// The cursor is always the I-beam, whatever the point.
        /// </summary>
        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            painterCanvas.Cursor = Cursors.IBeam;
        }
        #endregion
    }
}
