/*
 * Main ribbon window, which creates one AutoUpdateWindow on first load and makes itself that
 * window's owner.
 */
using System.Windows.Controls.Ribbon;
using System.Windows;
using YAPP.Dialogs;

namespace YAPP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : RibbonWindow
    {
        private AutoUpdateWindow _updateWindow;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps a repeated Loaded event from creating a second update window.
            if (_updateWindow == null)
            {
                _updateWindow = new AutoUpdateWindow();
                _updateWindow.Owner = this;
            }
        }
    }
}
