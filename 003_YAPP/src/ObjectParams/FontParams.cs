/*
 * A freezable set of font settings, each stored under an existing WPF text dependency property:
 * the TextElement font family, weight, style, stretch and size, and TextBox text decorations.
 * Reading a setting that was never set gives that property's default value. SelectedFontProperty
 * defines a SelectedFont dependency property whose value is a FontParams.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace YAPP.ObjectParams
{
    public class FontParams : Freezable
    {

        #region SelectedFontFamily

        public FontFamily SelectedFontFamily
        {
            get { return (FontFamily)GetValue(TextElement.FontFamilyProperty); }

            set { SetValue(TextElement.FontFamilyProperty, value); }

        }
        #endregion

        #region SelectedFontWeight

        public FontWeight SelectedFontWeight
        {
            get { return (FontWeight)GetValue(TextElement.FontWeightProperty); }

            set { SetValue(TextElement.FontWeightProperty, value); }

        }
        #endregion

        #region SelectedFontStyle

        public FontStyle SelectedFontStyle
        {
            get { return (FontStyle)GetValue(TextElement.FontStyleProperty); }

            set { SetValue(TextElement.FontStyleProperty, value); }

        }
        #endregion

        #region SelectedFontStretch

        public FontStretch SelectedFontStretch
        {
            get { return (FontStretch)GetValue(TextElement.FontStretchProperty); }

            set { SetValue(TextElement.FontStretchProperty, value); }

        }
        #endregion

        #region SelectedFontSize

        public double SelectedFontSize
        {
            get { return (double)GetValue(TextElement.FontSizeProperty); }

            set { SetValue(TextElement.FontSizeProperty, value); }

        }
        #endregion

        #region SelectedTextDecorations

        public TextDecorationCollection SelectedTextDecorations
        {
            // The cast uses as, so a value that is not a TextDecorationCollection reads as null
            // instead of throwing.
            get { return GetValue(TextBox.TextDecorationsProperty) as TextDecorationCollection; }

            set { SetValue(TextBox.TextDecorationsProperty, value); }

        }
        #endregion

        /// <summary>
        /// The one FontParams created in this metadata is the default value for FontParams objects
        /// with no value of their own for this property.
        /// </summary>
        public static readonly DependencyProperty SelectedFontProperty =
            DependencyProperty.Register("SelectedFont", typeof(FontParams), typeof(FontParams),
                    new PropertyMetadata(new FontParams()));

        #region Freezable Overrides

        protected override Freezable CreateInstanceCore()
        {
            // Starts with no local values, like a plain new FontParams(), so a clone matches its
            // source even where the source has no local value.
            return new FontParams();
        }

        #endregion
    }

}
