// Combat: an offline Deathmatch room with the local player and a bot; a rocket from the player kills the bot and the kill is scored.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DalriVex.FlatArmy;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class CombatTests
    {
        // Main with the stuff data and a fresh profile, switched to offline, asked for a room as EnterGameState asks.
        internal static Client StartOffline(GameRoom.GameTypeEnum type, string map)
        {
            Game.NewCharacter(CombatModeEnum.Offline);
            Main.Instance.InitClient();
            Client client = Main.Instance.PhotonClient;
            var settings = new RoomSettings { GameType = type, MapKey = map };
            client.OpCreateRoom(string.Empty, settings.GetRoomOptions(), settings.Lobby);
            return client;
        }

        // Main's Update services the offline client every frame; once an engine reset has taken
        // Main's object (a second Main can't be made), the client is serviced here, its exceptions
        // logged as the engine logs those of Update. The scene's main camera is kept.
        internal static void Tick(float seconds)
        {
            for (float t = 0; t < seconds; t += 0.05f)
            {
                EngineLoop.RunFrame(0.05f);
                if (Camera.main == null)
                    new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().gameObject.AddComponent<AudioListener>();
                try
                {
                    if (!Main.Instance.isActiveAndEnabled)
                        Main.Instance.PhotonClient.Service(0.05f);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // A combat bot as Client adds it on a NpcJoin event. The stand-in has no avatar prefab, so
        // the bot gets a plain body on the Player layer for shots to hit instead of its avatar.
        public class TargetBot : CombatBot
        {
            public TargetBot(LoadBalancingClient client, string name, int actorID) : base(client, name, actorID)
            {
            }

            public override void OnJoinRoom()
            {
                GameObject = new GameObject("Player_" + ID) { layer = (int)LayerEnum.Player };
                GameObject.AddComponent<CapsuleCollider>();
                GameObject.AddComponent<DamageBody>().Player = this;
            }

            public override void Service(float delta)
            {
                base.Service(delta);
                GameObject.transform.position = (Vector3)Position + Vector3.up;
            }
        }

        [Fact]
        public void ARocketFromTheLocalPlayerKillsTheBotAndScoresTheKill()
        {
            Options.DisableBotSpawn = true;
            try
            {
                Client client = StartOffline(GameRoom.GameTypeEnum.Deathmatch, "canyon");
                Tick(0.7f);
                new GameObject("Camera").AddComponent<CombatCamera>();
                var bot = new TargetBot(client, "Target", -1);
                bot.OnJoinRoom();
                client.CurrentRoom.StorePlayer(bot);
                bot.DoRespawn();
                Tick(0.3f);
                Assert.True(bot.Alive);
                LocalPlayer local = client.LocalPlayer;
                Assert.Equal(0, local.Score);

                // The player's launcher, as the scene's weapon prefab would carry it.
                var launcher = new GameObject("launcher").AddComponent<LauncherPrefabInfo>();
                launcher.BulletId = 1;
                launcher.FireSounds = new[] { Resources.Load<AudioClip>("Sounds/launcher") };
                var stuff = StuffManager.Instance.Weapons.First(w => w.DamageType == DamageTypeEnum.Launcher);
                var weapon = new PlayerWeaponInstance { Item = new WeaponItem(stuff.StuffId, 1, 0.5f, 0.5f, 0.5f, 0), Info = launcher };
                for (int shot = 0; shot < 20 && bot.Alive; shot++)
                {
                    launcher.Shoot(bot.Position + new Vector2(-4, 1), Vector2.right, local, weapon, 1f);
                    Tick(0.5f);
                }

                Assert.False(bot.Alive);
                Assert.Equal(1, local.Kills);
                Assert.Equal(1, local.Score);
            }
            finally
            {
                Options.DisableBotSpawn = false;
            }
        }

        [Fact]
        public void ABotSentBackToTheWaypointItJustLeftWalksBackToIt()
        {
            Options.DisableBotSpawn = true;
            try
            {
                Client client = StartOffline(GameRoom.GameTypeEnum.Deathmatch, "canyon");
                Tick(0.7f);
                // A bot's pathfinder at the canyon's left end (-8, 0), whose one edge leads right.
                var pathfinder = new Pathfinder(client.CurrentRoom.Map, 4f);
                var start = new Vector2(-8, 0);
                pathfinder.Init(start);
                Action walk = () => { EngineLoop.RunFrame(0.05f); pathfinder.Service(); };
                for (int i = 0; i < 10; i++)
                    walk();
                Assert.True(pathfinder.Position.x > -7.5f && pathfinder.Position.x < -4.5f);
                // Midway, the goal becomes the waypoint just left: the bot ends its edge and comes back.
                Assert.True(pathfinder.SetDesiredPosition(start));
                for (int i = 0; i < 60; i++)
                    walk();
                Assert.True(pathfinder.Position == start, pathfinder.Position.ToString());
            }
            finally
            {
                Options.DisableBotSpawn = false;
            }
        }
    }
}
