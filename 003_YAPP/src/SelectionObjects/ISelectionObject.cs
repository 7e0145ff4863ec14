namespace YAPP.SelectionObjects
{
    /// <summary>
    /// A selection on a layer. A SelBounds of zero width means nothing is selected.
    /// </summary>
    public interface ISelectionObject : ISelectableDrawingObject
    {
    }
}
