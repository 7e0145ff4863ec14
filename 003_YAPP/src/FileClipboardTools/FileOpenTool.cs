using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    /// <summary>
    /// Holds the one Open command for the application. The whole app shares it, and Ctrl+O is
    /// attached once, when the type initialises.
    /// </summary>
    public class FileOpenTool
    {
        /// <summary>
        /// Name of Tool
        /// </summary>
        public const string NAME = "Open";
        /// <summary>
        /// The idea behing all these things is to create a tool object that has 
        /// icons and actions, and then
        /// a data interface that knows how to add the icons to the ribbon
        /// and bind the action to the tool
        /// </summary>
        static FileOpenTool()
        {
            // Initialize the command.
            fileOpenCommand = new RoutedUICommand(NAME, NAME, typeof(FileOpenTool));

            // Define Input gestures.
            fileOpenCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
        }

        private static RoutedUICommand fileOpenCommand;

        /// <summary>
        /// ICommand object associated with this tool
        /// </summary>
        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return fileOpenCommand;
            }
        }
    }
}
