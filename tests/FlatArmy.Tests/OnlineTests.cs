// Online play against the Photon cloud and chat stand-in: matchmaking, joining a room by name, a squad of friends, a stranger in a squad's team room, a fall out of the level
// (the test plays the other players with plain clients, and is the invited friend's chat listener).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using DalriVex.FlatArmy;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.LoadBalancing;
using Facebook.Unity;
using Xunit;

namespace FlatArmy.Tests
{
    /// <summary>
    /// The class is the friend's chat listener, so the callbacks below fill the lists. xUnit
    /// creates a new instance for each test and calls Dispose afterwards, so the lists and static
    /// latency start fresh every time.
    /// </summary>
    public class OnlineTests : IDisposable, IChatClientListener
    {
        /// <summary>
        /// Every extra client is recorded here so that Pump can service it each frame and Dispose
        /// can disconnect it.
        /// </summary>
        readonly List<LoadBalancingClient> others = new List<LoadBalancingClient>();
        /// <summary>
        /// These are the private messages delivered to the friend's chat, in arrival order.
        /// </summary>
        readonly List<PrivateMessage> received = new List<PrivateMessage>();
        /// <summary>
        /// These are channel messages as sender and message pairs, so asserts can filter by who
        /// sent what.
        /// </summary>
        readonly List<KeyValuePair<string, object>> channel = new List<KeyValuePair<string, object>>();
        /// <summary>
        /// This stays null unless a test connects a friend. Pump and Dispose use ?. so tests
        /// without a friend still work.
        /// </summary>
        ChatClient friendChat;

        // Another player's client in the lobby, or in a room made as RoomSettings makes one.
        internal LoadBalancingClient Other(string nick, string room = null, int level = 0, bool open = true, int secondsLeft = 0)
        {
            // The client connects to the eu region and waits for the lobby. If a room name is
            // given, it then creates the room with the properties the game matches on.
            var other = new LoadBalancingClient { NickName = nick };
            others.Add(other);
            other.ConnectToRegionMaster("eu");
            Assert.True(Pump(() => other.State == ClientState.JoinedLobby));
            // EndTime is secondsLeft from now when positive, otherwise LevelDuration minus 40
            // seconds. For example, secondsLeft 14 gives a room ending 14 s after creation. Elo is
            // copied from the current player.
            var props = new Hashtable { { "GameType", (int)GameRoom.GameTypeEnum.Deathmatch }, { "MapKey", "acid_cave" }, { "Opened", true },
                { "EndTime", DateTime.UtcNow.AddSeconds(secondsLeft > 0 ? secondsLeft : Options.LevelDuration - 40).Ticks }, { "Level", level }, { "Elo", (float)CharacterData.Instance.Rating.Elo } };
            // Every property key is also listed for the lobby, so the game sees them all in its
            // room list.
            if (room != null)
                other.OpCreateRoom(room, new RoomOptions { IsOpen = open, MaxPlayers = 8, CustomRoomProperties = props, CustomRoomPropertiesForLobby = props.Keys.Cast<string>().ToArray() }, TypedLobby.Default);
            // The cloud's lobby list reaches the game a moment later.
            Assert.True(Pump(() => room == null || other.CurrentRoom != null && Main.Instance.PhotonClient.RoomInfoList.ContainsKey(room)));
            return other;
        }

        /// <summary>
        /// Each frame services every extra client and the friend's chat before checking the
        /// condition. Without this, those plain clients would process nothing, and the waits on
        /// them would time out.
        /// </summary>
        internal bool Pump(Func<bool> done) => Game.Pump(() => { others.ForEach(o => o.Service(0.02f)); friendChat?.Service(); return done(); });
        bool Ready() => Pump(() => Main.Instance.Data.Get<OnlineClientStatusEnum>("online_status") == OnlineClientStatusEnum.Ready);

        // A registered player in the hangar, online and ready, with Deathmatch on acid_cave picked.
        internal Game Online(string nick)
        {
            // The setting order does not matter, but all three must be set before the Ready wait.
            // First throws if the game type or the map is missing from the stuff.
            var game = Game.Registered(nick);
            Main.Instance.Data.Set("selected_online_status", CombatModeEnum.Online);
            Main.Instance.Data.Set("mission_gametype", StuffManager.Instance.GameTypes.First(t => t.Type == GameRoom.GameTypeEnum.Deathmatch));
            Main.Instance.Data.Set("current_selected_map", StuffManager.Instance.Maps.First(m => m.Key == "acid_cave"));
            Assert.True(Ready());
            return game;
        }

