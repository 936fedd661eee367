/*
 * Starts a squad match from the SquadGameInfo in args[0]. The squad master creates a closed Photon
 * room named after the squad channel, with every squad player expected and the others invited. The
 * other members join that room in JoinProcess once it appears in the room list. On success either
 * path loads the combat scene and moves to CombatState; on failure it falls back to HangarState.
 */
using System;
using System.Linq;

using DalriVex.Center;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace DalriVex.FlatArmy
{
  using Rnd = UnityEngine.Random;

  class JoinSquadRoomState : EnterGameState
  {
    /// <summary>
    /// Set in Enter and read by JoinProcess and CreateRoom.
    /// </summary>
    private SquadGameInfo gameInfo;

    public JoinSquadRoomState()
    { }
    
    public override string Enter(string prevState, params object[] args)
    {
      Debug.Log("--------- JoinSquadRoomState ---------");
      
      Data = Main.Instance.Data;
      Main.Instance.Data.Set("close_scene_loader_fader", true);

      gameInfo = (SquadGameInfo)args[0];
      if(gameInfo.Master == CharacterData.Instance.Nickname)
      {
        CreateRoom(gameInfo.ChannelName);
      }

      return string.Empty;
    }

    /// <summary>
    /// Marked as a TimersManager timer with 1f and false. It returns quietly while the channel's
    /// room is not listed yet, and only a failed join call leads to FailToConnect.
    /// </summary>
    [TimersManager.Timer(1f, false)]
    private void JoinProcess()
    {
      var roomInfo = Main.Instance.PhotonClient.RoomInfoList.FirstOrDefault(o => o.Key == gameInfo.ChannelName);
      if (roomInfo.Value == null)
        return;

      if (Main.Instance.PhotonClient.OpJoinRoom(gameInfo.ChannelName))
      {
        var roomSettings = new RoomSettings();
        roomSettings.GameType = (GameRoom.GameTypeEnum)(int)roomInfo.Value.CustomProperties["GameType"];
        roomSettings.MapKey = roomInfo.Value.CustomProperties["MapKey"].ToString();

        LogScreenCombat(roomSettings);

        SGAnalytics.LogEvent("Social", "JoinToSquad");

        SceneManager.LoadScene(combatSceneIndex);
        Main.Instance.Data.Set("close_scene_loader_fader", true);

        Parent.ChangeState("CombatState");
      }
      else
      {
        FailToConnect();
      }
    }

    protected void FailToConnect()
    {
      SGAnalytics.LogEvent("Social", "JoinToSquadFail");

      Debug.LogWarning("Join exact room fail");
      Main.Instance.Data.Set("close_scene_loader_fader", false);

      Main.Send("messagebox_show", this, MessageContent.GetWindow("notify", L._("you_cant_join_to_this_game"), "ok"));
      Parent.ChangeState("HangarState");
    }

    protected void CreateRoom(string roomName)
    {
      // Without room settings there is nothing to create, so the squad returns to the hangar.
      var roomSettings = GetRoomSettings();
      if (roomSettings==null)
      {
        Parent.ChangeState("HangarState");
        return;
      }

      // The room starts closed. All squad players, master included, are expected, while only the
      // others are in the invite list.
      roomSettings.IsOpenAtStart = false;
      roomSettings.ExpectedFriends = gameInfo.Players.ToArray();

      var playersToCustomInvite = gameInfo.Players
        .Where(o => o.Nickname != gameInfo.Master)
        .Select(o => o.Nickname)
        .ToArray();

      if (Main.Instance.PhotonClient.OpCreateRoom(roomName, roomSettings.GetRoomOptions(), roomSettings.Lobby, playersToCustomInvite))
      {
        LogScreenCombat(roomSettings);

        SGAnalytics.LogEvent("Social", "SquadPlayersCount", gameInfo.Players.Count);

        // Enter already set the loader fader flag to true, so only the failure branch changes it
        // back.
        SceneManager.LoadScene(combatSceneIndex);
        Parent.ChangeState("CombatState");
      }
      else
      {
        Debug.LogWarning("Create new room fail");
        Main.Instance.Data.Set("close_scene_loader_fader", false);
        Parent.ChangeState("HangarState");
      }
    }
  }
}
