/*
 * Lets the user pick a colour and publishes it as a flood-fill configure message. One button
 * publishes and closes, one closes without publishing, and one publishes while leaving the window
 * open.
 */
using System.Windows;
using System.Windows.Controls;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Chooses the flood fill colour.
    /// </summary>
    public partial class FloodFillConfigure : Window
    {
        public FloodFillConfigure()
        {
          InitializeComponent();
        }

        public FloodFillConfigure(System.Drawing.Color col) : this()
        {
            // Copies alpha and RGB from the System.Drawing colour into the WPF picker's colour
            // type; this() runs InitializeComponent first so colorPicker2 exists.
            colorPicker2.SelectedColor = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
          SendMessage();
          this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
          this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
           SendMessage();
        }

        private void SendMessage()
        {
            // Sends the picker's current colour each time it is called.
            ConfigureMessage.Publish( ConfigureMessage.eTypes.FloodFillConfigure , colorPicker2.SelectedColor) ;
        }
    }
}
