using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using YAPP;
using System.Windows.Ink;
using YAPP.SelectionObjects;
using Microsoft.Win32;
using YAPP.SelectionTools;
using YAPP.Framework;
using System.Windows.Controls;
using YAPP.Controls;

namespace YAPP.TransformTools
{
    /// <summary>
    /// Holds only the routed command for resizing a selection; unlike the transform and
    /// undo-history commands, it has no key gesture.
    /// </summary>
    public class ResizeSelectionTool
    {
        public const string NAME = "ResizeSelection";

        static ResizeSelectionTool()
        {
            ResizeSelectionToolCommand = new RoutedUICommand(NAME, NAME, typeof(ResizeSelectionTool));
        }

        private static RoutedUICommand ResizeSelectionToolCommand;

        public static RoutedUICommand RoutedUICommand
        {
            get { return ResizeSelectionToolCommand; }
        }
    }
}
