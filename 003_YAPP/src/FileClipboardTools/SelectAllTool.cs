using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class SelectAllTool
    {
        public const string NAME = "SelectAll";

        /// <summary>
        /// One command instance, bound to Ctrl+A, is shared by every binding that uses SelectAll.
        /// </summary>
        static SelectAllTool()
        {
            selectAllTool = 
                new System.Windows.Input.RoutedUICommand(NAME, NAME, typeof(SelectAllTool));
            selectAllTool.InputGestures.Add(new KeyGesture(System.Windows.Input.Key.A,
                System.Windows.Input.ModifierKeys.Control));
        }

        public static System.Windows.Input.RoutedUICommand RoutedUICommand
        {
            get
            {
                return selectAllTool;
            }
        }

        private static System.Windows.Input.RoutedUICommand selectAllTool;
    }
}
