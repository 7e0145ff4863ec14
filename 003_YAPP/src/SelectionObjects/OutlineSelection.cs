/*
 * Acts as a selection that selects nothing itself. On mouse down it creates a FloodOutline at the
 * clicked point using the canvas's environment, wraps it in a DrawingVisualAdapter, adds it to the
 * canvas as a drawing object and draws it at once. Every other ISelectionObject member is inert:
 * there is no hit, no translate or state, empty bounds, a null mask, and flipping is ignored.
 * Because DoHitTest always returns None, the canvas never treats this selection as something to
 * drag or resize.
 */
using System.Windows.Input;
using System.Windows.Media;
using YAPP.DrawingObjects;
using YAPP.Framework;
namespace YAPP.SelectionObjects
{
    /// <summary>
    /// A selection that starts a flood outline at the clicked point.
    /// </summary>
    public class OutlineSelection : ISelectionObject
    {
        /// <summary>
        /// Not read by this class; MouseDown takes the environment from the canvas passed in.
        /// </summary>
        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public OutlineSelection(PainterCanvas painterCanvas)
        {            
            _painterCanvas = painterCanvas;
        }

        PainterCanvas _painterCanvas;
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            
        }

        public void Draw(System.Windows.Media.DrawingContext drawingContext)
        {
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // Replaces the canvas given to the constructor with the one that raised the event.
            _painterCanvas = painterCanvas;

            // add the new flood outline to the canvas and draw it
            FloodOutline fo = new FloodOutline(painterCanvas, e.GetPosition(painterCanvas), painterCanvas.PainterCanvasEnvironment);
            DrawingVisualAdapter av = new DrawingVisualAdapter(fo);            

            // Registered as a drawing object, not as a selection, so the outline stays as drawn
            // content.
            painterCanvas.AddNewDrawingObject(av);
            av.Draw();
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(System.Windows.Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        public System.Windows.Media.TranslateTransform Translate
        {
            get
            {
                return null; // changes not allowed
            }
            set
            {
                // do nothing
            }
        }

        public object State
        {
            get
            {
                // do nothing
                return null;
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Always reports a change, since no state is kept to compare.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            return true;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public System.Windows.Rect SelBounds
        {
            get { return System.Windows.Rect.Empty; }
        }

        public void FlipSelection()
        {
            // flood select cant be flipped, do nothing
        }

        public System.Windows.Media.Brush SelectionMask
        {
            get {
                return null;
            }
        }
    }
}
