/*
 * Draws a rectangle by dragging. A press creates the shape and adds its visual to the canvas. Each
 * move resizes the shape through its own MouseMove and redraws the visual. The release applies one
 * last move and then drops both references, so the next press starts a new shape. Both fields are
 * set together on press and cleared together on release, so a null shape means no drag is in
 * progress.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace YAPP.DrawingTools
{
    /// <summary>
    /// Represents a rectangle drawing tool.
    /// </summary>
    [Export(typeof (IDrawingTool))]
    public class RectangleTool : IDrawingTool
    {
        #region IDrawingTool Members

        /// <summary>
        /// Returns the name of the tool.
        /// </summary>
        public const string NAME = "Rectangle";

        /// <summary>
        /// Holds the drawing visual containing the rectangle.
        /// </summary>
        private DrawingVisualAdapter _adapter;

        /// <summary>
        /// Holds the rectangle.
        /// </summary>
        private DrawingObjects.Rectangle _rectangle;

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _rectangle = new DrawingObjects.Rectangle(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_rectangle);
            painterCanvas.AddNewDrawingObject(_adapter);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Moves before any press, or after a release, have no shape to resize and are ignored.
            if (_rectangle == null)
            {
                return;
            }

            _rectangle.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_rectangle == null)
            {
                return;
            }

            _rectangle.MouseMove(painterCanvas, e);
            _adapter.Draw();
            // Clearing both fields ends the drag, and the finished visual stays on the canvas.
            _adapter = null;
            _rectangle = null;
        }

        public string Label
        {
            get { return NAME; }
        }


        public bool Undoable { get { return true; } }

        public void HandleCursor(PainterCanvas painterCanvas, System.Windows.Point point)
        {
            // The cursor shows whether a drag is in progress.
            painterCanvas.Cursor = _rectangle == null ? Cursors.Pen : Cursors.SizeAll;
        }

        #endregion
    }
}
