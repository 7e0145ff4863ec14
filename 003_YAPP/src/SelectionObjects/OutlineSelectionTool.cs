/*
 * Provides the outline selection tool, exported through MEF as an ISelectionTool. A single mouse
 * press creates a FloodOutline at the click point, wraps it in a DrawingVisualAdapter, hands it to
 * the canvas as the new selection and then renders it. Move, up and hit handling do nothing, so
 * the whole selection is made on the press; the tool reports itself as undoable and shows an
 * I-beam cursor.
 */
using YAPP.DrawingObjects;
using System.ComponentModel.Composition;
using YAPP.SelectionTools;

namespace YAPP.SelectionObjects
{
    [Export(typeof(ISelectionTool))]
    public class OutlineSelectionTool : ISelectionTool
    {
        public const string NAME = "OutlineSelection";

        public OutlineSelectionTool()
        {
        }

        public void MouseDown(PainterCanvas painterCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
            FloodOutline dobj = new FloodOutline(painterCanvas, e.GetPosition(painterCanvas), painterCanvas.PainterCanvasEnvironment);
            DrawingVisualAdapter dva = new DrawingVisualAdapter(dobj);

            // The adapter is registered with the canvas before Draw, so it renders after the
            // canvas holds it as the current selection.
            painterCanvas.AddNewSelection(dva);
            dva.Draw();
        }

        #region ISelectionTool Members

        public void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr)
        {
        }

        public void MouseMove(PainterCanvas sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        public void MouseUp(PainterCanvas sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        public string Label
        {
            get { return NAME; }
        }

        public bool Undoable
        {
            get { return true; }
        }

        #endregion

        #region IDrawingTool Members

        public void HandleCursor(PainterCanvas painterCanvas, System.Windows.Point point)
        {
            painterCanvas.Cursor = System.Windows.Input.Cursors.IBeam;
        }

        #endregion
    }
}
