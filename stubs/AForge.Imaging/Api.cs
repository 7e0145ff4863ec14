// Stand-in for AForge.NET: ranges, UnmanagedImage, RGB and the filter/texture interfaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge
{
	public struct IntRange
	{
		public int Min, Max;
		public IntRange(int min, int max) { Min = min; Max = max; }
		// min > max means a range that wraps (e.g. hue 330..30)
		public bool IsInside(int v) => Min <= Max ? v >= Min && v <= Max : v >= Min || v <= Max;
	}

	public struct Range
	{
		public float Min, Max;
		public Range(float min, float max) { Min = min; Max = max; }
		/// <summary>
		/// Here a Min above Max matches values outside the gap, as IntRange does above; AForge's
		/// Range and IntRange test only Min &lt;= v &lt;= Max, so there such a range matches
		/// nothing.
		/// </summary>
		public bool IsInside(float v) => Min <= Max ? v >= Min && v <= Max : v >= Min || v <= Max;
	}
}

namespace AForge.Imaging
{
	public class RGB
	{
		public byte Red, Green, Blue;
		public RGB(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
	}

	public unsafe class UnmanagedImage
	{
		public IntPtr ImageData { get; }
		public int Width { get; }
		public int Height { get; }
		public int Stride { get; }
		public PixelFormat PixelFormat { get; }

		public UnmanagedImage(IntPtr imageData, int width, int height, int stride, PixelFormat pixelFormat)
		{
			ImageData = imageData; Width = width; Height = height; Stride = stride; PixelFormat = pixelFormat;
		}

		public UnmanagedImage(BitmapData data) : this(data.Scan0, data.Width, data.Height, data.Stride, data.PixelFormat) { }

		readonly bool own;
		internal UnmanagedImage(int w, int h) : this(Marshal.AllocHGlobal(w * h * 4), w, h, w * 4, PixelFormat.Format32bppArgb) { own = true; }
		/// <summary>
		/// This finalizer is the only thing that frees this memory, since the stub has no Dispose;
		/// AForge's UnmanagedImage implements IDisposable.
		/// </summary>
		~UnmanagedImage() { if (own) Marshal.FreeHGlobal(ImageData); }

		internal int Bpp => Image.GetPixelFormatSize(PixelFormat) / 8;

		byte* At(int x, int y)
		{
			if (x < 0 || y < 0 || x >= Width || y >= Height) throw new ArgumentOutOfRangeException();
			return (byte*)ImageData + (long)y * Stride + x * Bpp;
		}

		public Color GetPixel(int x, int y)
		{
			byte* p = At(x, y);
			switch (Bpp)
			{
				case 1: return Color.FromArgb(p[0], p[0], p[0]);
				case 3: return Color.FromArgb(p[2], p[1], p[0]);
				default: return Color.FromArgb(p[3], p[2], p[1], p[0]);
			}
		}

		public void SetPixel(int x, int y, Color c)
		{
			byte* p = At(x, y);
			if (Bpp == 1) { p[0] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000); return; }
			p[0] = c.B; p[1] = c.G; p[2] = c.R;
			if (Bpp == 4) p[3] = c.A;
		}
	}
}

namespace AForge.Imaging.Filters
{
	public interface IFilter
	{
		Bitmap Apply(Bitmap image);
		Bitmap Apply(BitmapData imageData);
		UnmanagedImage Apply(UnmanagedImage image);
		void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage);
	}

	public interface IInPlaceFilter
	{
		void ApplyInPlace(Bitmap image);
		void ApplyInPlace(UnmanagedImage image);
	}

	public interface IInPlacePartialFilter
	{
		void ApplyInPlace(Bitmap image, Rectangle rect);
		void ApplyInPlace(BitmapData imageData, Rectangle rect);
		void ApplyInPlace(UnmanagedImage image, Rectangle rect);
	}

	public interface IFilterInformation
	{
		Dictionary<PixelFormat, PixelFormat> FormatTranslations { get; }
	}
}

namespace AForge.Imaging.Textures
{
	public interface ITextureGenerator
	{
		float[,] Generate(int width, int height);
		void Reset();
	}
}
