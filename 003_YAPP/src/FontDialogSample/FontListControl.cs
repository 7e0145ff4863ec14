/*
 * Supports a font dialog by listing typographic features and picking localized names.
 * TypographicFeatureListItem is a TextBlock that shows a feature's display name, carries the
 * dependency property the feature is stored in, and sorts case-insensitively by name.
 * NameDictionaryHelper picks, from a dictionary of names keyed by language, the entry for the
 * current UI culture. If there is no exact match it takes the entry whose language is most closely
 * related, scored 2, 1 or 0 by GetRelatedness.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace FontDialogSample
{
    internal class TypographicFeatureListItem : TextBlock, IComparable
    {
        #region Private Fields

        private readonly string _displayName;
        private readonly DependencyProperty _chooserProperty;

        #endregion // Private Fields.

        #region Construction

        /// <summary>
        /// Initializes a new instance of the TypographicFeatureListItem class.
        /// </summary>
        /// <param name="displayName">The display name of this typographic feature</param>
        /// <param name="chooserProperty">The dependency property where the value is stored</param>
        public TypographicFeatureListItem(string displayName, DependencyProperty chooserProperty)
        {
            _displayName = displayName;
            _chooserProperty = chooserProperty;
            Text = displayName;
        }

        #endregion // Construction.

        #region Public Properties

        /// <summary>
        /// Gets the dependency property where the value is stored
        /// </summary>
        public DependencyProperty ChooserProperty
        {
            get { return _chooserProperty; }
        }

        #endregion // Public Properties.


        #region Public Methods

        /// <summary>
        /// Returns a friendly description of this typographic feature.
        /// </summary>
        /// <returns>The human readable version of the typographic feature name.</returns>
        public override string ToString()
        {
            return _displayName;
        }
        #endregion // Public Methods.

        #region IComparable members

        int IComparable.CompareTo(object obj)
        {
            // Compares against obj.ToString(), so items sort by display name ignoring case under
            // the current culture, and a null obj throws.
            return String.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture);
        }

        #endregion
    }

    internal static class NameDictionaryHelper
    {
        public static string GetDisplayName(
          System.Windows.Media.LanguageSpecificStringDictionary nameDictionary)
        {
            System.Windows.Markup.XmlLanguage currentLanguage =
              System.Windows.Markup.XmlLanguage.GetLanguage(
              CultureInfo.CurrentUICulture.IetfLanguageTag);
            string result;
            // An exact match for the current UI language wins outright. Otherwise each entry is
            // scored, and a strict greater-than keeps the first entry among ties.
            if (nameDictionary.TryGetValue(currentLanguage, out result))
            {
                return result;
            }
            // Starting below zero means the first entry is always taken, even with a score of 0,
            // so a non-empty dictionary never yields an empty result. An empty dictionary returns
            // String.Empty.
            int maxRelatedness = -1;
            string suggestedMatch = String.Empty;
            foreach (var pair in nameDictionary)
            {
                int relatedness = GetRelatedness(pair.Key, currentLanguage);
                if (relatedness > maxRelatedness)
                {
                    maxRelatedness = relatedness;
                    suggestedMatch = pair.Value;
                }
            }
            return suggestedMatch;
        }

        public static string GetDisplayName(
          IDictionary<CultureInfo, string> nameDictionary)
        {
            string result;
            // This overload looks up the CultureInfo key directly, then scores the other entries
            // by converting each key to an XmlLanguage.
            if (nameDictionary.TryGetValue(
              CultureInfo.CurrentUICulture, out result))
            {
                return result;
            }

            int maxRelatedness = -1;
            string suggestedMatch = String.Empty;
            System.Windows.Markup.XmlLanguage currentLanguage =
              System.Windows.Markup.XmlLanguage.GetLanguage(
              CultureInfo.CurrentUICulture.IetfLanguageTag);
            foreach (var pair in nameDictionary)
            {
                int relatedness = GetRelatedness(
                  System.Windows.Markup.XmlLanguage.GetLanguage(
                  pair.Key.IetfLanguageTag), currentLanguage);
                if (relatedness > maxRelatedness)
                {
                    maxRelatedness = relatedness;
                    suggestedMatch = pair.Value;
                }
            }
            return suggestedMatch;
        }

        static int GetRelatedness(
          System.Windows.Markup.XmlLanguage keyLang,
          System.Windows.Markup.XmlLanguage userLang)
        {
            try
            {
                CultureInfo keyCulture =
                  CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
                CultureInfo userCulture =
                  CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);
                // A specific user culture is replaced by its parent, so "en-US" is compared as
                // "en".
                if (!userCulture.IsNeutralCulture)
                {
                    userCulture = userCulture.Parent;
                }
                // Scores 2 when the key tag is a dash-bounded prefix of the user tag, or equals
                // the user's neutral culture. For a user "en-US", the key "en" scores 2.
                if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) ||
                  userCulture.Equals(keyCulture))
                {
                    return 2;
                }
                else if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) ||
                  userCulture.Equals(keyCulture.Parent))
                {
                    return 1;
                }
            }
            catch (ArgumentException)
            {
                // one or more of the cultures are no longer valid; fall through
            }
            // Unrelated languages, and tags that CultureInfo rejects, both score 0.
            return 0;
        }

        static string TrimSuffix(string tag)
        {
            // Drops the last dash-separated subtag, so "zh-Hant-TW" becomes "zh-Hant". A tag with
            // no dash, or only a leading one, comes back unchanged.
            int pos = tag.LastIndexOf('-');
            if (pos > 0)
            {
                return tag.Substring(0, pos);
            }
            else
            {
                return tag;
            }
        }

        static bool IsPrefixOf(string prefix, string tag)
        {
            // True only when the prefix is strictly shorter, the next character of the tag is '-',
            // and the leading characters match ordinally and case-sensitively. So "en" matches
            // "en-US" but not "en" or "eng".
            return prefix.Length < tag.Length &&
              tag[prefix.Length] == '-' &&
              String.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
        }
    }
}
