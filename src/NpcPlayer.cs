/*
 * Represents a bot as a game player whose custom properties are edited locally and then pushed out
 * through the Photon client. Every property change goes through SetCustomProperties, which merges
 * into the local table, sends the bot's state and refreshes cached values. SetTeam and
 * IncCustomProperty are thin wrappers over that path.
 */
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class NpcPlayer : GamePlayer
    {
        public NpcPlayer(LoadBalancingClient client, string name, int actorID, Hashtable actorProperties)
            : base(name, actorID, false, actorProperties)
        {
            LoadBalancingClient = client;
        }


        public void SetTeam(int team)
        {
            SetCustomProperty("T", team);
        }

        protected void SetCustomProperty(string key, object value)
        {
            Hashtable properties = new Hashtable();
            properties[key] = value;
            SetCustomProperties(properties);
        }

        public override void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, bool webForward = false)
        {
            Hashtable _props = propertiesToSet.StripToStringKeys() as Hashtable;

            // When expected properties are passed, the local table is left unchanged, but the send
            // and the cache refresh below still run.
            if (expectedProperties == null)
            {
                CustomProperties.Merge(_props);
                CustomProperties.StripKeysWithNullValues();
            }

            Main.Instance.PhotonClient.SendNpcCustomProperties(this);

            CacheProperties();
        }

        public override EndGamePlayerStat GetStats()
        {
            EndGamePlayerStat stat = base.GetStats();
            stat.isBot = true;
            stat.elo = null;

            return stat;
        }


        protected void IncCustomProperty(string key)
        {
            // Read-modify-write: a stored 4 becomes 5 and is sent as a one-key table.
            int value = GetCustomProperty<int>(key) + 1;
            SetCustomProperty(key, value);
        }
    }
}
