// Deathmatch: a short offline round against bots, from the hangar through Main to RewardState.
using System;
using System.Collections.Generic;
using System.Linq;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class DeathmatchTests
    {
        // From the hangar into a short offline round (a Deathmatch unless another game type is given).
        public static GameRoom StartRound(GameRoom.GameTypeEnum type = GameRoom.GameTypeEnum.Deathmatch, string map = "canyon")
        {
            Options.IsShortRound = true;
            var data = Main.Instance.Data;
            data.Set("selected_online_status", CombatModeEnum.Offline);
            data.Set("mission_gametype", StuffManager.Instance.GameTypes.First(t => t.Type == type));
            data.Set("current_selected_map", StuffManager.Instance.Maps.First(m => m.Key == map));
            Game.Click("play");
            Assert.True(Game.WaitState("CombatState"));
            Assert.True(Game.Pump(() => data.GetBool(ButtonControl.GetEnabledKey("respawn_btn"))));
            return Main.Instance.PhotonClient.CurrentRoom;
        }

        // Typed input: respawn when allowed, walk to the nearest live bot and (if shooting) shoot, strike and throw grenades at it.
        public static void Fight(GameRoom room, int frames, bool shoot, Action eachFrame = null)
        {
            var input = InGameInputControl.Instance;
            for (int i = 0; i < frames; i++)
            {
                if (Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("respawn_btn")))
                    Game.Click("respawn_btn");
                var me = room.GameLocalPlayer;
                var bot = room.GamePlayers.Where(p => p.IsBot && p.Alive).OrderBy(p => Vector2.Distance(p.Position, me.Position)).FirstOrDefault();
                Vector2 aim = bot == null ? Vector2.right : (bot.Position + Vector2.up * 0.5f - me.Position).normalized;
                input.SetStick(StickerType.Moving, bot == null || Mathf.Abs(bot.Position.x - me.Position.x) < 2 ? Vector2.zero : new Vector2(Mathf.Sign(aim.x), 0), bot != null);
                input.SetStick(StickerType.Shooting, aim, shoot && bot != null && i % 10 != 9);
                input.SetStick(StickerType.Melee, aim, shoot && bot != null && Vector2.Distance(bot.Position, me.Position) < 1);
                input.SetStick(StickerType.Grenade, aim, shoot && i % 100 == 50); // a throw on release
                Game.Frames(1, 0.05f);
                eachFrame?.Invoke();
            }
        }

        [Fact]
        public void AShortOfflineRoundAgainstBotsEndsInRewardStateWithTheKillsScored()
        {
            using var game = Game.Registered("Deathmatch1");
            var room = StartRound();
            Assert.True(room.TimeLeft <= Options.LevelDuration && Options.LevelDuration == 60);
            Assert.Equal(4, room.Players.Count);
            // The player's ragdoll wears his legs armor's cut meat pieces, as his skin wears the armor.
            const string meat = "zero/bedro/R_foot_1/r_foot_break/r_cut_meat_d";
            var legs = CharacterData.Instance.ArmoryInfo.GetEquippedArmor(ArmorSlotEnum.Legs).Prefab.transform.Find(meat);
            Assert.Same(legs.GetComponent<MeshFilter>().sharedMesh,
                room.GameLocalPlayer.AttachedAvatar.transform.Find("ragdoll_local_prefab/radical_model/" + meat).GetComponent<MeshFilter>().sharedMesh);
            // The death screen's weapon list: a typed click on another owned gun, then the respawn carries it.
            var armory = CharacterData.Instance.ArmoryInfo;
            var gun = armory.Weapons.First(w => w.StuffWeapon.Slot == WeaponSlotEnum.Primary && w != armory.GetEquippedWeapon(WeaponSlotEnum.Primary));
            // Its tabs: the melee tab shows the melee weapons and the guns' tab the guns, however they were pressed before.
            var melee = armory.Weapons.First(w => w.StuffWeapon.DamageType == DamageTypeEnum.Melee);
            Func<WeaponItem, bool> shown = w => UnityEngine.Object.FindObjectsOfType<EquipListButton>().Any(b => b.name == w.StuffWeapon.Key);
            foreach (var tab in new[] { "toggleSecondary", "toggleMain", "toggleSecondary" })
                FlatArmy.Host.Program.Press(tab, 0);
            Assert.True(shown(melee) && !shown(gun));
            FlatArmy.Host.Program.Press("toggleMain", 0);
            Assert.True(shown(gun) && !shown(melee));
            Assert.True(FlatArmy.Host.Program.Press(gun.StuffWeapon.Key, 0));
            Game.Click("respawn_btn");
            Assert.Same(gun, room.GameLocalPlayer.Weapons[WeaponSlotEnum.Primary].Item);

            // Deaths seen (a live player going down); each kill scores its killer one point.
            var alive = new Dictionary<int, bool>();
            int deaths = 0, botDeaths = 0;
            Action track = () =>
            {
                foreach (var p in room.GamePlayers)
                {
                    bool was;
                    if (alive.TryGetValue(p.ID, out was) && was && !p.Alive)
                    {
                        deaths++;
                        botDeaths += p.IsBot ? 1 : 0;
                    }
                    alive[p.ID] = p.Alive;
                }
            };
            Fight(room, 600, false, track); // the bots fight
            Fight(room, 600, true, track);
            var local = room.GameLocalPlayer;
            Assert.True(botDeaths > 0 && local.Deaths + botDeaths == deaths);

            // The round's time runs out.
            room.EndTime = DateTime.UtcNow;
            Assert.True(Game.WaitState("RewardState"));
            var stats = Main.Instance.Data.Get<EndGameStat>("update_end_game_stats");
            Assert.Equal(4, stats.players.Count);
            Assert.Equal(local.Kills, stats.kills);
            Assert.Equal(local.Deaths, stats.deaths);
            Assert.Equal(stats.kills, stats.localPlayer.score);
            Assert.Equal(room.GamePlayers.Select(p => p.Score).OrderBy(s => s), stats.players.Select(p => p.score).OrderBy(s => s));
            Assert.True(stats.players.Where(p => p.isBot).Sum(p => p.score) > 0);
            Assert.InRange(stats.players.Sum(p => p.score), 1, deaths);
        }

        [Fact]
        public void OnADesktopTheKeysMoveThePlayerAndTheMouseShoots()
        {
            Environment.SetEnvironmentVariable("FLATARMY_DESKTOP", "1");
            try
            {
                using var game = Game.Registered("Desktop1");
                var room = StartRound();
                // A gun that fires while the button is held (a sniper or launcher fires as a touch stick lets go, which the mouse never sends).
                var armory = CharacterData.Instance.ArmoryInfo;
                var gun = armory.Weapons.First(w => w.StuffWeapon.Slot == WeaponSlotEnum.Primary && w.StuffWeapon.DamageType != DamageTypeEnum.Sniper && w.StuffWeapon.DamageType != DamageTypeEnum.Launcher);
                FlatArmy.Host.Program.Press(gun.StuffWeapon.Key, 0);
                Game.Click("respawn_btn");
                var me = room.GameLocalPlayer;
                Assert.True(Game.Pump(() => me.Alive));
                Action<string> type = line => FlatArmy.Host.Program.Line(line, line.Split(' '));
                float x = me.Position.x;
                type("axis Horizontal 1");
                Game.Frames(10, 0.05f);
                type("axis Horizontal 0");
                Assert.True(me.Position.x > x + 0.3f);
                // The pointer right of the player, the left button held: it shoots that way.
                var at = Camera.main.WorldToScreenPoint(Soul.Instance.transform.position);
                type(FormattableString.Invariant($"mouse {at.x + 300} {at.y}"));
                type("mouse_button 0 1");
                Assert.True(Game.Pump(() => me.HeatProgress > 0, 2) && Soul.Instance.ShootingVector.x > 0.9f);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FLATARMY_DESKTOP", null);
            }
        }

        [Fact]
        public void LeavingAMatchThroughTheLeaveBoxReturnsToTheHangar()
        {
            using var game = Game.Registered("Deathmatch2");
            StartRound();
            var data = Main.Instance.Data;
            // The device's back key opens the leave box, and again answers no.
            FlatArmy.Host.Program.Line("back_key", new[] { "back_key" });
            Assert.True(Game.Pump(() => data.GetString("current_messagebox_id") == "leave"));
            FlatArmy.Host.Program.Line("back_key", new[] { "back_key" });
            Assert.True(Game.Pump(() => string.IsNullOrEmpty(data.GetString("current_messagebox_id"))));
            Assert.Equal("CombatState", Game.State);
            // Left with a stick pushed: the finger leaves it for the leave box, so the next round starts with it let go.
            InGameInputControl.Instance.SetStick(StickerType.Shooting, Vector2.right, true);
            Game.Click("open_exit_window");
            Assert.True(Game.Pump(() => data.GetString("current_messagebox_id") == "leave"));
            // "yes", the box's first button.
            Main.Send("messagebox_button_press", UnityEngine.Object.FindObjectsOfType<ButtonControl>().First(b => b.dataName == "messagebox_button_press" && b.isActiveAndEnabled));
            Assert.True(Game.WaitState("HangarState"));
            Assert.Null(Main.Instance.PhotonClient.CurrentRoom);
            StartRound();
            Assert.False(InGameInputControl.Instance.States[StickerType.Shooting]);
        }
    }
}
