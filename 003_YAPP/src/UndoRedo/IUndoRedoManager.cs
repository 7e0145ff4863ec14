/*
 * Declares what an undo history must offer: recording steps and new layers, restarting the
 * history, moving through it, tracking saves and refreshing its display.
 */
namespace YAPP.UndoRedo
{
    public interface IUndoRedoManager
    {
        void PushStep(string name, PainterCanvas layer);
        void PopulateStep(bool dirty);
        void PushLayer(string label, PainterCanvas layer);
        void Restart();
        void RemoveLastUndo();
        void Undo();
        void Redo();
        void MarkSaved();
        void UpdateURGui();
        bool HasUndo { get; }
        bool HasRedo { get; }
        bool HasChanges { get; }
    }
}
