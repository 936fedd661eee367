/*
 * Wraps a language enum value as a selector item whose key is the lowercased enum name and whose
 * display text is the enum name itself.
 */
namespace DalriVex.FlatArmy
{
    using UnityEngine;

    internal class LocalizationItem : ISelectorItem
    {
        public LocalizationItem(Options.LanguageEnum language)
        {
            this.Language = language;
            this.SelectorKey = language.ToString().ToLower();
        }

        #region ISelectorItem implementation

        public Sprite SelectorIcon { get { throw new System.NotImplementedException(); } }

        public string SelectorKey { get; private set; }

        #endregion

        public Options.LanguageEnum Language { get; private set; }
        public string DisplayText { get { return this.Language.ToString(); } }
    }
}
