/*
 * Paints a filter onto the image with a brush. The constructor takes a writable copy of the
 * canvas's top frame and shows it as the canvas's only child. Each MouseMove copies pixels of the
 * filtered bitmap into that copy along the stroke, inside Lock and Unlock, marking the changed
 * area dirty. MouseUp removes the preview, freezes the copy and passes it to SetNewImage. The
 * three calls are used in that order, and the pen holds the copy until MouseUp.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;
using YAPP.ObjectParams;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Brush that paints the already filtered image into a writable copy of the layer's top frame
    /// along the stroke. The copy is shown as an Image while the button is held and handed to the
    /// canvas on MouseUp. Both bitmaps are 4 bytes per pixel.
    /// </summary>
    public unsafe class FilterPen : IDrawingObject, IDisposable
    {
        private static readonly Random _random = new Random();
        private WriteableBitmap _filtered, _target;
        private PainterCanvas _painterCanvas;
        /// <summary>
        /// Null until the first move, so the first MouseMove paints a single dab at the pointer.
        /// </summary>
        private Point? _last;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public FilterPen(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce, WriteableBitmap filteredImage)
        {
            PainterCanvasEnvironment = pce;
            _filtered = filteredImage;
            // The selection overlay must not be painted into the copy.
            painterCanvas.RemoveNonDrawingTools();
            _target = painterCanvas.GetTopCopy();
            _painterCanvas = painterCanvas;

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = _target;
            image.Width = _target.PixelWidth;
            image.Height = _target.PixelHeight;
            _painterCanvas.ClearDrawingObjects();
            _painterCanvas.Children.Add(image);
        }

        internal void MouseUp()
        {
            _painterCanvas.Children.Clear();
            _painterCanvas.ClearDrawingObjects();
            _target.Freeze();
            _painterCanvas.SetNewImage(_target);
        }

        /// <summary>
        /// Paints dabs from the previous point to this one, spaced half a brush apart. The width is
        /// scaled by stylus pressure; the pen copies a round or square dab, the spray copies
        /// SelectedDrawingIntensity random pixels of the dab's square.
        /// </summary>
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            float pressure = 1;
            if (e.StylusDevice != null)
                pressure = e.StylusDevice.GetStylusPoints(painterCanvas)[0].PressureFactor;
            DrawingPenParams pen = PainterCanvasEnvironment.SelectedDrawingObject;
            // Integer division halves the scaled width: width 10 at pressure 0.5 gives (int)5.0 /
            // 2 = 2. A width below 2 gives radius 0, a one-pixel dab.
            int r = (int)(pen.SelectedDrawingWidth * pressure) / 2;
            Point p = e.GetPosition(painterCanvas);
            Point from = _last ?? p;
            _last = p;
            // Only the overlap of the two bitmaps is painted, so neither buffer is read or written
            // past its size.
            int w = Math.Min(_target.PixelWidth, _filtered.PixelWidth), h = Math.Min(_target.PixelHeight, _filtered.PixelHeight);
            Vector v = p - from;
            // Dabs are about r pixels apart: a 20-pixel move with r = 4 gives 5 steps. With r = 0
            // the divisor is 1, so there is one dab per pixel of distance.
            int steps = Math.Max(1, (int)(v.Length / Math.Max(1, r)));

            // BackBuffer may only be written between Lock and Unlock, and the dirty rect is added
            // before Unlock.
            _target.Lock();
            for (int i = 1; i <= steps; i++)
            {
                Point q = from + v * i / steps;
                int cx = (int)q.X, cy = (int)q.Y;
                if (pen.IsPen)
                {
                    // A square dab fills the whole clipped square. A round one keeps only pixels
                    // within r of the centre.
                    for (int y = Math.Max(0, cy - r); y <= Math.Min(h - 1, cy + r); y++)
                        for (int x = Math.Max(0, cx - r); x <= Math.Min(w - 1, cx + r); x++)
                            if (pen.SelectedDrawingShape != DrawingPenParams.ROUND || (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r)
                                CopyPixel(x, y);
                }
                else
                {
                    for (int n = 0; n < pen.SelectedDrawingIntensity; n++)
                    {
                        // Next's upper bound is exclusive, so offsets fall in [-r, r].
                        int x = cx + _random.Next(-r, r + 1), y = cy + _random.Next(-r, r + 1);
                        if (x >= 0 && y >= 0 && x < w && y < h)
                            CopyPixel(x, y);
                    }
                }
            }

            // The dirty rect is the segment's bounding box widened by r and clipped. For example,
            // from (10,10) to (30,12) with r = 2 gives left 8, top 8, right 33 and bottom 15, a 25
            // by 7 rect.
            int left = Math.Max(0, (int)Math.Min(from.X, p.X) - r), top = Math.Max(0, (int)Math.Min(from.Y, p.Y) - r);
            int right = Math.Min(w, (int)Math.Max(from.X, p.X) + r + 1), bottom = Math.Min(h, (int)Math.Max(from.Y, p.Y) + r + 1);
            // The rect is empty when the whole stroke lies outside the bitmap.
            if (right > left && bottom > top)
                _target.AddDirtyRect(new Int32Rect(left, top, right - left, bottom - top));
            _target.Unlock();
        }

        /// <summary>
        /// Copies the 4 bytes as one uint, using each bitmap's own stride. Callers keep x and y
        /// inside w and h.
        /// </summary>
        private void CopyPixel(int x, int y)
        {
            *(uint*)((byte*)_target.BackBuffer + y * _target.BackBufferStride + x * 4) =
                *(uint*)((byte*)_filtered.BackBuffer + y * _filtered.BackBufferStride + x * 4);
        }

        public void Draw(DrawingContext drawingContext)
        {
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        public TranslateTransform Translate
        {
            set { }
        }

        /// <summary>
        /// The pen keeps no undo state: State is null, and HasStateChanged is always false.
        /// </summary>
        public object State
        {
            get { return null; }
            set { }
        }

        public bool HasStateChanged(object p)
        {
            return false;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// Only drops references. It does not unlock the bitmap or touch the canvas.
        /// </summary>
        public void Dispose()
        {
            _filtered = null;
            _target = null;
            _painterCanvas = null;
        }
    }
}
