/*
 * Implements a freehand lasso selection: the constructor starts a path figure at the press point
 * and each mouse move appends a straight segment to the cursor position. All drawing, bounds, hit
 * testing and the selection mask use that path intersected with the canvas rectangle, so parts
 * dragged outside the canvas are dropped. FlipSelection toggles an inverted mode in which the
 * selected area is the canvas minus the loop. The change-tracking members hold no state.
 */
using System.Windows;
using System.Windows.Media;
using YAPP.Framework;

namespace YAPP.SelectionObjects
{
    public class LoopSelection : ISelectionObject
    {
        bool _flipped = false;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        private PainterCanvas _pc;
        public LoopSelection(PainterCanvas painterCanvas, Point p, PainterCanvasEnvironment pce)
        {
            this.PainterCanvasEnvironment = pce;
            _pc = painterCanvas;
            // Field initializers for _pg and pf run before this body even though they are declared
            // below it, so the figure exists here.
            _pg.Figures.Add(pf);
            pf.StartPoint = p;
        }

        private PathGeometry _pg = new PathGeometry();
        private PathFigure pf = new PathFigure();

        #region ISelectObject Members

        public void MouseMove(PainterCanvas painterCanvas,
                              System.Windows.Input.MouseEventArgs e)
        {
            pf.Segments.Add(new LineSegment(e.GetPosition(painterCanvas), true));  
        }

        public void Draw(DrawingContext drawingContext)
        {
            // In inverted mode the clip removes the loop from the full-canvas rectangle, so the
            // rectangle's fill and outline appear only outside the loop.
            if (_flipped)
            {
                drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0,_pc.Width,_pc.Height)), ClippedGeometry));
                drawingContext.DrawRectangle(this.PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(0, 0,_pc.Width,_pc.Height));
            }

            drawingContext.DrawGeometry(this.PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, ClippedGeometry);
        }

        public void MouseDown(PainterCanvas painterCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        #endregion

        #region ISelectableDrawingObject Members


        /// <summary>
        /// Tests the bounding box of the clipped loop, not its outline, so a point inside the box
        /// but outside a curved loop still counts as Inner.
        /// </summary>
        public YAPP.DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            if (!ClippedGeometry.Bounds.Contains(point))
                return DrawingVisualAdapter.eHitTest.None;

            return DrawingVisualAdapter.eHitTest.Inner;
        }

        #endregion

        #region IChangeObject Members

        public System.Windows.Media.TranslateTransform Translate
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public object State
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// There is no state to compare, so every check reports a change.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            return true;
        }

        public void DrawSelection(System.Windows.Media.DrawingContext drawingContext)
        {
            // do nothing
        }

        public Rect SelBounds
        {
            get
            {
                if (_flipped)
                {
                   return new Rect(0, 0, _pc.Width, _pc.Height);
                }
                return ClippedGeometry.Bounds;
            }
        }

        #endregion
        

        #region ISelectionObject Members


        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        #endregion

        /// <summary>
        /// Built anew on each read from the current canvas size, so it follows canvas resizes; the
        /// open figure is filled as if closed.
        /// </summary>
        private Geometry ClippedGeometry
        {
            get
            {
                RectangleGeometry rc = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
                return new CombinedGeometry(GeometryCombineMode.Intersect, rc, _pg);
            }
        }

        /// <summary>
        /// Returns a white-on-transparent brush marking the selected area. In normal mode the
        /// transparent full-canvas rectangle is drawn first so the drawing's bounds equal the
        /// canvas, and the brush's default stretch maps the white loop onto canvas coordinates. In
        /// inverted mode the white part is the canvas minus the loop and the loop itself is
        /// transparent.
        /// </summary>
        public Brush SelectionMask
        {
            get
            {
                if (_flipped)
                {
                    DrawingGroup dg = new DrawingGroup();

                    RectangleGeometry rg = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));

                    GeometryDrawing gdq = new GeometryDrawing(Brushes.Transparent, null, ClippedGeometry);

                    CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Exclude, rg, ClippedGeometry);

                    GeometryDrawing gd = new GeometryDrawing(Brushes.White, null, cg);

                    dg.Children.Add(gd);
                    dg.Children.Add(gdq);

                    return new DrawingBrush(dg);
                }

                DrawingGroup dg2 = new DrawingGroup();

                RectangleGeometry rg2 = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));

                GeometryDrawing gdq2 = new GeometryDrawing(Brushes.Transparent, null, rg2);

                Geometry cg2 = ClippedGeometry;

                GeometryDrawing gd2 = new GeometryDrawing(Brushes.White, null, cg2);

                dg2.Children.Add(gdq2);
                dg2.Children.Add(gd2);

                return new DrawingBrush(dg2);
            }
        }
    }
}
