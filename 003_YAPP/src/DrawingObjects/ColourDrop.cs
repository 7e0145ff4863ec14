/*
 * Acts as an eyedropper. On creation it takes a frozen copy of the canvas top layer and publishes
 * the colour under the pointer, and each later mouse move publishes again from that same snapshot.
 * Each pixel is read straight from the back buffer as four bytes in blue, green, red, alpha order,
 * then sent through the tools manager's event aggregator. The other interface members do nothing:
 * it draws nothing, is never hit and keeps no state.
 */
#region Using Directives

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace YAPP.DrawingObjects
{
    public class ColourDrop : IDrawingObject
    {
        /// <summary>
        /// Assigned only in the constructor, so every move samples the canvas as it was at
        /// mouse-down.
        /// </summary>
        WriteableBitmap _target;
        public ColourDrop(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {

            _target = painterCanvas.GetTopCopy();
            // Freezing makes the snapshot unmodifiable for the rest of this object's life.
            _target.Freeze();
            Point point = e.GetPosition(painterCanvas);

            PublishColour(point, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
        }

        /// <summary>
        /// Ctrl sends the pixel as Colour plus a transparent PenColour. Shift alone sends Colour,
        /// and no modifier sends FillColour. A new message is published on every call whose point
        /// lies inside the bitmap; a point outside it publishes nothing.
        /// </summary>
        private unsafe void PublishColour(Point point, bool pen)
        {
            // Rejects outside points so the pointer below never leaves the back buffer. Fractional
            // points inside pass and are truncated later; for example, X = 9.7 on a 10-pixel-wide
            // bitmap reads column 9.
            if (point.X < 0 || point.Y < 0 || point.X >= _target.PixelWidth || point.Y >= _target.PixelHeight)
                return;
            ColourChoiceMessage message = new ColourChoiceMessage();
            byte* pCurrent = CoordsToPointerRGB(point);
            if (pen)
            {
                message.Properties["Colour"] = Color.FromArgb(pCurrent[3], pCurrent[2], pCurrent[1], pCurrent[0]);
                // A fully transparent colour with all four channels at zero.
                message.Properties["PenColour"] = Color.FromArgb(0,0, 0, 0);
            }
            else
                if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
                   message.Properties["Colour"] = Color.FromArgb(pCurrent[3], pCurrent[2], pCurrent[1], pCurrent[0]);
                else
                    message.Properties["FillColour"] = Color.FromArgb(pCurrent[3], pCurrent[2], pCurrent[1], pCurrent[0]);
            DrawingToolsManager.Instance.EventAggregator.Publish(message);
        }
        private unsafe byte* CoordsToPointerRGB(Point fillPoint)
        {
           // The byte offset is stride × row + column × 4. For example, stride 400 and point (3,
           // 2) give 800 + 12 = 812.
           return (byte*)_target.BackBuffer + ((int)_target.BackBufferStride * (int)fillPoint.Y + ((int)fillPoint.X * 4));

        }
        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_target != null)
            {
                Point point = e.GetPosition(painterCanvas);
                PublishColour(point, Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
            }
        }
        public void Draw(DrawingContext drawingContext)
        {

        }
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Always None, so the dropper can never be hit or selected.
        /// </summary>
        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        public TranslateTransform Translate
        {
            set { }
        }

        /// <summary>
        /// Returns null and ignores sets; with HasStateChanged always false, the dropper never
        /// reports a state change.
        /// </summary>
        public object State
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public bool HasStateChanged(object value)
        {
            return false;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
    }
}
