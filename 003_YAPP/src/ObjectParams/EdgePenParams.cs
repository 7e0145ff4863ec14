/*
 * A Freezable holder of pen settings that builds a WPF Pen on demand from a brush and a width kept
 * in dependency properties. The width defaults to 4.0. The brush is read and written through the
 * dependency property that BrushParams owns. CreateInstanceCore lets WPF make the copies it needs
 * for cloning and freezing.
 */
using System.Windows;
using System.Windows.Media;

namespace YAPP.ObjectParams
{
    public class EdgePenParams : Freezable
    {
        public static readonly DependencyProperty SelectedPenProperty =
            DependencyProperty.Register("SelectedPen", typeof (EdgePenParams),
                                        typeof (EdgePenParams), new PropertyMetadata(new EdgePenParams()));

        public static readonly DependencyProperty SelectedPenWidthProperty =
            DependencyProperty.Register("SelectedPenWidth", typeof (double),
                                        typeof (EdgePenParams), new PropertyMetadata(4.0));

        public double SelectedPenWidth
        {
            get { return (double) GetValue(SelectedPenWidthProperty); }
            set { SetValue(SelectedPenWidthProperty, value); }
        }

        public BrushParams SelectedBrush
        {
            get { return (BrushParams) GetValue(BrushParams.SelectedBrushProperty); }
            set { SetValue(BrushParams.SelectedBrushProperty, value); }
        }

        public Pen DrawingPen
        {
            // Each read builds a new Pen from the current brush's fill and width, so later changes
            // never reach a pen already handed out.
            get { return new Pen(SelectedBrush.FillBrush, SelectedPenWidth); }
            set { }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EdgePenParams();
        }
    }
}
