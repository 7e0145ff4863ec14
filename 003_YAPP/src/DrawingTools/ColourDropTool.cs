/*
 * A colour-picking tool exported through MEF as an IDrawingTool. A press creates a ColourDrop for
 * the canvas, moves are forwarded to it while it exists, and release discards it. It is not
 * undoable and shows the arrow cursor.
 */
using System.Windows;
using System.Windows.Input;
using YAPP.DrawingObjects;
using System.ComponentModel.Composition;

namespace YAPP.DrawingTools
{
    [Export(typeof(IDrawingTool))]
    public class ColourDropTool : IDrawingTool
    {
        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // Create a new colour Drop
            _colourDrop = new ColourDrop(painterCanvas, e);


        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            // Pick the colour under the pointer
            if (_colourDrop != null)
                _colourDrop.MouseMove(painterCanvas, e);
        }

        public void MouseUp(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
            // Dropping the reference ends the gesture, so moves without a press are ignored.
            _colourDrop = null;
        }

        public string Label { get { return NAME; } }

        public bool Undoable { get { return false; } }


        public const string NAME = "ColourDrop";

        #region IDrawingTool Members


        public void HandleCursor(PainterCanvas painterCanvas, Point point)
        {
            painterCanvas.Cursor = Cursors.Arrow;
        }

        #endregion

        #region Fields


        ColourDrop _colourDrop;

        #endregion

    }

}
