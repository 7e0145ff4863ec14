/*
 * Defines a shared Resize routed UI command with no key gesture, plus a helper that carries a new
 * size and an only-canvas flag to subscribers as a ResizeMessage.
 */
using System.Windows.Input;

namespace YAPP.TransformTools
{
    public class ResizeTool
    {
        public const string NAME = "Resize";

        static ResizeTool()
        {
            ResizeToolCommand =
                new RoutedUICommand(NAME, NAME, typeof(ResizeTool));
        }

        public static void ApplyResize(Framework.IEventAggregator eventAggregator, System.Windows.Size sz, bool onlyCanvas)
        {
            ResizeMessage message = new ResizeMessage();
            // Subscribers read these values back by the keys Size and OnlyCanvas, stored boxed.
            message.Properties["Size"] = sz;
            message.Properties["OnlyCanvas"] = onlyCanvas;
            eventAggregator.Publish<ResizeMessage>(message);
        }

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return ResizeToolCommand;
            }
        }

        private static RoutedUICommand ResizeToolCommand;
    }
}
