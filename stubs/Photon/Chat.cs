// Stand-in for the Photon Chat client (ExitGames.Client.Photon.Chat) and, in-process, the chat server it talks to.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        Uninitialized,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        Disconnected
    }

    public static class ChatUserStatus
    {
        public const int Offline = 0;
        public const int Invisible = 1;
        public const int Online = 2;
        public const int Away = 3;
        public const int DND = 4;
        public const int LFG = 5;
        public const int Playing = 6;
    }

    public interface IChatClientListener
    {
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();

        public ChatChannel(string name)
        {
            Name = name;
        }
    }

    public class ChatClient
    {
        // The chat server: connected users, channel members, statuses.
        private static readonly Dictionary<string, ChatClient> users = new Dictionary<string, ChatClient>();
        private static readonly Dictionary<string, HashSet<ChatClient>> channels = new Dictionary<string, HashSet<ChatClient>>();
        private static readonly Dictionary<string, KeyValuePair<int, object>> statuses = new Dictionary<string, KeyValuePair<int, object>>();

        private readonly IChatClientListener listener;
        private readonly Queue<Action> incoming = new Queue<Action>();
        private readonly HashSet<string> friends = new HashSet<string>();
        private readonly Dictionary<string, ChatChannel> publicChannels = new Dictionary<string, ChatChannel>();

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public string UserId { get; private set; }
        public ChatState State { get; private set; }

        public bool CanChat
        {
            get { return State == ChatState.ConnectedToFrontEnd; }
        }

        private void Post(Action action)
        {
            incoming.Enqueue(action);
        }

        private void SetState(ChatState state)
        {
            Post(() =>
            {
                State = state;
                listener.OnChatStateChange(state);
                if (state == ChatState.ConnectedToFrontEnd)
                {
                    listener.OnConnected();
                }
                else if (state == ChatState.Disconnected)
                {
                    listener.OnDisconnected();
                }
            });
        }

        // A user id the server doesn't get is made up by it.
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || CanChat)
            {
                return false;
            }
            UserId = authValues != null && !string.IsNullOrEmpty(authValues.UserId) ? authValues.UserId : Guid.NewGuid().ToString();
            ChatClient previous;
            if (users.TryGetValue(UserId, out previous))
            {
                previous.Disconnect();
            }
            users[UserId] = this;
            State = ChatState.ConnectingToFrontEnd;
            SetState(ChatState.ConnectedToFrontEnd);
            return true;
        }

        public void Disconnect()
        {
            if (State != ChatState.ConnectingToFrontEnd && !CanChat)
            {
                return;
            }
            users.Remove(UserId);
            foreach (HashSet<ChatClient> members in channels.Values)
            {
                members.Remove(this);
            }
            if (statuses.ContainsKey(UserId))
            {
                statuses.Remove(UserId);
                NotifyStatus(ChatUserStatus.Offline, null);
            }
            State = ChatState.Disconnected;
            SetState(ChatState.Disconnected);
        }

        public void Service()
        {
            for (int count = incoming.Count; count > 0; count--)
            {
                incoming.Dequeue()();
            }
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            return publicChannels.TryGetValue(channelName, out channel);
        }

        public bool Subscribe(string[] channelNames)
        {
            if (!CanChat || channelNames == null)
            {
                return false;
            }
            foreach (string name in channelNames)
            {
                if (!channels.ContainsKey(name))
                {
                    channels[name] = new HashSet<ChatClient>();
                }
                channels[name].Add(this);
            }
            Post(() =>
            {
                foreach (string name in channelNames.Where(n => !publicChannels.ContainsKey(n)))
                {
                    publicChannels[name] = new ChatChannel(name);
                }
                listener.OnSubscribed(channelNames, channelNames.Select(n => true).ToArray());
            });
            return true;
        }

        public bool Unsubscribe(string[] channelNames)
        {
            if (!CanChat || channelNames == null)
            {
                return false;
            }
            foreach (string name in channelNames.Where(n => channels.ContainsKey(n)))
            {
                channels[name].Remove(this);
            }
            Post(() =>
            {
                foreach (string name in channelNames)
                {
                    publicChannels.Remove(name);
                }
                listener.OnUnsubscribed(channelNames);
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            HashSet<ChatClient> members;
            if (!CanChat || !channels.TryGetValue(channelName, out members) || !members.Contains(this))
            {
                return false;
            }
            string sender = UserId;
            foreach (ChatClient member in members)
            {
                ChatClient receiver = member;
                receiver.Post(() =>
                {
                    ChatChannel channel;
                    if (receiver.publicChannels.TryGetValue(channelName, out channel))
                    {
                        channel.Senders.Add(sender);
                        channel.Messages.Add(message);
                    }
                    receiver.listener.OnGetMessages(channelName, new[] { sender }, new[] { message });
                });
            }
            return true;
        }

        public bool SendPrivateMessage(string target, object message)
        {
            ChatClient receiver;
            if (!CanChat || !users.TryGetValue(target, out receiver))
            {
                return false;
            }
            string sender = UserId;
            receiver.Post(() => receiver.listener.OnPrivateMessage(sender, message, sender + ":" + target));
            return true;
        }

        public bool SetOnlineStatus(int status, object message = null)
        {
            if (!CanChat)
            {
                return false;
            }
            statuses[UserId] = new KeyValuePair<int, object>(status, message);
            NotifyStatus(status, message);
            return true;
        }

        private void NotifyStatus(int status, object message)
        {
            string user = UserId;
            foreach (ChatClient watcher in users.Values.Where(u => u.friends.Contains(user)))
            {
                ChatClient receiver = watcher;
                receiver.Post(() => receiver.listener.OnStatusUpdate(user, status, message != null, message));
            }
        }

        // The friends of the request that are online report their status right away, whether added before or not.
        public bool AddFriends(string[] friendsToAdd)
        {
            if (!CanChat || friendsToAdd == null)
            {
                return false;
            }
            friends.UnionWith(friendsToAdd);
            foreach (string friend in friendsToAdd.Where(f => statuses.ContainsKey(f)))
            {
                string user = friend;
                KeyValuePair<int, object> status = statuses[friend];
                Post(() => listener.OnStatusUpdate(user, status.Key, status.Value != null, status.Value));
            }
            return true;
        }

        public bool RemoveFriends(string[] friendsToRemove)
        {
            if (!CanChat || friendsToRemove == null)
            {
                return false;
            }
            friends.ExceptWith(friendsToRemove);
            return true;
        }
    }
}
