// Physics: a rifle's Bullet flies through the frames, meets the capsule of a bot's avatar and the hit reaches the bot; a wall before it stops the bullet.
using System;
using System.Collections.Generic;
using System.Linq;
using DalriVex.FlatArmy;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class PhysicsTests
    {
        // A bot whose avatar is a capsule body on the Player layer, laid out as the avatar prefab would be.
        public class CapsuleBot : CombatTests.TargetBot
        {
            public CapsuleBot(LoadBalancingClient client) : base(client, "Target", -1)
            {
            }

            public void GiveAvatar()
            {
                GameObject.AddComponent<Animation>();
                new GameObject("model").transform.SetParent(GameObject.transform);
                var info = GameObject.AddComponent<PrefabInfo>();
                info.Animator = GameObject.GetComponent<Animation>();
                info.BodySkinRenderers = new List<SkinnedMeshRenderer>();
                info.Jetpacks = new List<Jetpack>();
                info.EnemyTeamMarker = new GameObject("marker");
                info.Effects = Enum.GetValues(typeof(BodyEffectEnum)).Cast<BodyEffectEnum>()
                    .Select(t => new EffectHolder { Type = t, Particles = new GameObject[0] }).ToArray();
                AttachedAvatar = GameObject.AddComponent<AvatarBase>();
                AttachedAvatar.Player = this;
            }
        }

        [Fact]
        public void ABulletMeetsTheCapsuleOfTheBotsBodyAndDamagesTheBot()
        {
            Options.DisableBotSpawn = true;
            try
            {
                Client client = CombatTests.StartOffline(GameRoom.GameTypeEnum.Deathmatch, "canyon");
                CombatTests.Tick(0.7f);
                var bot = new CapsuleBot(client);
                bot.OnJoinRoom();
                client.CurrentRoom.StorePlayer(bot);
                bot.DoRespawn();
                bot.GiveAvatar();
                // Past the 1.5 s of protection after a respawn.
                CombatTests.Tick(2f);
                Assert.False(bot.Invulnerable);
                float hitPoints = bot.HitPoints;

                var rifle = new GameObject("rifle").AddComponent<RiflePrefabInfo>();
                rifle.BulletId = 0;
                rifle.FireSounds = new[] { Resources.Load<AudioClip>("Sounds/rifle") };
                var stuff = StuffManager.Instance.Weapons.First(w => w.DamageType == DamageTypeEnum.Rifle);
                var weapon = new PlayerWeaponInstance { Item = new WeaponItem(stuff.StuffId, 1, 0.5f, 0.5f, 0.5f, 0), Info = rifle };
                // From 4 units towards the level's middle (its ends are walls).
                float side = Mathf.Sign(bot.Position.x);
                rifle.Shoot(bot.Position + new Vector2(-4 * side, 0.5f), Vector2.right * side, client.LocalPlayer, weapon, 1f);
                CombatTests.Tick(0.5f);

                Assert.True(bot.HitPoints < hitPoints);

                // A wall just before the bot's body: the bullet stops at the wall and the bot takes nothing.
                hitPoints = bot.HitPoints;
                var wall = new GameObject("wall") { layer = (int)LayerEnum.Level };
                wall.AddComponent<BoxCollider>().size = new Vector3(0.1f, 2, 2);
                wall.transform.position = (Vector3)(bot.Position + new Vector2(-0.7f * side, 0.5f));
                rifle.Shoot(bot.Position + new Vector2(-4 * side, 0.5f), Vector2.right * side, client.LocalPlayer, weapon, 1f);
                CombatTests.Tick(0.5f);
                Assert.Equal(hitPoints, bot.HitPoints);
            }
            finally
            {
                Options.DisableBotSpawn = false;
                EngineLoop.Reset();
            }
        }
    }
}
