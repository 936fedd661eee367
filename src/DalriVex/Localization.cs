// The game's texts by key for the current language, read from the locales node: <result><english><t k="key">text</t>...</english>...</result>.
using System.Collections.Generic;
using System.Xml;

namespace DalriVex
{
    public class Localization
    {
        protected static Dictionary<string, string> strings;
        private static XmlNode locales;

        protected Localization()
        {
        }

        public static string CurrentLanguage { get; private set; }

        public static void Init()
        {
            strings = null;
            CurrentLanguage = DalriVex.FlatArmy.Options.Language.ToString().ToLower();
        }

        public static void Load(string lang, XmlNode node)
        {
            lang = lang.ToLower();
            var texts = node[lang] ?? node["english"];
            var loaded = new Dictionary<string, string>();
            foreach (XmlNode t in texts.ChildNodes)
                if (t.Attributes != null && t.Attributes["k"] != null)
                    loaded[t.Attributes["k"].Value] = t.InnerText;
            locales = node;
            strings = loaded;
            CurrentLanguage = lang;
        }

        /// <summary>
        /// Reloads the texts of another language from the last locales node.
        /// </summary>
        public static void Reload(string lang)
        {
            if (locales != null)
                Load(lang, locales);
        }

        public static string _(string key, params object[] args)
        {
            string text;
            if (strings == null || key == null || !strings.TryGetValue(key, out text))
                return key;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
    }

    public class L : Localization
    {
        /// <summary>
        /// The loaded texts; null until the locales are loaded.
        /// </summary>
        public static Dictionary<string, string> Localization
        {
            get { return strings; }
        }
    }
}
