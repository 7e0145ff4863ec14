/*
 * A MEF-exported filter add-in that applies an AForge HueModifier. The constructor fills a shared
 * single-range XAML template to build the properties dialog, with limits 0 to 359 and a default of
 * 50. The dialog's up-down value is registered as the "Hue" parameter. FilterChain builds a new
 * one-filter chain from the current hue each time it is read.
 */
using System.ComponentModel.Composition;
using AForge.Imaging.Filters;
using YAPPAddinCore;
using YAPP.Properties;
using Microsoft.Windows.Controls.Primitives;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class HueFilter : IFilterAddin
    {
        #region fields
        const string HuePARAM = "Hue";
        PropertiesConfigure _pconfig;
        int HueDEFAULT = 50;
        #endregion

        #region constructors
        HueFilter()
        {
            // Replaces the template's name, minimum and maximum placeholders, which limits the
            // up-down to hues 0 through 359.
            string xamlText = Resources.SingleRangeModXaml.
                    Replace("$$NAME$$", HuePARAM).
                    Replace("$$MIN$$", "0").
                    Replace("$$MAX$$", "359");

            _pconfig = new PropertiesConfigure("Hue Properties", xamlText);
            
            // Links the "Hue" key to the up-down's ValueProperty and gives it a starting value of
            // 50.
            _pconfig.AddDef(HuePARAM,
                new PropertiesConfigure.PropConfigure(UpDownBase<int?>.ValueProperty, HueDEFAULT));
        }
        #endregion

        #region member methods (IFilterAddin)
        public PropertiesConfigure PropertiesConfig
        {
            get { return _pconfig; }
        }

        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }

        public int Hue
        {
            get
            {
                // Unboxes to int, so the stored value must be a boxed int, as the default 50 is.
                return (int)GetValue(HuePARAM);
            }
        }

        public string Name
        {
            get
            {
                return "Hue Modifier";
            }
        }

        public IFilter[] FilterChain
        {
            get
            {
                IFilter[] chain = new IFilter[1];
                // A new HueModifier is built on each read, so every chain uses the hue set at that
                // moment.
                chain[0] = new HueModifier(Hue);
                return chain;
            }
        }

        public string ParentMenu
        {
            get
            {
                return "Colour";
            }
        }

        public string GroupName
        {
            get { return null; }
        }
        #endregion
    }
}
