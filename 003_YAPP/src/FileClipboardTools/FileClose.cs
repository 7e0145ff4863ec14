/*
 * Defines the application-wide "Close" routed command, created once by the static constructor and
 * bound to Ctrl+Q.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class FileClose
    {
        public const string NAME = "Close";

        static RoutedUICommand fileCloseCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return fileCloseCommand; }
        }

        static FileClose()
        {
            fileCloseCommand = new RoutedUICommand(NAME, NAME, typeof(FileClose));            
            fileCloseCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
        }
    }
}
