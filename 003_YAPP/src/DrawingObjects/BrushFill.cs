/*
 * A fill that paints the whole painter canvas, through the selection mask when there is one, with
 * the brush type selected in the canvas environment. The press point fixes a gradient's centre or
 * start, and each mouse move records the end point; Draw then sizes the gradient from those two
 * points before painting. The two points are also the object's undo state, its selection outline
 * and what Translate moves.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;


namespace YAPP.DrawingObjects
{
    public class BrushFill : IDrawingObject
    {

        #region Private Members
        Point _centrePoint;
        Point _endPoint;
        PainterCanvas _painterCanvas;
        Brush _brush;
        /// <summary>
        /// Taken once at construction, so the fill keeps the mask that was in force when it
        /// started.
        /// </summary>
        Brush _maskBrush;
        #endregion

        public YAPP.Framework.PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        #region Construction
        public BrushFill(PainterCanvas painterCanvas, MouseButtonEventArgs e, 
                YAPP.Framework.PainterCanvasEnvironment pce)
        {
            PainterCanvasEnvironment = pce;
            _painterCanvas = painterCanvas;
            // Both points start at the press, so a gradient has no extent until the mouse moves.
            _endPoint = _centrePoint = e.GetPosition(painterCanvas);
            _maskBrush = _painterCanvas.SelectionMask;
            switch (PainterCanvasEnvironment.SelectedBrush.SelectedBrushType)
            {
                case eBrushType.Radial:
                    // Absolute mapping puts the centre in canvas coordinates; Reflect mirrors the
                    // colours beyond the radius instead of repeating the end colour.
                    _brush = new RadialGradientBrush(this.PainterCanvasEnvironment.SelectedBrush.SelectedStartColor, this.PainterCanvasEnvironment.SelectedBrush.SelectedEndColor);
                    ((RadialGradientBrush)_brush).MappingMode = BrushMappingMode.Absolute;
                    ((RadialGradientBrush)_brush).Center = ((RadialGradientBrush)_brush).GradientOrigin = _centrePoint;
                    ((RadialGradientBrush)_brush).SpreadMethod = GradientSpreadMethod.Reflect;
                    break;
                case eBrushType.Linear:
                    _brush = new System.Windows.Media.LinearGradientBrush(this.PainterCanvasEnvironment.SelectedBrush.SelectedStartColor, this.PainterCanvasEnvironment.SelectedBrush.SelectedEndColor, _centrePoint, _endPoint);
                    ((LinearGradientBrush)_brush).MappingMode = BrushMappingMode.Absolute;
                    break;
                case eBrushType.Texture:
                    // Texture and other types paint with the environment's fill brush as is,
                    // without using the points.
                    _brush = this.PainterCanvasEnvironment.SelectedBrush.FillBrush;
                    break;
                default:
                    _brush = this.PainterCanvasEnvironment.SelectedBrush.FillBrush;
                    break;
            }

        }
        #endregion

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            _endPoint = e.GetPosition(painterCanvas);
            
        }

        public void Draw(System.Windows.Media.DrawingContext drawingContext)
        {
            switch (this.PainterCanvasEnvironment.SelectedBrush.SelectedBrushType)
            {
                // Radii are the drag distance on each axis: pressing at (100,100) and moving to
                // (140,70) gives RadiusX 40 and RadiusY 30.
                case eBrushType.Radial:
                    ((RadialGradientBrush)_brush).RadiusX = System.Math.Abs(_endPoint.X - _centrePoint.X);
                    ((RadialGradientBrush)_brush).RadiusY = System.Math.Abs(_endPoint.Y - _centrePoint.Y);
                    break;
                case eBrushType.Linear:
                    ((LinearGradientBrush)_brush).EndPoint = _endPoint;
                    break;
                case eBrushType.Texture:
                    // The fill brush is read again on each draw, so a changed fill shows on the
                    // next redraw.
                    _brush = this.PainterCanvasEnvironment.SelectedBrush.FillBrush;
                    break;
                default:
                    _brush = this.PainterCanvasEnvironment.SelectedBrush.FillBrush;
                    break;
            }
            if (_maskBrush != null)
            {
                drawingContext.PushOpacityMask(_maskBrush);
            }
            // Covers the full canvas size; the gradient, not the rectangle, carries the shape.
            drawingContext.DrawRectangle(_brush, null, new Rect(0, 0, _painterCanvas.Width, _painterCanvas.Height));
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
           //Do nothing
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(System.Windows.Point point, bool passive)
        {
            // Always None, so a point never hits this object.
            return DrawingVisualAdapter.eHitTest.None;
        }

        /// <summary>
        /// Moves both points by the same offset, shifting a gradient's centre or axis with them.
        /// </summary>
        public System.Windows.Media.TranslateTransform Translate { set { _centrePoint = value.Transform(_centrePoint); _endPoint = value.Transform(_endPoint); } }

        public object State
        {
            get
            {
                return new KeyValuePair<Point, Point>(_centrePoint,_endPoint);
            }
            set
            {
                if (HasStateChanged(value))
                {
                    KeyValuePair<Point, Point> v = (KeyValuePair<Point, Point>)value;
                    _centrePoint = v.Key;
                    _endPoint = v.Value;
                }
            }
        }

        public bool HasStateChanged(object p)
        {
            // p must be a boxed KeyValuePair<Point, Point> of the form State returns; other values
            // fail the cast.
            KeyValuePair<Point,Point> v =  (KeyValuePair<Point,Point>)p;
            return v.Key != _centrePoint || v.Value != _endPoint;
        }

        public void DrawSelection(System.Windows.Media.DrawingContext drawingContext)
        {
            // Outlines the box spanned by the press and end points with the shared selection pen.
            drawingContext.DrawRectangle(Brushes.Transparent, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(_centrePoint, _endPoint));
        }
    }
}
