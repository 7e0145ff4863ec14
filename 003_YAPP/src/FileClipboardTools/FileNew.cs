/*
 * Holds one routed New command, built once in the static constructor with Ctrl+N as its key
 * gesture, and shared through the RoutedUICommand property.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class FileNew
    {
        static FileNew()
        {
            // Initialize the command.
            fileNewCommand = new RoutedUICommand(NAME, NAME, typeof(FileNew));

            // Define Input gestures.
            fileNewCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
        }

        public const string NAME = "New";

        private static RoutedUICommand fileNewCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return fileNewCommand;
            }
        }
    }
}
