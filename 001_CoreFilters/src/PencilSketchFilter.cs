/*
 * Registers two image-filter add-ins for discovery through MEF exports, and defines the two
 * filters they build. Each add-in keeps a PropertiesConfigure that maps parameter names to a UI
 * control property and a default value. Its FilterChain getter reads the current values and builds
 * a new filter from them on every access. The pencil filter adjusts saturation, blurs an inverted
 * copy and blends it back, then applies gamma. The red-eye filter rewrites matching pixels inside
 * a rectangle in place, and most of the other IFilter entry points throw NotSupportedException.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using AForge.Imaging.Filters;
using System.ComponentModel.Composition;
using AForge.Imaging;
using System.Windows.Controls.Primitives;
using Microsoft.Windows.Controls.Primitives;
using System.Reflection;
using YAPPAddinCore;

namespace CoreFilters
{
	/// <summary>
	/// The MEF Export attribute publishes this class under the IFilterAddin contract rather than
	/// its own type.
	/// </summary>
	[Export(typeof(IFilterAddin))]
	public class PencilTransformer : IFilterAddin
	{
		const string BLURSIZEPARAM = "BlurSize";
		const string SIGMAPARAM = "Sigma";
		const string SATURATIONPARAM = "Saturation";
		const string GAMMAPARAM = "Gamma";
		const string BLENDMODEPARAM = "BlendMode";

		PropertiesConfigure _pconfig;

		const int BLURSIZEDEFAULT = 5;
		const double GAMMADEFAULT = -5.0;
		const double SATURATIONDEFAULT = -71;
		const string BMDEFAULT = "ColorDodge";
		const double SIGMADEFAULT = 1.4;

		private PencilTransformer()
		{
			// Each AddDef pairs a parameter name with the dependency property that holds its value
			// on the control and with the default value.
			_pconfig = new PropertiesConfigure("Pencil Sketch Properties",Properties.Resource.ControlXaml);
			
			_pconfig.AddDef(SIGMAPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, SIGMADEFAULT));
			_pconfig.AddDef(BLURSIZEPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<int?>.ValueProperty, BLURSIZEDEFAULT));
			_pconfig.AddDef(SATURATIONPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, SATURATIONDEFAULT));
			_pconfig.AddDef(GAMMAPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, GAMMADEFAULT));
			_pconfig.AddDef(BLENDMODEPARAM, new PropertiesConfigure.PropConfigure(Selector.SelectedValueProperty, BMDEFAULT));
		}

		#region IFilterAddin Members
		
		public PropertiesConfigure PropertiesConfig { get { return _pconfig; } }
		public object GetValue(string name) { return _pconfig.GetValue(name); }

		public string Name
		{
			get { return "PencilSketcher"; }
		}

		public IFilter[] FilterChain
		{
			get
			{
				// The unboxing casts need each stored value to be boxed as the exact type: int for
				// blur size and double for the three numeric settings. Any other boxed type throws
				// InvalidCastException.
				return new IFilter[] {	new PencilSketchFilter((int)GetValue(BLURSIZEPARAM), 
													(double)GetValue(SIGMAPARAM), 
													(double)GetValue(SATURATIONPARAM),
													(double)GetValue(GAMMAPARAM),
													(string)GetValue(BLENDMODEPARAM))};
			}
		}

		public string ParentMenu { get { return "Artistic"; } }

		public string GroupName { get { return null; } }

		#endregion
	}

	[Export(typeof(IFilterAddin))]
	public class RedEyeTransformer : IFilterAddin
	{
		const string REDINTENSITYPARAM = "Intensity";

		PropertiesConfigure _pconfig;

		const double REDINTENSITYDEFAULT = 1.7;

		private RedEyeTransformer()
		{
			_pconfig = new PropertiesConfigure("Red Eye Properties", Properties.Resource.RedEyeControlXaml);

			// The single intensity setting is the ratio threshold that RedEyeFilter compares
			// against in Adjust.
			_pconfig.AddDef(REDINTENSITYPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, REDINTENSITYDEFAULT));
		}

		#region IFilterAddin Members

		public PropertiesConfigure PropertiesConfig { get { return _pconfig; } }
		public object GetValue(string name) { return _pconfig.GetValue(name); }

		public string Name
		{
			get { return "RedEye"; }
		}

		public IFilter[] FilterChain
		{
			get
			{
				// A new RedEyeFilter is built on each access, so a changed intensity value takes
				// effect the next time the chain is requested.
				return new IFilter[] {	new RedEyeFilter((double)GetValue(REDINTENSITYPARAM))};
			}
		}

		public string ParentMenu { get { return "Colour"; } }

		public string GroupName { get { return null; } }

		#endregion
	}


	public class RedEyeFilter : IInPlacePartialFilter, IFilter
	{
		private double _intensity;

		public RedEyeFilter(double intensity)
		{
			_intensity = intensity;
		}

		public void Adjust(UnmanagedImage image, Rectangle rect)
		{
			// Rectangle.Bottom and Right are exclusive, so the loops visit exactly the pixels
			// inside rect.
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				for (int x = rect.Left; x < rect.Right; x++)
				{
					Color pixel = image.GetPixel(x, y);
					// Integer division of G+B by 2 truncates the average. When it is 0 the
					// quotient is infinity, so any red pixel with no green or blue counts (a black
					// one gives NaN and never does). A pixel with R=200, G=100 and B=40 gives
					// 200/70, about 2.86, which is above the 1.7 default.
					double intensity = (double)pixel.R / ((pixel.G + pixel.B) / 2);
					if (intensity > _intensity)
					{
						// Red is replaced by the same truncated G and B average, while alpha,
						// green and blue are kept. The R=200, G=100, B=40 pixel becomes (70, 100,
						// 40).
						Color colOut = Color.FromArgb(pixel.A, (pixel.G + pixel.B) / 2, pixel.G, pixel.B);
						image.SetPixel(x, y, colOut);
					}
				}
			}
		}

		public void ApplyInPlace(Bitmap image, Rectangle rect)
		{
			BitmapData data= null;
			try
			{
				// lock source bitmap data
				data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				UnmanagedImage unmanagedImage = new UnmanagedImage(data);
				ApplyInPlace(unmanagedImage, rect);
			}
			finally
			{
				// data stays null if LockBits throws, so UnlockBits is only called on a successful
				// lock.
				if (data != null)
				{
					image.UnlockBits(data);
				}
			}
		}

		public void ApplyInPlace(BitmapData imageData, Rectangle rect)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Only this overload and the Bitmap overload do any work; every other entry point throws.
		/// </summary>
		public void ApplyInPlace(UnmanagedImage image, Rectangle rect)
		{
			Adjust(image, rect);
		}

		public Bitmap Apply(Bitmap image)
		{
			throw new NotSupportedException();
		}

		public Bitmap Apply(BitmapData imageData)
		{
			throw new NotSupportedException();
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

	public class PencilSketchFilter : IFilter
	{
		private int _blur;
		private double _sigma;
		private double _satur;
		private double _gamma;
		private Func<int, int, int> func; // function used for blending

		public PencilSketchFilter(int blur, double sigma,double satur, double gamma, string blendmode)
		{
			_blur =blur;
			_sigma = sigma;
			_satur = satur;
			_gamma = gamma;
			
			// The blend mode name must match a public field on BlendMode. An unknown name leaves
			// field null and throws here. A field that is not a Func<int,int,int> leaves func null.
			FieldInfo field = typeof(BlendMode).GetField(blendmode);
			// GetValue is called with a null target, so the named field has to be static.
			func = field.GetValue(null) as Func<int, int, int>;
		}


		public Bitmap Sketch(Bitmap image)
		{
			// AForge's Apply returns a new bitmap, so the caller's image is left unchanged and
			// satur is the result that is handed back.
			var satur = new SaturationCorrection((float)_satur).Apply(image);
			// The inverted copy is only needed for the blend, and the using declaration disposes
			// it when the method returns.
			using var invert = new Invert().Apply(satur);
			new GaussianBlur(_sigma, _blur).ApplyInPlace(invert);
			// The blurred inverse is blended into the saturation-adjusted image by the blend
			// function chosen in the constructor, which is ColorDodge by default.
			new BlendFilter(func, invert).ApplyInPlace(satur);
			new GammaCorrection(_gamma).ApplyInPlace(satur);
			return satur;
		}

		#region IFilter Members

		public void Apply(UnmanagedImage sourceImage, UnmanagedImage destinationImage)
		{
			throw new NotSupportedException();
		}

		public UnmanagedImage Apply(UnmanagedImage image)
		{
			throw new NotSupportedException();
		}

		public Bitmap Apply(BitmapData imageData)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This is the only IFilter overload that is supported, and it returns a new bitmap from
		/// Sketch.
		/// </summary>
		public Bitmap Apply(Bitmap image)
		{
			return Sketch(image);
		}


		#endregion
	}
}