        [Fact]
        public void PlayOnlineJoinsASuitableRoomWhoseNextMasterFillsItWithBots()
        {
            using var game = Online("Online1");
            // This room's level is 3 above the player's, while dm-room matches it. The play button
            // is expected to pick dm-room.
            Other("Host1", "strong-room", CharacterData.Instance.Level + 3);
            var host = Other("Host2", "dm-room", CharacterData.Instance.Level);
            Game.Click("play");
            Assert.True(Game.WaitState("CombatState"));
            var client = Main.Instance.PhotonClient;
            Assert.True(Pump(() => client.CurrentRoom?.Name == "dm-room" && host.CurrentRoom.PlayerCount == 2));
            // While the host is in the room it stays master. Once it leaves, the game's client
            // becomes master and is expected to add CombatBot players.
            Assert.False(client.LocalPlayer.IsMasterClient);
            host.OpLeaveRoom();
            Assert.True(Pump(() => client.LocalPlayer.IsMasterClient && client.CurrentRoom.Players.Values.OfType<CombatBot>().Any()));
            // A slow network: 10 s over the ping limit, then 10 s of warning, and the client drops with a box saying so.
            Assert.True(Pump(() => Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("respawn_btn"))));
            Game.Click("respawn_btn");
            // TestLatency is static, so Dispose resets it to 0. Without that reset, later tests
            // would run with the raised latency.
            LoadBalancingPeer.TestLatency = 1000;
            Assert.True(Pump(() => client.loadBalancingPeer.RoundTripTime > 220));
            Game.Frames(210, 0.1f);
            Assert.True(Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "fatal" && client.State == ClientState.Disconnected));
            Game.Click("messagebox_button_press");
            Assert.True(Game.WaitState("HangarState"));
        }

        [Fact]
        public void AFallBelowTheLevelIsOneDeathWhileTheRoomAnswers()
        {
            using var game = Online("Faller1");
            Game.Click("play");
            Assert.True(Game.WaitState("CombatState"));
            Assert.True(Pump(() => Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("respawn_btn"))));
            Game.Click("respawn_btn");
            var me = Main.Instance.PhotonClient.LocalPlayer;
            Assert.True(Pump(() => me.Alive));
            // The player is placed 150 units below the origin. After the first death, 20 more
            // frames must pass without another, so the fall counts once and is not repeated every
            // frame.
            Soul.Instance.transform.position = new UnityEngine.Vector3(0, -150, 0);
            Assert.True(Pump(() => me.Deaths > 0));
            Game.Frames(20);
            Assert.Equal(1, me.Deaths);
        }

        [Fact]
        public void AStrangerInASquadsTeamRoomCountsEachExpectedSquadPlayerOnce()
        {
            using var game = Online("Team1");
            // A Team Deathmatch room of a squad expecting A and B on team 1 and F and G on team 2; A, B and C (team 2) are in.
            var players = new[] { Other("A"), Other("B"), Other("C") };
            // The squad's expected players are A and B on team 1, and F and G on team 2.
            var squad = new[] { ("A", 1), ("B", 1), ("F", 2), ("G", 2) }.Select(p => new SquadPlayerInfo { Nickname = p.Item1, Team = p.Item2 }).ToArray();
            // EF holds the squad list, but it is left out of the lobby keys below. It is therefore
            // readable only inside the room.
            var props = new Hashtable { { "GameType", (int)GameRoom.GameTypeEnum.TeamDeathmatch }, { "MapKey", "acid_cave" }, { "Opened", true },
                { "EndTime", DateTime.UtcNow.AddSeconds(Options.LevelDuration).Ticks }, { "Level", CharacterData.Instance.Level }, { "Elo", (float)CharacterData.Instance.Rating.Elo }, { "EF", squad } };
            players[0].OpCreateRoom("squad", new RoomOptions { MaxPlayers = 8, CustomRoomProperties = props, CustomRoomPropertiesForLobby = new[] { "GameType", "MapKey", "EndTime", "Opened", "Level", "Elo" } }, TypedLobby.Default);
            Assert.True(Pump(() => players[0].CurrentRoom != null));
            players[1].OpJoinRoom("squad");
            players[2].OpJoinRoom("squad");
            Assert.True(Pump(() => players.All(p => p.CurrentRoom != null) && Main.Instance.PhotonClient.RoomInfoList.ContainsKey("squad")));
            // The T property puts A and B on team 1 and C on team 2.
            for (int i = 0; i < 3; i++)
                players[i].LocalPlayer.SetCustomProperties(new Hashtable { { "T", i < 2 ? 1 : 2 } });
            // Team 1: A and B; team 2: C and the two friends yet to come. The smaller side takes him.
            Game.Click("join_custom_room", "squad");
            var me = Main.Instance.PhotonClient;
            Assert.True(Pump(() => me.CurrentRoom?.Name == "squad" && me.LocalPlayer != null && me.LocalPlayer.Team != 0));
            // Counted once, team 1 has A and B, which is 2. Team 2 has C plus the awaited F and G,
            // which is 3. If A and B were counted again as expected players, team 1 would reach 4,
            // and he would go to team 2.
            Assert.Equal(1, me.LocalPlayer.Team);
        }

        [Fact]
        public void JoinCustomRoomRefusesAMissingLockedOrUnevenRoomAndJoinsAnEvenOne()
        {
            using var game = Online("Online2");
            // Level 5 is set before the rooms are made. The closed room and the friend room are at
            // 5; the weak and strong rooms are at 7 and 3.
            CharacterData.Instance.Level = 5;
            var hosts = new[] { Other("HostL", "locked", 5, false), Other("HostW", "weak", 7), Other("HostS", "strong", 3), Other("HostF", "friend", 5) };
            foreach (var name in new[] { "nowhere", "locked", "weak", "strong", "friend" })
            {
                // All four rooms must be listed before each click, so every attempt sees the full
                // list. nowhere is never among them and is refused as missing.
                Assert.True(Pump(() => Main.Instance.PhotonClient.RoomInfoList.Count == 4));
                Game.Click("join_custom_room", name);
                // The friend room is joined, so there is no box to dismiss; the loop ends there.
                if (name == "friend")
                    break;
                Assert.True(Pump(() => Game.State == "HangarState" && Main.Instance.Data.GetString("current_messagebox_id") == "notify"));
                Game.Click("messagebox_button_press");
                Assert.True(Ready());
            }
            Assert.True(Pump(() => Game.State == "CombatState" && hosts[3].CurrentRoom.PlayerCount == 2 && Main.Instance.PhotonClient.CurrentRoom?.Name == "friend"));
            // Each refused room still holds only its host, so no refused click entered a room.
            Assert.All(hosts.Take(3), host => Assert.Equal(1, host.CurrentRoom.PlayerCount));
        }

        [Fact]
        public void PlayWhoseRoomCannotBeCreatedStaysInTheHangar()
        {
            using var game = Online("Online3");
            Game.Click("play");
            // The disconnect happens in the same frame as the click, before any room exists.
            Main.Instance.PhotonClient.Disconnect(); // the connection drops as the combat scene loads: no room can be made
            Game.Frames(10);
            Assert.Equal("HangarState", Game.State);
        }

        [Fact]
        public void ANetworkLossInTheLastSecondsGivesTheSoundBack()
        {
            using var game = Online("Online4");
            // With 14 seconds left, the countdown's last ten seconds arrive soon after joining.
            Other("HostE", "ending", CharacterData.Instance.Level, secondsLeft: 14);
            Game.Click("join_custom_room", "ending");
            Assert.True(Pump(() => Main.Instance.Data.GetBool(ButtonControl.GetEnabledKey("respawn_btn"))));
            Game.Click("respawn_btn");
            Assert.True(Pump(() => UnityEngine.AudioListener.volume < 1)); // the countdown's last ten seconds
            // Disposing the game's cloud cuts the connection while the volume is lowered. The
            // volume must then return to 1 after the fatal box.
            game.Cloud.Dispose();
            Assert.True(Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "fatal"));
            Game.Frames(10);
            Assert.Equal(1f, UnityEngine.AudioListener.volume);
        }

        [Fact]
        public void ASquadOfFacebookFriendsSetUpOverTheChatStartsInTheMastersRoom()
        {
            using var game = Online("Squad1");
            // The friend: an account on the game server with a Facebook id, online in the chat.
            var account = Post(game, "register", "nickname", "Squad2");
            Post(game, "attach_facebook", "uid", (string)account.Element("id"), "pwd", (string)account.Element("password"), "facebook_id", "fb2");
            (friendChat = new ChatClient(this)).Connect("chat", "1", new AuthenticationValues { UserId = "Squad2" });
            var other = Other("Squad2");
            FB.User = new Dictionary<string, object> { { "id", "fb1" }, { "name", "First" },
                { "friends", new Dictionary<string, object> { { "data", new List<object> { new Dictionary<string, object> { { "id", "fb2" }, { "name", "Second" } } } } } } };
            Game.Click("facebook_in_friends_btn");
            Assert.True(Pump(() => Main.Instance.Chat.Friends.Any(f => f.Nickname == "Squad2" && f.Status == ChatUserStatusEnum.Online)));
            Main.Instance.Data.Set("selected_online_status", CombatModeEnum.Friends);
            Game.Click("play");
            // The Friends mode sends play straight to SquadSetupState within the click.
            Assert.Equal("SquadSetupState", Game.State);
            var info = Main.Instance.Data.Get<SquadGameInfo>("squad_setup_game_info");
            // SquadManager's add-player button opens the friends window; the online friend's row invites him.
            foreach (var button in new[] { "add_player", "invite" })
                Assert.True(Pump(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(b => b.name == button)) && FlatArmy.Host.Program.Press(button, 0));
            Assert.True(Pump(() => received.Any(m => m.Type == PrivateMessage.TypeEnum.InviteToSquad && ((SquadGameInfo)m.Message).ChannelName == info.ChannelName)));
            // The friend accepts (SquadSetupState as a member) and then is ready.
            friendChat.Subscribe(new[] { info.ChannelName });
            // The friend first announces itself online and then ready. The master's squad info
            // must show both players as ready before play is allowed.
            foreach (var status in new[] { SquadPlayerStatusEnum.Online, SquadPlayerStatusEnum.Ready })
                friendChat.PublishMessage(info.ChannelName, new SquadPlayerInfo { Nickname = "Squad2", Status = status });
            Assert.True(Pump(() => info.Players.Count == 2 && info.Players.All(p => p.Status == SquadPlayerStatusEnum.Ready)));
            Game.Click("squad_setup_play_button");
            Assert.Equal("CombatState", Game.State);
            // The other client can join only after the game's room for the squad channel appears
            // in its list. The game, as squad master, must then remain master client.
            Assert.True(Pump(() => received.Any(m => m.Type == PrivateMessage.TypeEnum.StartGame) && other.RoomInfoList.ContainsKey(info.ChannelName)));
            other.OpJoinRoom(info.ChannelName);
            Assert.True(Pump(() => other.CurrentRoom != null && Main.Instance.PhotonClient.CurrentRoom?.Name == info.ChannelName && Main.Instance.PhotonClient.CurrentRoom.PlayerCount >= 2));
            Assert.True(Main.Instance.PhotonClient.LocalPlayer.IsMasterClient);
        }

        [Fact]
        public void AFriendsInviteAsksInABoxAndAYesJoinsHisSquad()
        {
            using var game = Game.Registered("Squad3");
            (friendChat = new ChatClient(this)).Connect("chat", "1", new AuthenticationValues { UserId = "Squad4" });
            FB.User = new Dictionary<string, object> { { "id", "fb3" }, { "name", "Third" } };
            Game.Click("facebook_in_friends_btn");
            Assert.True(Pump(() => Main.Instance.Chat.IsConnected && friendChat.CanChat));
            var info = new SquadGameInfo { GameType = GameRoom.GameTypeEnum.Deathmatch, MapKey = "acid_cave", Master = "Squad4", ChannelName = "squad4" };
            info.Players.Add(new SquadPlayerInfo { Nickname = "Squad4", Status = SquadPlayerStatusEnum.Ready });
            friendChat.SendPrivateMessage("Squad3", new PrivateMessage { Type = PrivateMessage.TypeEnum.InviteToSquad, Message = info });
            // SquadManager's question box; its yes joins the squad as a member.
            Assert.True(Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "invite_question"));
            // The first active ButtonControl whose localization key is yes is sent as the press.
            Main.Send("messagebox_button_press", UnityEngine.Object.FindObjectsOfType<ButtonControl>().First(b => b.isActiveAndEnabled && b.localizationKey == "yes"));
            Assert.True(Game.WaitState("SquadSetupState"));
            // Another player's info is the master's to take in: a member sends no squad list of its own.
            friendChat.Subscribe(new[] { info.ChannelName });
            friendChat.PublishMessage(info.ChannelName, new SquadPlayerInfo { Nickname = "Squad5", Status = SquadPlayerStatusEnum.Online });
            // At least three messages from the member are awaited so that it has had time to send
            // its updates. None of them may be a SquadGameInfo.
            Assert.True(Pump(() => channel.Count(m => m.Key == "Squad3") >= 3));
            Assert.DoesNotContain(channel, m => m.Key == "Squad3" && m.Value is SquadGameInfo);
        }

        [Fact]
        public void ASquadMasterWhoLeavesRemovesHisPlayers()
        {
            using var game = Online("Squad6");
            (friendChat = new ChatClient(this)).Connect("chat", "1", new AuthenticationValues { UserId = "Squad7" });
            FB.User = new Dictionary<string, object> { { "id", "fb6" }, { "name", "Sixth" } };
            Game.Click("facebook_in_friends_btn");
            Assert.True(Pump(() => Main.Instance.Chat.IsConnected && friendChat.CanChat));
            Main.Instance.Data.Set("selected_online_status", CombatModeEnum.Friends);
            Game.Click("play");
            var info = Main.Instance.Data.Get<SquadGameInfo>("squad_setup_game_info");
            friendChat.Subscribe(new[] { info.ChannelName });
            // As a member does (SquadSetupState.CheckForOnline), the friend sends his info every second: the master may not be in the channel yet.
            var sent = System.DateTime.MinValue;
            Assert.True(Pump(() =>
            {
                if (System.DateTime.UtcNow > sent.AddSeconds(1))
                {
                    sent = System.DateTime.UtcNow;
                    friendChat.PublishMessage(info.ChannelName, new SquadPlayerInfo { Nickname = "Squad7", Status = SquadPlayerStatusEnum.Online });
                }
                return info.Players.Count == 2;
            }));
            Game.Click("back");
            Assert.True(Pump(() => Main.Instance.Data.GetString("current_messagebox_id") == "leave_squad_window"));
            // The console line answers the leave box with index 0. Leaving then returns the master
            // to the hangar and sends the friend a RemoveFromSquad message.
            FlatArmy.Host.Program.Line("messagebox_button_press 0", new[] { "messagebox_button_press", "0" });
            Assert.True(Pump(() => Game.State == "HangarState" && received.Any(m => m.Type == PrivateMessage.TypeEnum.RemoveFromSquad)));
        }

        /// <summary>
        /// The fields alternate key and value: pair i is fields[2i] and fields[2i+1]. Six fields
        /// give three form entries, and an odd last field is dropped. A duplicate key throws in
        /// ToDictionary. The reply is read synchronously through Result and parsed as XML.
        /// </summary>
        internal static XElement Post(Game game, string method, params string[] fields) => XElement.Parse(new HttpClient().PostAsync(game.Server.Prefix + method,
            new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2).ToDictionary(i => fields[2 * i], i => fields[2 * i + 1]))).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Setting the online status on connect is what lets the game list this friend as online.
        /// </summary>
        public void OnConnected() => friendChat.SetOnlineStatus(ChatUserStatus.Online);
        /// <summary>
        /// The cast throws InvalidCastException for a message that is not a PrivateMessage.
        /// </summary>
        public void OnPrivateMessage(string sender, object message, string channelName) => received.Add((PrivateMessage)message);
        public void OnDisconnected() { }
        public void OnChatStateChange(ChatState state) { }
        /// <summary>
        /// Zip pairs each sender with its message and stops at the shorter array.
        /// </summary>
        public void OnGetMessages(string channelName, string[] senders, object[] messages) => channel.AddRange(senders.Zip(messages, (s, m) => new KeyValuePair<string, object>(s, m)));
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
        /// <summary>
        /// The static latency is reset first, then every extra client and the friend's chat are
        /// disconnected, so no connection outlives the test.
        /// </summary>
        public void Dispose() { LoadBalancingPeer.TestLatency = 0; others.ForEach(o => o.Disconnect()); friendChat?.Disconnect(); }
    }
}
