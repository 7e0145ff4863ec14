/*
 * Draws one freehand stroke, as pen or spray, straight into a writable copy of a canvas's top
 * image. The constructor copies the image and shows the copy as the canvas's visible child, so
 * each pixel write appears at once. MouseMove extends the stroke's point list along a line from
 * the last stored point and paints only the points just added. MouseUp freezes the copy and hands
 * it back as the canvas's new image. Colour, width, shape, intensity and pen or spray mode are
 * read from the environment on every move, so changes mid-stroke affect only later points.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Maths;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Pixels are written through the bitmap's back buffer as four bytes per pixel in blue, green,
    /// red, alpha order, so every write here assumes the copied image has that 32-bit layout.
    /// </summary>
    public class DrawPen : IDrawingObject
    {
        /// <summary>
        /// Stroke path in drawing order, in canvas coordinates; it grows only through EFLA and is
        /// replaced only through the State setter.
        /// </summary>
        private readonly List<Point> _points = new List<Point>();
        private BitmapFrame _startImage;
        /// <summary>
        /// The copy that every pen and spray write goes into; it stays mutable until MouseUp
        /// freezes it.
        /// </summary>
        private WriteableBitmap _target;
        private Point _startPoint;
        private PainterCanvas _painterCanvas;

        /// <summary>
        /// Source of colour, width, shape, intensity and the pen flag; the constructor sets it
        /// before any MouseMove reads it.
        /// </summary>
        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment
        {
            get;
            set;
        }

        /// <summary>
        /// The start position is recorded here, but the stroke's first point is added only by the
        /// first MouseMove, when EFLA finds the list empty.
        /// </summary>
        public DrawPen(PainterCanvas painterCanvas, MouseButtonEventArgs e, YAPP.Framework.PainterCanvasEnvironment pce)
        {
            this.PainterCanvasEnvironment = pce;
            _startImage = painterCanvas.TopFrame;
            _target = painterCanvas.GetTopCopy();
            _startPoint = e.GetPosition(painterCanvas);

            _painterCanvas = painterCanvas;

            // The Image is sized to the copy's pixel count, so one bitmap pixel spans one unit of
            // canvas space and positions from GetPosition can index the buffer directly.
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = _target;
            image.Width = _target.PixelWidth;
            image.Height = _target.PixelHeight;
            _painterCanvas.ClearDrawingObjects();
            _painterCanvas.Children.Add(image);
        }

        /// <summary>
        /// Ends the stroke: the copy is removed from view, frozen and passed to SetNewImage, after
        /// which it can no longer be locked, so no further MouseMove may reach this instance.
        /// </summary>
        internal void MouseUp()
        {
            _painterCanvas.Children.Clear();
            _painterCanvas.ClearDrawingObjects();
            _target.Freeze();
            _painterCanvas.SetNewImage(_target);
        }


        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // A mouse gives a factor of 1; a stylus gives the pressure of its first stylus point,
            // which scales every brush size below, e.g. width 10 at pressure 0.5 draws size 5.
            float pressureFactor = 1.0f;
            if (e.StylusDevice != null)
                pressureFactor = e.StylusDevice.GetStylusPoints(painterCanvas)[0].PressureFactor;

            Point p = e.GetPosition(painterCanvas);
            // The right button paints with the brush's start colour; any other button state uses
            // the drawing object's colour.
            Color col = e.RightButton == MouseButtonState.Pressed ? PainterCanvasEnvironment.SelectedBrush.SelectedStartColor : PainterCanvasEnvironment.SelectedDrawingObject.SelectedColor;
                // Remembering the count before EFLA lets the loop paint only the points EFLA
                // appends, so earlier parts of the stroke are not painted again.
                int firstNew = _points.Count;
                EFLA(p);

                for (int i = firstNew; i < _points.Count; i++)
                {
                    // The pen flag is read per point, so a mode change takes effect from the next
                    // point on.
                    if (PainterCanvasEnvironment.SelectedDrawingObject.IsPen)
                        DoPen(_points[i], col, pressureFactor);
                    else
                        DoSpray(_points[i], col, pressureFactor);
                }
        }

        /// <summary>
        /// Locks the copy around the shape call, so the back-buffer writes and the dirty rectangle
        /// inside DrawCircle and DrawSquare all happen while locked, as AddDirtyRect requires. A
        /// shape name other than "Round" or "Square" paints nothing.
        /// </summary>
        public void DoPen(Point p, Color col, float pF)
        {
            // The size truncates toward zero, so width 3 at pressure 0.3 gives 0 and neither shape
            // writes a pixel.
            int size = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth*pF);

            _target.Lock();
            int sw = size;
            int sh = size;
            if (p.X + sw> _target.PixelWidth)
            {
                sw = (int)(_target.PixelWidth - p.X);
            }

            if (p.Y + sh > _target.PixelHeight)
            {
                sh = (int)(_target.PixelHeight - p.Y);
            }

            if (PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingShape == "Round")
                DrawCircle(p, col, pF);
            else if (PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingShape == "Square")
                DrawSquare(p, col, pF);


            _target.Unlock();
        }

        /// <summary>
        /// Fills a disc of radius size around p. k is the horizontal offset and maxX the vertical
        /// half-span of that column, floor(sqrt(size² − k²)); for size 3 the column k = 0 covers
        /// rows l = −3 to 2, while k = −3 covers none. Both loops stop one short of their positive
        /// end.
        /// </summary>
        private void DrawCircle(Point p, Color col, float pF)
        {
            int size = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth * pF);
            int x = (int)p.X;
            int y = (int)p.Y;

            unsafe
            {
                byte* pBackBuffer = (byte*)_target.BackBuffer;

                // Byte offset of the centre pixel: stride bytes per row plus four bytes per pixel.
                int backBufferMidBase = _target.BackBufferStride * y + x * 4;

                int offsetLimit = _target.BackBufferStride * _target.PixelHeight + _target.PixelWidth*4;
                for (int k = -size; k < size; k++)
                {
                    int maxX = (int)Math.Sqrt(size * size - k * k);
                    for (int l = -maxX; l < maxX; l++)
                    {
                        int indx = backBufferMidBase + _target.BackBufferStride * l + k * 4;
                        // The byte-index tests keep writes inside the buffer, while the coordinate
                        // tests stop a column past the right edge from wrapping onto the next row.
                        if (indx >= 0 && indx <= offsetLimit - 4 &&
                            x + k < _target.PixelWidth &&
                            y + l < _target.PixelHeight &&
                            x + k >= 0 &&
                            y + l >= 0)
                        {
                            pBackBuffer[indx + 2] = col.R;
                            pBackBuffer[indx + 1] = col.G;
                            pBackBuffer[indx] = col.B;
                            pBackBuffer[indx + 3] = col.A;
                        }
                    }
                }
            }

            // Bounding box of the disc as left, top, right, bottom; InvalidateRect clips it to the
            // bitmap.
            int l0 = x-size;
            int t0 = y-size;
            int r0 = l0 + 2 * size;
            int b0 = t0 + 2 * size;
            InvalidateRect(l0, t0, r0, b0);
        }

        /// <summary>
        /// Marks the part of a left/top/right/bottom box that lies on the bitmap as dirty. A box
        /// wholly past one side is dropped; otherwise it is clamped, e.g. (−5, 10, 15, 30) on a
        /// 100×100 bitmap becomes x 0, y 10, width 15, height 20. The caller must hold the lock
        /// taken in DoPen.
        /// </summary>
        private void InvalidateRect(int l0, int t0, int r0, int b0)
        {
            if (l0 > _target.PixelWidth)
                return;
            if (t0 > _target.PixelHeight)
                return;
            if (r0 < 0)
                return;
            if (b0 < 0)
                return;
            if (l0 < 0)
                l0 = 0;
            if (t0 < 0)
                t0 = 0;
            if (r0 > _target.PixelWidth)
                r0 = _target.PixelWidth;
            if (b0 > _target.PixelHeight)
                b0 = _target.PixelHeight;
            // Right and bottom become width and height here.
            _target.AddDirtyRect(new Int32Rect(l0, t0, r0 - l0, b0 - t0));
        }

        /// <summary>
        /// Fills a size×size block whose top-left corner is p, unlike the disc, which surrounds p;
        /// for size 3 at (10, 10) it covers pixels 10 to 12 on both axes and dirties the rectangle
        /// (10, 10, 3, 3).
        /// </summary>
        private void DrawSquare(Point p, Color col, float pF)
        {
            int size = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth * pF);
            unsafe
            {
                byte* pBackBuffer = (byte*)_target.BackBuffer;

                int backBufferMidBase = _target.BackBufferStride * (int)p.Y + ((int)p.X) * 4;

                int offsetLimit = _target.BackBufferStride * _target.PixelHeight + _target.PixelWidth * 4;
                for (int k = 0; k < size; k++)
                {
                    for (int l = 0; l < size; l++)
                    {
                        int indx = backBufferMidBase + _target.BackBufferStride * (l) + k * 4;
                        // Same guards as the disc: the byte range keeps writes in the buffer and
                        // the coordinate tests prevent wrap-around at the right edge.
                        if (indx >= 0 && indx <= offsetLimit - 4 &&
                            !(p.X + k >= _target.PixelWidth) &&
                            !(p.Y + l >= _target.PixelHeight) &&
                            !(p.X + k < 0) &&
                            !(p.Y + l < 0))
                        {
                            pBackBuffer[indx + 2] = col.R;
                            pBackBuffer[indx + 1] = col.G;
                            pBackBuffer[indx] = col.B;
                            pBackBuffer[indx + 3] = col.A;
                        }
                    }
                }
            }

            int l0 = (int)p.X;
            int t0 = (int)p.Y;
            int r0 = l0 + size;
            int b0 = t0 + size;
            InvalidateRect(l0, t0, r0, b0);
        }

        /// <summary>
        /// Scatters SelectedDrawingIntensity single-pixel drops near p. Each drop takes two samples
        /// from a RandNormal built from 0.5 and size/100.0 and multiplies each by size to get its
        /// offset from p; a sample of 0.5 with size 20 lands 10 pixels right of or below p. Unlike
        /// DoPen, it takes the lock and marks the dirty area itself.
        /// </summary>
        public void DoSpray(Point p, Color col, float pF)
        {
            // Points off the bitmap are skipped before any lock is taken.
            if ((p.X > _target.PixelWidth) || (p.Y > _target.PixelHeight) || (p.X < 0) || (p.Y < 0))
                return;
            int size = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth*pF);

            _target.Lock();

            int sw = size;
            int sh = size;
            if (p.X + sw > _target.PixelWidth)
            {
                sw = (int)(_target.PixelWidth - p.X);
            }

            if (p.Y + sh > _target.PixelHeight)
            {
                sh = (int)(_target.PixelHeight - p.Y);
            }

            unsafe
            {
                // The pointer starts at p's pixel, so the drop offsets x and y index from there.
                byte* pBackBuffer = ((byte*)_target.BackBuffer) + _target.BackBufferStride * (int)p.Y + ((int)p.X) * 4;
                RandNormal r = new RandNormal(0.5, size/100.0);
                for (int a = 0; a < PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingIntensity; a++)
                {
                    double d1 = r.Next();
                    double d2 = r.Next();

                    int x = (int)(d1 * size);
                    int y = (int)(d2 * size);

                    // Negative samples give negative offsets, so all four sides of the bitmap are
                    // checked before writing.
                    if ((x + (int)p.X >= 0) && (y + (int)p.Y >= 0) && (x + (int)p.X < _target.PixelWidth) && (y + p.Y < _target.PixelHeight))
                    {
                        pBackBuffer[_target.BackBufferStride * y + x * 4 + 2] = col.R;
                        pBackBuffer[_target.BackBufferStride * y + x * 4 + 1] = col.G;
                        pBackBuffer[_target.BackBufferStride * y + x * 4] = col.B;
                        pBackBuffer[_target.BackBufferStride * y + x * 4 + 3] = col.A;
                    }
                }
            }

            // The whole bitmap is marked dirty, since drop positions are not tracked.
            _target.AddDirtyRect(new Int32Rect(0, 0, _target.PixelWidth, _target.PixelHeight));
            _target.Unlock();
        }

        /// <summary>
        /// The stroke is visible through the Image child added in the constructor, so nothing is
        /// rendered into the drawing context.
        /// </summary>
        public void Draw(DrawingContext drawingContext)
        {
            //ab hier wird nix mehr gemalt !!
        }

        /// <summary>
        /// Setup happens in the constructor, which already receives the mouse-down event.
        /// </summary>
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The stroke never reports a hit.
        /// </summary>
        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        /// <summary>
        /// Offsets are ignored.
        /// </summary>
        public TranslateTransform Translate
        {
            set
            {
            }
        }

        /// <summary>
        /// The getter returns a copy, so callers cannot change the stroke path; the setter expects
        /// a List&lt;Point&gt; and replaces the path only when HasStateChanged finds a difference.
        /// </summary>
        public object State
        {
            get
            {
                return _points.ToList();
            }
            set
            {
                if (HasStateChanged(value))
                {
                    List<Point> points = value as List<Point>;
                    _points.Clear();
                    _points.AddRange(points);
                }
            }
        }

        /// <summary>
        /// Reports whether either list holds a coordinate the other lacks; order and repeats are
        /// ignored, so [(1,1),(2,2)] against [(2,2),(1,1),(1,1)] counts as unchanged. p must be a
        /// List&lt;Point&gt;, since a null list makes the query throw.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            List<Point>
                points = p as List<Point>;

            var q = (from x in points
                     where !(from x1 in _points
                             where x1.X == x.X &&
                             x1.Y == x.Y
                             select x1).Any()
                     select x).Union(from x in _points
                                     where !(from x1 in points
                                             where x1.X == x.X &&
                                             x1.Y == x.Y
                                             select x1).Any()
                                     select x);
            return q.Count() > 0;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// Appends points along the straight line from the last stored point towards p, one per
        /// unit step of the longer axis, after truncating both ends to whole pixels. Example: from
        /// (0,0) to (4,2), dx = 4, dy = 2, m = 0.5, giving (0,0), (1,0.5), (2,1), (3,1.5). The
        /// start point is repeated and p itself is not added, so the next call begins at (3,1.5).
        /// </summary>
        private void EFLA(Point p)
        {
            if (_points.Count == 0)
            {
                _points.Add(p);
                return;
            }
            Point prev = _points[_points.Count - 1];
            int x0 = (int)prev.X;
            int y0 = (int)prev.Y;

            int x1 = (int)p.X;
            int y1 = (int)p.Y;

            int dy = y1 - y0;
            int dx = x1 - x0;

            bool steep;

            // Steep lines swap the deltas so the loop always runs over the longer axis, with m
            // then the x change per y step; (0,0) to (1,3) gives (0,0), (0.33,1), (0.67,2).
            if (Math.Abs(dy) > Math.Abs(dx))
            {
                int tmp = dy;
                dy = dx;
                dx = tmp;
                steep = true;
            }
            else
            {
                steep = false;
            }

            // stepx follows the sign of the longer delta, so i counts towards dx and stops exactly
            // there; the loop runs zero times only when both deltas are 0.
            int stepx = dx < 0 ? -1 : 1;
            double m = dx == 0 ? dy : (double)dy / (double)dx;
            if (steep)
            {
                for (int i = 0; i != dx; i += stepx)
                {
                    _points.Add(new Point(x0 + i * m, y0 + i));
                }
            }
            else
            {
                for (int i = 0; i != dx; i += stepx)
                {
                    _points.Add(new Point(x0 + i, y0 + i * m));
                }
            }
        }
    }
}
