/*
 * A list entry that shows a font family's display name drawn in that family and serves as its own
 * list item. ToString supplies the name for incremental search, and CompareTo sorts entries by it,
 * ignoring case. Symbol fonts are drawn in the system message font so their names stay readable,
 * and TypefaceListItem reuses IsSymbolFont for the same check.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Globalization;



namespace FontDialogSample
{
    /// <summary>
    /// Font Family class for ListBoxItem
    /// </summary>
    internal class FontFamilyListItem : TextBlock, IComparable
    {
        private string _displayName;

        public FontFamilyListItem(FontFamily fontFamily)
            : base()
        {
            _displayName = GetDisplayName(fontFamily);

            FontFamily = fontFamily;
            Text = _displayName;
            ToolTip = _displayName;

            if (IsSymbolFont(fontFamily))
            {
                // The range spans the whole text, so the entire name is drawn in the message font
                // instead of symbol glyphs.
                TextRange range = new TextRange(ContentStart, ContentEnd);
                range.ApplyPropertyValue(FontFamilyProperty, SystemFonts.MessageFontFamily);
            }
        }

        // ToString override used for managed incremental search
        public override string ToString()
        {
            return _displayName;
        }

        // add case-insensitive sorting
        int IComparable.CompareTo(object obj)
        {
            return string.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture);
        }

        internal static bool IsSymbolFont(FontFamily fontFamily)
        {
            // check for Symbol font
            foreach (Typeface typeface in fontFamily.GetTypefaces())
            {
                GlyphTypeface glyph;
                // The first typeface that yields a glyph typeface decides; a family where none
                // does counts as not symbol.
                if (typeface.TryGetGlyphTypeface(out glyph))
                    return glyph.Symbol;
            }
            return false;
        }

        internal static string GetDisplayName(FontFamily family)
        {
            return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
        }
    }
}
