using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class UndoTool
    {
        public const string NAME = "Undo";
        private static RoutedUICommand command;

        static UndoTool()
        {
            // The name doubles as the display text, and the command is owned by UndoTool.
            command = new RoutedUICommand(NAME, NAME, typeof (UndoTool));
            command.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return command; }
        }
    }
}
