/*
 * Paints a cached filtered image onto the canvas with pen strokes. A click with no image yet, or
 * with Left Ctrl held, publishes a TransformMessage and keeps the WBM it carries back. Later
 * clicks start a FilterPen stroke that MouseMove extends and MouseUp finishes. A non-null
 * _filterPen marks a stroke in progress, which also picks the cursor.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class FilterPenTool : IDrawingTool
    {
        DrawingVisualAdapter _adapter;
        YAPP.DrawingObjects.FilterPen _filterPen;
        WriteableBitmap _filteredImage;

        public const string NAME = "FilterPen";

        #region IDrawingTool Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            try
            {
                // Left Shift drops the cached image, so the next plain click fetches a fresh one
                // instead of painting.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    _filteredImage = null;
                    return;
                }
                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || _filteredImage == null)
                {
                    // The reply is read from tm.WBM straight after Publish, so a handler must fill
                    // it during that call; this click starts no stroke.
                    TransformMessage tm = new TransformMessage();
                    tm.Properties["GetCurrentFilter"] = null;
                    DrawingToolsManager.Instance.EventAggregator.Publish(tm);

                    _filteredImage = tm.WBM;
                    if (_filteredImage.CanFreeze) _filteredImage.Freeze();
                    return;
                }
                else
                {
                    _filterPen = new YAPP.DrawingObjects.FilterPen(painterCanvas, e, painterCanvas.PainterCanvasEnvironment, _filteredImage);
                    _adapter = new DrawingVisualAdapter(_filterPen);
                    painterCanvas.AddNewDrawingObject(_adapter);
                }
            }
            catch { }
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_filterPen == null) return;
            _filterPen.MouseMove(painterCanvas, e);
            _adapter.Draw();
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_filterPen == null) return;

            // The release point is fed in as a final move before MouseUp, so the stroke reaches
            // where the button was let go; the pen is then disposed and cleared.
            _filterPen.MouseMove(painterCanvas, e);
            _adapter.Draw();
            _filterPen.MouseUp();
            _adapter = null;
            _filterPen.Dispose();
            _filterPen = null;
        }

        public string Label
        {
            get { return NAME;}
        }

        public bool Undoable
        {
            get { return true; }
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            painterCanvas.Cursor = _filterPen == null ? Cursors.Pen : Cursors.SizeAll;
        }
        #endregion
    }
}
