using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Paint bucket: fills the region around a point with the selected brush's start colour.
    /// </summary>
    public class FloodFill
    {
        private readonly PainterCanvasEnvironment _pce;

        public FloodFill(PainterCanvasEnvironment pce)
        {
            _pce = pce;
        }

        /// <summary>
        /// The caller locks and unlocks target around this call.
        /// </summary>
        public unsafe void DoFloodFill(WriteableBitmap target, Point seed)
        {
            int width = target.PixelWidth;
            byte* pixels = (byte*)target.BackBuffer;
            bool[] region = Scan(pixels, target.BackBufferStride, width, target.PixelHeight, seed, _pce.ToleranceColour, out Int32Rect bounds);
            if (region == null)
                return;

            Color col = _pce.SelectedBrush.SelectedStartColor;
            for (int y = bounds.Y; y < bounds.Y + bounds.Height; y++)
            {
                for (int x = bounds.X; x < bounds.X + bounds.Width; x++)
                {
                    if (region[y * width + x])
                    {
                        byte* p = pixels + y * target.BackBufferStride + x * 4;
                        // The layer copy is premultiplied (Pbgra32).
                        p[0] = (byte)(col.B * col.A / 255);
                        p[1] = (byte)(col.G * col.A / 255);
                        p[2] = (byte)(col.R * col.A / 255);
                        p[3] = col.A;
                    }
                }
            }
            target.AddDirtyRect(bounds);
        }

        /// <summary>
        /// Scanline flood over 4-byte BGRA pixels. A pixel joins when each of its R, G and B lies
        /// within the tolerance's R, G and B of the seed pixel; alpha is not compared. Returns one
        /// flag per pixel (index y * width + x) and the region's bounds, or null when the seed lies
        /// outside the image.
        /// </summary>
        internal static unsafe bool[] Scan(byte* pixels, int stride, int width, int height, Point seed, System.Drawing.Color tolerance, out Int32Rect bounds)
        {
            bounds = Int32Rect.Empty;
            int sx = (int)seed.X, sy = (int)seed.Y;
            if (sx < 0 || sy < 0 || sx >= width || sy >= height)
                return null;

            byte* s = pixels + sy * stride + sx * 4;
            bool[] region = new bool[width * height];
            Stack<int> todo = new Stack<int>();
            todo.Push(sy * width + sx);
            int minX = sx, maxX = sx, minY = sy, maxY = sy;
            while (todo.Count > 0)
            {
                int i = todo.Pop();
                if (region[i])
                    continue;
                int y = i / width, l = i % width, r = l, rowStart = y * width;
                byte* row = pixels + y * stride;
                while (l > 0 && !region[rowStart + l - 1] && Near(row + (l - 1) * 4, s, tolerance))
                    l--;
                while (r < width - 1 && !region[rowStart + r + 1] && Near(row + (r + 1) * 4, s, tolerance))
                    r++;
                for (int x = l; x <= r; x++)
                    region[rowStart + x] = true;

                if (y > 0)
                    Queue(todo, region, row - stride, rowStart - width, l, r, s, tolerance);
                if (y < height - 1)
                    Queue(todo, region, row + stride, rowStart + width, l, r, s, tolerance);
                minX = Math.Min(minX, l);
                maxX = Math.Max(maxX, r);
                minY = Math.Min(minY, y);
                maxY = Math.Max(maxY, y);
            }
            bounds = new Int32Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
            return region;
        }

        /// <summary>
        /// Pushes the first pixel of every matching run in columns l..r of a neighbouring row.
        /// </summary>
        private static unsafe void Queue(Stack<int> todo, bool[] region, byte* row, int rowStart, int l, int r, byte* s, System.Drawing.Color tolerance)
        {
            bool inRun = false;
            for (int x = l; x <= r; x++)
            {
                bool match = !region[rowStart + x] && Near(row + x * 4, s, tolerance);
                if (match && !inRun)
                    todo.Push(rowStart + x);
                inRun = match;
            }
        }

        private static unsafe bool Near(byte* p, byte* s, System.Drawing.Color tolerance)
        {
            return Math.Abs(p[0] - s[0]) <= tolerance.B && Math.Abs(p[1] - s[1]) <= tolerance.G && Math.Abs(p[2] - s[2]) <= tolerance.R;
        }
    }
}
