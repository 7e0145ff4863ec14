/*
 * Defines the "FloodFillConfigure" routed command, created once by its static constructor and
 * given no keyboard gesture.
 */
using System.Windows.Input;

namespace YAPP.ObjectParams
{
    public class FloodFillParamTool
    {
        public const string NAME = "FloodFillConfigure";

        static RoutedUICommand floodFillCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return floodFillCommand; }
        }

        static FloodFillParamTool()
        {
            floodFillCommand = new RoutedUICommand(NAME, NAME, typeof(FloodFillParamTool));            
        }
    }
}
