/*
 * Supplies one shared routed command for handlers elsewhere to bind. It is built once in the
 * static constructor, uses the same text and name, and has no key gestures.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class AcquireTool
    {
        public const string NAME = "Acquire";
        private static RoutedUICommand acquireToolCommand;

        static AcquireTool()
        {
            acquireToolCommand = new RoutedUICommand(NAME, NAME, typeof (AcquireTool));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get { return acquireToolCommand; }
        }
    }
}
