using System.Windows.Input;

namespace YAPP.TransformTools
{
    public class ResizeTool
    {
        public const string NAME = "Resize";

        /// <summary>
        /// Unlike SelectAll, this command gets no key gesture.
        /// </summary>
        static ResizeTool()
        {
            ResizeToolCommand =
                new System.Windows.Input.RoutedUICommand(NAME, NAME, typeof(ResizeTool));
        }

        public static void ApplyResize(Framework.IEventAggregator eventAggregator, System.Windows.Size sz, bool onlyCanvas)
        {
            // Subscribers read the "Size" and "OnlyCanvas" keys, so these names must match theirs.
            // OnlyCanvas true asks for the canvas alone to be resized.
            ResizeMessage _message = new ResizeMessage();
            _message.Properties["Size"] = sz;
            _message.Properties["OnlyCanvas"] = onlyCanvas;
            eventAggregator.Publish<ResizeMessage>(_message);
        }

        public static System.Windows.Input.RoutedUICommand RoutedUICommand
        {
            get
            {
                return ResizeToolCommand;
            }
        }

        private static RoutedUICommand ResizeToolCommand;
    }
}
