/*
 * Defines one static routed command for print setup, named and labelled with NAME and bound to
 * Ctrl+Shift+P, which command bindings reach through the static property.
 */
using System.Windows.Input;


namespace YAPP.FileClipboardTools
{
    public class PrintSetupTool
    {
        public const string NAME = "PrintSetup";

        private static RoutedUICommand PrintSetupCommand;
        static PrintSetupTool()
        {
            //Define custom command.
            PrintSetupCommand = new RoutedUICommand(NAME, NAME, typeof(PrintSetupTool));

            //Set gesture to command explicitly
            PrintSetupCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Shift|ModifierKeys.Control));
        }

       public static RoutedUICommand RoutedUICommand {
           get { 
               return PrintSetupCommand; 
           } 
       }
    }
}
