/*
 * A MEF-exported tool for rectangular selections. MouseDown creates a RectangleSelection, wraps it
 * in a DrawingVisualAdapter and registers it on the canvas as a selection. MouseMove then resizes
 * and redraws it while _sizing is set, and MouseUp applies the final point and ends sizing. Each
 * instance loads its own cursor from an application resource, and HandleCursor puts it on the
 * canvas. PopulateControl returns a red-bordered label showing NAME.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.SelectionObjects;
namespace YAPP.SelectionTools
{
    /// <summary>
    /// Captures a selection of a visual
    /// </summary>
    [Export(typeof(ISelectionTool))]
    public class RectangleSelectionTool : ISelectionTool
    {
        public const string NAME = "Selection";

        YAPP.Framework.IEventAggregator _eventAggregator;
        DependencyObject _dependencyObject;

        private DrawingVisualAdapter _adapter;
        private RectangleSelection _rectangle;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp, so moves outside a drag change nothing.
        /// </summary>
        private bool _sizing;
        Cursor _cursor;

        public RectangleSelectionTool()
        {
            // load our custom cursor image; HandleCursor gives it to the painter canvas
            Uri uri = new Uri("Images/Bluehandcursor.cur", UriKind.Relative);
            using (System.IO.Stream cursorStream = Application.GetResourceStream(uri).Stream)
                _cursor = new Cursor(cursorStream);
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // Each press starts a new selection and replaces the references to the previous
            // rectangle and adapter.
            _rectangle = new RectangleSelection(painterCanvas, e,painterCanvas.PainterCanvasEnvironment);

            _adapter = new DrawingVisualAdapter(_rectangle);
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
        /// Needs a prior MouseDown, since _adapter is only assigned there.
        /// </summary>
        private void HandleFinished()
        {
            _adapter.Draw();
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (!_sizing) return;
            // resize the adjust point of the DrawingAdapter
            _rectangle.MouseMove(painterCanvas,e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (!_sizing) return;

            // Applies the release point before clearing _sizing, so the final size matches where
            // the button was let go.
            _rectangle.MouseMove(painterCanvas, e);
            _adapter.Draw();
            _sizing = false;
        }

        public string Label
        {
            get { return NAME; }
        }

        /// <summary>
        /// Reports this tool's actions as undoable.
        /// </summary>
        public bool Undoable
        {
            get { return true; }
        }

        public object PopulateControl(System.Windows.DependencyObject dependencyObject)
        {
            // Kept in a field; nothing else in this class reads it.
            _dependencyObject = dependencyObject;
            return new System.Windows.Controls.Label() { Content = Label, BorderBrush = Brushes.Red, BorderThickness = new Thickness(2,2,2,2) };
        }

        public YAPP.Framework.IEventAggregator EventAggregator
        {
            get
            {
               return _eventAggregator;
            }
            set
            {
                _eventAggregator = value;
            }
        }


        /// <summary>
        /// Hits are ignored; selection happens through the mouse handlers.
        /// </summary>
        public void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr) { }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            // use the cursor thats defined for this instance. We dont want every RectangleSelectionTool
            // share a static cursor
            painterCanvas.Cursor = _cursor;
        }
    }
}
