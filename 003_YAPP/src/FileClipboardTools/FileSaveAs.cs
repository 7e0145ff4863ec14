using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class FileSaveAs
    {
        public const string NAME = "SaveAs";
        private static RoutedUICommand command;

        static FileSaveAs()
        {
            // The name doubles as the display text, and the command is owned by FileSaveAs.
            command = new RoutedUICommand(NAME, NAME, typeof (FileSaveAs));
            command.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return command; }
        }
    }
}
