using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class PasteTool
    {
        public const string NAME = "Paste";
        private static RoutedUICommand command;

        static PasteTool()
        {
            // The name doubles as the display text, and the command is owned by PasteTool.
            command = new RoutedUICommand(NAME, NAME, typeof (PasteTool));
            // Both Ctrl+V and Ctrl+Shift+V invoke the same command.
            command.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
            command.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control | ModifierKeys.Shift));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return command; }
        }
    }
}
