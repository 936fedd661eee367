/*
 * Imitates a server connection for offline play. The constructor sets the client as if it were
 * already in a lobby. OpCreateRoom marks it joined and schedules MakeRoom on a local timer.
 * Service then drives that timer, and MakeRoom builds the room locally and fires the join
 * callbacks.
 */
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class OfflineClient : Client
    {
        private TimersManager timer;

        public OfflineClient()
        {
            State = ClientState.JoinedLobby;
            timer = new TimersManager(this);
            SetupPlayerInfo();
        }

        // Methods
        private void SetupPlayerInfo()
        {
            NickName = CharacterData.Instance.Nickname;
            AuthValues = new AuthenticationValues();
            AuthValues.UserId = CharacterData.Instance.Nickname;
            AuthValues.AuthType = CustomAuthenticationType.Custom;
            AuthValues.AddAuthParameter("uid", Options.Credentials.Uid);
            AuthValues.AddAuthParameter("pwd", Options.Credentials.Pwd);
        }

        public override bool OpCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby,
            string[] expectedUsers = null)
        {
            Debug.Log("[OfflineClient] OpCreateRoom");
            State = ClientState.Joined;
            // MakeRoom is deferred by 0.5 on the timer, so it runs from a later Service call,
            // after this method has returned.
            timer.AddTask(0.5f, MakeRoom);
            return base.OpCreateRoom(roomName, roomOptions, lobby, expectedUsers);
        }

        public override void Service(float delta)
        {
            // The timer must be serviced here, or the scheduled MakeRoom never runs.
            timer.Service();
            base.Service(delta);
        }

        protected void MakeRoom()
        {
            Debug.Log("[OfflineClient] MakeRoom");
            // The room is built from the cached enter-room parameters and cast to GameRoom.
            CurrentRoom = (GameRoom) CreateRoom(enterRoomParamsCache.RoomName, enterRoomParamsCache.RoomOptions);
            CurrentRoom.LoadBalancingClient = this;
            CurrentRoom.IsLocalClientInside = true;
            CallOnJoinRoom();

            OnEnterGameroom();
            // The local player takes actor ID 1 before custom event 255 is raised for it with no
            // data.
            ChangeLocalID(1);
            OnEventCustom(255, LocalPlayer, null);
        }
    }
}
