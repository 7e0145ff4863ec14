/*
 * A straight-line drawing object defined by a start point and an end point; it is created at a
 * mouse-press position and stretched by later mouse moves. Draw either strokes it with the
 * environment's edge pen or, in raster mode, stamps square pixel blocks along the points from efla
 * into a canvas-sized bitmap and draws that bitmap. DoHitTest reports whether a point lies on
 * either end or along the line and, when not passive, moves the end points to follow it. State
 * packs the two points and the raster flag into a tuple for saving and restoring.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    public unsafe class Line : IDrawingObject
    {
        private PainterCanvas _pc;

        private Point _startPoint;
        private Point _endPoint;
        bool _useRasterDrawing;

        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public Line(PainterCanvas painterCanvas, MouseButtonEventArgs e, YAPP.Framework.PainterCanvasEnvironment pce, bool useRasterDrawing)
        {
            _pc = painterCanvas;

            this.PainterCanvasEnvironment = pce;

            _useRasterDrawing = useRasterDrawing;
            // Both points start at the press position, so the line has zero length until MouseMove
            // updates the end.
            this._endPoint = this._startPoint = e.GetPosition(painterCanvas);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            _endPoint = e.GetPosition(painterCanvas);
        }

        public void Draw(DrawingContext drawingContext)
        {
            if (_useRasterDrawing)
            {
                
                Vector dpi = YAPP.UndoRedo.FineUndoRedoManager.GetDPI();

                Color c1 = PainterCanvasEnvironment.SelectedEdgePen.SelectedBrush.SelectedStartColor;

                // The bitmap has (int)Width by (int)Height pixels and is drawn over the whole
                // canvas rectangle, so a pixel index equals the truncated canvas coordinate.
                WriteableBitmap wbm = new WriteableBitmap(
                                        (int)_pc.Width,
                                        (int)_pc.Height,
                                        dpi.X,
                                        dpi.Y,
                                        PixelFormats.Pbgra32, null);

                byte* ptr = (byte*)wbm.BackBuffer;

                DrawLineSimple(drawingContext, wbm, ptr, c1);

                wbm.Freeze();

                drawingContext.DrawImage(wbm, new Rect(0, 0, this._pc.Width, this._pc.Height));
                
            }
            else
            {
                drawingContext.DrawLine(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, _startPoint, _endPoint);
            }
        }

        private void DrawLineSimple(DrawingContext drawingContext, WriteableBitmap wbm, byte* ptr, Color col)
        {
            // The selected drawing width is the side of the square stamped at each point, with the
            // point as its top-left corner, so the line thickens right and downward; a width of
            // zero or less writes nothing.
            int width = (int)PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth;

            foreach (Point p in efla(_startPoint, _endPoint))
            {
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        int x = (int)(p.X + i);
                        int y = (int)(p.Y + j);

                        if (x < 0 || y < 0 || x >= wbm.PixelWidth || y >= wbm.PixelHeight)
                        {
                            continue;
                        }

                        // Pbgra32 stores four bytes per pixel in blue, green, red, alpha order,
                        // and rows are BackBufferStride bytes apart. For x = 3, y = 2 and a stride
                        // of 400, the pixel starts at byte 812.
                        int offset = wbm.BackBufferStride * y + x * 4;

                        ptr[offset + 2] = col.R;
                        ptr[offset + 1] = col.G;
                        ptr[offset + 0] = col.B;
                        ptr[offset + 3] = col.A;

                    }
                }
            }
        }


        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Hit testing
        /// </summary>

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            // A 10 by 10 square centred on the start point; a hit on its outline, within the edge
            // pen's thickness, counts as grabbing that end.
            Rect pt = new Rect(this._startPoint, this._startPoint);
            pt.Inflate(5.0, 5.0);

            RectangleGeometry g = new RectangleGeometry(pt);

            if (g.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
            {
                if (!passive)
                {
                    // Grabbing the start makes the old end the new start and puts the new end at
                    // the pointer, so later end-point updates drag the grabbed end.
                    this._startPoint = _endPoint;
                    this._endPoint = point;
                }

                //point is on one end of line
                return DrawingVisualAdapter.eHitTest.Edge;
            }


            pt = new Rect(this._endPoint, this._endPoint);
            pt.Inflate(5.0, 5.0);

            g = new RectangleGeometry(pt);

            if (g.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
            {
                if (!passive)
                {
                    this._endPoint = point;
                }

                //point is on the other end of line
                return DrawingVisualAdapter.eHitTest.Edge;
            }

            //Ok, detect how far the point is from the actual line

            LineGeometry l = new LineGeometry(this._startPoint, this._endPoint);
            // Tested only after both ends, so a point near an end is reported as Edge, not Inner.
            if (l.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point) || l.FillContains(point))
            {
                //point is on the line
                return DrawingVisualAdapter.eHitTest.Inner;
            }

            return DrawingVisualAdapter.eHitTest.None;
        }


        #region IDrawingObject Implementation

        /// <summary>
        /// Translate sets to change the position of the drawing object
        /// </summary>

        public TranslateTransform Translate
        {
            set
            {
                this._startPoint = value.Transform(this._startPoint);
                this._endPoint = value.Transform(this._endPoint);
            }
        }

        public Object State
        {
            get
            {
                // Item1 is the start point, Item2 the end point and Item3 the raster flag;
                // HasStateChanged and the setter expect this exact tuple type.
                return new System.Tuple<Point, Point,bool>(this._startPoint, this._endPoint,this._useRasterDrawing  );
            }
            set
            {
                // The tuple is unpacked only when it differs from the current values;
                // HasStateChanged casts, so any other object type throws InvalidCastException.
                if (this.HasStateChanged(value))
                {
                    Tuple<Point, Point,bool> o = (Tuple<Point, Point,bool>)value;

                    this._startPoint = o.Item1;
                    this._endPoint = o.Item2;
                    this._useRasterDrawing=o.Item3;
                }

            }
        }

        public bool HasStateChanged(object p)
        {
            Tuple<Point, Point,bool> o = (Tuple<Point, Point,bool>)p;

            return o.Item1 != this._startPoint || o.Item2 != this._endPoint||o.Item3!=_useRasterDrawing;
        }
        #endregion IDrawingObject Implementation

        #region ISelectableDrawingObject Implementation

        public void DrawSelection(System.Windows.Media.DrawingContext drawingContext)
        {
            drawingContext.DrawLine(DrawingToolsManager.Instance.SelectionDrawingPen, _startPoint, _endPoint);
        }

        /// <summary>
        /// Lists points from p1 toward p, stepping one whole unit along the longer axis and moving
        /// the other axis by the gradient. p1 is added first and again as the first loop point, and
        /// the loop stops before reaching p, so p itself is not listed. For (0,0) to (2,4) the axes
        /// swap and grad is 0.5, giving (0,0), (0,0), (0.5,1), (1,2), (1.5,3).
        /// </summary>
        private List<Point> efla(Point p1, Point p)
        {
            List<Point> pts = new List<Point>();
            pts.Add(p1);

            int x0 = (int)p1.X;
            int y0 = (int)p1.Y;
            int x1 = (int)p.X;
            int y1 = (int)p.Y;

            int dx = (x1 - x0);
            int dy = (y1 - y0);

            double grad;

            bool swapped;

            /* Step along the longer axis */

            if (Math.Abs(dy) > Math.Abs(dx))
            {
                int tmp = dx;
                dx = dy;
                dy = tmp;

                swapped = true;
            }
            else
            {
                swapped = false;
            }

            int xsgn = dx < 0 ? -1 : 1;

            // After the swap dx holds the larger difference, so dx is zero only when both
            // differences are zero; the loop then does nothing and only p1 is returned.
            grad = dx == 0 ? dy : ((double)dy / (double)dx);

            if (swapped)
            {
                for (int k = 0; k != dx; k += xsgn)
                {
                    pts.Add(new Point(x0 + k * grad, y0 + k));

                }
            }
            else
            {
                for (int k = 0; k != dx; k += xsgn)
                {
                    pts.Add(new Point(x0 + k, y0 + k * grad));

                }
            }

            return pts;
        }
        #endregion

        public bool UseRasterDrawing
        {
            get { return _useRasterDrawing; }
        }
    }
}
