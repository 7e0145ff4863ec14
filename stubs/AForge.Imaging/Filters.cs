// Stand-in for AForge.NET: imaging filters; all work on 32bpp BGRA in place and keep alpha.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using AForge.Imaging.Textures;

namespace AForge.Imaging.Filters
{
	internal unsafe struct Img
	{
		public byte* P; public int S, W, H;
		public byte* At(int x, int y) => P + (long)y * S + x * 4;
	}

	// Copy of rows y0..y1 (full width) of the source, read with clamped coordinates.
	internal sealed unsafe class Src
	{
		public byte[] B; public int Y0, Y1, W;
		public Src(Img d, int y0, int y1)
		{
			Y0 = Math.Max(0, y0); Y1 = Math.Min(d.H, y1); W = d.W;
			B = new byte[(Y1 - Y0) * W * 4];
			for (int y = Y0; y < Y1; y++) Marshal.Copy((IntPtr)d.At(0, y), B, (y - Y0) * W * 4, W * 4);
		}
		public int I(int x, int y) => (((y < Y0 ? Y0 : y >= Y1 ? Y1 - 1 : y) - Y0) * W + (x < 0 ? 0 : x >= W ? W - 1 : x)) * 4;
		public int G(int x, int y) { int i = I(x, y); return (B[i + 2] * 77 + B[i + 1] * 150 + B[i] * 29) >> 8; }
		public void CopyTo(byte* q, int x, int y) { int i = I(x, y); q[0] = B[i]; q[1] = B[i + 1]; q[2] = B[i + 2]; q[3] = B[i + 3]; }
	}

	/// <summary>
	/// Implements no IFilterInformation, so no FormatTranslations are offered, unlike AForge's
	/// BaseFilter.
	/// </summary>
	public abstract unsafe class BaseFilter : IFilter, IInPlaceFilter, IInPlacePartialFilter
	{
		internal BaseFilter() { }
		internal abstract void Process(Img d, Rectangle r);

		internal static byte C(double v) => v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)(v + 0.5);
		internal static int Luma(byte* q) => (q[2] * 77 + q[1] * 150 + q[0] * 29) >> 8;

		internal static void ToHsl(byte* q, out double h, out double s, out double l)
		{
			double r = q[2] / 255.0, g = q[1] / 255.0, b = q[0] / 255.0;
			double mx = Math.Max(r, Math.Max(g, b)), mn = Math.Min(r, Math.Min(g, b)), d = mx - mn;
			l = (mx + mn) / 2; h = s = 0;
			if (d == 0) return;
			s = l > 0.5 ? d / (2 - mx - mn) : d / (mx + mn);
			h = 60 * (mx == r ? (g - b) / d + (g < b ? 6 : 0) : mx == g ? (b - r) / d + 2 : (r - g) / d + 4);
		}

		internal static void FromHsl(byte* q, double h, double s, double l)
		{
			double b = l < 0.5 ? l * (1 + s) : l + s - l * s, a = 2 * l - b;
			h /= 360;
			q[2] = C(255 * Hue(a, b, h + 1 / 3.0)); q[1] = C(255 * Hue(a, b, h)); q[0] = C(255 * Hue(a, b, h - 1 / 3.0));
		}

		static double Hue(double p, double q, double t)
		{
			t -= Math.Floor(t);
			return t < 1 / 6.0 ? p + (q - p) * 6 * t : t < 0.5 ? q : t < 2 / 3.0 ? p + (q - p) * (2 / 3.0 - t) * 6 : p;
		}

		public Bitmap Apply(Bitmap image)
		{
			var d = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try { return Apply(d); } finally { image.UnlockBits(d); }
		}

		public Bitmap Apply(BitmapData imageData)
		{
			// Always returns a 32bpp ARGB bitmap, whatever the source format; AForge filters take
			// the output format from their FormatTranslations and throw
			// UnsupportedImageFormatException on formats they do not support.
			var b = new Bitmap(imageData.Width, imageData.Height, PixelFormat.Format32bppArgb);
			var d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try { Apply(new UnmanagedImage(imageData), new UnmanagedImage(d)); } finally { b.UnlockBits(d); }
			return b;
		}

		public UnmanagedImage Apply(UnmanagedImage image)
		{
			var u = new UnmanagedImage(image.Width, image.Height);
			Apply(image, u);
			return u;
		}

