/*
 * A window that asks how a paste should be applied. Each of its four buttons stores one choice in
 * Choice and closes the window, so the caller reads Choice after the window closes.
 */
using System.Windows;
using System.Windows.Controls;


namespace YAPP.Dialogs
{
	/// <summary>
	/// Interaction logic for NewOrInPlacePaste.xaml
	/// </summary>
	public partial class NewOrInPlacePaste : Window
	{
		/// <summary>
		/// Starts as Cancel, the enum's zero value, so closing the window without pressing any
		/// button reads as Cancel.
		/// </summary>
		private eTypeOfPaste res;

		public enum eTypeOfPaste
		{
			Cancel,
			New,
			Selection,
			Layer
		};

		public eTypeOfPaste Choice
		{
			get { return res; }
			set { res = value; }
		}

		public NewOrInPlacePaste()
		{
			this.InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			res = eTypeOfPaste.New;
			Close();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			res = eTypeOfPaste.Selection;
			Close();
		}

		// cancel button
		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			res = eTypeOfPaste.Cancel;
			Close();
		}

		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
			res = eTypeOfPaste.Layer;
			Close();
		}
	}
}
