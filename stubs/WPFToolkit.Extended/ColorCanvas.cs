// Stand-in for the Extended WPF Toolkit: A, R, G, B sliders, a hex box and a preview swatch.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// The toolkit's ColorCanvas also has a colour-shading area and a hue spectrum slider. This
    /// stub has neither, so a colour can be picked only through the ARGB sliders or the hex text.
    /// </summary>
    public class ColorCanvas : HostedControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ColorCanvas)d).Sync()));

        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }

        readonly Slider[] _sliders = new Slider[4];
        readonly TextBlock[] _values = new TextBlock[4];
        readonly Border _preview = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), MinHeight = 24, Margin = new Thickness(2) };
        readonly TextBox _hex = new TextBox { Margin = new Thickness(2), VerticalContentAlignment = VerticalAlignment.Center };
        bool _syncing;

        public ColorCanvas()
        {
            var grid = new Grid { MinWidth = 180 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            var names = new[] { "A", "R", "G", "B" };
            for (int i = 0; i < 4; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _sliders[i] = new Slider { Minimum = 0, Maximum = 255, SmallChange = 1, LargeChange = 16, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
                _sliders[i].ValueChanged += (s, e) => { if (!_syncing) SelectedColor = FromSliders(); };
                _values[i] = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right };
                Add(grid, new TextBlock { Text = names[i], VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) }, i, 0);
                Add(grid, _sliders[i], i, 1);
                Add(grid, _values[i], i, 2);
            }
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Add(grid, _preview, 4, 0);
            Add(grid, _hex, 4, 1);
            Grid.SetColumnSpan(_hex, 2);
            _hex.LostFocus += (s, e) => CommitHex();
            _hex.KeyDown += (s, e) => { if (e.Key == Key.Enter) CommitHex(); };
            Root = grid;
            Sync();
        }

        static void Add(Grid g, UIElement e, int row, int col)
        {
            Grid.SetRow(e, row);
            Grid.SetColumn(e, col);
            g.Children.Add(e);
        }

        Color FromSliders() => Color.FromArgb((byte)_sliders[0].Value, (byte)_sliders[1].Value, (byte)_sliders[2].Value, (byte)_sliders[3].Value);

        void CommitHex()
        {
            try
            {
                var t = _hex.Text.Trim();
                SelectedColor = (Color)ColorConverter.ConvertFromString(t.StartsWith("#") || !IsHex(t) ? t : "#" + t);
            }
            catch (FormatException) { }
            catch (NotSupportedException) { }
            Sync();
        }

        static bool IsHex(string s)
        {
            foreach (var c in s) if (!Uri.IsHexDigit(c)) return false;
            return s.Length > 0;
        }

        void Sync()
        {
            var c = SelectedColor;
            _syncing = true;
            var v = new[] { c.A, c.R, c.G, c.B };
            for (int i = 0; i < 4; i++) { _sliders[i].Value = v[i]; _values[i].Text = v[i].ToString(); }
            _syncing = false;
            _preview.Background = new SolidColorBrush(c);
            _hex.Text = c.ToString();
        }
    }
}
