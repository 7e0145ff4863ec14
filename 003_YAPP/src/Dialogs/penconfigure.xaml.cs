using System.Windows;
using System.Windows.Controls;
using YAPP.ObjectParams;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for PenConfigure.xaml
    /// </summary>
    public partial class PenConfigure : UserControl
    {
        public PenConfigure()
        {
            InitializeComponent();
        }

        public void SetPropertiesFromObject(DependencyObject obj)
        {
            // The panel edits its own copy of the pen, so a width change reaches the object only
            // through ApplyPropertiesToObject and Cancel can discard it.
            this.SetValue(EdgePenParams.SelectedPenProperty, ((Freezable)obj.GetValue(EdgePenParams.SelectedPenProperty)).CloneCurrentValue());
            this.BrushConfigure.SetPropertiesFromObject(obj.GetValue(EdgePenParams.SelectedPenProperty) as DependencyObject);
            // The width box is filled only after the pen is stored here.
            UpdateControls();
        }

        public void ApplyPropertiesToObject(DependencyObject obj)
        {
            // A copy is stored, so later width changes in the panel stay out of the object until
            // the next apply.
            obj.SetValue(EdgePenParams.SelectedPenProperty, this.SelectedPen.CloneCurrentValue());
            DependencyObject pen = obj.GetValue(EdgePenParams.SelectedPenProperty) as DependencyObject;
            if (pen is Freezable)
            {
                if (((Freezable)pen).IsFrozen)
                {
                    // A frozen pen cannot be changed, so an editable copy is made and stored back
                    // on the object so the brush edits below reach the shape.
                    pen = ((Freezable)pen).CloneCurrentValue();
                    obj.SetValue(EdgePenParams.SelectedPenProperty, pen);
                }
            }
            BrushConfigure.ApplyPropertiesToObject(pen);
        }

        private void UpdateControls()
        {
            widthControl.Value = this.SelectedPen.SelectedPenWidth;
        }

        public EdgePenParams SelectedPen
        {
            get
            {
                return (EdgePenParams)GetValue(EdgePenParams.SelectedPenProperty);
            }
            set
            {
                SetValue(EdgePenParams.SelectedPenProperty, value);
            }
        }

        private void widthControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is null when the box is emptied, and the cast below needs a value.
            if (e.NewValue == null)
            {
                return;
            }

            Freezable f = this.SelectedPen;
            if (f.IsFrozen)
            {
                // Writing to a frozen pen would fail, so the panel swaps in an editable copy
                // before setting the width.
                this.SelectedPen = (EdgePenParams)f.CloneCurrentValue();
            }

            this.SelectedPen.SelectedPenWidth = (double)e.NewValue;
        }
    }
}
