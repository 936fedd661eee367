// The player's settings, kept in PlayerPrefs.
using System;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public static class Options
    {
        /// <summary>
        /// Stored in PlayerPrefs by number, English as 0 and Russian as 1, so reordering the
        /// members changes what saved values mean.
        /// </summary>
        public enum LanguageEnum
        {
            English,
            Russian
        }

        /// <summary>
        /// Held only in memory; the web requests read its Uid and Pwd, so LoadSettings must run
        /// before any of them.
        /// </summary>
        public static CredentialsInfo Credentials { get; set; }

        public static void LoadSettings()
        {
            Credentials = CredentialsInfo.LoadLocal();
        }

        public static LanguageEnum Language
        {
            // With nothing saved yet, the default English is returned.
            get { return (LanguageEnum)PlayerPrefs.GetInt("language", (int)LanguageEnum.English); }
            private set { SetInt("language", (int)value); }
        }

        public static void SetLanguage(LanguageEnum language, Action<string> callback)
        {
            // The choice is saved before the server call, so it persists even when the locales
            // request fails.
            Language = language;
            // The texts come from the server again; without an answer the last loaded locales serve.
            WebClient.GetLocalizations(node =>
            {
                if (node != null)
                    Localization.Load(language.ToString(), node);
                else
                    Localization.Reload(language.ToString());
                // The callback gets Localization.CurrentLanguage, read after loading, rather than
                // the requested language.
                if (callback != null)
                    callback(Localization.CurrentLanguage);
            });
        }

        /// <summary>
        /// Each flag is stored as 1 or 0 under its key; the second GetBool argument applies until
        /// something is saved, so blood, music and effects start on.
        /// </summary>
        public static bool IsServerTest { get { return GetBool("server_test", false); } set { SetBool("server_test", value); } }
        public static bool IsShortRound { get { return GetBool("short_round", false); } set { SetBool("short_round", value); } }
        public static bool IsBloodEnabled { get { return GetBool("blood", true); } set { SetBool("blood", value); } }
        public static bool SoundMusic { get { return GetBool("sound_music", true); } set { SetBool("sound_music", value); } }
        public static bool SoundEffects { get { return GetBool("sound_effects", true); } set { SetBool("sound_effects", value); } }
        public static bool LocalLoop { get { return GetBool("local_loop", false); } set { SetBool("local_loop", value); } }
        public static bool DisableBotSpawn { get { return GetBool("disable_bot_spawn", false); } set { SetBool("disable_bot_spawn", value); } }

        /// <summary>
        /// Seconds a combat round lasts: 5 minutes, or 1 minute with short rounds on.
        /// </summary>
        public static int LevelDuration
        {
            get { return IsShortRound ? 60 : 300; }
        }

        public static StickerTypeEnum StickersType
        {
            // Defaults to Dynamic, which is neither Static nor DynamicFloating, so both properties
            // below read false until another type is saved.
            get { return (StickerTypeEnum)PlayerPrefs.GetInt("stickers_type", (int)StickerTypeEnum.Dynamic); }
            set { SetInt("stickers_type", (int)value); }
        }

        public static bool StaticSticks
        {
            get { return StickersType == StickerTypeEnum.Static; }
        }

        public static bool FloatingSticks
        {
            get { return StickersType == StickerTypeEnum.DynamicFloating; }
        }

        private static bool GetBool(string key, bool def)
        {
            // Any non-zero int reads as true, not just 1.
            return PlayerPrefs.GetInt(key, def ? 1 : 0) != 0;
        }

        private static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        private static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            // Save runs on every write, so each setter flushes PlayerPrefs to disk at once instead
            // of when the application quits.
            PlayerPrefs.Save();
        }
    }
}
