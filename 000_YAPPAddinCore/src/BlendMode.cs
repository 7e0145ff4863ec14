/*
 * Holds per-channel blend functions and a filter that applies one of them between an image and an
 * overlay bitmap. BlendFilter locks the target as 32bpp ARGB, and the overlay only over the
 * rectangle both share. It then walks the two row by row with pointers and writes the clamped
 * function result into the first three bytes of each target pixel. Apply(Bitmap) runs that pass on
 * a 32bpp ARGB clone, and ApplyInPlace needs an overlay from the two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging;
using AForge.Imaging.Filters;

namespace YAPPAddinCore
{
	/// <summary>
	/// Channel blend functions (base, overlay) -> result, all 0..255. Fields, not properties,
	/// because callers look them up by name with GetField.
	/// </summary>
	public static class BlendMode
	{
		public static readonly Func<int, int, int> Normal = (a, b) => b;
		/// <summary>
		/// Integer division truncates: Multiply(200, 100) = 20000 / 255 = 78.
		/// </summary>
		public static readonly Func<int, int, int> Multiply = (a, b) => a * b / 255;
		public static readonly Func<int, int, int> Screen = (a, b) => 255 - (255 - a) * (255 - b) / 255;
		/// <summary>
		/// Below 128 the base picks a doubled multiply, otherwise a doubled screen: Overlay(100,
		/// 200) = 40000 / 255 = 156.
		/// </summary>
		public static readonly Func<int, int, int> Overlay = (a, b) => a < 128 ? 2 * a * b / 255 : 255 - 2 * (255 - a) * (255 - b) / 255;
		public static readonly Func<int, int, int> Darken = Math.Min;
		public static readonly Func<int, int, int> Lighten = Math.Max;
		public static readonly Func<int, int, int> Difference = (a, b) => Math.Abs(a - b);
		/// <summary>
		/// The b &gt;= 255 guard keeps 255 - b from being zero; ColorDodge(100, 155) = 25500 / 100
		/// = 255.
		/// </summary>
		public static readonly Func<int, int, int> ColorDodge = (a, b) => b >= 255 ? 255 : Math.Min(255, a * 255 / (255 - b));
		/// <summary>
		/// The b &lt;= 0 guard avoids dividing by zero; ColorBurn(200, 100) = 255 - 14025 / 100 =
		/// 115.
		/// </summary>
		public static readonly Func<int, int, int> ColorBurn = (a, b) => b <= 0 ? 0 : Math.Max(0, 255 - (255 - a) * 255 / b);
	}

	/// <summary>
	/// Blends an overlay into the image: each colour channel becomes func(image, overlay) while
	/// the image's alpha is kept. Only the area both bitmaps cover is changed.
	/// </summary>
	public class BlendFilter : IFilter, IInPlaceFilter, IFilterInformation
	{
		private readonly Func<int, int, int> _func;
		private readonly Bitmap _overlay;
		private readonly Dictionary<PixelFormat, PixelFormat> _formats = new Dictionary<PixelFormat, PixelFormat>
		{
			{ PixelFormat.Format32bppArgb, PixelFormat.Format32bppArgb },
			{ PixelFormat.Format32bppPArgb, PixelFormat.Format32bppPArgb }
		};

		public BlendFilter(Func<int, int, int> func) : this(func, null) { }

		public BlendFilter(Func<int, int, int> func, Bitmap overlay)
		{
			_func = func;
			_overlay = overlay;
		}

		public Dictionary<PixelFormat, PixelFormat> FormatTranslations { get { return _formats; } }

		public void ApplyInPlace(Bitmap image)
		{
			BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try
			{
				ApplyInPlace(new UnmanagedImage(data));
			}
			finally
			{
				image.UnlockBits(data);
			}
		}

		public unsafe void ApplyInPlace(UnmanagedImage image)
		{
			if (_overlay == null)
				throw new InvalidOperationException("No overlay image to blend");
			// Channels stops at three, so in a 4-byte BGRA pixel the alpha byte at offset 3 is
			// skipped.
			int bpp = System.Drawing.Image.GetPixelFormatSize(image.PixelFormat) / 8, channels = Math.Min(bpp, 3);
			int w = Math.Min(image.Width, _overlay.Width), h = Math.Min(image.Height, _overlay.Height);
			if (w <= 0 || h <= 0)
				return;
			// The overlay is locked as 32bpp ARGB whatever its own format, which is why o advances
			// by 4 per pixel.
			BitmapData od = _overlay.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < h; y++)
				{
					byte* t = (byte*)image.ImageData + (long)y * image.Stride;
					byte* o = (byte*)od.Scan0 + (long)y * od.Stride;
					for (int x = 0; x < w; x++, t += bpp, o += 4)
					{
						for (int c = 0; c < channels; c++)
						{
							// Clamping stops a caller-supplied function that returns outside
							// 0..255 from wrapping when cast to byte.
							t[c] = (byte)Math.Max(0, Math.Min(255, _func(t[c], o[c])));
						}
					}
				}
			}
			finally
			{
				_overlay.UnlockBits(od);
			}
		}

		public Bitmap Apply(Bitmap image)
		{
			Bitmap copy = image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format32bppArgb);
			ApplyInPlace(copy);
			return copy;
		}

		public Bitmap Apply(BitmapData imageData)
		{
			using (Bitmap b = new Bitmap(imageData.Width, imageData.Height, imageData.Stride, imageData.PixelFormat, imageData.Scan0))
			{
				return Apply(b);
			}
		}

		public UnmanagedImage Apply(UnmanagedImage image)
		{
			throw new NotSupportedException();
		}

		public void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage)
		{
			throw new NotSupportedException();
		}
	}
}
