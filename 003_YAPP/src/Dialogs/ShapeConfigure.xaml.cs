/*
 * A single shared window for editing the brush and pen settings held on the drawing tools manager.
 * Request publishes a Show message, and the subscriber set up in the static constructor creates
 * the window once, loads the current settings into it and shows it. The button handled by
 * Button_Click_2 applies the settings, the one handled by Button_Click applies them and hides the
 * window, and cancel only hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using YAPP.ObjectParams;

namespace YAPP.Dialogs
{
	/// <summary>
	/// Interaction logic for ShapeConfigure.xaml
	/// </summary>
    public partial class ShapeConfigure : Window
    {
        private static ShapeConfigure _instance = null;

        static ShapeConfigure()
        {
            // This runs once, before the first use of the type, so Request always finds the
            // subscriber already registered.
            DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>( message =>
            {
                if (message.DialogType == "ShapeConfigure" && message.DialogMode == "Show")
                {
                    if (_instance == null)
                        _instance = new ShapeConfigure();
                    // The settings are reloaded on each Show, so edits left behind by a cancel do
                    // not carry over.
                    _instance.SetPropertiesFromObject(DrawingToolsManager.Instance);
                    _instance.Owner = Application.Current.MainWindow;
                    _instance.Show();
                }});

        }


        public static void Request()
        {
            // this launches everything
            DialogDoMessage.Publish("ShapeConfigure", "Show");
        }


        public ShapeConfigure()
        {
            this.InitializeComponent();
        }

        private void Complete()
        {
            DependencyObject currentBrush = (DependencyObject)DrawingToolsManager.Instance.GetValue(BrushParams.SelectedBrushProperty);
            Freezable currentBrushFreezable = currentBrush as Freezable;
            // A frozen brush cannot be modified, so an unfrozen copy replaces it before the
            // sub-panels write into it.
            if (currentBrushFreezable != null && currentBrushFreezable.IsFrozen)
            {
                currentBrush = currentBrushFreezable.CloneCurrentValue();
                DrawingToolsManager.Instance.SetValue(BrushParams.SelectedBrushProperty, currentBrush);
            }

			ApplyPropertiesToObject(DrawingToolsManager.Instance);
            // Listeners get Done only after the new values are on the manager.
            DialogDoMessage.Publish("ShapeConfigure", "Done");
		}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Complete();
            Hide();
        }

		// cancel button
		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
            Hide();
		}

		public void SetPropertiesFromObject(DependencyObject obj)
		{
			BrushConfigure.SetPropertiesFromObject(obj);
            PenConfigure.SetPropertiesFromObject(obj);
		}

		internal void ApplyPropertiesToObject(DependencyObject obj)
		{
			BrushConfigure.ApplyPropertiesToObject(obj);
			PenConfigure.ApplyPropertiesToObject(obj);
		}

		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			Complete();	
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window is never closed, only hidden, so the static instance stays usable.
            e.Cancel = true;
            Hide();
        }
    }
}
