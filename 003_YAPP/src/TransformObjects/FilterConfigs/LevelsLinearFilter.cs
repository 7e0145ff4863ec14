/*
 * Exposes AForge's LevelsLinear filter as an add-in whose settings are four colours held in a
 * PropertiesConfigure. Each colour's red, green and blue bytes give one channel's bound. The two
 * input colours therefore define three input ranges, and the two output colours define three
 * output ranges. FilterChain reads the current values on each call and builds a new single-filter
 * chain from them.
 */
using YAPPAddinCore;
using System.ComponentModel.Composition;
using YAPP.Properties;
using AForge;
using AForge.Imaging.Filters;
using System.Windows.Media;
using Microsoft.Windows.Controls;
namespace YAPP.TransformObjects.FilterConfigs
{
    /// <summary>
    /// A different way of specifying params to a filter
    /// The implementation requires a min and a max value for a range, which can be converted
    /// to an IntRange easily.
    /// 
    /// Watch values carefully, max must be bigger than min
    /// </summary>
    [Export(typeof(IFilterAddin))]
    public class LevelsLinearFilter : IFilterAddin
    {
        /// <summary>
        /// Keys under which the four colours are registered and read back; AddDef and GetValue must
        /// use the same string.
        /// </summary>
        private const string InRangeLowerPARAM = "InRangeLower";
        private const string InRangeUpperPARAM = "InRangeUpper";
        private const string OutRangeLowerPARAM = "OutRangeLower";
        private const string OutRangeUpperPARAM = "OutRangeUpper";

        private PropertiesConfigure _pconfig;

        /// <summary>
        /// Takes the red byte of each input colour, so the defaults give red 30 to 230.
        /// </summary>
        public IntRange RangeR 
        { 
            get
            {
                // GetValue returns object, so the cast assumes each stored value is a Color; only
                // one channel byte of each is used, and alpha is ignored.
                Color lower = (Color)this.GetValue(InRangeLowerPARAM);
                Color upper = (Color)this.GetValue(InRangeUpperPARAM);
                return new IntRange(lower.R, upper.R); 
            } 
        }

        /// <summary>
        /// With the defaults, green runs 50 to 240.
        /// </summary>
        public IntRange RangeG
        {
            get
            {
                Color lower = (Color)this.GetValue(InRangeLowerPARAM);
                Color upper = (Color)this.GetValue(InRangeUpperPARAM);
                return new IntRange(lower.G, upper.G);
            }
        }

        /// <summary>
        /// With the defaults, blue runs 10 to 210.
        /// </summary>
        public IntRange RangeB
        {
            get
            {
                Color lower = (Color)this.GetValue(InRangeLowerPARAM);
                Color upper = (Color)this.GetValue(InRangeUpperPARAM);
                return new IntRange(lower.B, upper.B);
            }
        }

        /// <summary>
        /// Output bounds default to black and white, giving 0 to 255 on every channel, so the input
        /// range is stretched over the full scale.
        /// </summary>
        public IntRange OutRangeR
        {
            get
            {
                Color lower = (Color)this.GetValue(OutRangeLowerPARAM);
                Color upper = (Color)this.GetValue(OutRangeUpperPARAM);
                return new IntRange(lower.R, upper.R);
            }
        }

        public IntRange OutRangeG
        {
            get
            {
                Color lower = (Color)this.GetValue(OutRangeLowerPARAM);
                Color upper = (Color)this.GetValue(OutRangeUpperPARAM);
                return new IntRange(lower.G, upper.G);
            }
        }

        public IntRange OutRangeB
        {
            get
            {
                Color lower = (Color)this.GetValue(OutRangeLowerPARAM);
                Color upper = (Color)this.GetValue(OutRangeUpperPARAM);
                return new IntRange(lower.B, upper.B);
            }
        }

        private LevelsLinearFilter()
        {
            // Each key is paired with ColorPicker.SelectedColorProperty and an opaque default
            // colour.
            _pconfig = new PropertiesConfigure("RGB Linear Filtering Properties", Resources.LevelsLinearXAML);
            _pconfig.AddDef(InRangeLowerPARAM, new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, Color.FromArgb(255, 30, 50, 10)));
            _pconfig.AddDef(InRangeUpperPARAM, new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, Color.FromArgb(255, 230, 240, 210)));
            _pconfig.AddDef(OutRangeLowerPARAM, new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, Color.FromArgb(255, 0, 0, 0)));
            _pconfig.AddDef(OutRangeUpperPARAM, new PropertiesConfigure.PropConfigure(ColorPicker.SelectedColorProperty, Color.FromArgb(255, 255, 255, 255)));
        }


        #region IFilterAddin Members
        public PropertiesConfigure PropertiesConfig { get { return _pconfig; } }

        /// <summary>
        /// Looks up a value by key in _pconfig; every Range property reads through this.
        /// </summary>
        public object GetValue(string name)
        {
            return _pconfig.GetValue(name);
        }

        public string Name
        {
            get
            {
                return "RGB Linear"; //change to anything. It is only a label for this filter addin
            }
        }

        /// <summary>
        /// Return the filter object for this addin
        /// </summary>
        public IFilter[] FilterChain
        {
            get 
            {
                // A new LevelsLinear is built on every get, so each call reflects the colours as
                // they stand at that moment.
                LevelsLinear filter = new LevelsLinear();
                filter.InRed = RangeR;
                filter.InGreen = RangeG;
                filter.InBlue = RangeB;
                filter.OutRed = OutRangeR;
                filter.OutGreen = OutRangeG;
                filter.OutBlue = OutRangeB;
                return new IFilter[] { filter }; 
            }
        }

        public string ParentMenu
        {
            get { return "Colour"; }
        }

        public string GroupName
        {
            get { return null; }
        }
        #endregion
    }
}
