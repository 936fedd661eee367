using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Keeps the online Photon client: connects it to the region master, services it every frame
    /// and keeps its state in Main's data as "online_status".
    /// </summary>
    public class OnlineClientManager : MonoBehaviour
    {
        public Client PhotonClient { get; private set; }

        /// <summary>
        /// Drops the old client and connects a new one under the player's nickname.
        /// </summary>
        public void ReInitClient()
        {
            if (PhotonClient != null)
                PhotonClient.Disconnect();
            PhotonClient = new Client();
            PhotonClient.NickName = CharacterData.Instance.Nickname;
            PhotonClient.AuthValues = new AuthenticationValues();
            PhotonClient.AuthValues.UserId = CharacterData.Instance.Nickname;
            PhotonClient.AuthValues.AuthType = CustomAuthenticationType.Custom;
            PhotonClient.AuthValues.AddAuthParameter("uid", Options.Credentials.Uid);
            PhotonClient.AuthValues.AddAuthParameter("pwd", Options.Credentials.Pwd);
            PhotonClient.ConnectToRegionMaster("eu");
        }

        private void Update()
        {
            if (PhotonClient != null)
                PhotonClient.Service(Time.deltaTime);
            if (Main.Instance != null && Main.Instance.Data != null)
                Main.Instance.Data.Set(HangarState.Fields.OnlineStatusIcon, Status);
        }

        /// <summary>
        /// Ready in the lobby or a room while the ping keeps within Constants' limits.
        /// </summary>
        private OnlineClientStatusEnum Status
        {
            get
            {
                if (PhotonClient == null)
                    return OnlineClientStatusEnum.Disabled;
                switch (PhotonClient.State)
                {
                    case ClientState.PeerCreated:
                    case ClientState.Disconnecting:
                    case ClientState.Disconnected:
                        return OnlineClientStatusEnum.Offline;
                    case ClientState.JoinedLobby:
                    case ClientState.Joined:
                        var peer = PhotonClient.loadBalancingPeer;
                        return peer.RoundTripTime > Constants.MaxPing || peer.RoundTripTimeVariance > Constants.MaxVariance ? OnlineClientStatusEnum.BadConnection : OnlineClientStatusEnum.Ready;
                    default:
                        return OnlineClientStatusEnum.Connecting;
                }
            }
        }

        private void OnDestroy()
        {
            if (PhotonClient != null)
                PhotonClient.Disconnect();
        }
    }
}
