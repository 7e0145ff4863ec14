/*
 * Pointer tool that moves, resizes and rotates existing objects. MouseDown stores the press point
 * and the canvas, then calls DVAHitTest. DoHit, given an adapter and a hit result, decides what
 * the drag acts on and records the rotation pivot. On moves, non-Inner hits are forwarded to the
 * object's own MouseMove. Inner hits with the right button set the rotation of an
 * ITransformableDrawing around the pivot, and other Inner hits translate the object step by step.
 * Release finishes the drag and clears the target. When nothing is being dragged, HandleCursor
 * picks a cursor from passive hit tests over the canvas objects.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;
using YAPP.SelectionObjects;

namespace YAPP.SelectionTools
{

    [Export(typeof (ISelectionTool))]
    public class PointerSelectionTool : ISelectionTool
    {
        public const string NAME = "Pointer";
        /// <summary>
        /// Translation updates this after each step, so every TranslateTransform carries only the
        /// delta since the last move; rotation keeps it at the press position.
        /// </summary>
        private Point _hitPoint;
        private DrawingVisualAdapter.eHitTest _htr;
        private DrawingVisualAdapter _adapter;
        private IDrawingObject _drawingObject;
        private Point _midPoint;
        private double _startAngle;
        /// <summary>
        /// Saved here because DoHit has no canvas parameter and needs it for StartMove and
        /// ClearNonDrawings.
        /// </summary>
        private PainterCanvas _pc;

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _hitPoint = e.GetPosition(painterCanvas);
            _pc = painterCanvas;
            // _pc and _hitPoint are assigned before this call, since DoHit relies on both.
            painterCanvas.DVAHitTest(_hitPoint);
        }

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return false; }
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_drawingObject == null) return;

            // Non-Inner hits, such as edges or handles, are handled by the object itself.
            if (_htr != DrawingVisualAdapter.eHitTest.Inner)
            {
                _drawingObject.MouseMove(painterCanvas, e);
            }
            else
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    ITransformableDrawing trans = _drawingObject as ITransformableDrawing;
                    if (trans != null)
                    {
                        Point p = e.GetPosition(painterCanvas);
                        // The rotation is recomputed from the press point on every move, so it is
                        // absolute and errors do not build up across moves.
                        double angle = _startAngle + Angle(p, _hitPoint, _midPoint);
                        trans.RotateAngle = angle;
                    }
                }
                else
                {
                    Point newPoint = e.GetPosition(painterCanvas);
                    // A move from (100, 100) to (104, 97) applies (4, -3); _hitPoint then becomes
                    // (104, 97), so the next move is measured from there.
                    TranslateTransform t = new TranslateTransform(newPoint.X - _hitPoint.X, newPoint.Y - _hitPoint.Y);
                    _drawingObject.Translate = t;
                    _hitPoint = newPoint;
                }
            }

            _adapter.Draw();
            // The canvas's single selection is redrawn too, so it follows the object being
            // dragged.
            painterCanvas.GetSingleSelection().Draw();
        }

        private double Angle(Point p0, Point p1, Point c)
        {
            // Both bearings use Atan2(dx, dy) toward the centre, so their difference is the swept
            // angle, converted from radians to degrees. With centre (0, 0), a press at (0, -10)
            // and the pointer at (10, 0), the bearings are 0 and -π/2, giving 90.
            double p0c = Math.Atan2(c.X - p0.X,c.Y - p0.Y);
            double p1c = Math.Atan2(c.X - p1.X,c.Y - p1.Y);
            double angle = (p1c - p0c);
            return angle*(180/Math.PI);            
        }


        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            if (_drawingObject == null) return;

            // Inner drags are fully applied on each move; only non-Inner drags get a final move
            // with the release position.
            if (_htr != DrawingVisualAdapter.eHitTest.Inner)
            {
                _drawingObject.MouseMove(painterCanvas, e);
                _adapter.Draw();
            }
            _adapter = null;
            _drawingObject = null;
        }

        public void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr)
        {
            // For selection objects only an Inner hit starts a drag. StartMove supplies the
            // adapter to drag and may return null, which the ?. operator handles.
            if (dva.DrawingObject is ISelectionObject)
            {
                // this should only happen if the user clicks inside the selection area
                if (htr == DrawingVisualAdapter.eHitTest.Inner)
                {
                    _htr = htr;

                    _adapter = _pc.StartMove(dva);
                    _drawingObject = _adapter?.DrawingObject;
                }
            }
            else
            {
                _htr = htr;

                _adapter = dva;
                _drawingObject = dva.DrawingObject;

                // The rotation pivot is set only when the right button is down at hit time and the
                // object is selectable. Bounds of 10..50 by 20..60 give a pivot of (30, 40), and
                // the start angle is the object's current rotation, or 0 when it is not
                // transformable.
                if(Mouse.RightButton == MouseButtonState.Pressed && _drawingObject is ISelectableDrawingObject)
                {
                    ISelectableDrawingObject selectable = _drawingObject as ISelectableDrawingObject;
                    ITransformableDrawing trans = _drawingObject as ITransformableDrawing;

                    Rect r = selectable.SelBounds;

                    _midPoint = new Point( (r.Right + r.Left)/2, (r.Bottom + r.Top)/2 );
                    _startAngle = 0;

                    if (trans != null)
                    {
                        _startAngle = trans.RotateAngle;
                    }
                }
            }


            // Holding left Ctrl keeps the existing non-drawing objects instead of clearing them.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                _pc.ClearNonDrawings();
            }
        }

        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            if (_drawingObject == null)
            {
                // The first adapter with a passive hit decides: Hand for an Inner hit, SizeAll for
                // any other hit.
                foreach (DrawingVisualAdapter dva in painterCanvas.DrawingObjects)
                {
                    DrawingVisualAdapter.eHitTest htr = dva.DoHitTest(point, true);
                    if (htr != DrawingVisualAdapter.eHitTest.None)
                    {
                        painterCanvas.Cursor = htr == DrawingVisualAdapter.eHitTest.Inner ? Cursors.Hand : Cursors.SizeAll;
                        return;
                    }
                }
                // Arrow is shown when no object is under the pointer.
                painterCanvas.Cursor = Cursors.Arrow;
            }
            else
            {
                // this state should only occur when something is being dragged
                painterCanvas.Cursor = Cursors.Arrow;
            }
        }



    }
}
