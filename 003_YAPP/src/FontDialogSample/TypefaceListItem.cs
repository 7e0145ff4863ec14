/*
 * A list entry that shows a typeface's face name styled in that typeface, usable in a ListBox or
 * ComboBox. Its font properties are copied from the typeface, and the Typeface property rebuilds
 * one from them. CompareTo orders faces as a font list shows them: real faces before simulated
 * ones, then by weight, style and stretch. Symbol families are drawn in the system message font,
 * using FontFamilyListItem.IsSymbolFont.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace FontDialogSample
{
    /// <summary>
    /// Typeface Family class for both ListBoxItem and ComboBoxItem
    /// </summary>
    internal class TypefaceListItem : TextBlock, IComparable
    {
        private string _displayName;
        private bool _simulated;

        public TypefaceListItem(Typeface typeface)
            : base()
        {
            _displayName = GetDisplayName(typeface);
            // Simulated means the bold or oblique look is synthesized rather than coming from a
            // real face of the family.
            _simulated = typeface.IsBoldSimulated || typeface.IsObliqueSimulated;

            FontFamily = typeface.FontFamily;
            FontWeight = typeface.Weight;
            FontStyle = typeface.Style;
            FontStretch = typeface.Stretch;

            Text = _displayName;
            ToolTip = _displayName;

            if (FontFamilyListItem.IsSymbolFont(typeface.FontFamily))
            {
                TextRange range = new TextRange(ContentStart, ContentEnd);
                range.ApplyPropertyValue(FontFamilyProperty, SystemFonts.MessageFontFamily);
            }
        }

        // ToString override used for managed incremental search
        public override string ToString()
        {
            return _displayName;
        }

        public Typeface Typeface
        {
            get
            {
                // Built from the four copied properties, so it follows them if they are changed
                // after construction.
                return new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            }
        }

        int IComparable.CompareTo(object obj)
        {
            TypefaceListItem tfli = obj as TypefaceListItem;
            // Anything that is not a TypefaceListItem, null included, sorts after this item.
            if (tfli == null)
                return -1;

            // sort simulated typefaces to the end
            if (_simulated != tfli._simulated)
            {
                if (_simulated == false)
                    return -1;
                else
                    return 1;
            }

            // first sort by weight
            int result;
            // Weights compare by OpenType value, e.g. Normal (400) before Bold (700); only the
            // sign of the difference is returned.
            result = FontWeight.ToOpenTypeWeight() - tfli.FontWeight.ToOpenTypeWeight();
            if (result != 0)
            {
                if (result > 0)
                    return 1;
                else
                    return -1;
            }

            // then sort by style
            FontStyle fontStyle = FontStyle;
            FontStyle otherStyle = tfli.FontStyle;

            // Order is Normal, Italic, Oblique: e.g. Italic against Oblique returns -1, and
            // Oblique against Italic returns 1.
            if (fontStyle != otherStyle)
            {
                if (fontStyle == FontStyles.Normal)
                    return -1;
                else if (otherStyle == FontStyles.Normal)
                    return 1;
                else if (fontStyle == FontStyles.Italic) // eg Normal < Italic < OBLIQUE
                    return -1;
                else
                    return 1;
            }

            // then sort by stretch
            FontStretch fontStretch = FontStretch;
            FontStretch otherStretch = tfli.FontStretch;

            // Normal stretch comes first and the rest ascend by OpenType value, so Normal (5)
            // precedes Condensed (3), which precedes Expanded (7).
            if (fontStretch != otherStretch)
            {
                if (fontStretch == FontStretches.Normal)
                    return -1;
                else if (otherStretch == FontStretches.Normal)
                    return 1;
                else
                {
                    // then sort by stretch value
                    if (fontStretch.ToOpenTypeStretch() < otherStretch.ToOpenTypeStretch())
                        return -1;
                    else
                        return 1;
                }
            }

            return 0;
        }

        internal static string GetDisplayName(Typeface typeface)
        {
            return NameDictionaryHelper.GetDisplayName(typeface.FaceNames);
        }
    }
}
