/*
 * Defines the application-wide "Print" routed command, created once by the static constructor and
 * bound to Ctrl+P.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class PrintTool
    {
        public const string NAME = "Print";

        static RoutedUICommand PrintToolCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return PrintToolCommand; }
        }

        static PrintTool()
        {
            PrintToolCommand = new RoutedUICommand(NAME, NAME, typeof(PrintTool));
            PrintToolCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
        }
    }
}
