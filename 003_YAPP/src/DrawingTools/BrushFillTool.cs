/*
 * Drawing tool that creates a BrushFill object at the pressed point on each press and adds it to
 * the canvas through a DrawingVisualAdapter. Later moves are forwarded to that object, with a
 * redraw each time. On release both references are dropped, so moves between presses are ignored.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class BrushFillTool : IDrawingTool
    {
        public const string NAME = "BrushFill";
        
        private Cursor _cursor;
        private DrawingObjects.BrushFill _brushFill;
        private DrawingVisualAdapter _adapter;

        public BrushFillTool()
        {
            // Loads the fill cursor once, from the application's packaged resources, when the tool
            // is created.
            var uri = new Uri("Images/floodfill.cur", UriKind.Relative);
            using (System.IO.Stream cursorStream = System.Windows.Application.GetResourceStream(uri).Stream)
                this._cursor = new Cursor(cursorStream);
        }
    
        //// Mouse down
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            
            _brushFill = new DrawingObjects.BrushFill(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_brushFill);
            painterCanvas.AddNewDrawingObject(_adapter);

        }

        ///// Mouse move
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Null between a release and the next press.
            if (_brushFill == null) return;

           

            _brushFill.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        ////Mouse up
        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_brushFill == null) return;
           
            // The release position is passed as one last move before the references are cleared.
            _brushFill.MouseMove(painterCanvas, e);
            _adapter.Draw();

            _adapter = null;
            _brushFill = null;
        }

        //// Get label
        public string Label
        {
            get
            {
                // The tools manager stores this tool under this label.
                return NAME;
            }
        }

        //// Is this an undoable tool
        public bool Undoable
        {
            get
            {
                return true;
            }
        }

        public void HandleCursor(PainterCanvas painterCanvas, System.Windows.Point point)
        {
            painterCanvas.Cursor = this._cursor;
        }
    }
}
