// Team Deathmatch, Conquest and Collect: offline rounds from the hangar to RewardState; a bonus picked up; a kill streak's end at a death.
using System;
using System.Linq;
using DalriVex.FlatArmy;
using Xunit;

namespace FlatArmy.Tests
{
    public class GameTypesTests
    {
        // A short offline round on acid_cave from the hangar, the local player respawned.
        static Game StartRound(GameRoom.GameTypeEnum type, bool bots = true)
        {
            var game = Game.Registered("Modes" + (int)type);
            Options.DisableBotSpawn = !bots;
            DeathmatchTests.StartRound(type, "acid_cave");
            Game.Click("respawn_btn");
            Assert.True(Game.Pump(() => Local.Alive));
            return game;
        }

        static GameRoom Room
        {
            get { return Main.Instance.PhotonClient.CurrentRoom; }
        }

        // The round's clock runs out; the stats RewardState shows.
        static EndGameStat EndRound()
        {
            Room.EndTime = DateTime.UtcNow;
            Assert.True(Game.WaitState("RewardState"));
            return Main.Instance.Data.Get<EndGameStat>("update_end_game_stats");
        }

        static LocalPlayer Local
        {
            get { return Main.Instance.PhotonClient.LocalPlayer; }
        }

        // The local player goes to a point (his soul is where he is), just above the ground there.
        static void Stand(UnityEngine.Vector2 at, int frames = 5)
        {
            Soul.Instance.transform.position = at + UnityEngine.Vector2.up * 0.1f;
            Game.Frames(frames, 0.05f);
        }

        [Fact]
        public void TeamDeathmatchScoresEachPlayerWithHisTeamsKills()
        {
            using var game = StartRound(GameRoom.GameTypeEnum.TeamDeathmatch);
            Game.Frames(100, 0.05f);
            var bots = Room.GamePlayers.Where(p => p is CombatBot).ToList();
            Assert.Equal(3, bots.Count);
            Assert.Equal(2, Room.GamePlayers.Count(p => p.Team == Local.Team));
            Assert.Equal(2, Room.GamePlayers.Count(p => p.Team == 3 - Local.Team));
            GamePlayer enemy = null;
            Assert.True(Game.Pump(() => (enemy = bots.FirstOrDefault(b => b.Team != Local.Team && b.Alive && !b.Invulnerable)) != null));
            int before = Local.Score;
            enemy.TakeDamage(Local, UnityEngine.Vector3.right, 100000, DamageTypeEnum.Melee);
            Game.Frames(5, 0.05f);
            Assert.Equal(before + 1, Local.Score);
            var stat = EndRound();
            foreach (var p in stat.players)
                Assert.Equal(stat.players.Where(o => o.team == p.team).Sum(o => o.score), p.realScore);
            int mine = stat.teamScore[Local.Team], theirs = stat.teamScore[3 - Local.Team];
            Assert.True(mine >= 1);
            Assert.Equal(DalriVex.L._(mine > theirs ? "victory" : "defeat"), Main.Instance.Data.GetString("combat_completed_header"));
        }

        [Fact]
        public void ConquestScoresTheTeamHoldingTheFlagASecondAPoint()
        {
            // Alone on the map, so that no enemy disputes the flag.
            using var game = StartRound(GameRoom.GameTypeEnum.Conquest, false);
            var hud = Assert.Single(UnityEngine.Object.FindObjectsOfType<ConquestManager>()); // the combat scene's panel
            Game.Frames(20, 0.05f);
            var room = (ConquestRoom)Room;
            var flag = Assert.Single(room.Flags);
            Assert.True(hud.content.activeSelf);
            Stand(flag.transform.position, 80);
            Assert.Equal(Local.Team, flag.Team);
            int held = room.ScoreTeam[Local.Team];
            Game.Frames(60, 0.05f);
            int score = room.ScoreTeam[Local.Team];
            Assert.InRange(score - held, 2, 4);
            Assert.Equal(score.ToString(), hud.blueScore.text);
            var stat = EndRound();
            Assert.Equal(room.ScoreTeam[Local.Team], stat.teamScore[Local.Team]);
            Assert.All(stat.players, p => Assert.Equal(stat.teamScore[p.team], p.realScore));
            // Back in the hangar the panel is gone with its scene; the next round of another type doesn't show it.
            Game.Click("reward_exit_button");
            Assert.True(Game.WaitState("HangarState"));
            Game.Frames(3);
            Assert.False(Main.Instance.Data.GetBool("conquest_panel_state"));
        }

        [Fact]
        public void CollectScoresEachPlayerTheBonusesHePicksUp()
        {
            // Alone on the map, so that no bot picks the bonus first.
            using var game = StartRound(GameRoom.GameTypeEnum.Collect, false);
            Game.Frames(20, 0.05f);
            // Five seconds on the round's clock: a collect bonus appears on a bonus point; the player is there on the next frame.
            Room.EndTime -= TimeSpan.FromSeconds(5);
            Game.Frames(1, 0.05f);
            var bonus = Room.Bonuses.Last(b => b != null && b.bonusType == GameRoom.BonusTypeEnum.Collect);
            int before = Local.Score;
            Stand(bonus.transform.position);
            Assert.Equal(before + 1, Local.Score);
            var stat = EndRound();
            Assert.All(stat.players, p => Assert.Equal(p.score, p.realScore));
            Assert.Equal(Local.Score, stat.localPlayer.realScore);
        }

