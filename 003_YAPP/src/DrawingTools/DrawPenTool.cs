/*
 * Draws pen or spray strokes: each press creates a DrawPen wrapped in an adapter and adds it to
 * the canvas, moves extend and redraw it, and release finishes it and clears both fields so the
 * next press starts a fresh stroke. Moves and releases with no stroke in progress are ignored.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using YAPP.DrawingObjects;

#endregion

namespace YAPP.DrawingTools
{
    [Export(typeof (IDrawingTool))]
    public class DrawPenTool : IDrawingTool
    {
        public const string NAME = "DrawPen";

        private DrawingVisualAdapter _adapter;
        private DrawPen _drawPen;
        private Cursor _spraycursor;

        public DrawPenTool()
        {
            // The spray cursor is loaded once from the application resources and reused.
            Uri uri = new Uri("Images/spraygun.cur", UriKind.Relative);
            using (System.IO.Stream cursorStream = System.Windows.Application.GetResourceStream(uri).Stream)
                _spraycursor = new Cursor(cursorStream);
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _drawPen = new DrawPen(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_drawPen);
            painterCanvas.AddNewDrawingObject(_adapter);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_drawPen == null)
                return;
            
            _drawPen.MouseMove(painterCanvas, e);
			_adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_drawPen == null)
                return;
            // The release point is added and drawn before the stroke is finished.
            _drawPen.MouseMove(painterCanvas, e);
			_adapter.Draw();
            _drawPen.MouseUp();
            _adapter = null;
            _drawPen = null;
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
            // The system pen cursor when the selected drawing object is a pen, otherwise the spray
            // cursor.
            painterCanvas.Cursor = DrawingToolsManager.Instance.SelectedDrawingObject.IsPen ? Cursors.Pen : _spraycursor;
        }
    }
}
