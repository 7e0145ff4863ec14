/*
 * Control for editing a BrushParams value held in the BrushParams.SelectedBrushProperty dependency
 * property. SetPropertiesFromObject loads the brush from a target object and fills the controls
 * through UpdateControls. ApplyPropertiesToObject reads the controls back into the brush through
 * UpdateValues, then writes the brush to the target. Control edits reach the brush only at that
 * apply step. The type combo box shows or hides the colour and image groups to match the chosen
 * brush type, and the browse button fills the image path box.
 */
using System.Windows;
using System.Windows.Controls;
using YAPP.ObjectParams;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for BrushConfigure.xaml
    /// </summary>
    public partial class BrushConfigure : UserControl
    {
        /// <summary>
        /// This is set while UpdateValues writes to the brush, so a nested call returns at once.
        /// </summary>
        private bool _updating;

        public BrushConfigure()
        {
            InitializeComponent();
        }
        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The newly selected item, read as an eBrushType, decides which groups are shown.
            // Solid shows one colour, Linear shows two colours plus the direction group, Radial
            // shows two colours without it, and Image shows only the image group.
            switch ((eBrushType)e.AddedItems[0])
            {
                case eBrushType.Solid:
                    Colour1Group.Visibility = Visibility.Visible;
                    Colour2Group.Visibility = Visibility.Hidden;
                    ColourParamsGroup.Visibility = Visibility.Hidden;
                    ImageParamsGroup.Visibility = Visibility.Hidden;
                    break;
                case eBrushType.Linear:
                    ColourParamsGroup.Visibility = Visibility.Visible;
                    Colour1Group.Visibility = Visibility.Visible;
                    Colour2Group.Visibility = Visibility.Visible;
                    ImageParamsGroup.Visibility = Visibility.Hidden;
                    break;
                case eBrushType.Radial:
                    ColourParamsGroup.Visibility = Visibility.Hidden;
                    Colour1Group.Visibility = Visibility.Visible;
                    Colour2Group.Visibility = Visibility.Visible;
                    ImageParamsGroup.Visibility = Visibility.Hidden;
                    break;
                case eBrushType.Image:
                    ImageParamsGroup.Visibility = Visibility.Visible;
                    Colour1Group.Visibility = Visibility.Hidden;
                    Colour2Group.Visibility = Visibility.Hidden;
                    ColourParamsGroup.Visibility = Visibility.Hidden;
                    break;
                // None, or any other value, hides every group.
                default:
                    Colour1Group.Visibility = Visibility.Hidden;
                    Colour2Group.Visibility = Visibility.Hidden;
                    ColourParamsGroup.Visibility = Visibility.Hidden;
                    ImageParamsGroup.Visibility = Visibility.Hidden;
                    break;
            }
        }

        void UpdateControls()
        {
            // Setting SelectedValue raises SelectionChanged when the selection changes, which
            // updates group visibility for the loaded type.
            typeComboBox.SelectedValue = SelectedBrush.SelectedBrushType;
            colorPicker2.SelectedColor = SelectedBrush.SelectedEndColor;
            colorPicker1.SelectedColor = SelectedBrush.SelectedStartColor;
            doubleParam.Value = SelectedBrush.SelectedDirection;
            // An empty image path empties the box, so an earlier brush's path is not carried over.
            if (!string.IsNullOrEmpty(SelectedBrush.SelectedImage))
                ImageText.Text = SelectedBrush.SelectedImage;
            else
                ImageText.Text = string.Empty;
        }

        void UpdateValues()
        {
            if (_updating)
                return;

            try
            {
                _updating = true;
                // A frozen Freezable cannot be changed, so the brush is replaced with an editable
                // copy. The setter stores that copy, and the writes below and
                // ApplyPropertiesToObject then use the copy.
                if (SelectedBrush.IsFrozen)
                    SelectedBrush =
                        (BrushParams)SelectedBrush.CloneCurrentValue();

                // With nothing selected in the combo box, the brush type becomes eBrushType.None.
                SelectedBrush.SelectedBrushType = typeComboBox.SelectedValue == null ? eBrushType.None : (eBrushType)typeComboBox.SelectedValue;
                SelectedBrush.SelectedEndColor = colorPicker2.SelectedColor;
                SelectedBrush.SelectedStartColor = colorPicker1.SelectedColor;
                // An empty direction box keeps the current direction.
                SelectedBrush.SelectedDirection = doubleParam.Value ?? SelectedBrush.SelectedDirection;
                SelectedBrush.SelectedImage = ImageText.Text;

            }
            finally
            {
                // The guard is cleared even if one of the assignments throws.
                _updating = false;
            }
        }

        public BrushParams SelectedBrush
        {
            get { return (BrushParams)GetValue(BrushParams.SelectedBrushProperty); }
            set { SetValue(BrushParams.SelectedBrushProperty, value); }
        }
        public void SetPropertiesFromObject(DependencyObject obj)
        {
            // Loading must come before UpdateControls, which reads the brush from this control's
            // own property.
            SetValue(BrushParams.SelectedBrushProperty, obj.GetValue(BrushParams.SelectedBrushProperty));
            
            UpdateControls();
        }

        public void ApplyPropertiesToObject(DependencyObject obj)
        {
            // The controls are read first, so the brush written to obj holds the current edits,
            // including any copy made for a frozen brush.
            UpdateValues();
            obj.SetValue(BrushParams.SelectedBrushProperty, GetValue(BrushParams.SelectedBrushProperty));
        }

        /// <summary>
        /// Colour changes are not handled per change. They are picked up when
        /// ApplyPropertiesToObject calls UpdateValues.
        /// </summary>
        private void colorPicker1_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
          
        }

        private void colorPicker2_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
        }

        private void doubleParam_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void ImageBrws_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog();
            // Each filter entry is a label and a pattern separated by a bar, and the first entry,
            // PNG, is the one the dialog selects at first.
            ofd.Filter = "PNG|*.png|" +
                        "Windows Bitmap Format|*.bmp|" +
                            "GIF|*.gif|" +
                            "JPEG|*.jpg|" +
                            "PDF|*.pdf|" +
                            "Tag Image File Format|*.tiff|" +
                            "Icon Format|*.ico|" +
                            "Cursor Format|*.cur";
            ofd.Title = "YAPP Choose Image";

            // Determine if the user pressed the OK button
            bool? dr = ofd.ShowDialog();

            // If the user pressed OK, set the path in the ImageText TextBox
            if ((dr.HasValue) && (dr.Value))
            {
                // Only the text box changes here. The brush gets the path on the next apply.
                ImageText.Text = ofd.FileName;
            }
        }
    }
}