        [Fact]
        public void BonusesPickedUpGiveBerserkForTwentySecondsAndThreeGrenades()
        {
            using var game = StartRound(GameRoom.GameTypeEnum.Deathmatch, false);
            var bar = new BodyEffectControl.EffectProgress { Effect = BodyEffectEnum.Berserk, Obj = new UnityEngine.GameObject("berserk"), Progress = new UnityEngine.GameObject("bar").AddComponent<UnityEngine.UI.Image>() };
            bar.Obj.SetActive(false);
            new UnityEngine.GameObject("Effects").AddComponent<BodyEffectControl>().Effects = new System.Collections.Generic.List<BodyEffectControl.EffectProgress> { bar };
            Game.Frames(5, 0.05f);
            Main.Instance.PhotonClient.SendBonusSpawn(GameRoom.BonusTypeEnum.Berserk, Local.Position);
            Game.Frames(5, 0.05f);
            Assert.True(Local.BodyEffects.HasFlag(BodyEffectEnum.Berserk) && Local.GlobalDamageMod >= 2);
            Assert.DoesNotContain(Room.Bonuses, b => b != null && b.bonusType == GameRoom.BonusTypeEnum.Berserk); // the map spawns its own bonuses too
            Assert.True(bar.Obj.activeSelf);
            Assert.InRange(bar.Value, 19f, 20f);
            Main.Instance.PhotonClient.SendBonusSpawn(GameRoom.BonusTypeEnum.Grenades, Local.Position);
            Game.Frames(5, 0.05f);
            Assert.Equal(3, Local.Grenades);
        }

        [Fact]
        public void AcidRainsOnTheZoneOnceTheButtonIsHeldThreeSeconds()
        {
            using var game = StartRound(GameRoom.GameTypeEnum.Deathmatch, false);
            var cave = (AcidCave)Level.Instance;
            var button = new UnityEngine.Vector2(cave.button.transform.position.x, 0);
            var zone = new UnityEngine.Vector2(cave.damageZone.center.x, 0);
            float hitPoints = Local.Health + Local.Armor;
            Stand(button, 40);
            Stand(zone, 20);
            Assert.Equal(hitPoints, Local.Health + Local.Armor);
            Stand(button, 80);
            Stand(zone, 40);
            Assert.True(Local.Health + Local.Armor < hitPoints);
        }

        [Fact]
        public void AKillStreakEndsWhenTheLastVictimsAcidKills()
        {
            using var game = StartRound(GameRoom.GameTypeEnum.Deathmatch, false);
            var bot = new CombatTests.TargetBot(Main.Instance.PhotonClient, "Target", -1);
            bot.OnJoinRoom();
            Room.StorePlayer(bot);
            bot.DoRespawn();
            Assert.True(Game.Pump(() => bot.Alive && !bot.Invulnerable && !Local.Invulnerable));
            bot.TakeDamage(Local, UnityEngine.Vector3.right, 100000, DamageTypeEnum.Melee);
            Assert.Equal(1, Local.KillStreak);
            // Killed by that victim as the acid rain credits the player on its button: a hit with no weapon id.
            Local.TakeDamage(bot, UnityEngine.Vector3.up, 100000, DamageTypeEnum.Healthkit);
            Assert.False(Local.Alive);
            Assert.Equal(0, Local.KillStreak);
        }

        [Fact]
        public void AGrenadeAtTheCanyonsCliffLetsItsStoneRollAndHurt()
        {
            using var game = Game.Registered("Modes9");
            Options.DisableBotSpawn = true;
            CharacterData.Instance.Level = 2; // canyon opens at level 2
            DeathmatchTests.StartRound(GameRoom.GameTypeEnum.Deathmatch, "canyon");
            Game.Click("respawn_btn");
            Assert.True(Game.Pump(() => Local.Alive));
            var stone = Level.Instance.transform.Find("cliff/stone").GetComponent<UnityEngine.Rigidbody>();
            // From the left end, a throw up at the stone's shoulder under the cliff (the stick flicks on release); then a step to its right.
            Stand(new UnityEngine.Vector2(-8, 0), 20);
            var throwAt = new UnityEngine.Vector2(1, 2);
            InGameInputControl.Instance.SetStick(StickerType.Grenade, throwAt, true);
            Game.Frames(1, 0.05f);
            InGameInputControl.Instance.SetStick(StickerType.Grenade, throwAt, false);
            Stand(new UnityEngine.Vector2(2, 0));
            float hitPoints = Local.Health + Local.Armor;
            Assert.True(stone.isKinematic);
            Assert.True(Game.Pump(() => Local.Health + Local.Armor < hitPoints, 10));
            Assert.False(stone.isKinematic);
            Assert.InRange(stone.transform.position.x, -1f, 2f); // rolled to the player, who stops it
        }
    }
}
