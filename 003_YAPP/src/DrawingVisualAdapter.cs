/*
 * Wraps a drawing object in a WPF DrawingVisual, so the object can sit in a visual tree and have
 * its drawing, hit testing and selection outline called through the visual. The drawing, hit-test
 * and selection calls all pass through to the wrapped object.
 */
using System.Windows.Media;


namespace YAPP
{
    public class DrawingVisualAdapter : DrawingVisual
    {
        private IDrawingObject _drawingObject;

        public IDrawingObject DrawingObject
        {
            get
            {
                return _drawingObject;
            }
            set
            {
                _drawingObject = value;
            }
        }

        public DrawingVisualAdapter(IDrawingObject dobject)
        {
            _drawingObject = dobject;
        }

        public void Draw()
        {
            // RenderOpen replaces the visual's previous content; nothing is shown until Close
            // commits what the object drew.
            DrawingContext g = this.RenderOpen();
            DrawingObject.Draw(g);
            g.Close();
        }

        internal eHitTest DoHitTest(System.Windows.Point point, bool passive)
        {
            return DrawingObject.DoHitTest(point, passive);
        }

        /// <summary>
        /// Draws the object's selection with the environment pce instead of its own, then puts the
        /// object's own environment back so later drawing is unaffected.
        /// </summary>
        internal void DrawSelection(DrawingContext drawingContext, Framework.PainterCanvasEnvironment pce)
        {
            Framework.PainterCanvasEnvironment ownEnvironment = DrawingObject.PainterCanvasEnvironment;
            DrawingObject.PainterCanvasEnvironment = pce;
            DrawingObject.DrawSelection(drawingContext);
            DrawingObject.PainterCanvasEnvironment = ownEnvironment;
        }

        /// <summary>
        /// Result of a hit test: outside the object, on its edge, or inside it.
        /// </summary>
        public enum eHitTest { None, Edge, Inner };
    }
}
