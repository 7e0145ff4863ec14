/*
 * Places text either inside a box dragged on the canvas or letter by letter along the outline of a
 * shape supplied by the canvas. The constructor asks the canvas for such a shape and keeps its
 * path geometry; if none is given, MouseMove stretches the box instead. Draw shows an outline
 * while the text is empty, lays out wrapped text in box mode, and otherwise calls DrawText.
 * DrawText measures the path, spaces the letters along it, and updates both corner points as it
 * draws. Hit testing, moving, rotation, selection and the dictionary snapshot used by State and
 * HasStateChanged all work on the box formed by those corners.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using static YAPP.DrawingVisualAdapter;
using YAPP.Framework;
using System.Windows.Input;

namespace YAPP.DrawingObjects
{
    public class Text : ISelectableDrawingObject, YAPP.Framework.ITransformableDrawing
    {
        bool _flipped;
        PainterCanvas _pc;
        Point _startPoint;
        Point _endPoint;
        /// <summary>
        /// Path that letters follow; null means the text is laid out in a plain box.
        /// </summary>
        private PathGeometry _textableObject;
        private double _rotateAngle;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        /// <summary>
        /// Starts empty, so a new object draws only its outline until content is set.
        /// </summary>
        string _text = String.Empty;
        public Text(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce)
        {
            // Checked once at the press; when it returns a shape, every later layout follows that
            // shape's path.
            ITextableObject textableObject = painterCanvas.GetTextableObject();
            if (textableObject != null)
            {
                _textableObject = textableObject.TextGeometry;
            }

            _pc = painterCanvas;
            PainterCanvasEnvironment = pce;
            _endPoint = _startPoint = e.GetPosition(painterCanvas);
        }

        public string TextContent
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_textableObject != null)
            {
			    // In path mode the mouse position is ignored and the box snaps to the path's
			    // bounds.
			    _startPoint = _textableObject.Bounds.TopLeft;
                _endPoint = _textableObject.Bounds.BottomRight;
            }
            else
            {
                _endPoint = e.GetPosition(painterCanvas);
            }
        }

        #region ISelectableDrawingObject Members

        public void Draw(DrawingContext drawingContext)
        {
            if (_rotateAngle != 0)
            {
                drawingContext.PushTransform(RotateTransform);
            }

            // Write some text.
            if (String.IsNullOrEmpty(_text))
            {
                // An empty text draws only its box with the selection pen and skips all layout.
                drawingContext.DrawRectangle(null, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(_startPoint, _endPoint));
                return;
            }
                        
            if (_textableObject == null)
            {
                // A zero width or height, as from a click without a drag, draws nothing.
                if (Width > 0 && Height > 0)
                {
                    FormattedText formattedText = GetFormattedText(_text);
                    // The text wraps at the box width, and layout is limited to the box height.
                    formattedText.MaxTextWidth = Width;
                    formattedText.MaxTextHeight = Height;
					
					// The box's top-left corner, whichever way it was dragged.
					drawingContext.DrawText(formattedText, new Rect(_startPoint, _endPoint).TopLeft);
				    
                }
            }
            else
            {
                DrawText(drawingContext);
            }
        }

        /// <summary>
        /// Uses the absolute difference, so the box works whichever way it was dragged.
        /// </summary>
        public double Width
        {
            get
            {
                return Math.Abs(_startPoint.X - _endPoint.X);
            }
        }

        public double Height
        {
            get
            {
                return Math.Abs(_startPoint.Y - _endPoint.Y);
            }
        }

        /// <summary>
        /// This is the box's left edge, whichever way the drag went; Top likewise.
        /// </summary>
        public double Left
        {
            get
            {
                return Math.Min(_startPoint.X, _endPoint.X);
            }
        }

        public double Top
        {
            get
            {
                return Math.Min(_startPoint.Y, _endPoint.Y);
            }
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// A point on the box's edge reports Edge, and an active call moves the end corner there to
        /// resize the box; a point inside reports Inner.
        /// </summary>
        public eHitTest DoHitTest(Point point, bool passive)
        {
            var geo = new RectangleGeometry(new Rect(_startPoint, _endPoint));
            if (_rotateAngle != 0)
            {
                geo.Transform = RotateTransform;
            }
            if (geo.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
            {
                if (!passive) _endPoint = point;
                return eHitTest.Edge;
            }
            if (geo.FillContains(point))
            {
                return eHitTest.Inner;
            }
            return eHitTest.None;
        }

        public TranslateTransform Translate
        {
            set
            {
                // Both corners shift together, so the size is kept and the rotation pivot at the
                // box centre moves with them.
                _startPoint = value.Transform(_startPoint);
                _endPoint = value.Transform(_endPoint);
            }
        }

        public object State
        {
            get
            {
                Dictionary<string, object> state = new Dictionary<string, object>();
                state["STARTPOINT"] = _startPoint;
                state["ENDPOINT"] = _endPoint;
                state["TEXT"] = _text;
                // The path is cloned, so the snapshot keeps its own copy of the geometry.
                state["GEOMETRY"] = (_textableObject == null) ? null : _textableObject.Clone();
                state["ROTATEANGLE"] = _rotateAngle;
                return state;
            }
            set
            {
                Dictionary<string, object> state = value as Dictionary<string, object>;
                // Reads the same five keys the getter writes; the unboxing casts require a Point
                // and a double under those keys.
                _startPoint = (Point)state["STARTPOINT"];
                _endPoint = (Point)state["ENDPOINT"];
                _text = state["TEXT"] as string;
                _textableObject = state["GEOMETRY"] as PathGeometry;
                _rotateAngle = (double)state["ROTATEANGLE"];
            }
        }

        public bool HasStateChanged(object value)
        {
            Dictionary<string, object> state = value as Dictionary<string, object>;

            // Returns true when any of the five saved values differs; the text is compared by
            // string value.
            return (_startPoint != (Point)state["STARTPOINT"]) ||
                (_endPoint != (Point)state["ENDPOINT"]) ||
                (_text != state["TEXT"] as string) ||
                (_textableObject != state["GEOMETRY"] as PathGeometry) ||
                (_rotateAngle != (double)state["ROTATEANGLE"]);
        }

        private Geometry GetGeometryClipped()
        {
            var drawingBounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
            return new CombinedGeometry(GeometryCombineMode.Intersect, drawingBounds, GetGeometry());
        }

        /// <summary>
        /// Plain box geometry, rotated like the drawing, used for the selection outline and bounds.
        /// </summary>
        private RectangleGeometry GetGeometry()
        {
            var result = new RectangleGeometry(new Rect(_startPoint, _endPoint));
            if (_rotateAngle != 0)
            {
                result.Transform = RotateTransform;
            }
            return result;
        }

        /// <summary>
        /// Same flipped clipping as the selection drawing of other shapes: the pushed clip limits
        /// both draws that follow to the area outside the box.
        /// </summary>
        public void DrawSelection(DrawingContext drawingContext)
        {
            if (_flipped)
            {
                drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height)), GetGeometryClipped()));
                drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new Rect(0, 0, _pc.Width, _pc.Height));
            }
            drawingContext.DrawGeometry(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, GetGeometryClipped());
        }

        public Rect SelBounds
        {
            get
            {
                if (_flipped)
                    return new Rect(0, 0, _pc.Width, _pc.Height);
                return GetGeometryClipped().Bounds;
            }
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }


        /// <summary>
        /// White marks the selected area and transparent the rest; the full-canvas rectangle keeps
        /// the mask aligned with the canvas.
        /// </summary>
        public Brush SelectionMask
        {
            get
            {
                if (_flipped)
                {
                    DrawingGroup drGroup = new DrawingGroup();

                    RectangleGeometry bounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
                
                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    Geometry geom = GetGeometryClipped();

                    GeometryDrawing geometryDrawingTransp = new GeometryDrawing(Brushes.Transparent, null, geom);

                    CombinedGeometry combined = new CombinedGeometry(GeometryCombineMode.Exclude, bounds, geom);

                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    GeometryDrawing geometryDrawingRecShape = new GeometryDrawing(Brushes.White, null, combined);


                    // Add both rectangles to the drawing group
					drGroup.Children.Add(geometryDrawingRecShape);
                    drGroup.Children.Add(geometryDrawingTransp);
                    
                    // Finally, create a DrawingBrush using the DrawingGroup.
                    DrawingBrush drBrush = new DrawingBrush(drGroup);
                
                    return drBrush;
                }
                else
                {
                    DrawingGroup drGroup = new DrawingGroup();

                    RectangleGeometry bounds = new RectangleGeometry(new Rect(0, 0, _pc.Width, _pc.Height));
                    GeometryDrawing geometryDrawingRecBounds = new GeometryDrawing(Brushes.Transparent, null, bounds);

                    // First, create a GeometryDrawing using the RectangleGeometry.  
                    Geometry geom = GetGeometryClipped();

                    GeometryDrawing geometryDrawingRecShape = new GeometryDrawing(Brushes.White, null, geom);

					// Add both rectangles to the drawing group
					drGroup.Children.Add(geometryDrawingRecBounds);
                    drGroup.Children.Add(geometryDrawingRecShape);
                    
                    // Finally, create a DrawingBrush using the DrawingGroup.
                    DrawingBrush drBrush = new DrawingBrush(drGroup);
                    
                    return drBrush;
                }
            }
        }
        #endregion

        /// <summary>
        /// Built from the tool manager's selected font on each read, so a font change shows at the
        /// next draw.
        /// </summary>
        private Typeface Typeface
        {
            get
            {
                return new Typeface(DrawingToolsManager.Instance.SelectedFont.SelectedFontFamily,
                                            DrawingToolsManager.Instance.SelectedFont.SelectedFontStyle,
                                            DrawingToolsManager.Instance.SelectedFont.SelectedFontWeight,
                                            DrawingToolsManager.Instance.SelectedFont.SelectedFontStretch);
            }
        }

        private FormattedText GetFormattedText(string txt)
        {
            // Text colour comes from the edge pen's brush, with black used when that brush has no
            // fill.
            return new FormattedText(txt,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Typeface,
                DrawingToolsManager.Instance.SelectedFont.SelectedFontSize,
                (PainterCanvasEnvironment.SelectedEdgePen.SelectedBrush.FillBrush == null) ? new SolidColorBrush(Colors.Black) : PainterCanvasEnvironment.SelectedEdgePen.SelectedBrush.FillBrush);
        }

        /// <summary>
        /// Formats each character on its own and adds up their widths including trailing
        /// whitespace, so spaces still advance along the path.
        /// </summary>
        List<FormattedText> GetListFT(string txt, out double textLength)
        {
            List<FormattedText> result = new List<FormattedText>();
            textLength = 0;

            foreach (char c in txt)
            {
                FormattedText txtChar = GetFormattedText(c.ToString());
                result.Add(txtChar);
                textLength += txtChar.WidthIncludingTrailingWhitespace;
            }
            return result;
        }

        /// <summary>
        /// Places letters one at a time along the path, turning each to follow the path's direction
        /// at that point.
        /// </summary>
        private void DrawText(DrawingContext drawingContext)
        {
            // Split text into letters
            double txtToDrawLen;
            List<FormattedText> letters = GetListFT(_text, out txtToDrawLen);

            // Measure pathgeometry
            var pathGeom = _textableObject;
            // Only the first figure is measured, while points are sampled from the whole geometry.
            var figureMain = pathGeom.Figures[0];
            double pathLength = GetFigureLength(figureMain);
			// A zero-length path or text gives nothing to place, and returning here also avoids
			// dividing by zero.
			if (pathLength == 0 || txtToDrawLen == 0)
				return;
			
            // Only spacing shrinks, never the glyphs. A 200-long path with 250 units of text gives
            // scale 0.8, so all letters fit; 100 units of text keeps scale 1 and fills half the
            // path.
            var scale = pathLength / txtToDrawLen;
            if (scale > 1) scale = 1;

            double drawLength = 0;

            // Draw letters on path
            Point p;
            Point tangent;
            // Fraction 0 is the path's start, which becomes the box's first corner.
            pathGeom.GetPointAtFractionLength(drawLength, out p, out tangent);
            _startPoint = p;

            for (int n = 0; n < letters.Count; n++)
            {
                FormattedText c = letters[n];

                // find center of character
                double charLength = scale * c.WidthIncludingTrailingWhitespace;
                // The pivot sits 10 units below the scaled baseline, so at scale 1 the baseline
                // rests 10 units above the path.
                double charHeight = scale * c.Baseline + 10;
                // Steps half a character, given as a fraction of the path length, so the sample
                // lands under the letter's centre.
                drawLength += charLength / 2 / pathLength;
				
                pathGeom.GetPointAtFractionLength(drawLength, out p, out tangent);
				
				var transGroup = new TransformGroup();
                var rotate = new RotateTransform();
                var translate = new TranslateTransform();
                transGroup.Children.Add(rotate);
                transGroup.Children.Add(translate);
                // Converts the tangent's direction from radians to degrees; a tangent of (0,1)
                // gives 90.
                rotate.Angle = Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI;
                rotate.CenterX = charLength / 2;
                rotate.CenterY = charHeight;
                // Moves the letter so its pivot lands on the sampled path point.
                translate.X = p.X - charLength / 2;
                translate.Y = p.Y - charHeight;
                drawingContext.PushTransform(transGroup);
                drawingContext.DrawText(c, new Point(0, 0));
                // Pops the letter's transform so it does not carry over to the next letter.
                drawingContext.Pop();

                drawLength += charLength / 2 / pathLength;
				
				// After the loop the box runs from the path start to the last letter's origin, and
				// hit testing, the rotation pivot and the selection all use this box.
				_endPoint = new Point(translate.X, translate.Y);
            }
        }
		
		 /// <summary>
		 /// Returns the figure's length as the sum of straight distances between its points.
		 /// </summary>
		 private static double GetFigureLength(PathFigure pathFigure)
        {
            bool onlySimpleSegments = true;

            foreach (PathSegment pathSegment in pathFigure.Segments)
            {
                if ((pathSegment as PolyLineSegment) == null &&
                    (pathSegment as LineSegment) == null)
                {
                    onlySimpleSegments = false;
                    break;
                }
            }

            // Figures that contain curves are flattened to line pieces first, so the result is an
            // approximation for curves.
            PathFigure pathFigureFlat = onlySimpleSegments ? pathFigure :
                                                             pathFigure.GetFlattenedPathFigure();

            double length = 0;
            Point pointPrev = pathFigureFlat.StartPoint;

            foreach (PathSegment pathSegment in pathFigureFlat.Segments)
            {
                if (pathSegment as LineSegment != null)
                {
                    Point point = ((LineSegment)pathSegment).Point;
                    // For example, a start of (0,0) followed by a line to (3,4) adds 5.
                    length += (point - pointPrev).Length;
                    pointPrev = point;
                }
                else if (pathSegment as PolyLineSegment != null)
                {
                    PointCollection points = ((PolyLineSegment)pathSegment).Points;

                    foreach (Point point in points)
                    {
                        length += (point - pointPrev).Length;
                        pointPrev = point;
                    }
                }
            }
            return length;
        }

        private RotateTransform RotateTransform
        {
            get 
            {
                // Pivots on the box midpoint, so corners (0,0) and (100,40) turn about (50,20).
                return new RotateTransform(_rotateAngle, (_startPoint.X + _endPoint.X) / 2, (_startPoint.Y + _endPoint.Y) / 2);
            }
        }

        #region ITransformableDrawing Members

        /// <summary>
        /// The angle is in degrees; zero skips the rotation in drawing, hit testing and selection
        /// geometry.
        /// </summary>
        public double RotateAngle
        {
            get
            {
                return _rotateAngle;
            }
            set
            {
                _rotateAngle = value;
            }
        }

        #endregion
    }
}
