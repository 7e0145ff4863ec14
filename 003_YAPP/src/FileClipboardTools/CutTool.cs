/*
 * Supplies one shared routed command, created once when the type is first used, that fires on
 * Ctrl+X or Ctrl+Shift+X. The instance Label only repeats the command name.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class CutTool
    {
        public const string NAME = "Cut";
        private static RoutedUICommand cutTool;

        static CutTool()
        {
            cutTool = new RoutedUICommand(NAME, NAME, typeof (CutTool));
            cutTool.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control));
            cutTool.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Control | ModifierKeys.Shift));
        }

        public string Label
        {
            get { return NAME; }
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return cutTool; }
        }
    }
}
