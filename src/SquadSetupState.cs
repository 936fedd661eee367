/*
 * Runs the squad lobby over chat. The master creates a SquadGameInfo with a new channel name and
 * owns the player list. It broadcasts that list on the channel each time the list changes. Members
 * send their SquadPlayerInfo on the channel and replace their copy of the list with each
 * broadcast. Private messages carry invites, removals, start and leave notices. Enter must run
 * first, because it sets gameInfo, selfInfo, kicked and IsMaster, which every handler and the
 * one-second timer read. Exit unbinds the chat callbacks.
 */
using DalriVex;
using DalriVex.FlatArmy;
using DalriVex.FSM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
	class SquadSetupState : State
    {
        public const string InviteChannel = "invites";

        /// <summary>
        /// These are event names handled in Event and data keys used by the UI. PlayButton serves
        /// both as an event name and as the base of the play button's ButtonControl keys.
        /// </summary>
        public const string Open = "start_squad_setup_state";
        public const string PlayButton = "squad_setup_play_button";
        public const string InvitePlayer = "squad_setup_invite_player";
        public const string GameInfo = "squad_setup_game_info";
        public const string SendRemovePlayer = "squad_setup_remove_player";
        public const string RecivedRemovePlayer = "squad_setup_removed_player";
        public const string RecivedStartGame = "squad_setup_recived_start";
        public const string OnNewChatMessage = "squad_setup_chat_event";
        public const string ChatInput = "squad_setup_chat_input";
        public const string ChatSendBtn = "squad_setup_chat_send_btn";
        public const string FriendWindowState = "squad_setup_friends";
        public const string FriendWindowClose = "squad_setup_friends_close_btn";

        /// <summary>
        /// Decides which side of the protocol this client runs: the master keeps the list, and
        /// members only report their own status.
        /// </summary>
        bool IsMaster = false;
        SquadPlayerInfo selfInfo;
        SquadGameInfo gameInfo;

        /// <summary>
        /// Nicknames the master has removed. UpdatePlayer ignores their channel updates so they are
        /// not added back; an invite clears the entry.
        /// </summary>
        List<string> kicked;

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- SquadSetupState ---------");
            // Replaces the state's own ZData with the shared Main data, so every key set here is
            // visible to anything reading Main.Instance.Data.
            this.Data = Main.Instance.Data;
            kicked = new List<string>();
            // A first argument that is not a SquadGameInfo throws InvalidCastException. With no
            // arguments, gameInfo stays null and the client becomes master.
            gameInfo = args.Length > 0 ? (SquadGameInfo)args[0] : null;
            IsMaster = gameInfo == null || gameInfo.IsMaster;

            selfInfo = new SquadPlayerInfo();
            selfInfo.Nickname = CharacterData.Instance.Nickname;
            selfInfo.Level = CharacterData.Instance.Level;

            if (IsMaster)
            {
                gameInfo = new SquadGameInfo();
                gameInfo.GameType = Data.Get<GameTypeInfo>("mission_gametype").Type;
                gameInfo.MapKey = Data.Get<Map>("current_selected_map").Key;
                gameInfo.Master = CharacterData.Instance.Nickname;
                Guid guid = Guid.NewGuid();
                // The 16 GUID bytes encode to 24 Base64 characters ending in "==", and the
                // master's nickname follows, so each new squad gets its own channel.
                gameInfo.ChannelName = Convert.ToBase64String(guid.ToByteArray()) + CharacterData.Instance.Nickname;

                FacebookManager.Login();

                // The master's button reads play; a member's button reads ready.
                Data.Set(ButtonControl.GetTextKey(PlayButton), L._("play"));
            }
            else
            {
                Data.Set(ButtonControl.GetTextKey(PlayButton), L._("ready"));
            }

            // From here on, everything posted on the squad channel reaches OnMessageRecived.
            Main.Instance.Chat.SubscribeChannel(gameInfo.ChannelName);
            Main.Instance.Chat.BindChannelAction(gameInfo.ChannelName, OnMessageRecived);

            PlayButtonState(true);

            // The shop stays disabled while in the squad; Exit enables it again.
            Data.Set(ButtonControl.GetEnabledKey("shop"), false);

            Main.Instance.Chat.BindChannelAction("private", OnPMRecived);
            Main.Instance.Chat.SetOnlineStatus(ChatUserStatusEnum.InSquad);

            if (IsMaster)
            {
                selfInfo.Status = SquadPlayerStatusEnum.Ready;
                
                // Team gametypes put the master on team 1; other gametypes use team 0.
                if (Helper.IsTeamGametype(gameInfo.GameType))
                {
                    selfInfo.Team = 1;
                }
                else
                {
                    selfInfo.Team = 0;
                }

                gameInfo.Players.Add(selfInfo);

                Data.Set(GameInfo, gameInfo);
                Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);

                // Only the master reacts to chat presence changes. Exit unsubscribes without
                // checking the side, which is a no-op for members.
                Main.Instance.Chat.OnPlayerStatusChange += ChatOnPlayerStatusChange;
            }
            else
            {
                selfInfo.Status = SquadPlayerStatusEnum.Online;
                // A member takes the team the master assigned in the received list; if its name is
                // missing, the team keeps its default.
                var player = gameInfo.Players.FirstOrDefault(o => o.Nickname == selfInfo.Nickname);
                if (player != null)
                {
                    selfInfo.Team = player.Team;
                }

                Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, selfInfo);
            }

            // Called after all fields are set; it resets the timers and returns null.
            return base.Enter(prevState, args);
        }

        /// <summary>
        /// Only an Offline status removes the player. The change is then stored and rebroadcast so
        /// members drop the player too.
        /// </summary>
        void ChatOnPlayerStatusChange(string nickname, ChatUserStatusEnum status)
        {
            var player = gameInfo.Players.FirstOrDefault(o => o.Nickname == nickname);
            if (player != null && status == ChatUserStatusEnum.Offline)
            {
                gameInfo.Players.Remove(player);

                AddChatSystemLine(player.Nickname, L._("player_removed"), Color.yellow);

                Data.Set(GameInfo, gameInfo);
                Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
            }
        }

        /// <summary>
        /// Runs on the one-second TimersManager schedule. On a member it acts as a heartbeat: it
        /// resends selfInfo, and the master's UpdatePlayer refreshes that player's update time.
        /// </summary>
        [TimersManager.Timer(1.0f)]
        void CheckForOnline()
        {
            if (IsMaster)
            {
                // Server
                bool change = false;
                foreach (var player in gameInfo.Players)
                {
                    // Timed-out players are marked Offline rather than removed, so the master's
                    // all-Ready check fails until their status changes again. The master never
                    // times itself out.
                    if (player.Status != SquadPlayerStatusEnum.Offline && player.IsTimedOut && player.Nickname != selfInfo.Nickname)
                    {
                        player.Status = SquadPlayerStatusEnum.Offline;
                        change = true;
                    }
                }
                // Broadcasts once per tick, and only if at least one player changed.
                if (change)
                {
                    Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
                }
            }
            else
            {
                // Client
                Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, selfInfo);
            }
        }

        /// <summary>
        /// Posts a line with no sender, with the nickname at the start of the text; AddChatLine
        /// keeps the sender separate.
        /// </summary>
        void AddChatSystemLine(string sender, string message, Color color)
        {
            var line = new ChatMessageLine();
            line.Sender = null;
            line.Message = sender + " " + message;
            line.Color = color;
            Main.Send(OnNewChatMessage, null, line);
        }

        void AddChatLine(string sender, string message, Color color)
        {
            var line = new ChatMessageLine();
            line.Sender = sender;
            line.Message = message;
            line.Color = color;
            Main.Send(OnNewChatMessage, null, line);
        }

        /// <summary>
        /// Args[0] holds sender names in an array parallel to the objects in Args[1], matched by
        /// index. An exception from a bad cast or a short array is logged and ends processing of
        /// the rest of that batch.
        /// </summary>
        void OnMessageRecived(ZEventArgs eventInfo)
        {
            try
            {
                var senders = (string[])eventInfo.Args[0];
                var objects = (object[])eventInfo.Args[1];

                for (int i = 0; i < objects.Length; i++)
                {
                    object obj = objects[i];

                    if (obj is SquadGameInfo && IsMaster == false)
                    {
                        // A member takes the master's list whole, then writes its own local status
                        // into its entry. A local Ready therefore stays visible even if the
                        // broadcast carries an older status.
                        gameInfo = (SquadGameInfo)obj;
                        Data.Set(GameInfo, gameInfo);

                        var updatePlayerInfoInList = gameInfo.Players.FirstOrDefault(o => o.Nickname == selfInfo.Nickname);
                        if (updatePlayerInfoInList != null)
                            updatePlayerInfoInList.Status = selfInfo.Status;

                        if (!IsMaster)
                        {
                            // A member's button stays enabled only while its status is still
                            // Online, that is, before it has pressed ready.
                            bool showPlayButton = selfInfo.Status == SquadPlayerStatusEnum.Online;
                            PlayButtonState(showPlayButton);
                        }
                    }

                    // Only the master keeps the squad's list; members take it from the master's SquadGameInfo.
                    if (obj is SquadPlayerInfo && IsMaster)
                    {
                        UpdatePlayer((SquadPlayerInfo)obj);
                    }

                    if (obj is PrivateMessage)
                    {
                        var message = obj as PrivateMessage;
                        AddChatLine(senders[i], (string)message.Message, Color.white);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Merges a player's report into the master's list. A known player, other than the master
        /// itself, gets its update time refreshed. Only a change of status also copies the level,
        /// updates the play button and rebroadcasts the list. An unknown player is skipped if
        /// kicked. Otherwise the player is added if fewer than four players are present, or removed
        /// through SendRemovePlayer.
        /// </summary>
        void UpdatePlayer(SquadPlayerInfo player)
        {
            var gPlayer = gameInfo.Players.FirstOrDefault(o => o.Nickname == player.Nickname);
            if (gPlayer != null)
            {
                if (gPlayer.Nickname == selfInfo.Nickname)
                {
                    return;
                }

                gPlayer.SetUpdateTime();

                if (gPlayer.Status != player.Status)
                {
                    Debug.LogWarning(gPlayer.Status + " : " + player.Status);
                    gPlayer.Status = player.Status;
                    gPlayer.Level = player.Level;
                    // The play button is enabled only when every listed player, the master
                    // included, is Ready.
                    bool playButton = gameInfo.Players.All(o => o.Status == SquadPlayerStatusEnum.Ready);
                    PlayButtonState(playButton);

                    // The text key is player_change_status followed by the status's integer value;
                    // for example, value 2 gives player_change_status2.
                    AddChatSystemLine(gPlayer.Nickname, L._("player_change_status" + (int)gPlayer.Status), Color.yellow);
                    Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
                }
            }
            else
            {
                if (kicked.Contains(player.Nickname))
                {
                    return;
                }

                Debug.LogWarning("ADD PLAYER " + player.Nickname);

                if (gameInfo.Players.Count >= 4)
                {
                    Event(SendRemovePlayer, player.Nickname); // kick last player because int the room no more 4 players
                }
                else
                {
                    gameInfo.Players.Add(player);

                    AddChatSystemLine(player.Nickname, L._("player_added"), Color.yellow);
                    Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
                }
            }
        }

        public override void Service()
        {
            base.Service();
        }

        /// <summary>
        /// Returns a state name to leave, as with HangarState, or an empty string when the event is
        /// fully handled here. Branches that do not return fall through to base.Event, which
        /// returns null.
        /// </summary>
        public override string Event(string name, params object[] args)
        {
            if ("back".Equals(name))
            {
                // Back first closes an open friends window. Only when the window is closed does it
                // ask for confirmation in a window with id leave_squad_window.
                if (Data.GetBool(FriendWindowState, false))
                {
                    Data.Set(FriendWindowState, false);
                    return string.Empty;
                }
                Main.Send("messagebox_show", this, MessageContent.GetWindowYesNo("leave_squad_window", L._("leave_squad_question")));
                return string.Empty;
            }

            if (FriendWindowClose.Equals(name))
            {
                Data.Set(FriendWindowState, false);
                return string.Empty;
            }

            if (InvitePlayer.Equals(name))
            {
                var player = (SquadPlayerInfo)args[0];
                // Clearing the kick mark lets the invitee join again. UpdatePlayer adds the
                // invitee to the list at once, subject to the four-player cap, before the invite
                // carrying gameInfo is sent.
                kicked.Remove(player.Nickname);
                UpdatePlayer(player);

                var message = new PrivateMessage();
                message.Type = PrivateMessage.TypeEnum.InviteToSquad;
                message.Message = gameInfo;
                Main.Instance.Chat.SendPrivateMessage(player.Nickname, message);
            }

            // Raised through OnPMRecived when the master removes this member: drops the channel
            // and the shared info and returns to the hangar.
            if (RecivedRemovePlayer.Equals(name))
            {
                Main.Instance.Chat.UnsubscribeChannel(gameInfo.ChannelName);
                Data.Set(GameInfo, null);
                return "HangarState";
            }

            // Sends the removal privately and marks the nickname as kicked so later channel
            // updates are ignored. The list is rebroadcast only if the player was actually in it.
            if (SendRemovePlayer.Equals(name))
            {
                var nickname = (string)args[0];

                var message = new PrivateMessage();
                message.Type = PrivateMessage.TypeEnum.RemoveFromSquad;
                Main.Instance.Chat.SendPrivateMessage(nickname, message);

                kicked.Add(nickname);

                var player = gameInfo.Players.FirstOrDefault(o => o.Nickname == nickname);
                if (player != null)
                {
                    gameInfo.Players.Remove(player);

                    AddChatSystemLine(player.Nickname, L._("player_removed"), Color.yellow);
                    Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
                }
            }

            if (PlayButton.Equals(name))
            {
                if (IsMaster)
                {
                    // The master is Ready from Enter, so this only waits on the other players.
                    var allAreReady = gameInfo.Players.All(o => o.Status == SquadPlayerStatusEnum.Ready);
                    if (allAreReady)
                    {
                        foreach (var player in gameInfo.Players) // notify all about game starting
                        {
                            if (player.Nickname == selfInfo.Nickname)
                            {
                                // no need to send self
                            }
                            else
                            {
                                var message = new PrivateMessage();
                                message.Type = PrivateMessage.TypeEnum.StartGame;
                                Main.Instance.Chat.SendPrivateMessage(player.Nickname, message);
                            }
                        }

                        // Switches the state directly through Parent and returns empty, so the
                        // caller does not switch a second time.
                        Parent.ChangeState("JoinSquadRoomState", gameInfo); // start game
                        return string.Empty;
                    }
                    Main.Send("messagebox_show", this, MessageContent.GetNotificationWindow(L._("not_all_players_ready")));
                }
                else
                {
                    // A member only reports Ready and disables its button; the master decides when
                    // to start.
                    selfInfo.Status = SquadPlayerStatusEnum.Ready;
                    Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, selfInfo);
                    PlayButtonState(false);
                }
            }

            if (RecivedStartGame.Equals(name))
            {
                Parent.ChangeState("JoinSquadRoomState", gameInfo); // start game
                return string.Empty;
            }

            // Acts only when the leave confirmation window closes with button index 0. The name
            // check comes first, so args is not read for other windows.
            if ("messagebox_closed".Equals(name) && args[0].ToString() == "leave_squad_window" && (int)args[1] == 0)
            {
                Data.Set(GameInfo, null);

                var message = new PrivateMessage();
                message.Type = PrivateMessage.TypeEnum.LeaveSquad;
                if (IsMaster)
                {
                    // The master's leaving ends the squad: every other player is removed from it.
                    message.Type = PrivateMessage.TypeEnum.RemoveFromSquad;
                    foreach (var player in gameInfo.Players.Where(o => o.Nickname != selfInfo.Nickname))
                        Main.Instance.Chat.SendPrivateMessage(player.Nickname, message);
                }
                else
                {
                    // A member only tells the master, whose OnPMRecived removes it from the list
                    // and rebroadcasts.
                    Main.Instance.Chat.SendPrivateMessage(gameInfo.Master, message);
                }

                Main.Instance.Chat.UnsubscribeChannel(gameInfo.ChannelName);
                return "HangarState";
            }

            return base.Event(name, args);
        }

        void PlayButtonState(bool state)
        {
            Data.Set(ButtonControl.GetEnabledKey(PlayButton), state);
        }

        /// <summary>
        /// Drops both chat callbacks and restores Online status and the shop. The channel
        /// subscription is kept here; only the leave and removal paths unsubscribe.
        /// </summary>
        public override string Exit(string nextState, params object[] args)
        {
            Main.Instance.Chat.UnbindChannelAction(OnPMRecived);

            Main.Instance.Chat.OnPlayerStatusChange -= ChatOnPlayerStatusChange;
            Main.Instance.Chat.SetOnlineStatus(ChatUserStatusEnum.Online);

            Main.Instance.Chat.UnbindChannelAction(OnMessageRecived);
            Data.Set(ButtonControl.GetEnabledKey("shop"), true);

            return base.Exit(nextState, args);
        }

        /// <summary>
        /// Args[0] is the sender and Args[1] the message. A message that is not a PrivateMessage
        /// becomes null, and the resulting exception is logged.
        /// </summary>
        void OnPMRecived(ZEventArgs eventInfo)
        {
            Debug.LogWarning("OnPMRecived");
            try
            {
                var sender = eventInfo.Args[0] as string;
                var message = eventInfo.Args[1] as PrivateMessage;

                // Removal and start orders count only when they come from this squad's master.
                bool fromMaster = gameInfo != null && sender == gameInfo.Master;

                if (message.Type == PrivateMessage.TypeEnum.RemoveFromSquad && fromMaster)
                {
                    var windowContent = MessageContent.GetNotificationWindow(L._("kicked_from_squad"));
                    // Sent as an event instead of handled here, so the removal runs through Event
                    // and its HangarState result.
                    Main.Send(RecivedRemovePlayer, null);
                    Main.Send("messagebox_show", this, windowContent);
                }

                if (message.Type == PrivateMessage.TypeEnum.StartGame && fromMaster)
                {
                    Main.Send(RecivedStartGame, null);
                }

                // Accepted from any sender. It only changes something on a client whose list
                // contains that sender, which in practice is the master's.
                if (message.Type == PrivateMessage.TypeEnum.LeaveSquad)
                {
                    var player = gameInfo.Players.FirstOrDefault(o => o.Nickname == sender);
                    if (player != null)
                    {
                        gameInfo.Players.Remove(player);

                        AddChatSystemLine(player.Nickname, L._("player_removed"), Color.yellow);
                        Main.Instance.Chat.SendChannelMessage(gameInfo.ChannelName, gameInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
