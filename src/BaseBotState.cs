/*
 * Gives every bot state shared combat helpers: each state holds the bot and pathfinder passed to
 * its constructor, finds targets with GetNearestEnemies and fires with TryAttack, leaving cooldown
 * and ammo checks to the bot.
 */
using ExitGames.Client.Photon.LoadBalancing;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class BaseBotState : FSM.State
    {
        protected CombatBot bot;
        protected Pathfinder pathfinder;

        public BaseBotState(Pathfinder pathfinder, CombatBot bot)
        {
            this.bot = bot;
            this.pathfinder = pathfinder;
        }

        /// <summary>
        /// Fires at most one weapon per call, chosen by distance: melee within 0.5, grenade
        /// strictly between 3 and 5, otherwise primary. A slot that is not ready falls through, so
        /// at distance 4 with no grenade ready the primary fires.
        /// </summary>
        protected virtual void TryAttack(BasePlayer player)
        {
            float dist = Vector2.Distance(player.Position, bot.Position);

            if (dist <= .5f && bot.CanShootNow(WeaponSlotEnum.Melee))
            {
                bot.Shoot(player, WeaponSlotEnum.Melee);
                return;
            }

            if (dist > 3 && dist < 5 && bot.CanShootNow(WeaponSlotEnum.Grenade))
            {
                bot.Shoot(player, WeaponSlotEnum.Grenade);
                return;
            }

            if (bot.CanShootNow(WeaponSlotEnum.Primary))
            {
                bot.Shoot(player, WeaponSlotEnum.Primary);
            }
        }

        /// <summary>
        /// Living, hittable players are sorted nearest first, and the loop stops at the first one
        /// beyond maxDistance, so the result stays sorted and may be empty.
        /// </summary>
        protected List<BasePlayer> GetNearestEnemies(float maxDistance)
        {
            var res = new List<BasePlayer>();

            foreach (var item in bot.RoomReference.Players.Select(p=>p.Value as BasePlayer).Where(p=>p.Alive && p.CanHitBy(bot, false)).OrderBy(p=>Vector2.Distance(bot.Position, p.Position)))
            {
                var dist = Vector2.Distance(item.Position, bot.Position);
                if (dist > maxDistance)
                {
                    return res;
                }

                res.Add(item);
            }
            return res;
        }
    }
}
