/*
 * Selection object standing for a single drawing visual adapter. Drawing delegates to the
 * adapter's DrawSelection with this object's environment. Bounds, flipping, mask and text access
 * are forwarded to the adapter's drawing object when it implements ISelectableDrawingObject or
 * ITextableObject. The mouse handlers, hit test, Translate and State are inert, so the wrapper
 * itself is never hit and is never moved through Translate.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;

namespace YAPP.SelectionObjects
{
    public class HitSelection : ISelectionObject
    {
        private Point _startPoint;
        private Point _endPoint;
        /// <summary>
        /// The wrapped adapter; all forwarding goes through its DrawingObject.
        /// </summary>
        private DrawingVisualAdapter _other;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public HitSelection(PainterCanvas painterCanvas, DrawingVisualAdapter other, PainterCanvasEnvironment pce)
        {
            PainterCanvasEnvironment = pce;
            _other = other;
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
        }

        public void Draw(DrawingContext drawingContext)
        {
            // Uses the environment given at construction or set later through the property.
            _other.DrawSelection(drawingContext, PainterCanvasEnvironment);                   
        }

        public double Width
        {
            // Math.Abs keeps the size non-negative whichever point is further right; a start X of
            // 50 and an end X of 20 give 30.
            get { return Math.Abs(_startPoint.X - _endPoint.X); }
        }

        public double Height
        {
            get { return Math.Abs(_startPoint.Y - _endPoint.Y); }
        }

        public double Left
        {
            get { return _startPoint.X; }
        }

        public double Top
        {
            get { return _startPoint.Y; }
        }

        #region ISelectableDrawingObject Members

        public Rect SelBounds
        {
            get
            {
                // Objects that are not selectable fall back to a rect spanned by the two points;
                // Rect(Point, Point) normalises corners in either order.
                ISelectableDrawingObject sdo = _other.DrawingObject as ISelectableDrawingObject;
                if (sdo != null)
                {
                    return sdo.SelBounds;
                }
                else
                {
                    return new Rect(_startPoint, _endPoint);
                }
            }
        }

        #endregion

        #region IDrawingObject Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            // Returning None means pointer hit tests never land on this wrapper itself.
            return DrawingVisualAdapter.eHitTest.None;
        }

        public TranslateTransform Translate
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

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

        public bool HasStateChanged(object p)
        {
            // Always true, so any state comparison counts as a change.
            return true;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public void FlipSelection()
        {
            ISelectableDrawingObject sdo = _other.DrawingObject as ISelectableDrawingObject;
            if (sdo != null)
            {
                // Only selectable objects flip; for any other object the call does nothing.
                sdo.FlipSelection();
            }
        }

        #endregion

        public ITextableObject TextableObject
        {
            get
            {
                // Null when the wrapped object does not support text.
                return _other.DrawingObject as ITextableObject;
            }
        }

        #region ISelectionObject Members


        public Brush SelectionMask
        {
            get
            {
                ISelectableDrawingObject sdo = _other.DrawingObject as ISelectableDrawingObject;
                if (sdo != null)
                {
                    // Non-selectable objects give a null mask.
                    return sdo.SelectionMask;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Exposes the wrapped adapter to callers that need the original object.
        /// </summary>
        public DrawingVisualAdapter DrawingVisualAdapter
        {
            get { return _other; }
        }
    }
}
