/*
 * Defines one shared routed Copy command, created in the static constructor with Ctrl+C and
 * Ctrl+Shift+C gestures and exposed through RoutedUICommand for command bindings.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class CopyTool
    {
        static RoutedUICommand copyTool;

        public const string NAME = "Copy";
        static CopyTool()
        {
            copyTool = new RoutedUICommand(NAME, NAME, typeof(CopyTool));
            // Add Keyboard Combinations for using
            copyTool.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            copyTool.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift));

        }

        public static RoutedUICommand RoutedUICommand { get { return copyTool; } }

       
    }
}
