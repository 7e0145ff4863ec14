/*
 * Holds one shared Redo routed command, created once in the static constructor, bound to Ctrl+Y
 * and exposed through a static property.
 */
#region

using System.Windows.Input;

#endregion

namespace YAPP.FileClipboardTools
{
    public class RedoTool
    {
        public const string NAME = "Redo";
        private static RoutedUICommand redoTool;

        static RedoTool()
        {
            redoTool = new RoutedUICommand(NAME, NAME, typeof (RedoTool));
            redoTool.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));

        }
        public static RoutedUICommand RoutedUICommand
        {
            get { return redoTool; }
            
        }
    }
}
