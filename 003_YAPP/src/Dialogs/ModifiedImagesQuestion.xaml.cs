/*
 * Question window that records which of three answers was clicked and then closes; the caller
 * reads Choice afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for ModifiedImagesQuestion.xaml
    /// </summary>
    public partial class ModifiedImagesQuestion : Window
    {
        public enum eTypeOfSave
        {
            SaveAll,
            SaveNone,
            Cancel,
        }


        public eTypeOfSave Choice
        {
            get { return res; }
            set { res=value; }
        }

        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button reports Cancel.
        /// </summary>
        eTypeOfSave res = eTypeOfSave.Cancel;

        public ModifiedImagesQuestion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each button handler stores its answer before Close, so the value is in place when the
        /// caller resumes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            res = eTypeOfSave.SaveAll;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            res = eTypeOfSave.SaveNone;
            this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            res = eTypeOfSave.Cancel;
            this.Close();
        }
    }
}
