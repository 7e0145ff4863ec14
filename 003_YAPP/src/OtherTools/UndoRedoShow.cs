/*
 * Defines the shared UndoRedoShow routed command, bound to Ctrl+U, and a Label that returns the
 * command's name.
 */
using System.Windows.Input;

namespace YAPP.OtherTools
{
    public class UndoRedoShow
    {
        public const string NAME = "UndoRedoShow";

        public string Label { get { return NAME; } }

        static UndoRedoShow()
        {
            undoRedoShowCommand = new RoutedUICommand(NAME, NAME, typeof(UndoRedoShow));

            undoRedoShowCommand.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));
        }

        private static RoutedUICommand undoRedoShowCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get
            {
                return undoRedoShowCommand;
            }
        }
    }

}
