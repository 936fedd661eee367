/*
 * Keeps one Photon Chat client signed in under the character's nickname and pumps it from Update,
 * so every listener callback below runs inside this component's frame update. Incoming channel
 * messages and private messages are fanned out to the actions bound to that channel name, with
 * "private" as the name for direct messages. Status updates from the chat change the matching
 * entries in the friends list and raise OnPlayerStatusChange. The wanted status and the friends
 * list are kept locally and pushed to the chat in OnConnected. Calls made while not connected are
 * dropped rather than queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalriVex.FSM;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// The Photon Chat connection under the player's nickname: channel messages go to the actions
    /// bound to the channel (args: senders, messages), private ones to those bound to "private"
    /// (args: sender, message); the Facebook friends' statuses come from the chat.
    /// </summary>
    public class ChatManager : MonoBehaviour, IChatClientListener
    {
        /// <summary>
        /// Created on the first Connect and reused on later ones; it stays null until then, which
        /// IsConnected, Update and OnDestroy all check.
        /// </summary>
        private ChatClient client;
        /// <summary>
        /// The status last asked for, kept so OnConnected can publish it after each connect or
        /// reconnect.
        /// </summary>
        private ChatUserStatusEnum status = ChatUserStatusEnum.Online;
        /// <summary>
        /// Never null: UpdateFacebookFriends replaces a null list with an empty one.
        /// </summary>
        private List<PhotonAccountInfo> friends = new List<PhotonAccountInfo>();
        /// <summary>
        /// Pairs rather than a dictionary, so a channel can have several actions and one action can
        /// be bound to several channels; actions run in the order they were bound.
        /// </summary>
        private readonly List<KeyValuePair<string, Action<ZEventArgs>>> actions = new List<KeyValuePair<string, Action<ZEventArgs>>>();

        /// <summary>
        /// Raised for every status update the chat reports, including users who are not in the
        /// friends list.
        /// </summary>
        public event Action<string, ChatUserStatusEnum> OnPlayerStatusChange;

        public bool IsConnected
        {
            get { return client != null && client.CanChat; }
        }

        public List<PhotonAccountInfo> Friends
        {
            get { return friends; }
        }

        public bool IsHaveFriends
        {
            get { return friends.Count > 0; }
        }

        /// <summary>
        /// Each call starts a new connect on the same client, using the nickname as the chat user
        /// id.
        /// </summary>
        public void Connect()
        {
            if (client == null)
                client = new ChatClient(this);
            var auth = new AuthenticationValues();
            auth.UserId = CharacterData.Instance.Nickname;
            client.Connect(Constants.photonChatAppId, Bundle.version, auth);
        }

        public void SubscribeChannel(string channel)
        {
            // Subscribe, unsubscribe and both send methods do nothing while not connected, so a
            // caller has to repeat them after OnConnected.
            if (IsConnected)
                client.Subscribe(new[] { channel });
        }

        public void UnsubscribeChannel(string channel)
        {
            if (IsConnected)
                client.Unsubscribe(new[] { channel });
        }

        public void BindChannelAction(string channel, Action<ZEventArgs> action)
        {
            actions.Add(new KeyValuePair<string, Action<ZEventArgs>>(channel, action));
        }

        /// <summary>
        /// Removes every binding of this delegate on all channels; delegates match by method and
        /// target, so pass the same delegate that was bound.
        /// </summary>
        public void UnbindChannelAction(Action<ZEventArgs> action)
        {
            actions.RemoveAll(o => o.Value == action);
        }

        public void SendChannelMessage(string channel, object message)
        {
            if (IsConnected)
                client.PublishMessage(channel, message);
        }

        public void SendPrivateMessage(string nickname, PrivateMessage message)
        {
            if (IsConnected)
                client.SendPrivateMessage(nickname, message);
        }

        public void SetOnlineStatus(ChatUserStatusEnum value)
        {
            // Stored before the connection check, so a status set while offline is still sent by
            // OnConnected.
            status = value;
            if (IsConnected)
                client.SetOnlineStatus(ToChat(value));
        }

        /// <summary>
        /// The friends' accounts found on the game server; null clears them.
        /// </summary>
        public void UpdateFacebookFriends(List<PhotonAccountInfo> accounts)
        {
            friends = accounts ?? new List<PhotonAccountInfo>();
            // While offline only the local list changes; OnConnected sends the names later.
            if (IsConnected)
                client.AddFriends(friends.Select(o => o.Nickname).ToArray());
        }

        /// <summary>
        /// InSquad is sent as LFG and InGame as Playing; any other value goes out as Offline.
        /// </summary>
        private static int ToChat(ChatUserStatusEnum value)
        {
            switch (value)
            {
                case ChatUserStatusEnum.Online: return ChatUserStatus.Online;
                case ChatUserStatusEnum.InSquad: return ChatUserStatus.LFG;
                case ChatUserStatusEnum.InGame: return ChatUserStatus.Playing;
                default: return ChatUserStatus.Offline;
            }
        }

        /// <summary>
        /// The inverse of ToChat; any chat code other than Online, LFG or Playing reads as Offline.
        /// </summary>
        private static ChatUserStatusEnum FromChat(int value)
        {
            switch (value)
            {
                case ChatUserStatus.Online: return ChatUserStatusEnum.Online;
                case ChatUserStatus.LFG: return ChatUserStatusEnum.InSquad;
                case ChatUserStatus.Playing: return ChatUserStatusEnum.InGame;
                default: return ChatUserStatusEnum.Offline;
            }
        }

        private void Dispatch(string channel, params object[] args)
        {
            // ToList takes a snapshot, so an action may unbind itself or others during dispatch
            // without breaking the loop; each action gets its own ZEventArgs carrying the channel,
            // this manager and the args.
            foreach (var action in actions.Where(o => o.Key == channel).ToList())
                action.Value(new ZEventArgs(channel, this, args));
        }

        private void Update()
        {
            // The chat client only keeps its connection alive and delivers callbacks while Service
            // is called.
            if (client != null)
                client.Service();
        }

        private void OnDestroy()
        {
            if (client != null)
                client.Disconnect();
        }

        #region IChatClientListener

        public void OnConnected()
        {
            Debug.Log("[ChatManager] connected as " + client.UserId);
            // Earlier SetOnlineStatus and UpdateFacebookFriends calls were skipped while offline,
            // so both values are pushed here after every connect.
            client.SetOnlineStatus(ToChat(status));
            client.AddFriends(friends.Select(o => o.Nickname).ToArray());
        }

        public void OnDisconnected()
        {
            Debug.Log("[ChatManager] disconnected");
        }

        public void OnChatStateChange(ChatState state)
        {
        }

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            // The args become [senders, messages]: for two messages on "squad", actions bound to
            // "squad" get the two arrays, where senders[k] sent messages[k].
            Dispatch(channelName, senders, messages);
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            // The channel name is not passed on; actions bound to "private" get [sender, message],
            // where the message is a PrivateMessage when it was sent with SendPrivateMessage.
            Dispatch("private", sender, message);
        }

        public void OnSubscribed(string[] channels, bool[] results)
        {
        }

        public void OnUnsubscribed(string[] channels)
        {
        }

        public void OnStatusUpdate(string user, int chatStatus, bool gotMessage, object message)
        {
            var value = FromChat(chatStatus);
            // Every entry with this nickname is updated, while a user who is not a friend only
            // raises the event.
            foreach (var friend in friends.Where(o => o.Nickname == user))
                friend.Status = value;
            if (OnPlayerStatusChange != null)
                OnPlayerStatusChange(user, value);
        }

        #endregion
    }

    /// <summary>
    /// A chat message to one player: what it asks, with the object it carries.
    /// </summary>
    public class PrivateMessage
    {
        /// <summary>
        /// CustomTypes sends the type as its int value, so reordering these members changes what
        /// older peers read.
        /// </summary>
        public enum TypeEnum
        {
            InviteToSquad,
            RemoveFromSquad,
            StartGame,
            LeaveSquad
        }

        public TypeEnum Type { get; set; }
        public object Message { get; set; }
    }

    /// <summary>
    /// One line of the squad chat; a null sender marks a system line.
    /// </summary>
    public class ChatMessageLine
    {
        public string Sender { get; set; }
        public string Message { get; set; }
        public Color Color { get; set; }
    }
}
