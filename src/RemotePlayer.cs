/*
 * Represents another client's player, which is held idle until its custom properties first arrive
 * and is then initialized once and ticked normally.
 */
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class RemotePlayer : GamePlayer
    {
        private bool propsSynced;

        protected internal RemotePlayer(string name, int actorID, Hashtable actorProperties)
            : base(name, actorID, false, actorProperties)
        {
        }


        public override void Service(float delta)
        {
            if (propsSynced)
            {
                base.Service(delta);


            }

            // On the first tick with properties, Init runs once and the flag blocks repeats;
            // base.Service starts only from the next tick.
            if (!propsSynced && CustomProperties.Count > 0)
            {
                propsSynced = true;
                Init();


                if (Alive)
                {
                    UpdateAvatarWeapons(null);
                    AttachedAvatar.RagdollEnable(false);
                }
            }
        }
    }
}
