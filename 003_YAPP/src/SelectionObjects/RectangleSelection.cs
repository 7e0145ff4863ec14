/*
 * Keeps a rectangular selection as two corner points set by mouse press and move, and derives its
 * size, bounds, hit test and mask from them. A flip toggle inverts the selection to everything on
 * the canvas outside the rectangle, which changes drawing, SelBounds and SelectionMask but not the
 * hit test. The canvas passed in supplies the full area for the inverted case, and the environment
 * supplies the fill brush.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;

namespace YAPP.SelectionObjects
{
    public class RectangleSelection : ISelectionObject
    {

        #region ISelectionObject Members

        /// <summary>
        /// The corners may be in any order while dragging, so the size uses absolute differences
        /// and the position uses minima. Example: start (50,40) and end (10,70) give Left 10, Top
        /// 40, Width 40, Height 30.
        /// </summary>
        public double Width
        {
            get { return Math.Abs(_startPoint.X - _endPoint.X); }
        }

        public double Height
        {
            get { return Math.Abs(_startPoint.Y - _endPoint.Y); }
        }

        public double Left
        {
            get { return Math.Min(_startPoint.X, _endPoint.X); }
        }

        public double Top
        {
            get { return Math.Min(_startPoint.Y, _endPoint.Y); }
        }
       
        /// <summary>
        /// False until FlipSelection is called; each call toggles it.
        /// </summary>
        private bool _flipped = false;
        private Point _startPoint;
        private Point _endPoint;
        private PainterCanvas _pc;

        #region public members
        public PainterCanvasEnvironment PainterCanvasEnvironment
        {
            get;
            set;
        }
        #endregion

        public RectangleSelection(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce)
        {
            this.PainterCanvasEnvironment = pce;
            Reset(painterCanvas, e);
            this._pc = painterCanvas;
        }
       
        /// <summary>
        /// Builds a selection from the origin with the given size. The size is truncated to whole
        /// numbers, so w 10.7 and h 5.2 give an end point of (10,5).
        /// </summary>
        public RectangleSelection(PainterCanvas painterCanvas, double w, double h, PainterCanvasEnvironment pce)
        {
            this._pc = painterCanvas;
            this.PainterCanvasEnvironment = pce;
            this._startPoint = new Point(0,0);
            this._endPoint = new Point((int)w, (int)h);
            
        }

        #region ISelectionObject Members

        /// <summary>
        /// Puts both corners on the press point, so the selection starts with zero size until the
        /// first move.
        /// </summary>
        public void Reset(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            _endPoint = _startPoint = e.GetPosition(painterCanvas);
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            _endPoint = e.GetPosition(painterCanvas);
        }

        public void Draw(DrawingContext drawingContext)
        {
            
            // When flipped, the clip removes the rectangle from a canvas-sized area. Filling the
            // whole canvas then paints only the part outside the selection.
            if (_flipped)
            {
                drawingContext.PushClip(
                    new CombinedGeometry(GeometryCombineMode.Exclude,
                        new RectangleGeometry(new Rect(0,0, _pc.Width, _pc.Height)),
                        new RectangleGeometry(new Rect(_startPoint, _endPoint))));
                drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(0,0,_pc.Width,_pc.Height));
            }
            else
            drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(_startPoint, _endPoint));
         }

        public Rect SelBounds
        {
            get
            {
                // A flipped selection reports the whole canvas as its bounds, not just the area
                // outside the rectangle.
                if (_flipped)
                {
                   return new Rect(0,0,_pc.Width,_pc.Height);
                }
                return new Rect(_startPoint, _endPoint);
            }
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public YAPP.DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            // Always tests against the drawn rectangle, even when flipped, and ignores the passive
            // flag. Rect.Contains counts points on the edge as inside.
            Rect tr = new Rect(_startPoint, _endPoint);
            if (!tr.Contains(point))
            {
                return DrawingVisualAdapter.eHitTest.None;
            }
           
            return DrawingVisualAdapter.eHitTest.Inner;
            
        }

        public System.Windows.Media.TranslateTransform Translate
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

        /// <summary>
        /// Always reports a change, since State holds nothing to compare.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            return true;
        }
        public void DrawSelection(DrawingContext drawingContext)
        {
            
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        /// <summary>
        /// Builds a brush that is white where the selection is and transparent elsewhere, for use
        /// as a mask over the canvas.
        /// </summary>
        public System.Windows.Media.Brush SelectionMask
        {
            get
            {
                if (_flipped)
                {
                    DrawingGroup drawingGroup = new DrawingGroup();
                    RectangleGeometry canvasArea = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
                    RectangleGeometry rectangleArea = new RectangleGeometry(new Rect(_startPoint, _endPoint));
                    // When flipped, the white area is the canvas minus the rectangle, and the
                    // transparent rectangle drawn on top leaves the hole clear.
                    GeometryDrawing cutHole = new GeometryDrawing(Brushes.Transparent, null, rectangleArea);
                    CombinedGeometry outsideArea = new CombinedGeometry(GeometryCombineMode.Exclude, canvasArea, rectangleArea);
                    GeometryDrawing gdrawX = new GeometryDrawing(Brushes.White, null, outsideArea);
                    drawingGroup.Children.Add(gdrawX);
                    drawingGroup.Children.Add(cutHole);
                    return new DrawingBrush(drawingGroup);
                }
                else
                {
                    DrawingGroup drawingGroup = new DrawingGroup();
                    // The transparent canvas-sized rectangle makes the drawing span the whole
                    // canvas. When the brush is stretched, the white rectangle therefore keeps its
                    // place relative to the canvas.
                    RectangleGeometry rg = new RectangleGeometry(new Rect(0,0, _pc.Width, _pc.Height));
                    GeometryDrawing gdraw = new GeometryDrawing(Brushes.Transparent, null, rg);
                    RectangleGeometry rg2 = new RectangleGeometry(new Rect(SelBounds.Left, SelBounds.Top, SelBounds.Width, SelBounds.Height));
                    GeometryDrawing gdrawX = new GeometryDrawing(Brushes.White, null, rg2);
                    drawingGroup.Children.Add(gdraw);
                    drawingGroup.Children.Add(gdrawX);
                    return new DrawingBrush(drawingGroup);
                }
            }
        }
        #endregion

       
        #endregion
    }
}
