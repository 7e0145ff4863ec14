/*
 * Creates and edits text objects on the canvas through a single reusable TextBox overlay. Dragging
 * a press and release sizes a new Text object. On release the drawn object is hidden and the
 * TextBox is shown in its place. A TextToolMessage that is not a done message reopens the same
 * editor for an existing object. Losing focus commits the typed text, or removes the object if it
 * is empty or has no size, and then publishes a done message. The fields _adapter and _text hold
 * the object being edited and are cleared when editing finishes.
 */
using YAPP.DrawingObjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class TextTool : IDrawingTool
    {
        public const string NAME = "Text";
        DrawingVisualAdapter _adapter;
        TextBox textBox;
        Text _text;

        public TextTool()
        {
            // Subscribing in the constructor means the tool needs DrawingToolsManager.Instance and
            // its aggregator to exist before it is built. The message must carry a "DVA" adapter
            // whose DrawingObject is a Text, and a "Canvas".
            DrawingToolsManager.Instance.EventAggregator.Subscribe<TextToolMessage>(message =>
            {
                if(!message.IsDoneMessage)
                {
                    _adapter = message.Properties["DVA"] as DrawingVisualAdapter;
                    _text = _adapter.DrawingObject as Text;
                    ShowTextBox(message.Properties["Canvas"] as PainterCanvas);
                }
            });
        }

        #region IDrawingTool Members

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return true; }
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // While the editor is open a press does not start a new object, so the click leaves
            // the current edit in place and lets focus change end it.
            if (textBox != null && textBox.IsVisible)
            {
                return;
            }

            _text = new Text(painterCanvas, e, painterCanvas.PainterCanvasEnvironment);
            _adapter = new DrawingVisualAdapter(_text);

            painterCanvas.AddNewDrawingObject(_adapter);
        }

        void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            HandleFinished();
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            HandleFinished();
        }

        private void HandleFinished()
        {
            // Both LostFocus and LostKeyboardFocus call this, so the second call finds _adapter
            // already cleared and returns without publishing a second done message.
            if (_adapter == null)
            {
                return;
            }

            textBox.Visibility = Visibility.Hidden;
            // Restores the opacity that MouseUp set to zero while the TextBox covered the object.
            _adapter.Opacity = 1.0;

            if (_text == null)
            {
                return;
            }

            // Empty text or a zero width or height removes the object from its canvas instead of
            // keeping an invisible shape. Otherwise the typed text is stored and redrawn.
            if (string.IsNullOrEmpty(textBox.Text) || _text.Width == 0.0 || _text.Height == 0.0)
            {
                if (_adapter.Parent != null)
                    ((PainterCanvas)_adapter.Parent).RemoveDrawingObject(_adapter);
            }
            else
            {
                _text.TextContent = textBox.Text;
                _adapter.Draw();
            }

            _text = null;
            _adapter = null;

            // Sent on both the keep and the remove paths, so listeners learn that editing ended
            // either way.
            TextToolMessage.PublishDone();
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_text == null)
            {
                return;
            }

            // While the editor is visible, moves no longer resize the object.
            if (textBox != null && textBox.Visibility == Visibility.Visible)
            {
                return;
            }

            _text.MouseMove(painterCanvas, e);

            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_text == null)
            {
                return;
            }

            // A click without a drag leaves a zero-sized object, which is removed at once and no
            // editor opens.
            if (_text.Width == 0 || _text.Height == 0)
            {
                ((PainterCanvas)_adapter.Parent).RemoveDrawingObject(_adapter);
                _text = null;
                _adapter = null;
                return;
            }

            if (textBox == null || textBox.Visibility != Visibility.Visible)
            {
                // The release point is applied as a final move to fix the size. Then the drawn
                // object is hidden so only the TextBox shows over it.
                _text.MouseMove(painterCanvas, e);
                _adapter.Opacity = 0;

                ShowTextBox(painterCanvas);
            }
        }

        public void ShowTextBox(PainterCanvas painterCanvas)
        {
            // The TextBox is created once, with its handlers attached once, and is reused for
            // every later edit.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.Visibility = Visibility.Visible;
                textBox.AcceptsReturn = true;
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.LostFocus += new RoutedEventHandler(textBox_LostFocus);
                textBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textBox_LostKeyboardFocus);
            }

            // Font settings are copied from the current selection each time, so an edit uses the
            // font chosen now rather than the one used when the object was drawn.
            textBox.FontFamily = DrawingToolsManager.Instance.SelectedFont.SelectedFontFamily;
            textBox.FontSize = DrawingToolsManager.Instance.SelectedFont.SelectedFontSize;
            textBox.FontStretch = DrawingToolsManager.Instance.SelectedFont.SelectedFontStretch;
            textBox.FontStyle = DrawingToolsManager.Instance.SelectedFont.SelectedFontStyle;
            textBox.FontWeight = DrawingToolsManager.Instance.SelectedFont.SelectedFontWeight;
            textBox.TextDecorations = DrawingToolsManager.Instance.SelectedFont.SelectedTextDecorations;
            // Requires _text to be set, which both MouseUp and the message handler ensure before
            // calling.
            textBox.Text = _text.TextContent;
            textBox.Width = _text.Width;
            textBox.Height = _text.Height;

            var oldParent = textBox.Parent as PainterCanvas;

            // The TextBox can belong to only one parent, so it is taken off a different canvas
            // before it is added to this one.
            if (oldParent != null && oldParent != painterCanvas)
            {
                oldParent.Children.Remove(textBox);
            }

            if (!painterCanvas.Children.Contains(textBox))
            {
                painterCanvas.Children.Add(textBox);
            }

            Canvas.SetLeft(textBox, _text.Left);
            Canvas.SetTop(textBox, _text.Top);
            textBox.Visibility = Visibility.Visible;
            // Focusing the box matters because losing that focus later is what commits the edit.
            textBox.Focus();
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            // IBeam shows while idle and SizeAll while a text object is being sized or edited.
            painterCanvas.Cursor = _text == null ? Cursors.IBeam : Cursors.SizeAll;
        }

        #endregion

    }
}
