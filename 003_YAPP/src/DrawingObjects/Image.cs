using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Additional data needed by an image drawing object
    /// </summary>

    public class Image : Rectangle
    {
        #region Private fields

        private BitmapSource _bitmap;
        #endregion
        /// <summary>
        /// This property hides the inherited one. The base constructor sets the inherited property,
        /// so this one stays null unless assigned.
        /// </summary>
        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        #region Constructors

        /// <summary>
        /// Create a  drawing object that displays an image
        /// </summary>

        public Image(PainterCanvas painterCanvas, BitmapSource bitmap, YAPP.Framework.PainterCanvasEnvironment pce)
            : base(painterCanvas, pce, null)
        {
            _bitmap = bitmap;
            // The base constructor set the start to (0,0). The end becomes the bitmap's size in
            // device-independent units, not pixels.
            this._endPoint =new Point( this._bitmap.Width,this._bitmap.Height);
        }

        /// <summary>
        /// Create a  drawing object that displays an image of a specific size
        /// </summary>
        public Image(PainterCanvas painterCanvas, BitmapSource bitmap, YAPP.Framework.PainterCanvasEnvironment pce, Rect bounds)
            : this(painterCanvas, bitmap, pce)
        {
            // The explicit bounds replace both corners set by the chained constructor.
            _startPoint = bounds.TopLeft;
            _endPoint = bounds.BottomRight;
        }



        #endregion

        #region Public methods

        /// <summary>
        /// Draw the image onto the drawing context
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            if (_rotateAngle != 0.0)
            {
                drawingContext.PushTransform(this.RotateTransform);
            }

            // The bitmap is stretched to fill the corner rectangle.
            drawingContext.DrawImage(_bitmap, new Rect( _startPoint, _endPoint));
        }

        public override void DrawSelection(System.Windows.Media.DrawingContext drawingContext)
        {
            // Exact comparisons: only an image covering the canvas exactly from its origin skips
            // the selection outline.
            if (_startPoint.X == 0 && _startPoint.Y == 0 && _endPoint.X == _pc.Width && _endPoint.Y == _pc.Height)
            {
                //Can't see it, so don't draw it!!
                return;
            }

            base.DrawSelection(drawingContext);
        }


        #endregion Public methods
    }
}
