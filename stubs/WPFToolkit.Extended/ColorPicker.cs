// Stand-in for the Extended WPF Toolkit: a swatch button opening a popup with a palette and a ColorCanvas.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    public class ColorPicker : HostedControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ColorPicker)d).OnSelectedColorChanged((Color)e.OldValue, (Color)e.NewValue)));
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        /// <summary>
        /// A fixed list with no property to change it; the toolkit's ColorPicker lets callers set
        /// the colors it shows through collections such as AvailableColors.
        /// </summary>
        static readonly Color[] Palette =
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.Silver, Colors.White, Colors.Transparent,
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.Lime, Colors.Green, Colors.Cyan,
            Colors.Blue, Colors.Navy, Colors.Purple, Colors.Magenta, Colors.Brown, Colors.Pink,
        };

        readonly Border _swatch = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), MinHeight = 14, Background = Brushes.Black };

        public ColorPicker()
        {
            var toggle = new ToggleButton { Content = _swatch, Padding = new Thickness(3), HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
            var palette = new UniformGrid { Columns = 6 };
            foreach (var c in Palette)
            {
                var b = new Button { Width = 22, Height = 22, Margin = new Thickness(1), ToolTip = c.ToString(), Content = new Border { Width = 14, Height = 14, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = new SolidColorBrush(c) } };
                b.Click += (s, e) => SelectedColor = c;
                palette.Children.Add(b);
            }
            var canvas = new ColorCanvas();
            canvas.SetBinding(ColorCanvas.SelectedColorProperty, new Binding("SelectedColor") { Source = this, Mode = BindingMode.TwoWay });
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(palette);
            panel.Children.Add(canvas);
            var popup = new Popup
            {
                PlacementTarget = toggle, Placement = PlacementMode.Bottom, StaysOpen = false,
                Child = new Border { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel },
            };
            popup.Opened += (s, e) => toggle.IsHitTestVisible = false;
            popup.Closed += (s, e) => toggle.IsHitTestVisible = true;
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggle, Mode = BindingMode.TwoWay });
            var grid = new Grid();
            grid.Children.Add(toggle);
            grid.Children.Add(popup);
            Root = grid;
        }

        protected virtual void OnSelectedColorChanged(Color oldColor, Color newColor)
        {
            _swatch.Background = new SolidColorBrush(newColor);
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor, SelectedColorChangedEvent));
        }
    }
}
