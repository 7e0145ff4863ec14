/*
 * Exposes one shared routed UI command named "YAPPSettings", created once in the static
 * constructor with YappSettings as its owner type.
 */
using System.Windows.Input;

namespace YAPP.FileClipboardTools
{
    public class YappSettings
    {
        public const string NAME = "YAPPSettings";
        private static RoutedUICommand settingsCommand;

        static YappSettings()
        {
            settingsCommand = new RoutedUICommand(NAME, NAME, typeof(YappSettings));
        }

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return settingsCommand;
            }
        }

    }
}
