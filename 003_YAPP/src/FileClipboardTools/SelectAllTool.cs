/*
 * Provides one shared SelectAll routed UI command, built once in the static constructor with
 * Ctrl+A as its key gesture and read through the static RoutedUICommand property.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class SelectAllTool
    {
        public const string NAME = "SelectAll";

        static SelectAllTool()
        {
            selectAllTool = 
                new RoutedUICommand(NAME, NAME, typeof(SelectAllTool));
            selectAllTool.InputGestures.Add(new KeyGesture(Key.A,
                ModifierKeys.Control));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return selectAllTool;
            }
        }

        private static RoutedUICommand selectAllTool;
    }
}
