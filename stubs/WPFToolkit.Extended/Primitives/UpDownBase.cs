// Stand-in for the Extended WPF Toolkit: a text box with up/down buttons editing a Value of type T.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Windows.Controls.Primitives
{
    public abstract class UpDownBase<T> : HostedControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue),
                (d, v) => ((UpDownBase<T>)d).Clamp((T)v)));
        public static readonly DependencyProperty MinimumProperty = RegisterLimit("Minimum");
        public static readonly DependencyProperty MaximumProperty = RegisterLimit("Maximum");
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(UpDownBase<T>));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        static DependencyProperty RegisterLimit(string name) => DependencyProperty.Register(name, typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), (d, e) => d.CoerceValue(ValueProperty)));

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public T Maximum { get => (T)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public T Increment { get => (T)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        protected UpDownBase()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRowSpan(_text, 2);
            grid.Children.Add(_text);
            grid.Children.Add(Spinner("\u25B2", 1, 0));
            grid.Children.Add(Spinner("\u25BC", -1, 1));
            _text.LostFocus += (s, e) => Commit();
            _text.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) { Commit(); return; }
                if (e.Key == Key.Up) Spin(1);
                else if (e.Key == Key.Down) Spin(-1);
                else return;
                e.Handled = true;
            };
            _text.PreviewMouseWheel += (s, e) =>
            {
                if (!_text.IsKeyboardFocusWithin) return;
                Spin(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            };
            Root = grid;
        }

        RepeatButton Spinner(string glyph, int dir, int row)
        {
            var b = new RepeatButton { Content = glyph, FontSize = 6, Padding = new Thickness(3, 0, 3, 0), Focusable = false };
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, row);
            b.Click += (s, e) => Spin(dir);
            return b;
        }

        void Commit()
        {
            var s = _text.Text.Trim();
            if (s != Format(Value))
            {
                if (s.Length == 0) Value = default(T);
                else if (TryParse(s, out T v)) Value = v;
            }
            _text.Text = Format(Value);
        }

        void Spin(int direction)
        {
            Commit();
            Value = Step(Value, Increment, direction);
            _text.Text = Format(Value);
        }

        T Clamp(T v)
        {
            var c = Comparer<T>.Default;
            if (v == null) return v;
            if (Minimum != null && c.Compare(v, Minimum) < 0) return Minimum;
            if (Maximum != null && c.Compare(v, Maximum) > 0) return Maximum;
            return v;
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            _text.Text = Format(newValue);
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected abstract bool TryParse(string text, out T value);
        protected abstract string Format(T value);
        protected abstract T Step(T value, T increment, int direction);
    }
}
