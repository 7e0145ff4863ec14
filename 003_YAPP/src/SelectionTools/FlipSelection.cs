/*
 * Exposes one shared routed UI command named "FlipSelection", created once in the static
 * constructor with FlipSelection as its owner type.
 */
using System.Windows.Input;

namespace YAPP.SelectionTools
{
    public class FlipSelection
    {
        public const string NAME = "FlipSelection";
        private static RoutedUICommand FlipSelectionCommand;

        static FlipSelection()
        {
            FlipSelectionCommand = new RoutedUICommand(NAME, NAME, typeof(FlipSelection));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return FlipSelectionCommand;
            }
        }

    }
}
