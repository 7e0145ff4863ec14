using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;

using System.ComponentModel.Composition;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class FloodFillTool : IDrawingTool
    {        
        public const string NAME = "FloodFill";
        WriteableBitmap _target;
        PainterCanvas _painterCanvas;
        Cursor _cursor;

        /// <summary>
        /// The cursor is loaded once, from an application resource. If the resource is missing,
        /// construction fails.
        /// </summary>
        public FloodFillTool()
        {
            var uri = new System.Uri("Images/floodfill.cur", System.UriKind.Relative);
            _cursor = new Cursor(Application.GetResourceStream(uri).Stream);
        }

        #region IDrawingTool Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            Point pointMouseDown = e.GetPosition(painterCanvas);
            // The fill works on a copy of the top image, taken after the selection is removed so its
            // outline is not filled into the layer. An Image showing that copy replaces the
            // drawing objects while the fill runs.
            painterCanvas.RemoveNonDrawingTools();
            _target = painterCanvas.GetTopCopy();
            _painterCanvas = painterCanvas;

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = _target;
            image.Width = _target.PixelWidth;
            image.Height = _target.PixelHeight;
            _painterCanvas.ClearDrawingObjects();
            _painterCanvas.Children.Add(image);


            // Lock and Unlock bracket the pixel writes, and the changes appear when Unlock runs.
            // Freeze then makes the result read-only before it is handed to the canvas.
            _target.Lock();
            DrawingObjects.FloodFill floodFill = new DrawingObjects.FloodFill(painterCanvas.PainterCanvasEnvironment);
            floodFill.DoFloodFill(_target, pointMouseDown);
            _target.Unlock();
            _target.Freeze();
        }

        /// <summary>
        /// The fill happens entirely on the press, so moves do nothing.
        /// </summary>
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // Null before the first press and after each release, so a release without a press
            // of this tool does nothing. The temporary Image is removed before the filled bitmap
            // becomes the canvas image.
            if (_target == null) return;
            _painterCanvas.Children.Clear();
            _painterCanvas.ClearDrawingObjects();
            _target.Freeze();
            _painterCanvas.SetNewImage(_target);
            _target = null;
            _painterCanvas = null;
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
            painterCanvas.Cursor = _cursor;
        }

        #endregion
    }
}
