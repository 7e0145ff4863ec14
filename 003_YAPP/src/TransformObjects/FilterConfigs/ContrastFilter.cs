/*
 * A contrast filter add-in exported for discovery as an IFilterAddin. The constructor fills a
 * shared XAML template with the parameter name and a range of -127 to 127, then wraps it in a
 * property editor. It binds the parameter to the up-down control's value, with a default of 10.
 * The filter chain reads the current value each time it is requested.
 */
using AForge.Imaging.Filters;
using System.ComponentModel.Composition;
using Microsoft.Windows.Controls.Primitives;
using YAPPAddinCore;
using YAPP.Properties;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof (IFilterAddin))]
    public class ContrastFilter : IFilterAddin
    {
        private const string ContrastPARAM = "Contrast";
        private PropertiesConfigure _pconfig;
        private int ContrastDEFAULT = 10;

        private ContrastFilter()
        {
            // Each $$...$$ placeholder is replaced as plain text, e.g. $$NAME$$ becomes Contrast
            // and $$MIN$$ becomes -127.
            string xamlText = Resources.SingleRangeModXaml.Replace("$$NAME$$", ContrastPARAM).
                               Replace("$$MIN$$", "-127").Replace("$$MAX$$", "127");
            _pconfig = new PropertiesConfigure("Contrast Properties", xamlText);
            _pconfig.AddDef(ContrastPARAM,
                            new PropertiesConfigure.PropConfigure(UpDownBase<int?>.ValueProperty,
                                                                  ContrastDEFAULT));
        } 

        #region IFilterAddin Members

        public PropertiesConfigure PropertiesConfig
        {
            get { return _pconfig; }
        }

        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }

        public int Contrast
        {
            get { return (int) GetValue(ContrastPARAM); }
        }

        public string Name  
        {
            get { return "Contrast Modifier"; }
        }

        public IFilter[] FilterChain
        {
            get
            {
                // A new one-filter array is built on every read and carries the contrast value at
                // that moment.
                return new IFilter[]
                           {
                               new ContrastCorrection(Contrast)
                       };
            }
        }


        public string ParentMenu
        {
            get { return "Colour"; }
        }

        public string GroupName { get { return null; } }

        #endregion
    }
}
