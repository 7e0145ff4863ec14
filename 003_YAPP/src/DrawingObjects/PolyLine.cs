/*
 * Holds a freehand polyline as an ordered list of points. The constructor records the press
 * position, each later mouse move appends a point, and Draw, DrawSelection, DoHitTest and
 * TextGeometry each rebuild one open path from that list. When DoHitTest is not passive it
 * remembers the vertex it hit, so a following MouseMove with Ctrl held drags that vertex instead
 * of extending the line. Translate and the State setter replace the whole list, which is how
 * moving or restoring the shape changes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    public class PolyLine : IDrawingObject, ITextableObject
    {
        /// <summary>
        /// The constructor always adds a first point, and every path builder reads index 0, so the
        /// list must not become empty.
        /// </summary>
        private readonly List<Point> _points = new List<Point>();
        /// <summary>
        /// Set by a non-passive hit on a vertex; while it has a value, MouseMove stops appending
        /// points.
        /// </summary>
        private Point? _dragPoint;


        /// <summary>
        /// Read at each draw and hit test, so brush and pen changes show on the next redraw.
        /// </summary>
        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        public PolyLine(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce)
        {
            PainterCanvasEnvironment = pce;
            // The press position becomes both the path's start and its first vertex.
            _points.Add(e.GetPosition(painterCanvas));
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            if (_dragPoint.HasValue)
            {
                // Without Ctrl the grabbed vertex stays where it is and the move is ignored.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    // Replaces the grabbed vertex in place: insert the new point at its index,
                    // then remove the old one by value, e.g. [A,B,C] -> [A,B',B,C] -> [A,B',C].
                    // A vertex that has left the list (the line was moved or restored since) is
                    // not moved.
                    var index = _points.IndexOf(_dragPoint.Value);
                    if (index < 0)
                        return;
                    var newPoint = e.GetPosition(painterCanvas);
                    _points.Insert(index, newPoint);
                    _points.Remove(_dragPoint.Value);
                    _dragPoint = newPoint;
                }
                return;
            }

            // With no grabbed vertex every move extends the line, so point density follows mouse
            // speed and event rate.
            _points.Add(e.GetPosition(painterCanvas));
        }

        public void Draw(DrawingContext drawingContext)
        {
            var pathGeometry = new PathGeometry();
            // StartPoint is also the segment's first point, so the path opens with a zero-length
            // segment; the line is stroked open and filled as the area its points enclose.
            var pathFigure = new PathFigure { StartPoint = _points[0] };
            var points = _points.ToArray();
            var polySegment = new PolyLineSegment { Points = new PointCollection(points) };
            pathFigure.Segments.Add(polySegment);
            pathGeometry.Figures.Add(pathFigure);
            drawingContext.DrawGeometry(this.PainterCanvasEnvironment.SelectedBrush.FillBrush, PainterCanvasEnvironment.SelectedEdgePen.DrawingPen,
                pathGeometry);


        }

        /// <summary>
        /// Empty because the first point comes from the constructor and the rest come from
        /// MouseMove.
        /// </summary>
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
           
            foreach (var p in _points)
            {
                // Inflate(5, 5) turns the zero-size rect at p into a 10-by-10 square, e.g.
                // (100,100) gives (95,95)-(105,105); StrokeContains tests that square's outline
                // widened by the edge pen.
                var rect = new Rect(p, p);
                rect.Inflate(5, 5);
                var geometry = new RectangleGeometry(rect);
                if (geometry.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point))
                {
                    // A passive probe reports the hit without arming a drag.
                    if (!passive)
                        _dragPoint = p;
                    // The first matching vertex in list order wins, and vertices are checked
                    // before the line itself.
                    return DrawingVisualAdapter.eHitTest.Edge;
                }
            }

            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure { StartPoint = _points[0] };
            var points = _points.ToArray();
            var polySegment = new PolyLineSegment { Points = new PointCollection(points) };
            pathFigure.Segments.Add(polySegment);
            pathGeometry.Figures.Add(pathFigure);

          

            // A point near the stroke or inside the enclosed fill area counts as Inner; anything
            // else is None.
            return  (pathGeometry.StrokeContains(PainterCanvasEnvironment.SelectedEdgePen.DrawingPen, point)) ? DrawingVisualAdapter.eHitTest.Inner :
                                                                                (pathGeometry.FillContains(point)) ?DrawingVisualAdapter.eHitTest.Inner: DrawingVisualAdapter.eHitTest.None;

            
        }

        /// <summary>
        /// Maps every vertex through the transform into a new list before swapping it in, because
        /// the list cannot be changed while it is enumerated; e.g. an offset of (10,0) moves (5,5)
        /// to (15,5).
        /// </summary>
        public TranslateTransform Translate
        {
            set
            {
                var points = new List<Point>();
                foreach (var p in _points)
                {
                    points.Add(value.Transform(p));
                }

                _points.Clear();
                _points.AddRange(points);
            }
        }

        public object State
        {
            get
            {
                // Returns a copy, so later edits to the line leave a snapshot already taken
                // unchanged.
                return _points.ToList();
            }

            set
            {
                if (this.HasStateChanged(value))
                {
                    // Expects a List<Point>; the points are only replaced when the list of points
                    // differs.
                    var points = value as List<Point>;
                    _points.Clear();
                    _points.AddRange(points);

                }

            }
        }

        /// <summary>
        /// Compares point by point, since order and repeats shape the path: [A,B] and [B,A] count
        /// as changed. A null or non-list argument throws.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            var points = p as List<Point>;
            return !points.SequenceEqual(_points);

        }
        /// <summary>
        /// Outlines the same path with the manager's dashed selection pen over a transparent fill,
        /// so the shape stays visible under the marker.
        /// </summary>
        public void DrawSelection(DrawingContext drawingContext)
        {
            var pathGeometry = new PathGeometry();
            var pathFigure = new PathFigure { StartPoint = _points[0] };
            var points = _points.ToArray();
            var polySegment = new PolyLineSegment { Points = new PointCollection(points) };
            pathFigure.Segments.Add(polySegment);
            pathGeometry.Figures.Add(pathFigure);

            drawingContext.DrawGeometry(Brushes.Transparent, DrawingToolsManager.Instance.SelectionDrawingPen,
                pathGeometry);
        }


        /// <summary>
        /// Builds a fresh path on each get, matching the one Draw renders.
        /// </summary>
        public PathGeometry TextGeometry
        {
            get
            {
                var pathGeometry = new PathGeometry();
                var pathFigure = new PathFigure {StartPoint = _points[0]};
                var points = _points.ToArray();
                var polySegment = new PolyLineSegment {Points = new PointCollection(points)};
                pathFigure.Segments.Add(polySegment);
                pathGeometry.Figures.Add(pathFigure);
                return pathGeometry;
            }
        }
    }
}
