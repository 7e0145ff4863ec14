// Stand-in for the Extended WPF Toolkit: base for controls whose visual tree is built in code.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Windows.Controls.Primitives
{
    public abstract class HostedControl : Control
    {
        UIElement _root;

        protected HostedControl()
        {
            OverridesDefaultStyle = true;
            Focusable = false;
            IsTabStop = false;
        }

        protected UIElement Root
        {
            get => _root;
            set
            {
                if (_root != null) { RemoveVisualChild(_root); RemoveLogicalChild(_root); }
                _root = value;
                if (_root != null) { AddVisualChild(_root); AddLogicalChild(_root); }
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount => _root == null ? 0 : 1;
        protected override Visual GetVisualChild(int index) => _root;
        protected override IEnumerator LogicalChildren => (_root == null ? new object[0] : new object[] { _root }).GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            if (_root == null) return new Size();
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root?.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