		public void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage)
		{
			UnmanagedImage s = sourceImage, d = destinationImage;
			if (s.Width != d.Width || s.Height != d.Height || d.Bpp != 4) throw new ArgumentException("Destination must be 32bpp and of the source size");
			for (int y = 0; y < s.Height; y++)
			{
				if (s.Bpp == 4) Buffer.MemoryCopy((byte*)s.ImageData + (long)y * s.Stride, (byte*)d.ImageData + (long)y * d.Stride, s.Width * 4, s.Width * 4);
				else for (int x = 0; x < s.Width; x++) d.SetPixel(x, y, s.GetPixel(x, y));
			}
			ApplyInPlace(d);
		}

		public void ApplyInPlace(Bitmap image) => ApplyInPlace(image, new Rectangle(0, 0, image.Width, image.Height));

		public void ApplyInPlace(Bitmap image, Rectangle rect)
		{
			var d = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try { ApplyInPlace(d, rect); } finally { image.UnlockBits(d); }
		}

		public void ApplyInPlace(BitmapData imageData) => ApplyInPlace(new UnmanagedImage(imageData));
		public void ApplyInPlace(BitmapData imageData, Rectangle rect) => ApplyInPlace(new UnmanagedImage(imageData), rect);
		public void ApplyInPlace(UnmanagedImage image) => ApplyInPlace(image, new Rectangle(0, 0, image.Width, image.Height));

		public void ApplyInPlace(UnmanagedImage image, Rectangle rect)
		{
			// Only 32bpp images are accepted for in-place work here, while AForge's in-place
			// filters also take 24bpp images, and several take 8bpp grayscale ones.
			if (image.Bpp != 4) throw new ArgumentException("Only 32bpp images are supported");
			rect.Intersect(new Rectangle(0, 0, image.Width, image.Height));
			if (rect.Width > 0 && rect.Height > 0)
				Process(new Img { P = (byte*)image.ImageData, S = image.Stride, W = image.Width, H = image.Height }, rect);
		}
	}

	public abstract unsafe class PointFilter : BaseFilter
	{
		internal PointFilter() { }
		internal abstract void Px(byte* q, int x, int y);
		internal override void Process(Img d, Rectangle r)
		{
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* q = d.At(r.Left, y);
				for (int x = r.Left; x < r.Right; x++, q += 4) Px(q, x, y);
			}
		}
	}

	// Per-channel lookup table; Map gets channel 0=B, 1=G, 2=R.
	public abstract unsafe class LutFilter : BaseFilter
	{
		internal LutFilter() { }
		internal abstract double Map(int c, int v);
		internal override void Process(Img d, Rectangle r)
		{
			var t = new byte[768];
			for (int i = 0; i < 768; i++) t[i] = C(Map(i >> 8, i & 255));
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* q = d.At(r.Left, y);
				for (int x = r.Left; x < r.Right; x++, q += 4) { q[0] = t[q[0]]; q[1] = t[256 + q[1]]; q[2] = t[512 + q[2]]; }
			}
		}
	}

	// Neighbourhood filters: read from a copy of the rows (plus Pad), write into the image.
	public abstract class AreaFilter : BaseFilter
	{
		internal AreaFilter() { }
		internal virtual int Pad => 0;
		internal abstract void Run(Img d, Src s, Rectangle r);
		internal override void Process(Img d, Rectangle r) { int p = Math.Abs(Pad); Run(d, new Src(d, r.Top - p, r.Bottom + p), r); }
	}

	public abstract unsafe class KernelFilter : AreaFilter
	{
		internal double[,] K;
		internal KernelFilter() { }
		internal override int Pad => K.GetLength(0) / 2;
		internal override void Run(Img d, Src s, Rectangle r)
		{
			int n = K.GetLength(0), m = K.GetLength(1);
			double sum = 0;
			foreach (var k in K) sum += k;
			if (sum == 0) sum = 1;
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* q = d.At(r.Left, y);
				for (int x = r.Left; x < r.Right; x++, q += 4)
				{
					double b = 0, g = 0, rr = 0;
					for (int i = 0; i < n; i++)
						for (int j = 0; j < m; j++)
						{
							double k = K[i, j];
							if (k == 0) continue;
							int o = s.I(x + j - m / 2, y + i - n / 2);
							b += k * s.B[o]; g += k * s.B[o + 1]; rr += k * s.B[o + 2];
						}
					q[0] = C(b / sum); q[1] = C(g / sum); q[2] = C(rr / sum);
				}
			}
		}
	}

	public abstract unsafe class EdgeFilter : AreaFilter
	{
		internal EdgeFilter() { }
		internal override int Pad => 1;
		internal abstract int E(Src s, int x, int y);
		internal override void Run(Img d, Src s, Rectangle r)
		{
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* q = d.At(r.Left, y);
				for (int x = r.Left; x < r.Right; x++, q += 4) q[0] = q[1] = q[2] = (byte)Math.Min(255, E(s, x, y));
			}
		}
	}

	public sealed unsafe class Grayscale : PointFilter
	{
		public static class CommonAlgorithms
		{
			public static readonly Grayscale BT709 = new Grayscale(0.2125, 0.7154, 0.0721);
			public static readonly Grayscale RMY = new Grayscale(0.5, 0.419, 0.081);
		}
		readonly double cr, cg, cb;
		public Grayscale(double cr, double cg, double cb) { this.cr = cr; this.cg = cg; this.cb = cb; }
		/// <summary>
		/// Writes the gray value into all three colour channels of a 32bpp image, unlike AForge's
		/// Grayscale, which produces an 8bpp indexed image.
		/// </summary>
		internal override void Px(byte* q, int x, int y) => q[0] = q[1] = q[2] = C(cr * q[2] + cg * q[1] + cb * q[0]);
	}

	public sealed unsafe class Sepia : PointFilter
	{
		internal override void Px(byte* q, int x, int y)
		{
			double l = 0.299 * q[2] + 0.587 * q[1] + 0.114 * q[0];
			q[2] = C(l + 48.8); q[1] = C(l - 13.9); q[0] = C(l - 56.4);
		}
	}

	public sealed class Invert : LutFilter
	{
		internal override double Map(int c, int v) => 255 - v;
	}

	public sealed unsafe class RotateChannels : PointFilter
	{
		internal override void Px(byte* q, int x, int y) { byte t = q[2]; q[2] = q[1]; q[1] = q[0]; q[0] = t; }
	}

	public sealed unsafe class SaturationCorrection : PointFilter
	{
		readonly double f;
		public SaturationCorrection(float adjustValue = 0.1f) { f = 1 + Math.Max(-1, Math.Min(1, adjustValue)); }
		internal override void Px(byte* q, int x, int y)
		{
			double l = 0.299 * q[2] + 0.587 * q[1] + 0.114 * q[0];
			// Scales each channel's distance from luma, unlike AForge's SaturationCorrection,
			// which changes saturation in HSL space, so the results differ.
			for (int i = 0; i < 3; i++) q[i] = C(l + (q[i] - l) * f);
		}
	}

	public sealed class BrightnessCorrection : LutFilter
	{
		readonly int a;
		public BrightnessCorrection(int adjustValue = 10) { a = adjustValue; }
		internal override double Map(int c, int v) => v + a;
	}

	public sealed class ContrastCorrection : LutFilter
	{
		readonly int f;
		public ContrastCorrection(int factor = 10) { f = Math.Max(-127, Math.Min(127, factor)); }
		internal override double Map(int c, int v) => f >= 0 ? (v - f) * 255.0 / (255 - 2 * f) : -f + v * (255 + 2 * f) / 255.0;
	}

	public sealed class GammaCorrection : LutFilter
	{
		readonly double g;
		public GammaCorrection(double gamma = 2.2) { g = Math.Max(0.1, Math.Min(5, gamma)); }
		internal override double Map(int c, int v) => 255 * Math.Pow(v / 255.0, 1 / g);
	}

	public sealed class SimplePosterization : LutFilter
	{
		internal override double Map(int c, int v) => (v >> 6) * 85;
	}

	public sealed class LevelsLinear : LutFilter
	{
		public IntRange InRed { get; set; } = new IntRange(0, 255);
		public IntRange InGreen { get; set; } = new IntRange(0, 255);
		public IntRange InBlue { get; set; } = new IntRange(0, 255);
		public IntRange OutRed { get; set; } = new IntRange(0, 255);
		public IntRange OutGreen { get; set; } = new IntRange(0, 255);
		public IntRange OutBlue { get; set; } = new IntRange(0, 255);
		internal override double Map(int c, int v)
		{
			IntRange i = c == 0 ? InBlue : c == 1 ? InGreen : InRed, o = c == 0 ? OutBlue : c == 1 ? OutGreen : OutRed;
			if (v <= i.Min) return o.Min;
			if (v >= i.Max) return o.Max;
			return o.Min + (v - i.Min) * (double)(o.Max - o.Min) / (i.Max - i.Min);
		}
	}

	public sealed unsafe class HSLFiltering : PointFilter
	{
		readonly IntRange hue; readonly Range sat, lum;
		public HSLFiltering(IntRange hue, Range saturation, Range luminance) { this.hue = hue; sat = saturation; lum = luminance; }
		internal override void Px(byte* q, int x, int y)
		{
			ToHsl(q, out double h, out double s, out double l);
			if (!hue.IsInside((int)h) || !sat.IsInside((float)s) || !lum.IsInside((float)l)) q[0] = q[1] = q[2] = 0;
		}
	}

	public sealed unsafe class HueModifier : PointFilter
	{
		readonly int hue;
		public HueModifier(int hue = 0) { this.hue = ((hue % 360) + 360) % 360; }
		internal override void Px(byte* q, int x, int y)
		{
			ToHsl(q, out double h, out double s, out double l);
			FromHsl(q, hue, s, l);
		}
	}

	public abstract unsafe class YCbCrBase : PointFilter
	{
		internal YCbCrBase() { }
		internal abstract bool Y(ref double y, ref double cb, ref double cr);
		internal override void Px(byte* q, int x, int y)
		{
			double r = q[2] / 255.0, g = q[1] / 255.0, b = q[0] / 255.0;
			double l = 0.299 * r + 0.587 * g + 0.114 * b, cb = -0.168736 * r - 0.331264 * g + 0.5 * b, cr = 0.5 * r - 0.418688 * g - 0.081312 * b;
			if (!Y(ref l, ref cb, ref cr)) { q[0] = q[1] = q[2] = 0; return; }
			q[2] = C(255 * (l + 1.402 * cr)); q[1] = C(255 * (l - 0.344136 * cb - 0.714136 * cr)); q[0] = C(255 * (l + 1.772 * cb));
		}
	}

	public sealed class YCbCrLinear : YCbCrBase
	{
		/// <summary>
		/// Only the Cb input range is exposed, and it is stretched onto -0.5..0.5; AForge's
		/// YCbCrLinear also has InY, InCr and the OutY, OutCb and OutCr ranges.
		/// </summary>
		public Range InCb { get; set; } = new Range(-0.5f, 0.5f);
		internal override bool Y(ref double y, ref double cb, ref double cr)
		{
			Range i = InCb;
			if (i.Max > i.Min) cb = Math.Max(-0.5, Math.Min(0.5, (cb - i.Min) / (i.Max - i.Min) - 0.5));
			return true;
		}
	}

	public sealed class YCbCrFiltering : YCbCrBase
	{
		readonly Range ry, rb, rr;
		public YCbCrFiltering(Range y, Range cb, Range cr) { ry = y; rb = cb; rr = cr; }
		internal override bool Y(ref double y, ref double cb, ref double cr) => ry.IsInside((float)y) && rb.IsInside((float)cb) && rr.IsInside((float)cr);
	}

	public sealed unsafe class ColorFiltering : PointFilter
	{
		readonly IntRange r, g, b;
		public bool FillOutsideRange { get; set; } = true;
		public RGB FillColor { get; set; } = new RGB(0, 0, 0);
		public ColorFiltering(IntRange red, IntRange green, IntRange blue) { r = red; g = green; b = blue; }
		internal override void Px(byte* q, int x, int y)
		{
			bool inside = r.IsInside(q[2]) && g.IsInside(q[1]) && b.IsInside(q[0]);
			if (inside == FillOutsideRange) return;
			RGB f = FillColor;
			q[2] = f.Red; q[1] = f.Green; q[0] = f.Blue;
		}
	}

	public sealed unsafe class Threshold : PointFilter
	{
		readonly int t;
		public Threshold(int threshold = 128) { t = threshold; }
		/// <summary>
		/// Thresholds the luma of colour pixels, whereas AForge's Threshold, like its dithering and
		/// edge-detection filters, accepts only grayscale images.
		/// </summary>
		internal override void Px(byte* q, int x, int y) => q[0] = q[1] = q[2] = (byte)(Luma(q) >= t ? 255 : 0);
	}

	public sealed unsafe class OrderedDithering : PointFilter
	{
		static readonly int[] M = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };
		internal override void Px(byte* q, int x, int y) => q[0] = q[1] = q[2] = (byte)(Luma(q) > M[(y & 3) * 4 + (x & 3)] * 16 + 8 ? 255 : 0);
	}

	public sealed unsafe class FloydSteinbergDithering : BaseFilter
	{
		internal override void Process(Img d, Rectangle r)
		{
			int w = r.Width, h = r.Height;
			var e = new float[w * h];
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) e[y * w + x] = Luma(d.At(r.Left + x, r.Top + y));
			for (int y = 0, i = 0; y < h; y++)
				for (int x = 0; x < w; x++, i++)
				{
					byte v = (byte)(e[i] >= 128 ? 255 : 0);
					float err = e[i] - v;
					byte* q = d.At(r.Left + x, r.Top + y);
					q[0] = q[1] = q[2] = v;
					if (x + 1 < w) e[i + 1] += err * 7 / 16;
					if (y + 1 == h) continue;
					if (x > 0) e[i + w - 1] += err * 3 / 16;
					e[i + w] += err * 5 / 16;
					if (x + 1 < w) e[i + w + 1] += err / 16;
				}
		}
	}

	public sealed class Convolution : KernelFilter
	{
		public Convolution(int[,] kernel)
		{
			// Accepts a kernel of any shape without checks, unlike AForge's Convolution, which
			// throws ArgumentException unless the kernel is square with an odd side from 3 to 99.
			K = new double[kernel.GetLength(0), kernel.GetLength(1)];
			for (int i = 0; i < kernel.GetLength(0); i++) for (int j = 0; j < kernel.GetLength(1); j++) K[i, j] = kernel[i, j];
		}
	}

	public sealed class Sharpen : KernelFilter
	{
		public Sharpen() { K = new double[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } }; }
	}

	public sealed class GaussianBlur : KernelFilter
	{
		public GaussianBlur(double sigma = 1.4, int size = 5)
		{
			size = Math.Max(3, size) | 1;
			sigma = Math.Max(0.1, sigma);
			K = new double[size, size];
			for (int i = 0; i < size; i++)
				for (int j = 0; j < size; j++)
				{
					int a = i - size / 2, b = j - size / 2;
					K[i, j] = Math.Exp(-(a * a + b * b) / (2 * sigma * sigma));
				}
		}
	}

	public sealed class DifferenceEdgeDetector : EdgeFilter
	{
		internal override int E(Src s, int x, int y) => Math.Max(
			Math.Max(Math.Abs(s.G(x - 1, y - 1) - s.G(x + 1, y + 1)), Math.Abs(s.G(x, y - 1) - s.G(x, y + 1))),
			Math.Max(Math.Abs(s.G(x + 1, y - 1) - s.G(x - 1, y + 1)), Math.Abs(s.G(x - 1, y) - s.G(x + 1, y))));
	}

	public sealed class HomogenityEdgeDetector : EdgeFilter
	{
		internal override int E(Src s, int x, int y)
		{
			int c = s.G(x, y), m = 0;
			for (int i = -1; i <= 1; i++) for (int j = -1; j <= 1; j++) m = Math.Max(m, Math.Abs(c - s.G(x + j, y + i)));
			return m;
		}
	}

	public sealed class SobelEdgeDetector : EdgeFilter
	{
		internal override int E(Src s, int x, int y)
		{
			int gx = s.G(x + 1, y - 1) + 2 * s.G(x + 1, y) + s.G(x + 1, y + 1) - s.G(x - 1, y - 1) - 2 * s.G(x - 1, y) - s.G(x - 1, y + 1);
			int gy = s.G(x - 1, y + 1) + 2 * s.G(x, y + 1) + s.G(x + 1, y + 1) - s.G(x - 1, y - 1) - 2 * s.G(x, y - 1) - s.G(x + 1, y - 1);
			return Math.Abs(gx) + Math.Abs(gy);
		}
	}

	public sealed unsafe class Jitter : AreaFilter
	{
		readonly int rad;
		public Jitter(int radius = 2) { rad = Math.Max(1, radius); }
		internal override int Pad => rad;
		internal override void Run(Img d, Src s, Rectangle r)
		{
			// Seeded from the rectangle's corner, so the same call gives the same noise every
			// time, unlike AForge's Jitter, which draws from an unseeded Random.
			var rnd = new Random(r.Top * 7919 + r.Left);
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++) s.CopyTo(d.At(x, y), x + rnd.Next(-rad, rad + 1), y + rnd.Next(-rad, rad + 1));
		}
	}

	public sealed unsafe class Mirror : AreaFilter
	{
		readonly bool mx, my;
		// mirrorX flips top-bottom (about the X axis), mirrorY flips left-right.
		public Mirror(bool mirrorX, bool mirrorY) { mx = mirrorX; my = mirrorY; }
		internal override void Run(Img d, Src s, Rectangle r)
		{
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++) s.CopyTo(d.At(x, y), my ? r.Left + r.Right - 1 - x : x, mx ? r.Top + r.Bottom - 1 - y : y);
		}
	}

	public sealed unsafe class WaterWave : AreaFilter
	{
		public int HorizontalWavesCount { get; set; } = 5;
		public int HorizontalWavesAmplitude { get; set; } = 10;
		public int VerticalWavesCount { get; set; } = 3;
		public int VerticalWavesAmplitude { get; set; } = 15;
		internal override int Pad => HorizontalWavesAmplitude;
		internal override void Run(Img d, Src s, Rectangle r)
		{
			double hc = 2 * Math.PI * HorizontalWavesCount / d.W, vc = 2 * Math.PI * VerticalWavesCount / d.H;
			int ha = HorizontalWavesAmplitude, va = VerticalWavesAmplitude;
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
					s.CopyTo(d.At(x, y), x + (int)Math.Round(va * Math.Sin(vc * y)), y + (int)Math.Round(ha * Math.Sin(hc * x)));
		}
	}

	public sealed unsafe class OilPainting : AreaFilter
	{
		readonly int size;
		public OilPainting(int brushSize = 5) { size = Math.Max(3, Math.Min(21, brushSize)) | 1; }
		internal override int Pad => size / 2;
		internal override void Run(Img d, Src s, Rectangle r)
		{
			int h = size / 2;
			var cnt = new int[256]; var sum = new int[768];
			for (int y = r.Top; y < r.Bottom; y++)
				for (int x = r.Left; x < r.Right; x++)
				{
					int best = 0;
					for (int i = -h; i <= h; i++)
						for (int j = -h; j <= h; j++)
						{
							int o = s.I(x + j, y + i), v = (s.B[o] + s.B[o + 1] + s.B[o + 2]) / 3;
							if (++cnt[v] > cnt[best]) best = v;
							sum[v * 3] += s.B[o]; sum[v * 3 + 1] += s.B[o + 1]; sum[v * 3 + 2] += s.B[o + 2];
						}
					byte* q = d.At(x, y);
					int n = cnt[best];
					q[0] = (byte)(sum[best * 3] / n); q[1] = (byte)(sum[best * 3 + 1] / n); q[2] = (byte)(sum[best * 3 + 2] / n);
					for (int i = -h; i <= h; i++)
						for (int j = -h; j <= h; j++)
						{
							int o = s.I(x + j, y + i), v = (s.B[o] + s.B[o + 1] + s.B[o + 2]) / 3;
							cnt[v] = 0; sum[v * 3] = sum[v * 3 + 1] = sum[v * 3 + 2] = 0;
						}
				}
		}
	}

	public sealed unsafe class Texturer : BaseFilter
	{
		readonly ITextureGenerator gen; readonly double fl, pl;
		public Texturer(ITextureGenerator generator, double filterLevel, double preserveLevel) { gen = generator; fl = filterLevel; pl = preserveLevel; }
		internal override void Process(Img d, Rectangle r)
		{
			var tb = gen as TextureBase;
			float[,] t = tb == null ? gen.Generate(r.Width, r.Height) : null;
			for (int y = r.Top; y < r.Bottom; y++)
			{
				byte* q = d.At(r.Left, y);
				for (int x = r.Left; x < r.Right; x++, q += 4)
				{
					double k = pl + fl * (tb != null ? tb.V(x, y) : t[y - r.Top, x - r.Left]);
					q[0] = C(q[0] * k); q[1] = C(q[1] * k); q[2] = C(q[2] * k);
				}
			}
		}
	}
}
