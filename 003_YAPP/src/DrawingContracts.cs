using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace YAPP
{
    /// <summary>
    /// A tool on the Draw tab, exported through MEF. Label is the key in DrawingToolsManager and
    /// must equal the x:Name of the tool's ribbon toggle.
    /// </summary>
    public interface IDrawingTool
    {
        string Label { get; }
        bool Undoable { get; }
        void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e);
        void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e);
        void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e);
        void HandleCursor(PainterCanvas painterCanvas, Point point);
    }

    /// <summary>
    /// Anything drawn through a DrawingVisualAdapter. State and HasStateChanged carry the undo
    /// snapshot.
    /// </summary>
    public interface IDrawingObject
    {
        Framework.PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }
        void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e);
        void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e);
        void Draw(DrawingContext drawingContext);
        void DrawSelection(DrawingContext drawingContext);
        DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive);
        TranslateTransform Translate { set; }
        object State { get; set; }
        bool HasStateChanged(object state);
    }

    /// <summary>
    /// SelectionMask is canvas sized: white where selected, transparent elsewhere. FlipSelection
    /// inverts it.
    /// </summary>
    public interface ISelectableDrawingObject : IDrawingObject
    {
        Rect SelBounds { get; }
        Brush SelectionMask { get; }
        void FlipSelection();
    }

    /// <summary>
    /// Fill kinds offered by BrushConfigure; BrushParams.FillBrush gives no brush for None and
    /// Texture.
    /// </summary>
    public enum eBrushType { None, Solid, Linear, Radial, Image, Texture }

    /// <summary>
    /// A shape whose outline text can be laid along.
    /// </summary>
    public interface ITextableObject
    {
        PathGeometry TextGeometry { get; }
    }
}

namespace YAPP.Framework
{
    /// <summary>
    /// Rotation in degrees about the centre of the shape.
    /// </summary>
    public interface ITransformableDrawing
    {
        double RotateAngle { get; set; }
    }
}

namespace YAPP.SelectionTools
{
    public interface ISelectionTool : IDrawingTool
    {
        void DoHit(DrawingVisualAdapter dva, DrawingVisualAdapter.eHitTest htr);
    }
}
