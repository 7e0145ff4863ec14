/*
 * Builds a magic-wand selection by flood-scanning the current layer once, at construction, and
 * baking the result into three frozen canvas-sized Bgra32 masks: the region, its complement and
 * the region's border pixels. FlipSelection only toggles which mask and which bounds SelectionMask
 * and SelBounds return, so nothing is rescanned. Draw paints the interior brush through the
 * current mask and the selection pen's brush through the border mask. The mouse, translate and
 * state members do nothing.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;
using YAPP.SelectionObjects;
using YAPP.UndoRedo;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Magic wand: selects the region around a point that FloodFill would fill on the layer's top
    /// frame. The masks are canvas-sized bitmaps, white where selected and transparent elsewhere.
    /// </summary>
    public class FloodOutline : ISelectionObject
    {
        /// <summary>
        /// In Bgra32 this sets every channel to 255, opaque white; entries left at 0 stay fully
        /// transparent.
        /// </summary>
        private const uint WHITE = 0xFFFFFFFF;
        private readonly BitmapSource _mask, _maskFlipped, _edge;
        private readonly Rect _bounds, _canvas;
        private bool _flipped;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public unsafe FloodOutline(PainterCanvas painterCanvas, Point seed, PainterCanvasEnvironment pce)
        {
            PainterCanvasEnvironment = pce;
            WriteableBitmap top = FineUndoRedoManager.GetTopFrameWriteable(painterCanvas);
            int w = top.PixelWidth, h = top.PixelHeight;
            top.Lock();
            // The frame is locked only while Scan reads its back buffer; Scan returns null when
            // the seed lies off the canvas.
            bool[] region = FloodFill.Scan((byte*)top.BackBuffer, top.BackBufferStride, w, h, seed, pce.ToleranceColour, out Int32Rect b);
            top.Unlock();

            // edge marks selected pixels that touch an unselected pixel or the canvas border.
            uint[] mask = new uint[w * h], flipped = new uint[w * h], edge = new uint[w * h];
            for (int i = 0; i < w * h; i++)
            {
                int x = i % w, y = i / w;
                // With no region nothing is selected, so the whole canvas goes into the flipped
                // mask.
                if (region == null || !region[i])
                    flipped[i] = WHITE;
                else
                {
                    mask[i] = WHITE;
                    // The border tests come first and short-circuit, keeping neighbour indices
                    // inside the array: with w = 5, pixel x = 0, y = 2 (i = 10) is an edge by x ==
                    // 0 before region[9], the last pixel of the row above, is read.
                    if (x == 0 || y == 0 || x == w - 1 || y == h - 1 || !region[i - 1] || !region[i + 1] || !region[i - w] || !region[i + w])
                        edge[i] = WHITE;
                }
            }
            _mask = CreateMask(mask, top);
            _maskFlipped = CreateMask(flipped, top);
            _edge = CreateMask(edge, top);
            _bounds = region == null ? new Rect() : new Rect(b.X, b.Y, b.Width, b.Height);
            _canvas = new Rect(0, 0, w, h);
        }

        private static BitmapSource CreateMask(uint[] pixels, BitmapSource like)
        {
            // Stride is width * 4 because each uint is one Bgra32 pixel.
            BitmapSource bs = BitmapSource.Create(like.PixelWidth, like.PixelHeight, like.DpiX, like.DpiY, PixelFormats.Bgra32, null, pixels, like.PixelWidth * 4);
            bs.Freeze();
            return bs;
        }

        public Rect SelBounds
        {
            // A flipped selection covers everything outside the region, so only the whole canvas
            // bounds it.
            get { return _flipped ? _canvas : _bounds; }
        }

        public Brush SelectionMask
        {
            get { return new ImageBrush(_flipped ? _maskFlipped : _mask); }
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        /// <summary>
        /// The interior brush through the mask, then the region's border in the selection pen's
        /// brush.
        /// </summary>
        public void Draw(DrawingContext drawingContext)
        {
            drawingContext.PushOpacityMask(SelectionMask);
            drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, null, _canvas);
            drawingContext.Pop();
            drawingContext.PushOpacityMask(new ImageBrush(_edge));
            drawingContext.DrawRectangle(DrawingToolsManager.Instance.SelectionDrawingPen.Brush, null, _canvas);
            drawingContext.Pop();
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            // The test uses the bounding rectangle, not the mask, so a point inside the bounds but
            // outside the region still counts as Inner.
            return SelBounds.Contains(point) ? DrawingVisualAdapter.eHitTest.Inner : DrawingVisualAdapter.eHitTest.None;
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public TranslateTransform Translate
        {
            set { }
        }

        public object State
        {
            get { return null; }
            set { }
        }

        public bool HasStateChanged(object p)
        {
            return true;
        }
    }
}
