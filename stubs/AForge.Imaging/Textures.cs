// Stand-in for AForge.NET: procedural texture generators built on seeded value noise.
using System;

namespace AForge.Imaging.Textures
{
	public abstract class TextureBase : ITextureGenerator
	{
		static readonly Random seeds = new Random();
		int seed = Next();
		internal TextureBase() { }
		static int Next() { lock (seeds) return seeds.Next(); }

		internal abstract double At(int x, int y);
		internal float V(int x, int y) => (float)Math.Max(0, Math.Min(1, At(x, y)));

		public float[,] Generate(int width, int height)
		{
			var t = new float[height, width];
			for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) t[y, x] = V(x, y);
			return t;
		}

		public void Reset() => seed = Next();

		double Hash(int x, int y)
		{
			unchecked
			{
				int h = seed + x * 374761393 + y * 668265263;
				h = (h ^ (h >> 13)) * 1274126177;
				return ((h ^ (h >> 16)) & 0x7fffffff) / (double)int.MaxValue;
			}
		}

		/// <summary>
		/// Pixel values come from this stub's own hashed value noise, so the textures it makes need
		/// not look like those AForge's generators make, whatever the seed.
		/// </summary>
		internal double Noise(double x, double y)
		{
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
			double fx = x - ix, fy = y - iy;
			fx = fx * fx * (3 - 2 * fx); fy = fy * fy * (3 - 2 * fy);
			double a = Hash(ix, iy) + (Hash(ix + 1, iy) - Hash(ix, iy)) * fx;
			double b = Hash(ix, iy + 1) + (Hash(ix + 1, iy + 1) - Hash(ix, iy + 1)) * fx;
			return a + (b - a) * fy;
		}

		// Fractal sum of octaves, 0..1.
		internal double Fbm(double x, double y, int oct)
		{
			double s = 0, a = 1, n = 0;
			for (int i = 0; i < oct; i++, a /= 2, x *= 2, y *= 2) { s += a * Noise(x, y); n += a; }
			return s / n;
		}
	}

	public class CloudsTexture : TextureBase
	{
		internal override double At(int x, int y) => (Fbm(x / 64.0, y / 64.0, 6) - 0.5) * 1.8 + 0.5;
	}

	public class MarbleTexture : TextureBase
	{
		internal override double At(int x, int y) => Math.Abs(Math.Sin(x / 16.0 + y / 32.0 + 8 * Fbm(x / 64.0, y / 64.0, 5)));
	}

	public class WoodTexture : TextureBase
	{
		internal override double At(int x, int y) => 0.5 + 0.5 * Math.Sin(2 * Math.PI * (Math.Sqrt(x * x + y * y) / 24 + 2 * Fbm(x / 64.0, y / 64.0, 4)));
	}

	public class TextileTexture : TextureBase
	{
		internal override double At(int x, int y) =>
			(Math.Abs(Math.Sin(x * 0.6 + 2 * Fbm(x / 16.0, y / 16.0, 3))) + Math.Abs(Math.Sin(y * 0.6 + 2 * Fbm(y / 16.0, x / 16.0, 3)))) / 2;
	}

	public class LabyrinthTexture : TextureBase
	{
		internal override double At(int x, int y) => 1 - Math.Abs(Fbm(x / 32.0, y / 32.0, 3) - 0.5) * 12;
	}
}
