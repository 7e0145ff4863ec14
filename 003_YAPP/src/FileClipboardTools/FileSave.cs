using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    /// <summary>
    /// Holds the one Save command for the application.
    /// </summary>
    public class FileSave
    {
        /// <summary>
        /// Name of the command
        /// </summary>
        public const string NAME = "Save";

        /// <summary>
        /// Runs once before first use, so every caller shares this command and its Ctrl+S gesture.
        /// </summary>
        static FileSave()
        {
            // Initialize the command.
            fileSaveCommand = new RoutedUICommand(NAME, NAME, typeof(FileSave));

            // Define Input gestures.
            fileSaveCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
        }

        private static RoutedUICommand fileSaveCommand;

        /// <summary>
        /// ICommand object associated with this tool
        /// </summary>
        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return fileSaveCommand;
            }
        }
    }
}
