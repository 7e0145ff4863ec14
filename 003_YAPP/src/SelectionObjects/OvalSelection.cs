/*
 * Implements an ellipse selection whose start point is the centre and whose radii are the absolute
 * x and y distances to the end point. The mouse constructor puts both points at the click and
 * MouseMove moves the end point; the size constructor centres the ellipse at the origin.
 * EllipseGeometry clips the ellipse to the canvas rectangle, and Draw, SelBounds, DoHitTest and
 * SelectionMask all build on it or on the whole canvas. FlipSelection toggles _flipped, which
 * inverts the selection to the canvas minus the ellipse.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using YAPP.Framework;

namespace YAPP.SelectionObjects
{
    public class OvalSelection : ISelectionObject
    {
        PainterCanvas _pc;

        public OvalSelection(PainterCanvas painterCanvas, MouseButtonEventArgs e, PainterCanvasEnvironment pce)
        {            
            PainterCanvasEnvironment = pce;            
            // Reset uses the painterCanvas parameter, so it does not need _pc to be set yet.
            Reset(painterCanvas, e);  
            _pc = painterCanvas;  
        }

        public OvalSelection(PainterCanvas painterCanvas, double w, double h, PainterCanvasEnvironment pce)
        {
            PainterCanvasEnvironment = pce;
            _startPoint = new System.Windows.Point(0,0);
            // With the centre at (0,0), the clipped ellipse is only its lower-right quarter. For
            // example, w=100 and h=50 give bounds (0,0,100,50) on a canvas at least that large.
            _endPoint = new System.Windows.Point((int)w,(int)h);   
            _pc = painterCanvas;
        }

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        bool _flipped;

        System.Windows.Point _startPoint;
        System.Windows.Point _endPoint;

        public void Reset(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {            
            // Coordinates are truncated to whole pixels, so 10.7 becomes 10.
            _endPoint = _startPoint = new System.Windows.Point((int)e.GetPosition(painterCanvas).X, (int)e.GetPosition(painterCanvas).Y);            
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            _endPoint = new System.Windows.Point((int)e.GetPosition(painterCanvas).X, (int)e.GetPosition(painterCanvas).Y);
        }

        public void Draw(System.Windows.Media.DrawingContext drawingContext)
        {
            // Unflipped, this draws the unclipped ellipse. For example, start (50,40) and end
            // (80,60) give radii 30 and 20, spanning x 20–80 and y 20–60.
            if (_flipped)
            {

                // Clips out the ellipse and then fills the whole canvas, which leaves an
                // elliptical hole.
                drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new System.Windows.Rect(0,0,_pc.Width,_pc.Height)), EllipseGeometry));
                // draw whole canvas area with paint thickness
                drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, new System.Windows.Rect(0,0,_pc.Width,_pc.Height));

            }
            else
                drawingContext.DrawEllipse(PainterCanvasEnvironment.InteriorBrush, DrawingToolsManager.Instance.SelectionDrawingPen, _startPoint, Math.Abs(_startPoint.X - _endPoint.X), Math.Abs(_startPoint.Y - _endPoint.Y));
            
        }

        public System.Windows.Rect SelBounds
        {
            get 
            {
                if (_flipped)
                {
                    // An inverted selection can reach any part of the canvas, so its bounds are
                    // the full canvas.
                    return new System.Windows.Rect(0, 0, _pc.Width, _pc.Height);
                }
                else
                {
                    return this.EllipseGeometry.Bounds;
                }
            }
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }
        public DrawingVisualAdapter.eHitTest DoHitTest(System.Windows.Point point, bool passive)
        {
            // Tests against the canvas-clipped ellipse, so points outside the canvas never hit.
            if (!EllipseGeometry.FillContains(point))
                return DrawingVisualAdapter.eHitTest.None;
            else
                return DrawingVisualAdapter.eHitTest.Inner;
        }

        private Geometry EllipseGeometry
        {
            get
            {
                // Rebuilt on each access from the current points and canvas size, so it always
                // reflects the latest MouseMove.
                System.Windows.Media.EllipseGeometry eg = new EllipseGeometry(_startPoint, Math.Abs(_startPoint.X - _endPoint.X), Math.Abs(_startPoint.Y - _endPoint.Y));

                // clip to canvas area
                RectangleGeometry rg = new RectangleGeometry(new System.Windows.Rect(0,0,_pc.Width, _pc.Height));
                return new CombinedGeometry(GeometryCombineMode.Intersect, rg, eg);
            }
        }

        public void FlipSelection()
        {
            _flipped = !_flipped;
        }

        public System.Windows.Media.TranslateTransform Translate
        {
            get
            {
                return null; // changes not allowed
            }
            set
            {
                // do nothing
            }
        }

        public object State
        {
            get
            {
                // do nothing
                return null;
            }
            set
            {
                // do nothing
            }
        }

        public bool HasStateChanged(object p)
        {
            // No state is stored, so a change is always reported.
            return true;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public System.Windows.Media.Brush SelectionMask
        {
            get
            {

                // In the mask, white marks the selected area and transparent marks the rest.
                // Flipped, white covers the canvas minus the ellipse, and the transparent ellipse
                // drawing on top adds nothing visible.
                if (_flipped)
                {

                    DrawingGroup dg = new DrawingGroup();
                    RectangleGeometry rg = new RectangleGeometry(new System.Windows.Rect(0, 0, _pc.Width, _pc.Height));
                    Geometry egeom = this.EllipseGeometry;
                    GeometryDrawing rgd = new GeometryDrawing(Brushes.Transparent, null, egeom);

                    // create the elipse and cutout
                    CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Exclude, rg, egeom);

                    GeometryDrawing cgd = new GeometryDrawing(Brushes.White, null, cg);
                    dg.Children.Add(cgd);
                    dg.Children.Add(rgd);
                    return new DrawingBrush(dg);
                }
                else
                {
                    // Unflipped, a transparent canvas-sized layer sits under a white ellipse, so
                    // the brush spans the full canvas while only the ellipse is white.
                    DrawingGroup dg = new DrawingGroup();
                    RectangleGeometry rg = new RectangleGeometry(new System.Windows.Rect(0, 0, _pc.Width, _pc.Height));
                    GeometryDrawing rgd = new GeometryDrawing(Brushes.Transparent, null, rg);

                    Geometry egeom = this.EllipseGeometry;
                    GeometryDrawing egd = new GeometryDrawing(Brushes.White, null, egeom);
                    dg.Children.Add(rgd);
                    dg.Children.Add(egd);
                    return new DrawingBrush(dg);
                }
            }
        }
    }
}
