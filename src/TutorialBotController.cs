/*
 * A BotController for the tutorial. AddBot asks the Photon client for a TutorialBot named "Enemy",
 * with the local character's level and armor and weapons generated from the room's Elo. The
 * remaining methods apply one tutorial switch to every bot in Players, and each foreach casts its
 * elements to TutorialBot, so any other player type in the list throws InvalidCastException.
 */
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace DalriVex.FlatArmy
{
    public class TutorialBotController : BotController
    {
        public TutorialBotController(Client photonClient) : base(photonClient)
        {

        }

        public TutorialBot LastAdded
        {
            get
            {
                // Returns the player with the smallest ID. First throws on an empty list, and the
                // as-cast yields null for a player that is not a TutorialBot.
                return Players.OrderBy(p => p.ID).First() as TutorialBot;
            }
        }

        public override void AddBot()
        {
            string name = "Enemy";
            Hashtable props = new Hashtable();

            props.Add("LVL", CharacterData.Instance.Level);

            var armorSlots = Helper.GetEnumValues<ArmorSlotEnum>();
            foreach (var slot in armorSlots)
            {
                props.Add(PropertyEnum.Armor(slot), CombatBot.MakeArmor(slot, photonClient.CurrentRoom.Elo));
            }

            var actualWeaponSlots = Helper.GetActualWeaponSlots();
            foreach (var slot in actualWeaponSlots)
            {
                props.Add(PropertyEnum.Weapon(slot), CombatBot.MakeWeapon(slot, photonClient.CurrentRoom.Elo));
            }

            photonClient.AddNpc<TutorialBot>(name, props);
        }

        public void AllowShoot()
        {
            foreach (TutorialBot bot in Players)
            {
                bot.Shooting = TutorialBot.ShootingAbility.Allow;
            }
        }

        public void AllowMove()
        {
            foreach (TutorialBot bot in Players)
            {
                // Through the IsAbleToMove setter, this also clears every bot's pending
                // desiredPosition.
                bot.IsAbleToMove = true;
            }
        }

        public void AllowSpawn()
        {
            foreach (TutorialBot bot in Players)
            {
                bot.IsAbleToSpawn = true;
            }
        }

        /// <summary>
        /// Each bot's override returns immediately unless IsAbleToSpawn is set, so AllowSpawn has
        /// to come first for this to respawn anyone.
        /// </summary>
        public void DoRespawn()
        {
            foreach (TutorialBot bot in Players)
            {
                bot.DoRespawn();
            }
        }
    }
}
