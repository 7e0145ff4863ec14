using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using YAPP;
using YAPP.ObjectParams;

namespace FontDialogSample
{
    /// <summary>
    /// Picks family, typeface, size and decorations for DrawingToolsManager.SelectedFont, which the
    /// text tool reads.
    /// </summary>
    public partial class FontChooser : Window
    {
        /// <summary>
        /// One window is shared. Window_Closing hides it instead of closing it, so it can be shown
        /// again.
        /// </summary>
        private static FontChooser _instance;
        private readonly List<FontFamilyListItem> _families;

        /// <summary>
        /// Runs once, the first time the type is used. Request() uses the type, so the
        /// subscription exists before its own message is published.
        /// </summary>
        static FontChooser()
        {
            DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>(message =>
            {
                if (message.DialogType == "FontChooser" && message.DialogMode == DialogDoMessage.SHOWMODE)
                {
                    if (_instance == null)
                        _instance = new FontChooser();
                    // Reloaded on every show, so edits that were never applied are discarded.
                    _instance.SetPropertiesFromObject(DrawingToolsManager.Instance.SelectedFont);
                    _instance.Owner = Application.Current.MainWindow;
                    _instance.Show();
                }
            });
        }

        public FontChooser()
        {
            InitializeComponent();
            _families = Fonts.SystemFontFamilies.Select(f => new FontFamilyListItem(f)).OrderBy(i => i).ToList();
            familyList.ItemsSource = _families;
        }

        public static void Request()
        {
            DialogDoMessage.Publish("FontChooser", DialogDoMessage.SHOWMODE);
        }

        private void SetPropertiesFromObject(FontParams font)
        {
            sizeUpDown.Value = font.SelectedFontSize;
            underline.IsChecked = Has(font.SelectedTextDecorations, TextDecorationLocation.Underline);
            strikethrough.IsChecked = Has(font.SelectedTextDecorations, TextDecorationLocation.Strikethrough);
            familyList.SelectedItem = _families.FirstOrDefault(i => i.FontFamily.Source == font.SelectedFontFamily.Source);
            if (familyList.SelectedItem != null)
                familyList.ScrollIntoView(familyList.SelectedItem);
            FillTypefaces(new Typeface(font.SelectedFontFamily, font.SelectedFontStyle, font.SelectedFontWeight, font.SelectedFontStretch));
        }

        /// <summary>
        /// Lists the faces of the selected family and selects the one matching the wanted weight,
        /// style and stretch, or else the first.
        /// </summary>
        private void FillTypefaces(Typeface wanted)
        {
            var family = familyList.SelectedItem as FontFamilyListItem;
            var faces = family == null ? new List<TypefaceListItem>()
                : family.FontFamily.GetTypefaces().Select(t => new TypefaceListItem(t)).OrderBy(i => i).ToList();
            typefaceList.ItemsSource = faces;
            typefaceList.SelectedItem = faces.FirstOrDefault(i => i.FontWeight == wanted.Weight && i.FontStyle == wanted.Style &&
                                                                  i.FontStretch == wanted.Stretch) ?? faces.FirstOrDefault();
        }

        private static bool Has(TextDecorationCollection decorations, TextDecorationLocation location)
        {
            return decorations != null && decorations.Any(d => d.Location == location);
        }

        private TextDecorationCollection Decorations()
        {
            var result = new TextDecorationCollection();
            if (underline.IsChecked == true)
                result.Add(TextDecorations.Underline);
            if (strikethrough.IsChecked == true)
                result.Add(TextDecorations.Strikethrough);
            return result;
        }

        /// <summary>
        /// Writes the choice to a copy of the manager's font, since the stored one may be frozen,
        /// and tells FontControl it is done. Nothing is written while no typeface is chosen.
        /// </summary>
        private void Complete()
        {
            var face = typefaceList.SelectedItem as TypefaceListItem;
            if (face == null)
                return;

            var font = (FontParams)DrawingToolsManager.Instance.SelectedFont.CloneCurrentValue();
            font.SelectedFontFamily = face.FontFamily;
            font.SelectedFontWeight = face.FontWeight;
            font.SelectedFontStyle = face.FontStyle;
            font.SelectedFontStretch = face.FontStretch;
            font.SelectedFontSize = sizeUpDown.Value ?? font.SelectedFontSize;
            font.SelectedTextDecorations = Decorations();
            DrawingToolsManager.Instance.SelectedFont = font;
            DialogDoMessage.Publish("FontChooser", DialogDoMessage.DONEMODE);
        }

        private void familyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the chosen weight, style and stretch when the new family has them.
            var face = typefaceList.SelectedItem as TypefaceListItem;
            FillTypefaces(face != null ? face.Typeface
                : new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal));
        }

        private void Changed(object sender, RoutedEventArgs e)
        {
            // Events can fire while InitializeComponent is still building the controls.
            var face = typefaceList == null ? null : typefaceList.SelectedItem as TypefaceListItem;
            if (face == null)
                return;

            preview.FontFamily = face.FontFamily;
            preview.FontWeight = face.FontWeight;
            preview.FontStyle = face.FontStyle;
            preview.FontStretch = face.FontStretch;
            preview.FontSize = sizeUpDown.Value ?? preview.FontSize;
            preview.TextDecorations = Decorations();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Complete();
            Hide();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            Complete();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled so the shared instance stays usable for the next request.
            e.Cancel = true;
            Hide();
        }
    }
}
