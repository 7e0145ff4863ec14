/*
 * Selection tool that sizes an ellipse selection by dragging. A press creates an OvalSelection,
 * wraps it in a DrawingVisualAdapter and adds it to the canvas as a selection. Moves until release
 * reshape it, with a redraw each time. The _sizing flag limits move and release handling to the
 * span after a press, and the selection and adapter stay referenced after release.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;
using YAPP.SelectionObjects;


namespace YAPP.SelectionTools
{
    [Export(typeof(ISelectionTool))]
    public class OvalSelectionTool : ISelectionTool
    {
        public const string NAME = "EllipseSelection";

        IEventAggregator _eventAggregator;
        DependencyObject _dependencyObject;
        DrawingVisualAdapter _adapter;
        OvalSelection _oval;
        /// <summary>
        /// True only between a press and its release.
        /// </summary>
        bool _sizing = false;
        private Cursor _cursor;

        public OvalSelectionTool()
        {
            var uri = new Uri("Images/circlehandcursor.cur", UriKind.Relative);
            using (System.IO.Stream cursorStream = Application.GetResourceStream(uri).Stream)
                this._cursor = new Cursor(cursorStream);
        }

        //// Mouse down
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _oval = new OvalSelection(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_oval);
            painterCanvas.AddNewSelection(_adapter);
            _sizing = true;
        }

        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            HandleFinished();
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            HandleFinished();
        }

        /// <summary>
        /// Redraws the selection created last; _adapter is null until the first press.
        /// </summary>
        private void HandleFinished()
        {
            _adapter.Draw();
        }

        /////Mouse move
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_sizing)
            {
                _oval.MouseMove(painterCanvas, e);
                _adapter.Draw();
            }
        }

        ////Mouse up
        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_sizing)
            {
                // The release position counts as a final resize step.
                _oval.MouseMove(painterCanvas, e);
                _adapter.Draw();

                _sizing = false;
            }
        }

        //// Get label
        public string Label
        {
            get
            {
                return NAME;
            }
        }

        //// Is this an undoable tool
        public bool Undoable
        {
            get
            {
                return true;
            }
        }

        ////populate control
        public object PopulateControl(DependencyObject dependencyObject)
        {
            // Keeps the dependency object it is given, and returns a red-bordered label control
            // for the tool.
            this._dependencyObject = dependencyObject;

            // Inside the initializer, Label on the right resolves to this tool's Label property,
            // so the control shows NAME.
            return new Label
            {
                Content = Label,
                BorderBrush = Brushes.Red,
                BorderThickness = new Thickness(2, 2, 2, 2),
            };
        }

        ////Event agggregator
        public IEventAggregator EventAggregator
        {
            get
            {
                return this._eventAggregator;
            }

            set
            {
                this._eventAggregator = value;
            }
        }

        /// <summary>
        /// Empty, so hit results passed on by the tools manager have no effect on this tool.
        /// </summary>
        public void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr)
        {
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            painterCanvas.Cursor = this._cursor;
        }
    }
}
