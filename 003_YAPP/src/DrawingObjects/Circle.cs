/*
 * Draws an ellipse that the user drags out from a centre point, and can then be selected, moved,
 * rotated, hit-tested and restored through undo snapshots. The constructor fixes the centre at the
 * mouse press, and MouseMove moves only the opposite bounding-box corner. Draw renders the ellipse
 * either as vector geometry or, when Ctrl was held at the press, as an aliased bitmap the size of
 * the canvas. GetGeometry widens the ellipse by the current pen into one filled outline. That
 * outline feeds the selection drawing, the selection bounds, the selection mask and TextGeometry,
 * which the Text tool uses as a path for letters. The State getter and setter and HasStateChanged
 * exchange a four-item tuple so an undo manager can save and compare snapshots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using static YAPP.DrawingVisualAdapter;
using YAPP.Framework;
using YAPP.UndoRedo;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Keeps the ellipse as a centre and one bounding-box corner, and the radii are the differences
    /// between them. A centre of (100,100) and an end point of (60,70) give radii 40 and 30, so the
    /// box spans 60..140 by 70..130.
    /// </summary>
    public class Circle : ISelectableDrawingObject, ITextableObject, ITransformableDrawing
    {
        /// <summary>
        /// When set, selection members work on the canvas minus the shape instead of the shape
        /// itself.
        /// </summary>
        bool _flipped;
        PainterCanvas _pc;
        Point _centrePoint;
        Point _endPoint;
        private double _rotateAngle;
        /// <summary>
        /// Fixed at construction and carried in State, so undo restores the drawing mode as well.
        /// </summary>
        private bool _useRasterDrawing;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public Circle(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce)
        {
            _pc = painterCanvas;
            PainterCanvasEnvironment = pce;
            // Both points start at the press, so the radii are zero until the first MouseMove.
            _endPoint = _centrePoint = e.GetPosition(painterCanvas);
            // The Ctrl key is read only once, at the press, not on every draw.
            _useRasterDrawing = Keyboard.IsKeyDown(Key.LeftCtrl);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Only the corner follows the mouse, so the ellipse grows symmetrically around the
            // fixed centre.
            _endPoint = e.GetPosition(painterCanvas);
        }

        #region ISelectableDrawingObject Members

        public void Draw(DrawingContext drawingContext)
        {
            // The rotation is pushed before the branch, so both the raster and the vector drawing
            // turn about the centre.
            if (_rotateAngle != 0)
            {
                drawingContext.PushTransform(RotateTransform);
            }

            if (_useRasterDrawing)
            {
                // calculate DPI
                var dpi = FineUndoRedoManager.GetDPI();
				
                // The bitmap size comes from the canvas's ActualWidth and ActualHeight truncated
                // to whole pixels, and the finished image is later placed into a Width by Height
                // rectangle.
                var rtb = new RenderTargetBitmap(
                        (int)_pc.ActualWidth, (int)_pc.ActualHeight, /* Image dimensions */
                        dpi.X, dpi.Y,                         		 /* DPI */
                        PixelFormats.Pbgra32);                		 /* Pixel format with premultiplied Alpha */

                DrawingVisual drawingVisual = new DrawingVisual();
                // Aliased edges and nearest-neighbour scaling turn off smoothing, so edge pixels
                // are either fully drawn or not drawn, with no blended colours.
                RenderOptions.SetEdgeMode(drawingVisual, EdgeMode.Aliased);
                RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.NearestNeighbor);

                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    // draw with antialias off
                    // create guidelines where the horzontal and vertical lines falls between pixels by 0.5, 
                    // so when we do aliased drawing, the line pixels are ON, so the drawing does not be cut off at the border

                    List<double> xCuts = new List<double>();
                    List<double> yCuts = new List<double>();

                    int xCount;

                    // One vertical guideline is added per whole unit from 0 up to Width, so an
                    // 800-wide canvas gives 800 x values; the y values below follow Height the
                    // same way.
                    for (xCount = 0; xCount < _pc.Width; xCount++)
                        xCuts.Add(xCount); // cut vertical line here

                    for (xCount = 0; xCount < _pc.Height; xCount++)
                        yCuts.Add(xCount); // cut horizontal line here

                    GuidelineSet gs = new GuidelineSet(xCuts.ToArray(), yCuts.ToArray());

                    dc.PushGuidelineSet(gs);
				
				    EllipseGeometry eGeom = new EllipseGeometry(_centrePoint, _centrePoint.X - _endPoint.X, _centrePoint.Y - _endPoint.Y);
                    dc.DrawGeometry(PainterCanvasEnvironment.SelectedBrush.FillBrush,
                                    PainterCanvasEnvironment.SelectedEdgePen.DrawingPen,
                                    eGeom);
                }
    
                // The ellipse is rasterised once and the bitmap is frozen before it is handed to
                // the outer drawing context.
                rtb.Render(drawingVisual);
                rtb.Freeze();

                // The image spans the whole canvas; pixels outside the ellipse stay transparent in
                // the premultiplied-alpha bitmap.
                drawingContext.DrawImage(rtb, new Rect(0, 0, _pc.Width, _pc.Height));
            }
            else
            {
                 EllipseGeometry ellipseGeometry = new EllipseGeometry(_centrePoint, _centrePoint.X - _endPoint.X, _centrePoint.Y - _endPoint.Y);         
                 drawingContext.DrawGeometry(PainterCanvasEnvironment.SelectedBrush.FillBrush, PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, ellipseGeometry);
            }
        }


        /// <summary>
        /// Does nothing: the constructor and MouseMove do all the shaping.
        /// </summary>
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Tests the stroke before the fill, so a point on the outline reports Edge even though it
        /// also lies inside the fill. The stroke width comes from the currently selected pen, and a
        /// passive call only probes.
        /// </summary>
        public eHitTest DoHitTest(Point point, bool passive)
        {
            
            var geo = new EllipseGeometry(_centrePoint, _centrePoint.X - _endPoint.X, _centrePoint.Y - _endPoint.Y);
            if (_rotateAngle != 0)
            {
                geo.Transform = RotateTransform;
            }
            if (geo.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
            {
                // An active edge hit makes the hit point the new bounding corner, so dragging the
                // outline resizes the ellipse around the same centre.
                if (!passive) _endPoint = point;
                return eHitTest.Edge;
            }
            if (geo.FillContains(point))
            {
                return eHitTest.Inner;
            }
            return eHitTest.None;
        }

        /// <summary>
        /// Shifts both points by the same offset, so the radii stay the same and the rotation pivot
        /// moves with the centre.
        /// </summary>
        public TranslateTransform Translate
        {
            set
            {
                _centrePoint = value.Transform(_centrePoint);
                _endPoint = value.Transform(_endPoint);
            }
        }

        public object State
        {
            // All four items are value types, so the snapshot does not change when the circle
            // later moves.
            get { return new Tuple<Point, Point, double, bool>(_centrePoint, _endPoint, _rotateAngle, _useRasterDrawing); }
            set
            {
                // Any other object type throws InvalidCastException here.
                var temp = (Tuple<Point, Point, double, bool>)value;
                _centrePoint = temp.Item1;
                _endPoint = temp.Item2;
                _rotateAngle = temp.Item3;
                _useRasterDrawing = temp.Item4;
            }
        }

        public bool HasStateChanged(object p)
        {
            Tuple<Point, Point, double, bool> temp = (Tuple<Point, Point, double, bool>)p;
            // Returns true if any of the four saved values differs; the flipped flag is not part
            // of the snapshot.
            return (_centrePoint != temp.Item1) || (_endPoint != temp.Item2) || (temp.Item3 != _rotateAngle) || (temp.Item4 != _useRasterDrawing);
        }

        /// <summary>
        /// Intersecting with the canvas rectangle keeps selection outlines, bounds and masks inside
        /// the canvas.
        /// </summary>
        private Geometry GetGeometryClipped()
        {
            var drawingBounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
            return new CombinedGeometry(GeometryCombineMode.Intersect, drawingBounds, GetGeometry());
        }

        private PathGeometry GetGeometry()
        {
            EllipseGeometry ellipseGeometry = new EllipseGeometry(_centrePoint, _centrePoint.X - _endPoint.X, _centrePoint.Y - _endPoint.Y);         
            Pen pen = PainterCanvasEnvironment.SelectedEdgePen.DrawingPen;
            // Widening turns the outline into a ring as wide as the pen, and outlining that ring
            // yields separate figures for its outer and inner edges.
            PathGeometry ellipseWidened = ellipseGeometry.GetWidenedPathGeometry(pen);

            PathGeometry ellipseWidenedOutlined = ellipseWidened.GetOutlinedPathGeometry();
            
            // There should only be one area within a circle: the inner area, 
            // but in the case when the fill brush and pen are both transparent or colors with Opacity less than 1, 
            // the two geometries' intersection could be detected as hit. 
            // We need to remove one of the intersections from the geometry.

            if (ellipseWidenedOutlined.Figures.Count > 1)
            {
                // Keeps the figure with the larger area, which is the outer edge, so the result is
                // one solid disc that includes the stroke.
                PathGeometry firstFigure = new PathGeometry(new PathFigure[] { ellipseWidenedOutlined.Figures[0] });
                PathGeometry secondFigure = new PathGeometry(new PathFigure[] { ellipseWidenedOutlined.Figures[1] });

                if (firstFigure.GetArea() > secondFigure.GetArea())
                {
                    ellipseWidenedOutlined.Figures.RemoveAt(1);
                }
                else
                {
                    ellipseWidenedOutlined.Figures.RemoveAt(0);
                }
            }

            if (_rotateAngle != 0)
            {
                // The rotation is baked into the geometry, so bounds, clipping and masks all use
                // the turned shape.
                ellipseWidenedOutlined.Transform = RotateTransform;
            }

            return ellipseWidenedOutlined;
        }

        /// <summary>
        /// In flipped mode the pushed clip stays in force for both draws that follow, so the canvas
        /// rectangle and the shape outline appear only outside the shape.
        /// </summary>
        public void DrawSelection(DrawingContext drawingContext)
        {
            if (_flipped)
            {
                drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height)), GetGeometryClipped()));
                drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(0, 0, _pc.Width, _pc.Height));
            }
            drawingContext.DrawGeometry(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, GetGeometryClipped());
        }

        /// <summary>
        /// In flipped mode the bounds are the whole canvas; otherwise they are the clipped shape's
        /// bounding box, which includes the pen width.
        /// </summary>
        public Rect SelBounds
        {
            get
            {
                if (_flipped)
                    return new Rect(0, 0, _pc.Width, _pc.Height);
                return GetGeometryClipped().Bounds;
            }
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        /// <summary>
        /// Builds a brush where white marks the selected area and transparent marks the rest.
        /// </summary>
        public Brush SelectionMask
        {
            get
            {
                if (_flipped)
                {
                    DrawingGroup drGroup = new DrawingGroup();

                    RectangleGeometry bounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));

                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    Geometry geom = GetGeometryClipped();

                    GeometryDrawing geometryDrawingTransp = new GeometryDrawing(Brushes.Transparent, null, geom);

                    // The white region is the canvas with the shape cut out, and the transparent
                    // shape drawing is added alongside it in the group.
                    CombinedGeometry combined = new CombinedGeometry(GeometryCombineMode.Exclude, bounds, geom);

                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    GeometryDrawing geometryDrawingRecShape = new GeometryDrawing(Brushes.White, null, combined);


                    // Add both rectangles to the drawing group
					drGroup.Children.Add(geometryDrawingRecShape);
                    drGroup.Children.Add(geometryDrawingTransp);
                    
                    // Finally, create a DrawingBrush using the DrawingGroup.
                    DrawingBrush drBrush = new DrawingBrush(drGroup);
                
                    return drBrush;
                }
                else
                {
                    DrawingGroup drGroup = new DrawingGroup();

                    RectangleGeometry bounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
                    // The transparent full-canvas rectangle makes the drawing's bounds equal the
                    // canvas, so the mask's white shape sits at its canvas position rather than
                    // being stretched to fill the brush.
                    GeometryDrawing geometryDrawingRecBounds = new GeometryDrawing(Brushes.Transparent, null, bounds);

                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    Geometry geom = GetGeometryClipped();

                    GeometryDrawing geometryDrawingRecShape = new GeometryDrawing(Brushes.White, null, geom);	
					
					drGroup.Children.Add(geometryDrawingRecBounds);
                    drGroup.Children.Add(geometryDrawingRecShape);
                    
                    // Finally, create a DrawingBrush using the DrawingGroup.
                    DrawingBrush drBrush = new DrawingBrush(drGroup);
                    
                    return drBrush;
                }
            }
        }
        #endregion

        #region ITextableObject Members

        /// <summary>
        /// Supplies the outlined, rotated shape as the path that the Text tool lays letters along.
        /// </summary>
        public PathGeometry TextGeometry
        {
            get
            {
                return GetGeometry();
            }
        }

        #endregion

        /// <summary>
        /// Creates a new transform on each read, pivoting on the current centre, so it follows
        /// moves and edits.
        /// </summary>
        private RotateTransform RotateTransform
        {
            get { return new RotateTransform(_rotateAngle, _centrePoint.X, _centrePoint.Y); }
        }

        #region ITransformableDrawing Members

        /// <summary>
        /// The angle is in degrees, as RotateTransform expects; zero skips every rotation step in
        /// this class.
        /// </summary>
        public double RotateAngle
        {
            get
            {
                return _rotateAngle;
            }
            set
            {
                _rotateAngle = value;
            }
        }

        #endregion
    }
}
