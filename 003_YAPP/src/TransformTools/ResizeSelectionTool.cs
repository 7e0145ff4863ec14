/*
 * Holds the shared ResizeSelection routed command; unlike the other commands it is given no
 * keyboard gesture.
 */
using System.Windows.Input;

namespace YAPP.TransformTools
{
    public class ResizeSelectionTool
    {
        public const string NAME = "ResizeSelection";

        static ResizeSelectionTool()
        {
            ResizeSelectionToolCommand = new RoutedUICommand(NAME, NAME, typeof(ResizeSelectionTool));
        }

        private static RoutedUICommand ResizeSelectionToolCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return ResizeSelectionToolCommand; }
        }
    }
}
