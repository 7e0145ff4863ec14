/*
 * Defines the "Rotate" routed command with no keyboard gesture, and sends rotation requests
 * through the event aggregator.
 */
using System.Windows.Input;
using YAPP.Framework;

namespace YAPP.TransformTools
{
    public class RotateTool
    {
        public const string NAME = "Rotate";

        static RoutedUICommand RotateToolCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return RotateToolCommand; }
        }

        static RotateTool()
        {
            RotateToolCommand = new RoutedUICommand(NAME, NAME, typeof(RotateTool));            
        }

        public static void ApplyRotate(IEventAggregator eventAggregator, double angle)
        {
            var resizeMessage = new ResizeMessage();
            // The angle is stored under the "Rotate" key of a ResizeMessage and published to the
            // given aggregator.
            resizeMessage.Properties[NAME] = angle;
            eventAggregator.Publish(resizeMessage);
        }
    }
}
