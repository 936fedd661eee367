/*
 * Joins the Photon room whose name arrives in args[0], as passed by the hangar's join_custom_room
 * event, after checking whether it may be joined. On success it reads the game type and map from
 * the room's custom properties for analytics, loads the combat scene and moves to CombatState.
 * Otherwise it logs, shows a notice and returns to HangarState. Enter returns empty because
 * changes go through Parent.ChangeState.
 */
using System.Linq;

using DalriVex.Center;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalriVex.FlatArmy
{
  class JoinRoomState : EnterGameState
  {
    /// <summary>
    /// Result of CanJoinStatus, checked in the order not found, locked, weak, strong.
    /// </summary>
    public enum RoomStateEnum
    {
      CanJoin        = 0,
      RoomNotFound   = 1,
      Locked         = 2,
      PlayerWeak     = 3,
      PlayerStrong   = 4,
    }

    public JoinRoomState()
    { }
    
    public override string Enter(string prevState, params object[] args)
    {
      Debug.Log("--------- JoinRoomState ---------");
      
      Data = Main.Instance.Data;

      JoinToExactRoom((string)args[0]);

      return string.Empty;
    }
    
    protected void JoinToExactRoom(string roomToJoin)
    {
      // With no match, FirstOrDefault yields a pair with a null key and value, so CanJoinStatus
      // reports RoomNotFound and the short-circuit && never calls OpJoinRoom.
      var roomInfo = Main.Instance.PhotonClient.RoomInfoList.FirstOrDefault(o => o.Key == roomToJoin);

      if(CanJoinStatus(roomInfo.Key) == JoinRoomState.RoomStateEnum.CanJoin && Main.Instance.PhotonClient.OpJoinRoom(roomToJoin))
      {
        var roomSettings = new RoomSettings();
        // GameType is unboxed as int before the enum cast, so the property must hold an int.
        roomSettings.GameType = (GameRoom.GameTypeEnum)(int)roomInfo.Value.CustomProperties["GameType"];
        roomSettings.MapKey = roomInfo.Value.CustomProperties["MapKey"].ToString();

        LogScreenCombat(roomSettings);

        SGAnalytics.LogEvent("Social", "JoinToFriendSuccess");

        SceneManager.LoadScene(combatSceneIndex);
        Main.Instance.Data.Set("close_scene_loader_fader", true);

        Parent.ChangeState("CombatState");
      }
      else
      {
        SGAnalytics.LogEvent("Social", "JoinToFriendFail");

        Debug.LogWarning("Join exact room fail");
        Main.Instance.Data.Set("close_scene_loader_fader", false);

        Main.Send("messagebox_show", this, MessageContent.GetWindow("notify", L._("you_cant_join_to_this_game"), "ok"));
        Parent.ChangeState("HangarState");
      }
    }

    /// <summary>
    /// A score delta of exactly 1 means the player is too weak and exactly -1 too strong; any other
    /// value, such as 0.5, allows joining.
    /// </summary>
    public static RoomStateEnum CanJoinStatus(string roomToJoin)
    {
      var roomInfo = Main.Instance.PhotonClient.RoomInfoList.FirstOrDefault(o => o.Key == roomToJoin);

      if (roomInfo.Value == null)
        return RoomStateEnum.RoomNotFound;

      if (!roomInfo.Value.IsOpen)
        return RoomStateEnum.Locked;

      if (EnterGameState.GetRoomScoreDelta(roomInfo.Value.CustomProperties) == 1f) 
        return RoomStateEnum.PlayerWeak;

      if (EnterGameState.GetRoomScoreDelta(roomInfo.Value.CustomProperties) == -1f) 
        return RoomStateEnum.PlayerStrong;

      return RoomStateEnum.CanJoin;
    }
  }
}
