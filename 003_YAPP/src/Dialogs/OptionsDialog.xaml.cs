/*
 * Edits application options in a window. The constructor fills the controls from saved settings
 * (the painter-loading flag and path) and from TransformManager (section height and thread limit).
 * The two numeric controls write into TransformManager as soon as their value changes, so those
 * take effect even if the dialog is closed with the other button. The flag and path are stored
 * only when Button_Click_1 saves the settings.
 */
using System.Windows;
using YAPP.Properties;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
            checkBox1.IsChecked = Settings.Default.LoadSharpPainter;
            PaintPath.Text = Settings.Default.SharpPainterPath;
            scanSize.Value = YAPP.TransformObjects.TransformManager.SectionHeight;
            threadCount.Value = TransformObjects.TransformManager.MaxThreadCount;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // This is true only when the flag goes from off to on. The load message is then
            // published once, after the settings are saved and the window has closed; turning the
            // flag off, or leaving it on, publishes nothing.
            bool loadingTurnedOn = !Settings.Default.LoadSharpPainter && checkBox1.IsChecked.Value;
            Settings.Default.LoadSharpPainter = checkBox1.IsChecked.Value;
            Settings.Default.SharpPainterPath = PaintPath.Text;
            
            Settings.Default.Save();
            Close();
            if (loadingTurnedOn)
                LoadPaintNetMessage.Publish();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void scanSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty spinner yields null, which leaves the previous section height in place.
            if (scanSize.Value.HasValue)
                YAPP.TransformObjects.TransformManager.SectionHeight = scanSize.Value.Value;
        }

        private void threadCount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (threadCount.Value.HasValue)
                TransformObjects.TransformManager.MaxThreadCount = threadCount.Value.Value;
        }
    }
}
