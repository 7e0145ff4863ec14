/*
 * Exports to MEF an image filter add-in that recolours pixels by channel ranges, using AForge
 * ColorFiltering. Four settings are registered with a PropertiesConfigure, each bound to a UI
 * dependency property with a default: a lower and an upper match colour, a fill colour, and a
 * fill-outside flag. Each read of FilterChain builds a new filter from the values current at that
 * moment.
 */
using System.ComponentModel.Composition;
using YAPPAddinCore;
using AForge.Imaging.Filters;
using System.Windows.Controls.Primitives;
using AForge;
using System.Windows.Media;
using Microsoft.Windows.Controls;
using AForge.Imaging;

namespace YAPP.TransformObjects.FilterConfigs
{
    [Export(typeof(IFilterAddin))]
    public class ColourFilteringFilter : IFilterAddin
    {

        private const string MATCHCOLOURLOWERPARAM = "MatchColourLower";
        private const string MATCHCOLOURUPPERPARAM = "MatchColourUpper";

        /// <summary>
        /// Each channel range runs from the lower colour's channel to the upper colour's. With the
        /// defaults Red (255,0,0) and LightPink (255,182,193), R is 255 to 255, G is 0 to 182 and B
        /// is 0 to 193.
        /// </summary>
        public IntRange RangeR
        {
            get
            {
                Color rc1 = (Color)GetValue(MATCHCOLOURLOWERPARAM);
                Color rc2 = (Color)GetValue(MATCHCOLOURUPPERPARAM);

                return new IntRange(rc1.R, rc2.R);

            }
        }

        public IntRange RangeG
        {
            get
            {
                Color gc1 = (Color)GetValue(MATCHCOLOURLOWERPARAM);
                Color gc2 = (Color)GetValue(MATCHCOLOURUPPERPARAM);

                return new IntRange(gc1.G, gc2.G);

            }
        }

        public IntRange RangeB
        {
            get
            {
                Color bc1 = (Color)GetValue(MATCHCOLOURLOWERPARAM);
                Color bc2 = (Color)GetValue(MATCHCOLOURUPPERPARAM);

                return new IntRange(bc1.B, bc2.B);
            }
        }


        private const string FILLCOLOURPARAM = "FillColour";

        public RGB RGBFillColour
        {
            get
            {
                // Only the R, G and B channels are used, so the alpha of the chosen fill colour is
                // ignored.
                Color c = (Color)GetValue(FILLCOLOURPARAM);

                return new RGB(c.R, c.G, c.B);
            }
        }







        private const string FILLOUTSIDEPARAM = "FillOutside";

        private const bool FILLOUTSIDEDEFAULT = false;

        public bool FillOutside
        {
            get
            {
                // Unboxing with a cast requires the stored value to be a bool; the default is
                // false.
                return (bool)GetValue(FILLOUTSIDEPARAM);
            }
        }


        private PropertiesConfigure _pconfig;

        private ColourFilteringFilter()
        {
            // The dialog layout comes from the ColourFilterXAML resource, and each definition ties
            // a parameter name to the dependency property its value is read from.
            _pconfig = new PropertiesConfigure("Colour Filtering Properties", Properties.Resources.ColourFilterXAML);

            _pconfig.AddDef(MATCHCOLOURLOWERPARAM,
                            new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, 
                                Colors.Red)); // Only Red

            _pconfig.AddDef(MATCHCOLOURUPPERPARAM,
                            new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, 
                                Colors.LightPink)); // Only not much green/ blue :)


            _pconfig.AddDef(FILLCOLOURPARAM,
                            new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, 
                                Colors.Black)); // Default to Black fill


            _pconfig.AddDef(FILLOUTSIDEPARAM,
                            new PropertiesConfigure.PropConfigure(ToggleButton.IsCheckedProperty,
                                FILLOUTSIDEDEFAULT));
        }

        #region IFilterAddin Members

        public PropertiesConfigure PropertiesConfig
        {
            get { return _pconfig; }
        }

        public object GetValue(string name)
        {
            // All property getters read through here, so they see the values currently held by the
            // configuration.
            return _pconfig.GetValue(name);
        }

        public string Name
        {
            get { return "Color"; }
        }

        public IFilter[] FilterChain
        {
            get { 
                
                // Built anew on every read, so a change made in the dialog takes effect the next
                // time the chain is requested.
                ColorFiltering cf= new ColorFiltering(RangeR, RangeG, RangeB);
                
                // Decides whether the fill colour goes to pixels outside the channel ranges or to
                // those inside them.
                cf.FillOutsideRange = FillOutside;
                cf.FillColor = RGBFillColour;
            
                return new IFilter[] { cf }; 
            
            }
        }

        public string ParentMenu
        {
            // Can specify "Dynamic" so filters are put into one dynamic sub menu, or can specify a title for custom sub menus
            get { return "Colour"; }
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
