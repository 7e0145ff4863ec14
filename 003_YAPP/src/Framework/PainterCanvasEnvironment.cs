/*
 * Holds the canvas drawing settings: the selection pen, interior brush, selected brush, edge pen,
 * drawing pen parameters and tolerance colour. The constructor stores the result of Clone on each
 * reference argument. Clone passes the current values back through that constructor, so a copy
 * does not hold the source's objects. The property setters store whatever is assigned, without
 * cloning.
 */
#region Using Directives

using System.Windows.Media;
using YAPP.ObjectParams;

#endregion

namespace YAPP.Framework
{
    public class PainterCanvasEnvironment
    {
        internal PainterCanvasEnvironment Clone()
        {
            return new PainterCanvasEnvironment(SelectionDrawingPen, InteriorBrush, SelectedBrush, SelectedEdgePen, SelectedDrawingObject, ToleranceColour);
        }

        /// <summary>
        /// Every reference argument must be non-null, because each one is dereferenced to be
        /// cloned. The as casts give null if a Clone returns some other type.
        /// </summary>
        public PainterCanvasEnvironment(Pen selectionDrawingPen, Brush interiorBrush, BrushParams selectedBrush, EdgePenParams selectedEdgePen, DrawingPenParams selectedDrawingObject, System.Drawing.Color toleranceColour)
        {
            SelectionDrawingPen = selectionDrawingPen.Clone();
            InteriorBrush = interiorBrush.Clone();
            SelectedBrush = selectedBrush.Clone() as BrushParams;
            SelectedEdgePen = selectedEdgePen.Clone() as EdgePenParams;
            SelectedDrawingObject = selectedDrawingObject.Clone() as DrawingPenParams; 
            ToleranceColour = toleranceColour;
        }
        public System.Drawing.Color ToleranceColour { get; set; }
        public DrawingPenParams SelectedDrawingObject { get; set; }
        public Pen SelectionDrawingPen { get; set; }
        public Brush InteriorBrush { get; set; }
        public BrushParams SelectedBrush { get; set; }
        public EdgePenParams SelectedEdgePen { get; set; }
    }
}
