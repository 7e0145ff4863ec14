/*
 * Offers AForge's OilPainting filter as an add-in with one integer setting, the brush size. The
 * setting is kept in a PropertiesConfigure and read each time FilterChain builds a new filter.
 */
using System.ComponentModel.Composition;
using AForge.Imaging.Filters;
using YAPPAddinCore;
using YAPP.Properties;
using Microsoft.Windows.Controls;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class OilPaintFilter : IFilterAddin
    {
        private const string OilPaintPARAM = "BrushSize";

        PropertiesConfigure _pconfig;

        OilPaintFilter()
        {
            _pconfig = new PropertiesConfigure("Oil Painting Properties", Resources.OilPaintXaml);
            // OilPaintDEFAULT is an instance field declared further down, but field initializers
            // run before the constructor body, so the default registered here is 5, not 0.
            _pconfig.AddDef(OilPaintPARAM, new PropertiesConfigure.PropConfigure(IntegerUpDown.ValueProperty, OilPaintDEFAULT));
        }

        #region IFilterAddin Members

        public PropertiesConfigure PropertiesConfig { get { return _pconfig; } }
        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }

        private int OilPaintDEFAULT = 5;
        /// <summary>
        /// The cast assumes the stored value is a boxed int.
        /// </summary>
        public int BrushSize { get { return (int)GetValue(OilPaintPARAM); } }

        public string Name
        {
            get
            {
                return "Oil Painting";
            }
        }

        public IFilter[] FilterChain
        {
            get 
            {
                return new IFilter[] { new OilPainting(BrushSize) };
            }
        }

        public string ParentMenu
        {
            get { return "Artistic"; }
        }

        public string GroupName
        {
            get { return null; }
        }
        #endregion
    }
}
