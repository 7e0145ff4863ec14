using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class DeleteTool
    {
        public const string NAME = "Delete";
        private static RoutedUICommand command;

        static DeleteTool()
        {
            // The name doubles as the display text, and the command is owned by DeleteTool.
            command = new RoutedUICommand(NAME, NAME, typeof (DeleteTool));
            // The Del key is the only way to fire it: no ribbon button binds it.
            command.InputGestures.Add(new KeyGesture(Key.Delete));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return command; }
        }
    }
}
