using System.Windows;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for RotateWindow.xaml
    /// </summary>
    public partial class RotateWindow : Window
    {
        public RotateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen angle in degrees, clockwise, brought into [0, 360) so that -90 reads as 270,
        /// the value PainterCanvas.Rotate checks before swapping width and height.
        /// </summary>
        public double SelectedAngle
        {
            get
            {
                double angle = r180.IsChecked == true ? 180 : r270.IsChecked == true ? 270
                             : custom.IsChecked == true ? customAngle.Value ?? 0 : 90;
                angle %= 360;
                return angle < 0 ? angle + 360 : angle;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The rotation is done with a TransformedBitmap, which takes quarter turns only.
            if (SelectedAngle % 90 != 0)
            {
                MessageBox.Show(this, "The angle must be a multiple of 90 degrees.", Title);
                return;
            }
            // A true DialogResult tells the ShowDialog caller to read SelectedAngle. Cancel leaves it unset.
            DialogResult = true;
        }
    }
}
