// Stands in for Prime31's P31Prefs (cloud-synced prefs): kept in PlayerPrefs' storage.
using UnityEngine;

namespace Prime31
{
    public static class P31Prefs
    {
        public static bool hasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static string getString(string key, string defaultValue)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void setString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        /// <summary>
        /// Also wipes keys stored directly through PlayerPrefs.
        /// </summary>
        public static void removeAll()
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
