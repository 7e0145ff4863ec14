/*
 * An axis-aligned rectangle drawing object between a start point and an end point, optionally
 * rotated about its centre, that also serves as a selection area. One constructor starts a
 * zero-size rectangle at a mouse press and turns on raster mode if left Ctrl is held. The other
 * builds a full-canvas background filled with a given brush, which DoHitTest never hits. Draw
 * renders the background, a rasterised bitmap copy or a vector rectangle with the environment's
 * fill brush and edge pen. The selection members build geometry from the pen-widened outline
 * clipped to the canvas; flipping switches them to everything outside that outline.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Additional data needed by a rectangle drawing object
    /// </summary>

    public class Rectangle : ISelectableDrawingObject, ITextableObject, ITransformableDrawing
    {
        #region Private fields

        /// <summary>
        /// When true, the selection means the canvas area outside the rectangle; DrawSelection,
        /// SelBounds and SelectionMask all read it.
        /// </summary>
        private Boolean _flipped =false;

        protected PainterCanvas _pc;

        protected Point _startPoint;
        protected Point _endPoint;

        protected double _rotateAngle;

        protected Brush _backGround;
        #endregion

        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        bool _useRasterDrawing = false;

        #region Constructors

        /// <summary>
        /// Create a rectangle
        /// </summary>
        public Rectangle(PainterCanvas painterCanvas, MouseButtonEventArgs e, YAPP.Framework.PainterCanvasEnvironment pce)
        {
            _pc = painterCanvas;

            this.PainterCanvasEnvironment = pce;

            // Raster mode is decided at creation from the left Ctrl key only; State can later
            // overwrite it.
            _useRasterDrawing = Keyboard.IsKeyDown(Key.LeftCtrl);

            this._endPoint = this._startPoint = e.GetPosition(painterCanvas);
        }

        /// <summary>
        /// Create a rectangle filling the drawing canvas
        /// </summary>
        public Rectangle(PainterCanvas painterCanvas, YAPP.Framework.PainterCanvasEnvironment pce, Brush backGround)
        {
            _pc = painterCanvas;

            this.PainterCanvasEnvironment = pce;

            // Spans the canvas from (0,0) to its Width and Height; raster mode keeps its false
            // default.
            _endPoint = new Point(painterCanvas.Width, painterCanvas.Height);
            _startPoint = new Point(0,0);

            _backGround = backGround;
        }

        #endregion

        /// <summary>
        /// Change the size of the rectangle as the mouse moves
        /// </summary>
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            _endPoint = e.GetPosition(painterCanvas);
        }
        /// <summary>
        /// Draw the rectangle
        /// </summary>
        public virtual void Draw(DrawingContext drawingContext)
        {
            // The rotation is pushed before any branch, so background, raster and vector drawing
            // all turn about the centre given by RotateTransform.
            if (_rotateAngle != 0.0)
            {
                drawingContext.PushTransform(this.RotateTransform);
            }

            if (_backGround!=null)
            {
                drawingContext.DrawRectangle(_backGround, null, new Rect(_startPoint, _endPoint));
            }
            else if (_useRasterDrawing)
            {

                Vector dpi = YAPP.UndoRedo.FineUndoRedoManager.GetDPI();

                // The bitmap is sized from ActualWidth and ActualHeight but drawn into a Width by
                // Height rectangle, so it is stretched if those differ.
                RenderTargetBitmap bmp = new RenderTargetBitmap(
                                        (int)_pc.ActualWidth,
                                        (int)_pc.ActualHeight,
                                        dpi.X,
                                        dpi.Y,
                                        PixelFormats.Pbgra32);


                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext dc = drawingVisual.RenderOpen())
                {



                    double[] xPoints = new double[2] { _startPoint.X, _endPoint.X };
                    double[] yPoints = new double[2] { _startPoint.Y, _endPoint.Y };

                    // Guidelines at the rectangle's x and y edges snap those edges to device
                    // pixels, which keeps the rasterised edge sharp.
                    GuidelineSet guidelines = new GuidelineSet(xPoints, yPoints);

                    dc.PushGuidelineSet(guidelines);

                    // Draw a rectangle on the drawing context
                    dc.DrawRectangle(
                        PainterCanvasEnvironment.SelectedBrush.FillBrush, 
                        PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, 
                        new Rect(_startPoint, _endPoint));
                }


                bmp.Render(drawingVisual);

                bmp.Freeze();

                drawingContext.DrawImage(bmp, new Rect(0, 0, _pc.Width, _pc.Height));
            }
            else
            {
                drawingContext.DrawRectangle(PainterCanvasEnvironment.SelectedBrush.FillBrush, PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, new Rect(_startPoint, _endPoint));
            }

        }
        /// <summary>
        /// Mouse is down - do nothing
        /// </summary>
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Hit testing - Return true if hit object
        /// </summary>
        public DrawingVisualAdapter.eHitTest DoHitTest(Point point,bool passive)
        {
            // The full-canvas background rectangle is never reported as hit, so it cannot be
            // selected or dragged.
            if (_backGround!=null) return DrawingVisualAdapter.eHitTest.None;

            RectangleGeometry g = new RectangleGeometry(new Rect(_startPoint, _endPoint));

            if (_rotateAngle != 0.0)
            {
                // The test geometry gets the same rotation as Draw, so hits follow the rotated
                // shape.
                g.Transform = this.RotateTransform;
            }


            // The edge band has the edge pen's thickness. A non-passive edge hit moves the end
            // corner to the point, resizing from the fixed start corner.
            if (g.StrokeContains( PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
            {
                if (!passive)
                {
                    _endPoint = point;
                }

                //point is on the edge
                return DrawingVisualAdapter.eHitTest.Edge;
            }

            if (g.FillContains(point))
            {
                //Point is in the fill
                return DrawingVisualAdapter.eHitTest.Inner;
            }

            return DrawingVisualAdapter.eHitTest.None;
        }

        #region IDrawingObject Implementation

        /// <summary>
        /// Used to move the rectangle drawing object
        /// </summary>
        public TranslateTransform Translate
        {
            set
            {
               _startPoint = value.Transform(_startPoint);
               _endPoint = value.Transform(_endPoint);
            }
        }

        public Object State
        {
            get
            {
                return new System.Tuple<Point, Point, double,bool>(this._startPoint, this._endPoint, _rotateAngle,_useRasterDrawing);
            }
            set
            {
                // The tuple is applied without a change check; it must be exactly Tuple<Point,
                // Point, double, bool>, or the cast throws.
                Tuple<Point, Point, double,bool> o = (Tuple<Point, Point, double,bool>)value;

                this._startPoint = o.Item1;
                this._endPoint = o.Item2;
                _rotateAngle = o.Item3;
                _useRasterDrawing = o.Item4;
            }
        }

        public bool HasStateChanged(object p)
        {
            Tuple<Point, Point,double,bool> o = (Tuple<Point, Point,double,bool>)p;

            return this._startPoint != o.Item1 || this._endPoint != o.Item2 || o.Item3 != _rotateAngle || o.Item4!=_useRasterDrawing;
        }
        #endregion IDrawingObject Implementation

        #region ISelectableDrawingObject Implementation

        public virtual void DrawSelection(System.Windows.Media.DrawingContext drawingContext)
        {
            if (_flipped)
            {

                // In flipped mode, drawing is clipped to the canvas minus the clipped outline, and
                // the whole canvas is filled with the interior brush and outlined with the
                // selection pen.
                drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height)), GetGeometryClipped()));
                drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(0, 0, this._pc.Width, this._pc.Height));
            }

            drawingContext.DrawGeometry(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, GetGeometryClipped());

        }

        private System.Windows.Media.Geometry GetGeometryClipped()
        {
            // Intersecting with the canvas rectangle drops any part of the outline dragged past
            // the canvas edges, so the bounds and masks built from it stay within the canvas.
            RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this._pc.Width, this._pc.Height));

            return new CombinedGeometry(GeometryCombineMode.Intersect, rg, GetGeometry());

        }

        private PathGeometry GetGeometry()
        {
            RectangleGeometry rg = new RectangleGeometry(new Rect(this._startPoint, this._endPoint));
            // Widening by the edge pen and then outlining turns the rectangle's stroke band into
            // filled figures, computed to an absolute tolerance of 0.2.
            PathGeometry pg = rg.GetWidenedPathGeometry(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, 0.2, ToleranceType.Absolute).GetOutlinedPathGeometry(0.2, ToleranceType.Absolute);
            if (pg.Figures.Count > 1)
            {
                PathGeometry firstFigure = new PathGeometry(new[] { pg.Figures[0] });
                PathGeometry secondFigure = new PathGeometry(new[] { pg.Figures[1] });

                // Whichever figure has the larger area is kept; on equal areas figure 1 is kept.
                // The result covers the rectangle plus half the pen width outside it.
                if (firstFigure.GetArea()>secondFigure.GetArea())
                {
                    pg.Figures.RemoveAt(1);
                }
                else
                {
                    pg.Figures.RemoveAt(0);
                }
            }
            
            if (_rotateAngle != 0.0)
            {
                // Rotation is applied last, about the centre of the unrotated points.
                pg.Transform = this.RotateTransform;
            }


            return pg;
        }



        public Rect SelBounds
        {
            // A flipped selection reports the whole canvas as its bounds.
            get { return _flipped ? new Rect(0, 0, _pc.Width, _pc.Height) : GetGeometryClipped().Bounds; }
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        /// <summary>
        /// White marks selected pixels and transparent the rest. Flipped, the canvas minus the
        /// clipped outline is white; otherwise only the clipped outline is white over a transparent
        /// canvas.
        /// </summary>
        public Brush SelectionMask
        {
            get
            {
                if (_flipped)
                {
                    DrawingGroup drGrp = new DrawingGroup();

                    

                    RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this._pc.Width, this._pc.Height));
                    var rgg = GetGeometryClipped();
                    GeometryDrawing gd1 = new GeometryDrawing(Brushes.Transparent, null, rgg);

                    CombinedGeometry cmg = new CombinedGeometry(GeometryCombineMode.Exclude, rg, rgg);

                    GeometryDrawing gd = new GeometryDrawing(Brushes.White, null, cmg);

                    drGrp.Children.Add(gd);
                    drGrp.Children.Add(gd1);

                    return new DrawingBrush(drGrp);
                }
                
                {
                    DrawingGroup drGrp = new DrawingGroup();

                    RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, this._pc.Width, this._pc.Height));

                    GeometryDrawing gd1 = new GeometryDrawing(Brushes.Transparent, null, rg);
                    var rgg = GetGeometryClipped();

                    GeometryDrawing gd = new GeometryDrawing(Brushes.White, null, rgg);

                    drGrp.Children.Add(gd1);
                    drGrp.Children.Add(gd);

                    return new DrawingBrush(drGrp);
                }
            }
        }

        /// <summary>
        /// Returns the unclipped widened outline, the same shape GetGeometryClipped trims to the
        /// canvas.
        /// </summary>
        public System.Windows.Media.PathGeometry TextGeometry
        {
            get { return GetGeometry(); }
        }

        /// <summary>
        /// Create a rotate transform
        /// </summary>
        protected RotateTransform RotateTransform
        {
            get
            {
                // Centred on the midpoint of the two points, so for (0,0) and (100,50) the
                // rotation turns about (50,25). A new transform is built on each read, so it
                // follows later point changes.
                return new RotateTransform(_rotateAngle, (this._startPoint.X + this._endPoint.X) / 2.0, (this._startPoint.Y + this._endPoint.Y) / 2.0);
            }
        }

        /// <summary>
        /// The amount a shape has been rotated
        /// </summary>
        public double RotateAngle
        {
            get { return _rotateAngle; }
            set { _rotateAngle = value; }
        }

        #endregion
    }
}
