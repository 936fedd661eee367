// Stand-in for the Photon Chat client (ExitGames.Client.Photon.Chat); the chat server it talks to is in the cloud (PhotonCloud.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon.Chat
{
    /// <summary>
    /// Fewer states than the library's: with no name server or authentication step here, a
    /// connection goes from ConnectingToFrontEnd straight to ConnectedToFrontEnd.
    /// </summary>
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
        private readonly IChatClientListener listener;
        private readonly Queue<Action> incoming = new Queue<Action>();
        private readonly Dictionary<string, ChatChannel> publicChannels = new Dictionary<string, ChatChannel>();
        private CloudConnection connection;

        /// <summary>
        /// The protocol is ignored here; the library uses it to choose the transport of its
        /// connection.
        /// </summary>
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
            lock (incoming)
            {
                incoming.Enqueue(action);
            }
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

        private bool Send(params object[] request)
        {
            if (!CanChat)
            {
                return false;
            }
            connection.Send(request);
            return true;
        }

        // A connection without a user id makes one up; a second connection under the same id drops the first.
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (State == ChatState.ConnectingToFrontEnd || CanChat)
            {
                return false;
            }
            // appId and appVersion are not used here, whereas the library sends them to the name
            // server, which must accept the app before any chat.
            UserId = authValues != null && !string.IsNullOrEmpty(authValues.UserId) ? authValues.UserId : Guid.NewGuid().ToString();
            CloudConnection opened = null;
            opened = connection = CloudConnection.Open(message => Received(opened, message));
            State = ChatState.ConnectingToFrontEnd;
            if (connection == null)
            {
                SetState(ChatState.Disconnected);
                return true;
            }
            connection.Send("chat", 0L, UserId);
            return true;
        }

        public void Disconnect()
        {
            if (State != ChatState.ConnectingToFrontEnd && !CanChat)
            {
                return;
            }
            connection.Close();
            connection = null;
            State = ChatState.Disconnected;
            SetState(ChatState.Disconnected);
        }

        private void Received(CloudConnection from, object[] message)
        {
            Post(() =>
            {
                string kind = message == null ? "kicked" : (string) message[0];
                if (connection != from)
                {
                    return;
                }
                string[] names = message != null && message.Length > 2 ? message[2] as string[] : null;
                ChatChannel channel;
                switch (kind)
                {
                    case "connected":
                        SetState(ChatState.ConnectedToFrontEnd);
                        break;
                    case "kicked":
                        Disconnect();
                        break;
                    case "subscribed":
                        foreach (string name in names.Where(n => !publicChannels.ContainsKey(n)))
                        {
                            publicChannels[name] = new ChatChannel(name);
                        }
                        // Every channel is reported as subscribed; the library passes on the
                        // server's result for each channel, which can be false.
                        listener.OnSubscribed(names, names.Select(n => true).ToArray());
                        break;
                    case "unsubscribed":
                        foreach (string name in names)
                        {
                            publicChannels.Remove(name);
                        }
                        listener.OnUnsubscribed(names);
                        break;
                    case "message":
                        if (publicChannels.TryGetValue((string) message[2], out channel))
                        {
                            channel.Senders.Add((string) message[3]);
                            channel.Messages.Add(message[4]);
                        }
                        listener.OnGetMessages((string) message[2], new[] { (string) message[3] }, new[] { message[4] });
                        break;
                    case "private":
                        listener.OnPrivateMessage((string) message[2], message[3], (string) message[4]);
                        break;
                    case "status":
                        listener.OnStatusUpdate((string) message[2], (int) message[3], message[4] != null, message[4]);
                        break;
                }
            });
        }

        public void Service()
        {
            List<Action> actions;
            lock (incoming)
            {
                actions = incoming.ToList();
                incoming.Clear();
            }
            actions.ForEach(a => a());
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            return publicChannels.TryGetValue(channelName, out channel);
        }

        public bool Subscribe(string[] channelNames)
        {
            return channelNames != null && Send("subscribe", 0L, channelNames);
        }

        public bool Unsubscribe(string[] channelNames)
        {
            return channelNames != null && Send("unsubscribe", 0L, channelNames);
        }

        public bool PublishMessage(string channelName, object message)
        {
            return Send("publish", 0L, channelName, message);
        }

        public bool SendPrivateMessage(string target, object message)
        {
            return Send("private", 0L, target, message);
        }

        public bool SetOnlineStatus(int status, object message = null)
        {
            return Send("status", 0L, status, message);
        }

        // The friends of the request that are online report their status right away, whether added before or not.
        public bool AddFriends(string[] friendsToAdd)
        {
            return friendsToAdd != null && Send("friends", 0L, friendsToAdd);
        }

        public bool RemoveFriends(string[] friendsToRemove)
        {
            return friendsToRemove != null && Send("unfriend", 0L, friendsToRemove);
        }
    }
}
