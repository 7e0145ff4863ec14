/*
 * Exposes a Gaussian blur as a MEF-exported filter add-in with two settings, sigma and blur size,
 * held in a PropertiesConfigure. The constructor registers each setting with its up-down control's
 * Value property and a default of 2.0 or 7. The typed properties read the settings back through
 * GetValue, and FilterChain uses them to build the AForge filter.
 */
using System.ComponentModel.Composition;
using AForge.Imaging.Filters;
using YAPPAddinCore;
using Microsoft.Windows.Controls.Primitives;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class GaussianFilter : IFilterAddin
    {
        const string BLURSIZEPARAM = "BlurSize";
        private int BLURSIZEDEFAULT = 7;
        const string SIGMAPARAM = "Sigma";
        const double SIGMADEFAULT = 2.0;

        private GaussianFilter()
        {
            _pconfig = new PropertiesConfigure("Gaussian Blur Properties", YAPP.Properties.Resources.GaussianFilterXAML);
            // Sigma is bound to a nullable-double up-down control, which matches the double
            // default.
            _pconfig.AddDef(GaussianFilter.SIGMAPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<double?>.ValueProperty, GaussianFilter.SIGMADEFAULT));
            _pconfig.AddDef(GaussianFilter.BLURSIZEPARAM, new PropertiesConfigure.PropConfigure(UpDownBase<int?>.ValueProperty, BLURSIZEDEFAULT));
        }
        private PropertiesConfigure _pconfig;
        public PropertiesConfigure PropertiesConfig { get { return _pconfig; } }
        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }
        public double Sigma
        {
            get
            {
                // This unboxing cast only succeeds if the stored object is a boxed double.
                return (double)GetValue(GaussianFilter.SIGMAPARAM);
            }
        }
        public int BlurSize
        {
            get
            {
                return (int)GetValue(GaussianFilter.BLURSIZEPARAM);
            }
        }
        public string Name
        {
            get { return "Gaussian"; }
        }

        public IFilter[] FilterChain
        {
            get
            {
                // A new GaussianBlur is built on every read, so it always uses the current
                // settings.
                return new IFilter[] { new GaussianBlur(Sigma, BlurSize) };
            }
        }

        public string ParentMenu
        {
            get { return "SharpenBlur"; }
        }

        public string GroupName
        {
            get { return null; }
        }
    }
}
