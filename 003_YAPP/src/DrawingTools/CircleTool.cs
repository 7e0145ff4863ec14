/*
 * A MEF-exported drawing tool that draws a circle with a press-drag-release gesture. MouseDown
 * creates the circle and its adapter, and adds the adapter to the canvas. MouseMove reshapes and
 * redraws the circle, and MouseUp does one last update and then clears both fields, which ends the
 * gesture. The cursor is a pen while idle and SizeAll during a drag.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class CircleTool : IDrawingTool
    {
        #region fields
        public const string NAME = "Circle";
        private DrawingVisualAdapter _adapter;
        /// <summary>
        /// Non-null only between MouseDown and MouseUp; the other handlers use it to tell whether a
        /// drag is in progress.
        /// </summary>
        private YAPP.DrawingObjects.Circle _circle;
        #endregion

        #region member methods (IDrawingTool)
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _circle = new YAPP.DrawingObjects.Circle(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_circle);
            painterCanvas.AddNewDrawingObject(_adapter);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Moves with no preceding MouseDown are ignored.
            if (_circle == null)
                return;

            _circle.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_circle == null)
                return;

            // The release position is applied once more before the fields are cleared, so the
            // final shape matches where the button was let go.
            _circle.MouseMove(painterCanvas, e);
            _adapter.Draw();
            _adapter = null;
            _circle = null;
        }

        public string Label
        {
            get
            {
                return NAME;
            }
        }

        public bool Undoable
        {
            get
            {
                return true;
            }
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            painterCanvas.Cursor = (_circle == null) ? Cursors.Pen : Cursors.SizeAll;
        }
        #endregion
    }
}
