/*
 * Shows a bitmap frame so the user can click a point on it, which is stored as the hot spot in the
 * image's own size units and read back through HotSpot once the dialog closes, with one button
 * confirming and the other cancelling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for CursorConfig.xaml
    /// </summary>
    public partial class CursorConfig : Window
    {
        private Point res = new Point(0, 0);

        public Point HotSpot
        {
            get { return res; }
            set { res = value; }
        }
        public CursorConfig()
        {
            InitializeComponent();
            // Nearest-neighbour scaling keeps enlarged pixels sharp, so a click lands on a visible
            // pixel.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetBitmapScalingMode(Thumb, BitmapScalingMode.NearestNeighbor);
        }
        
        public CursorConfig(BitmapFrame frame)
            : this()
        {
            Thumb.Source = frame;
        }

        private void Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            res = e.GetPosition(Thumb);
            // Maps the click from displayed size to source size; clicking (50,50) on a 100-wide
            // thumb of a 32-wide image gives (16,16).
            res = new Point(res.X * Thumb.Source.Width / Thumb.Width, res.Y * Thumb.Source.Height / Thumb.Height);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // True tells the caller to use HotSpot.
            DialogResult = true;
            Close();
        }
    }
}
