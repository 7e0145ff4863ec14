/*
 * Draws a line by press, drag and release. The press creates a Line, passing whether left Ctrl is
 * held, wraps it in an adapter and adds it to the canvas. Each move forwards the pointer to the
 * line and redraws it. The release applies the final position, commits the canvas top frame when
 * the line uses raster drawing, and drops both references so the next press starts a new line.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using YAPP.DrawingObjects;

namespace YAPP.DrawingTools
{

    [Export(typeof (IDrawingTool))]
    public class LineTool : IDrawingTool
    {
        public const string NAME = "Line";
        private DrawingVisualAdapter _adapter;
        private Line _line;

        #region IDrawingTool Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // The Ctrl state is read only at press time; pressing or releasing Ctrl during the
            // drag does not change it.
            _line = new Line(painterCanvas, e, painterCanvas.PainterCanvasEnvironment, Keyboard.IsKeyDown(Key.LeftCtrl));
            _adapter = new DrawingVisualAdapter(_line);
            painterCanvas.AddNewDrawingObject(_adapter);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_line == null)
            {
                return;
            }
            _line.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_line == null)
            {
                return;
            }
            _line.MouseMove(painterCanvas, e);
            _adapter.Draw();

            // Only raster-drawn lines are committed by passing the current top frame to
            // SetNewImage.
            if (_line.UseRasterDrawing)
            {
                painterCanvas.SetNewImage(painterCanvas.TopFrame);
            }

            _adapter = null;
            _line = null;
        }

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return true; }
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            // SizeAll is shown while a line is in progress, Pen otherwise.
            painterCanvas.Cursor = _line == null ? Cursors.Pen : Cursors.SizeAll;
        }

        #endregion
    }
}
