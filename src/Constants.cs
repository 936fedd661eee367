/*
 * Holds game-wide tuning values and server settings, plus two computed strings: a protocol tag
 * built from the current player and server mode, and a store link built from the bundle
 * identifier.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalriVex.FlatArmy
{
    public class Constants
    {
        public const string WebServerPublic = "https://game-server.example";
        public const string WebServerStage = "http://game-server-test.example";

        public const string photonAppId = "YOUR_PHOTON_APP_ID";
        public const string photonChatAppId = "YOUR_PHOTON_CHAT_APP_ID";

        /// <summary>
        /// Seconds per tick, which gives 20 ticks per second.
        /// </summary>
        public const float tickInterval = 0.05f;

        public const float maxPlayerSpeed = 4f; //units per second

        public const int respawnCooldown = 4;
        public const int maxPlayersInRoom = 4;

        public const float maxElo = 9000;

        public const int serverVersion = 1;

        /// <summary>
        /// Crafting consumes one part of each subtype below these counts, so a weapon needs
        /// subtypes 0 to 2 plus common subtype 0.
        /// </summary>
        public const int maxArmorParts = 2;
        public const int maxWeaponParts = 3;
        public const int maxCommonParts = 1;

        public const int MaxPing = 220;
        public const int MaxVariance = 150;

        public const float RegenPower = 0.3f;
        public const float RegenInterval = 0.1f;
        public const float BerserkPower = 1.5f;
        public const float BerserkDamage = 2.0f;
        public const float CoolingSpeed = 25.0f;
        public const float InvulnerableDuration = 1.5f;
        
        public const int BonusSpawnInterval = 30;
        public const int BigBonusSpawnInterval = 61;
        public const int CollectSpawnInterval = 6;
        public const int StartGrenadesCount = 2;
        public const int MaxGrenades = 3;
        /// <summary>
        /// Rebuilt on every read, so it follows changes to the cheater flag and the test-server
        /// option. A normal player on the live server gets "mobile.6", and a flagged player on the
        /// test server gets "mobile.cheater.test.6".
        /// </summary>
        public static string protocolVersion {
            get
            {
                var result = new List<string>();
                result.Add("mobile");
                if (CharacterData.Instance.IsCheater)
                    result.Add("cheater");
                if(Options.IsServerTest)
                    result.Add("test");
                result.Add(ProtocolVersion.ToString());
                return string.Join(".", result.ToArray());
            }
        }

        /// <summary>
        /// Appended as the last segment of protocolVersion.
        /// </summary>
        public const int ProtocolVersion = 6;

        public static string MarketLink
        {
            get
            {
                return "market://details?id=" + Bundle.identifier;
            }
        }
    }
}
