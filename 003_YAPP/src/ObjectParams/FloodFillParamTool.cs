using System.Windows.Input;

namespace YAPP.ObjectParams
{
    public class FloodFillParamTool
    {
        public const string NAME = "FloodFillConfigure";

        static RoutedUICommand RotateToolCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return RotateToolCommand; }
        }

        /// <summary>
        /// Defines only the command, with no key gesture attached.
        /// </summary>
        static FloodFillParamTool()
        {
            RotateToolCommand = new RoutedUICommand(NAME, NAME, typeof(FloodFillParamTool));            
        }
    }
}
