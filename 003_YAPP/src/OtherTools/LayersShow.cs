/*
 * Defines a routed UI command named LayersShow, created once in the static constructor with
 * Ctrl+Shift+L as its key gesture and exposed through a static property. Label returns the same
 * name.
 */
using System.Windows.Input;

namespace YAPP.OtherTools
{
    public class LayersShow
    {
        public const string NAME = "LayersShow";
        public string Label
        {
            get
            {
                return NAME;
            }
        }

        static LayersShow()
        {
            layersShowCommand = new RoutedUICommand(
                NAME, NAME, typeof(LayersShow));

            // Now setup the Keybinding
            layersShowCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift));
        }

        private static RoutedUICommand layersShowCommand;
        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return layersShowCommand;
            }
        }
    }
}
