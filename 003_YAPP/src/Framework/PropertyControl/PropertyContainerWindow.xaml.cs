/*
 * Shows a dialog whose ContainerPanel is filled with controls built by a PropertiesConfigure
 * object, titled from that object. OK and Apply write the values back through ApplyChanges, but
 * only when the window was created with runningFilter true. In that mode OK and Cancel also set
 * DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using YAPPAddinCore;

namespace YAPP.Framework.PropertyControl {

	/// <summary>
	/// Interaction logic for PropertyContainerWindow.xaml
	/// </summary>
	public partial class PropertyContainerWindow : Window {

		PropertiesConfigure _props = null;

        /// <summary>
        /// When false, Apply does nothing, OK and Cancel only close the window, and DialogResult is
        /// never set.
        /// </summary>
        private bool _runningFilter = false;

		public PropertyContainerWindow() {
			InitializeComponent();
		}

		public PropertyContainerWindow(PropertiesConfigure props, bool runningFilter)
			: this() {
            _runningFilter = runningFilter;
			Title = props.Title;

			try {
				props.CreateControls(ContainerPanel);
			}
			catch (System.Exception ex) {
				ContainerPanel.Children.Clear();
				Label lbl = new Label();
				lbl.Content = ex.Message;
				ContainerPanel.Children.Add(lbl);
			}
			_props = props;
			this.Owner = Application.Current.MainWindow;
		}

		private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			UpdateValuesFromControls();
            if(_runningFilter)
            {
                DialogResult = true;
            }
			Close();
		}

		private void ApplyButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			UpdateValuesFromControls();
			e.Handled = true;   //do not close the window
		}

		private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if(_runningFilter)
            {
                DialogResult = false;
            }
			Close();
		}

		private void UpdateValuesFromControls() {
			// _props stays null only when the parameterless constructor was used.
			if (_runningFilter && _props != null) {
				_props.ApplyChanges();
			}
		}

	}
}
