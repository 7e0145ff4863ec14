/*
 * Draws a polyline that follows the mouse between a press and a release. A press creates a
 * PolyLine, wraps it in a DrawingVisualAdapter and adds it to the canvas. Moves pass the pointer
 * to the polyline and redraw it, and a release applies the final position and then drops both
 * references.
 */
using System.Windows.Input;
using System.Windows;
using System.ComponentModel.Composition;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class PolyLineTool : IDrawingTool
    {
        public const string NAME = "PolyLine";

        DrawingVisualAdapter _adapter;
        YAPP.DrawingObjects.PolyLine _polyLine;

        #region IDrawingTool Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _polyLine = new YAPP.DrawingObjects.PolyLine(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_polyLine);
            painterCanvas.AddNewDrawingObject(_adapter);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Moves with no press in progress are ignored, so hovering with this tool draws
            // nothing.
            if (_polyLine == null) { return; }

            _polyLine.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_polyLine == null) { return; }

            // The release position is applied as one last move, so the shape ends where the button
            // was let go.
            _polyLine.MouseMove(painterCanvas, e);
            _adapter.Draw();
            // Clearing both fields ends the stroke; the next press starts a new polyline, and the
            // cursor switches back to the pen.
            _adapter = null;
            _polyLine = null;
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
            // A pen cursor shows while idle and SizeAll while a polyline is being dragged.
            painterCanvas.Cursor = _polyLine == null ? Cursors.Pen : Cursors.SizeAll;
        }

        #endregion

    }
}
