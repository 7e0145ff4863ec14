/*
 * Exports to MEF an image filter add-in that mirrors an image with AForge's Mirror filter. Two
 * toggles, MirrorX and MirrorY, are registered with a PropertiesConfigure with defaults on and
 * off. Each read of FilterChain builds a fresh filter from their current values. It appears under
 * the "Dynamic" parent menu.
 */
using System.ComponentModel.Composition;
using YAPPAddinCore;
using AForge.Imaging.Filters;
using System.Windows.Controls.Primitives;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class MirrorFilter : IFilterAddin
    {

        private const string MirrorXPARAM = "MirrorX";
        private const string MirrorYPARAM = "MirrorY";

        private bool MirrorXDEFAULT = true;
        private bool MirrorYDEFAULT = false;

        private PropertiesConfigure _pconfig;

        private MirrorFilter()
        {
            // The dialog layout comes from the MirrorXaml resource, and both settings read their
            // values from ToggleButton.IsChecked.
            _pconfig = new PropertiesConfigure("Mirror Properties", Properties.Resources.MirrorXaml);

            _pconfig.AddDef(MirrorXPARAM,
                            new PropertiesConfigure.PropConfigure(ToggleButton.IsCheckedProperty,
                                MirrorXDEFAULT));

            _pconfig.AddDef(MirrorYPARAM,
                            new PropertiesConfigure.PropConfigure(ToggleButton.IsCheckedProperty,
                                MirrorYDEFAULT));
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

        public bool MirrorX
        {
            get
            {
                // Unboxing with a cast requires the stored value to be a bool.
                return (bool)GetValue(MirrorXPARAM);
            }
        }

        public bool MirrorY
        {
            get
            {
                return (bool)GetValue(MirrorYPARAM);
            }
        }

        public string Name
        {
            get { return "Mirror"; }
        }

        public IFilter[] FilterChain
        {
            // A new single-filter chain is built on each read from the current toggle values, with
            // MirrorY passed as the first constructor argument and MirrorX as the second.
            get { return new IFilter[]{ 
                new Mirror(MirrorY,
                MirrorX)
            }; }
        }

        public string ParentMenu
        {
            // Can specify "Dynamic" so filters are put into one dynamic sub menu, or can specify a title for custom sub menus
            get { return "Dynamic"; } 
        }

        #endregion

        #region IFilterAddin Members


        public string GroupName
        {
            get { return null; } // No group here
        }

        #endregion
    }
}
