/*
 * Dialog that asks for a new size, either in absolute units or as a percentage of the size it was
 * opened with. The size constructor fills both boxes with that start size in absolute units.
 * Switching between Percent and Absolute calls UpdateValues, which converts both box values in
 * place. The value-changed handlers keep the start aspect ratio while Scale is checked, and they
 * stay idle during a conversion. After OK, SelectedSize turns the boxes back into an absolute
 * size, and OnlyCanvas reports the Canvas check box.
 */
using System.Windows;
using System.Windows.Controls;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for ResizeWindow.xaml
    /// </summary>
    public partial class ResizeWindow : Window
    {
        /// <summary>
        /// This is the reference size for every percent conversion and for the aspect ratio. The
        /// parameterless constructor leaves it at 0x0.
        /// </summary>
        private Size _start;
        private bool _converting;//set while UpdateValues converts, so the aspect rule does not mix units
        public ResizeWindow()
        {
            InitializeComponent();
        }

        public ResizeWindow(Size start)
            :this()
        {
            _start = start;
            heightDoubleUpDown.Value = _start.Height;
            widthDoubleUpDown.Value = _start.Width;

        }

        private void Percent_Checked(object sender, RoutedEventArgs e)
        {
            UpdateValues();
        }

        private void UpdateValues()
        {
            // While the window is not shown, no conversion happens and the boxes keep whatever
            // unit they already hold.
            if (IsVisible)
            {
                _converting = true;

                if (Percent.IsChecked != null && Percent.IsChecked.Value)
                {
                    // Absolute to percent: with a start height of 200, a box value of 50 becomes
                    // 25.
                    heightDoubleUpDown.Value = (heightDoubleUpDown.Value * 100) / _start.Height;
                    widthDoubleUpDown.Value = (widthDoubleUpDown.Value * 100) / _start.Width;
                }
                else
                {
                    // Percent to absolute: 25 percent of a start height of 200 becomes 50.
                    heightDoubleUpDown.Value = (heightDoubleUpDown.Value * _start.Height) / 100;
                    widthDoubleUpDown.Value = (widthDoubleUpDown.Value * _start.Width) / 100;
                }
                _converting = false;
            }
        }

        private void Absolute_Checked(object sender, RoutedEventArgs e)
        {
            UpdateValues();
        }

        public bool OnlyCanvas
        {
            get { 
                return Canvas.IsChecked.Value; 
            }
        }

        public Size SelectedSize
        {
            get
            {
                if (Percent.IsChecked != null && Percent.IsChecked.Value)
                {
                    // In percent mode the boxes hold percentages, so they are scaled by the start
                    // size. With a 200x100 start and 50 in both boxes, the result is 100x50.
                    return new Size(_start.Width * widthDoubleUpDown.Value.Value / 100.0, _start.Height * heightDoubleUpDown.Value.Value / 100.0);
                }
                else
                {
                    return new Size(widthDoubleUpDown.Value.Value, heightDoubleUpDown.Value.Value);
                }
            }
        }

        private void widthDoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            // Height follows the start aspect ratio. With a 200x100 start, a width of 300 gives a
            // height of 150; in percent both are the same.
            if (!_converting && Scale.IsChecked != null && Scale.IsChecked.Value)
            {
                // Equal percentages keep the ratio, so in percent mode the width is copied
                // straight across to the height.
                heightDoubleUpDown.Value = Percent.IsChecked == true ? widthDoubleUpDown.Value : (widthDoubleUpDown.Value * _start.Height) / _start.Width;
            }
        }

        private void heightDoubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
            if (!_converting && Scale.IsChecked != null && Scale.IsChecked.Value)
            {
                // This mirrors the width handler. With a 200x100 start, a height of 50 gives a
                // width of 100.
                widthDoubleUpDown.Value = Percent.IsChecked == true ? heightDoubleUpDown.Value : (heightDoubleUpDown.Value * _start.Width) / _start.Height;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult tells the caller to read SelectedSize and OnlyCanvas.
            this.DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // This closes the dialog without setting DialogResult, so the caller does not get a
            // true result.
            Close();
        }
    }
}
