/*
 * Clone-paint tool that copies from a chosen source point onto the canvas. A right click records
 * the source point and a snapshot of the canvas top frame, and a second right click clears both. A
 * left press while a source is set creates a ClonePaint stroke, wraps it in an adapter and adds it
 * to the canvas. Moves and the release feed the pointer to that stroke and redraw it; the release
 * then disposes the stroke. A tomato-outlined rectangle marks the source area: it is added on the
 * first move of a stroke and removed on release or when the source is cleared.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.DrawingObjects;

namespace YAPP.DrawingTools
{

    [Export(typeof (IDrawingTool))]
    public class ClonePaintTool : IDrawingTool
    {
        public const string NAME = "ClonePaint";
        /// <summary>
        /// Null means no source is chosen; this decides both the cursor and whether a left press
        /// starts a stroke.
        /// </summary>
        private Point? _clonePoint = null;
        private DrawingVisualAdapter _adapter;
        private ClonePaint _clonePaint;
        /// <summary>
        /// Captured once when the source is set and handed to every stroke until the source is
        /// cleared.
        /// </summary>
        private BitmapFrame _startImage;
        /// <summary>
        /// This class only positions the marker at the source point; it is passed to each
        /// ClonePaint along with the canvas.
        /// </summary>
        private System.Windows.Shapes.Rectangle _sourceArea;

        public ClonePaintTool()
        {
            _sourceArea = new System.Windows.Shapes.Rectangle();
            _sourceArea.Fill = Brushes.Transparent;
            _sourceArea.Stroke = Brushes.Tomato;
            _sourceArea.StrokeThickness = 1d;
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // The right button acts as a toggle: the first click sets the source, the next one
            // clears it and removes the marker.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (_clonePoint == null)
                {
                    _startImage = painterCanvas.TopFrame;
                    _clonePoint = e.GetPosition(painterCanvas);
                    Canvas.SetLeft(_sourceArea, _clonePoint.Value.X);
                    Canvas.SetTop(_sourceArea, _clonePoint.Value.Y);
                }
                else
                {
                    _clonePoint = null;
                    _startImage = null;
                    painterCanvas.Children.Remove(_sourceArea);
                }
            }
            else
            {
                // Without a source, a press creates nothing, so _clonePaint stays null and
                // MouseMove and MouseUp return early.
                if (_clonePoint != null)
                {
                    _clonePaint = new ClonePaint(painterCanvas, e, _clonePoint.Value, _startImage, painterCanvas.PainterCanvasEnvironment, _sourceArea);
                    _adapter = new DrawingVisualAdapter(_clonePaint);
                    painterCanvas.AddNewDrawingObject(_adapter);
                }
            }
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_clonePaint == null)
            {
                return;
            }

            // The Contains check matters because adding an element that already has a parent to
            // Children throws in WPF.
            if (!painterCanvas.Children.Contains(_sourceArea))
            {
                painterCanvas.Children.Add(_sourceArea);
            }

            _clonePaint.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_clonePaint == null)
            {
                return;
            }

            // The release position is applied before finishing, so the stroke ends where the
            // button was let go.
            _clonePaint.MouseMove(painterCanvas, e);
            _adapter.Draw();

            // Only the stroke is dropped; the source point and snapshot stay, so the next left
            // press clones from the same source again.
            _adapter = null;
            _clonePaint.Dispose();
            _clonePaint = null;
            painterCanvas.Children.Remove(_sourceArea);
        }

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return true; }
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            // Cross is shown while no source is set, Pen once one is.
            painterCanvas.Cursor = _clonePoint == null ? Cursors.Cross : Cursors.Pen;
        }


    }
}
