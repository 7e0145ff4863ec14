/*
 * Checks the CoreFilters image filters against pixel values worked out by hand: red-eye inside and
 * outside its rectangle, pencil sketch on a half-black square, each blend-mode function on single
 * channel values, and BlendFilter on whole bitmaps, including ones of different sizes. Every
 * bitmap starts as one solid color, so a single sampled pixel stands for its whole region.
 */
using System.Drawing;
using System.Drawing.Imaging;
using CoreFilters;
using Xunit;
using YAPPAddinCore;

namespace YAPP.Tests
{
    public class CoreFiltersTests
    {
        /// <summary>
        /// Fills a 32-bit ARGB bitmap pixel by pixel; the caller owns it and must dispose it.
        /// </summary>
        private static Bitmap Filled(int w, int h, Color c)
        {
            var b = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    b.SetPixel(x, y, c);
            return b;
        }

        [Fact]
        public void RedEyeLowersRedOnlyInsideTheRectangle()
        {
            using (var b = Filled(8, 8, Color.FromArgb(255, 200, 100, 40)))
            {
                // The rectangle starts at (2,2) and is 4 wide and high, so it covers x and y from
                // 2 to 5: (3,3) is inside, (1,3) is just left of it and (6,6) is just past its far
                // corner. Inside, red 200 is expected to fall to 70, the mean of green 100 and
                // blue 40, and green, blue and alpha are expected to stay as they were.
                new RedEyeFilter(1.7).ApplyInPlace(b, new Rectangle(2, 2, 4, 4));

                Assert.Equal(Color.FromArgb(255, 70, 100, 40).ToArgb(), b.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.FromArgb(255, 200, 100, 40).ToArgb(), b.GetPixel(1, 3).ToArgb());
                Assert.Equal(Color.FromArgb(255, 200, 100, 40).ToArgb(), b.GetPixel(6, 6).ToArgb());
            }
        }

        [Fact]
        public void PencilSketchWhitensFlatAreasAndKeepsEdgesDark()
        {
            using (var b = Filled(32, 32, Color.White))
            {
                using (var g = Graphics.FromImage(b))
                {
                    // Columns 0 to 15 turn black and 16 to 31 stay white, so the only edge is
                    // between x = 15 and x = 16.
                    g.FillRectangle(Brushes.Black, 0, 0, 16, 32);
                }
                using (var sketch = new PencilSketchFilter(5, 1.4, -71, -5.0, "ColorDodge").Apply(b))
                {
                    // (3,16) and (28,16) lie well inside the flat halves and must come out white;
                    // (15,16) is the last black column at the edge and must stay below mid-gray.
                    Assert.Equal(255, sketch.GetPixel(3, 16).R);
                    Assert.Equal(255, sketch.GetPixel(28, 16).R);
                    Assert.True(sketch.GetPixel(15, 16).R < 128);
                }
            }
        }

        /// <summary>
        /// The rows fit the usual formulas with a as the base and b as the blend value: Normal
        /// returns b; ColorDodge is a*255/(255-b), so 100*255/100 = 255 and 100*255/200 = 127.5,
        /// truncated to 127, and b = 255 gives 255 even when a = 0; Multiply gives 255*128/255 =
        /// 128; Screen with 0 leaves 128; Difference gives |50-200| = 150.
        /// </summary>
        [Theory]
        [InlineData("Normal", 10, 200, 200)]
        [InlineData("ColorDodge", 100, 155, 255)]
        [InlineData("ColorDodge", 100, 55, 127)]
        [InlineData("ColorDodge", 0, 255, 255)]
        [InlineData("Multiply", 255, 128, 128)]
        [InlineData("Screen", 0, 128, 128)]
        [InlineData("Difference", 50, 200, 150)]
        public void BlendModesGiveKnownChannelValues(string mode, int a, int b, int expected)
        {
            // Looks up the public static BlendMode field with that name, so a renamed field or one
            // with another delegate type fails here.
            var func = (System.Func<int, int, int>)typeof(BlendMode).GetField(mode).GetValue(null);
            Assert.Equal(expected, func(a, b));
        }

        [Fact]
        public void BlendFilterBlendsChannelsAndKeepsTargetAlpha()
        {
            using (var overlay = Filled(4, 4, Color.FromArgb(255, 155, 55, 0)))
            using (var dodge = Filled(4, 4, Color.FromArgb(200, 100, 100, 100)))
            using (var normal = Filled(4, 4, Color.FromArgb(200, 100, 100, 100)))
            {
                // The target's channel goes in as the first argument and the overlay's as the
                // second. Red (100,155) gives 255, green (100,55) gives 127 and blue (100,0) stays
                // 100, while alpha stays at the target's 200 instead of taking the overlay's 255.
                new BlendFilter(BlendMode.ColorDodge, overlay).ApplyInPlace(dodge);
                new BlendFilter(BlendMode.Normal, overlay).ApplyInPlace(normal);

                Assert.Equal(Color.FromArgb(200, 255, 127, 100).ToArgb(), dodge.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.FromArgb(200, 155, 55, 0).ToArgb(), normal.GetPixel(2, 2).ToArgb());
            }
        }

        [Fact]
        public void BlendFilterBlendsOnlyTheOverlappingArea()
        {
            using (var small = Filled(3, 3, Color.Black))
            using (var big = Filled(6, 6, Color.Gray))
            using (var target = Filled(6, 6, Color.White))
            {
                // A 3x3 black overlay on a 6x6 white target may change only x and y from 0 to 2,
                // so (2,2) turns black and (3,3) and (0,5) stay white. The reverse case, a 6x6
                // overlay on a 3x3 bitmap, must not throw, and it turns the whole small bitmap
                // gray.
                new BlendFilter(BlendMode.Normal, small).ApplyInPlace(target);
                new BlendFilter(BlendMode.Normal, big).ApplyInPlace(small);

                Assert.Equal(Color.Black.ToArgb(), target.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.White.ToArgb(), target.GetPixel(3, 3).ToArgb());
                Assert.Equal(Color.White.ToArgb(), target.GetPixel(0, 5).ToArgb());
                Assert.Equal(Color.Gray.ToArgb(), small.GetPixel(2, 2).ToArgb());
            }
        }
    }
}
