/*
 * Runs the hangar (main menu) state of the game's state machine. On entry it binds the shared Data
 * store, loads scene 2 if another scene is active, resets hangar flags, and subscribes to online,
 * cloud-save, scene and Facebook events; Exit removes each of those subscriptions, so the two must
 * stay paired. While the state is active, Service sends the machine to LoadFailedState once the
 * server version exceeds 1. Event maps UI event names to panel switches, shop tabs, message-box
 * replies and state changes. A cloud snapshot can lead to an account selector fed with a local and
 * a cloud CharacterData, the same type the select_account_btn event takes in args[0].
 */
using System;
using System.Linq;

using ExitGames.Client.Photon.LoadBalancing;

using DalriVex.Center;
using DalriVex.FSM;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.Events;


namespace DalriVex.FlatArmy
{
  using Promo = DalriVex.Center.SGPromo;

  class HangarState : State
  {
    #region Events
    /// <summary>
    /// Public hangar events
    /// </summary>
    public static class Events
    {
      /// <summary>
      /// Event matches some of these names through the constants and others through equal literal
      /// strings, for example "facebook_in_friends_btn".
      /// </summary>
      public const string UpdateIAPPrices = "update_iap_prices";
      public const string RebuildArmory   = "rebuild_armory";
      public const string RebuildCraft    = "rebuild_craft";

      public const string UpgradeItemButton       = "upgrade_item";
      public const string SalvageItemButton       = "salvage_item";
      public const string ShopOpenTab             = "shop_open_tab";
      public const string UpdateCharacterModel    = "update_character_model";
      public const string OpenShopItemWindow      = "open_shop_item_window";
      public const string CloseShopItemWindow     = "close_shop_item_window";
      public const string EquipItemInfo           = "equip_item_info";
      public const string BuyItemButton           = "buy_item";
      public const string ShopButton              = "shop";
      public const string MenuButton              = "back";

      public const string StartCombatButton       = "play";
      public const string JoinCustomRoom          = "join_custom_room";
      public const string PerkCancelButton        = "revert_perks";
      public const string PerkApplyButton         = "apply_perks";
      public const string PerkResetButton         = "reset_perks";

      public const string FacebookInFriendsBtn    = "facebook_in_friends_btn";
    }
    #endregion

    #region Fields
    public static string p1 = "<key_part_1>";
    /// <summary>
    /// Public hangar fields
    /// </summary>
    public static class Fields
    {
      /// <summary>
      /// Keys into the shared Data store. The hangar reads or writes Panel, TopBurgerButton,
      /// TutorialInProgress and ShopPopupWindowState, and OnButtonPlay reads SelectedCombatMode and
      /// OnlineStatusIcon through the same literal strings.
      /// </summary>
      public const string PerkTutorialState               = "perk_tutorial_state";
      public const string TutorialInProgress              = "tutorial_in_progress";

      public const string EquipItemInfoState              = "equip_item_info_state";

      public const string TopPlayersLeague                = "top_players_league";
      public const string TopPlayersGlobal                = "top_players_global";

      public const string SelectedMap                     = "current_selected_map";
      public const string SelectedEquipItem               = "current_selected_item";
      public const string SelectedGameType                = "mission_gametype";
      public const string SelectedCombatMode              = "selected_online_status";

      public const string ShopPopupWindowState            = "show_popup_window_state";
      public const string Panel                           = "panel";
      public const string TopBurgerButton                 = "top_menu_button";

      public const string MaximumUpgradeButtonState       = "maximum_upgrade_button_state";
      public const string Profile                         = "profile_data";

      public const string ArmorWeaponReady                = "is_weapon_and_armor_loaded";

      public const string PreviewItemsList                = "preview_items_list";

      public const string OnlineStatusIcon                = "online_status";
    }
    #endregion

    /// <summary>
    /// The menu-open flag lives in the shared Data store under "main_menu" rather than in a field,
    /// so every reader of that key sees the same value.
    /// </summary>
    private bool IsMenuEnabled
    {
      get { return Data.GetBool("main_menu"); }
      set { Data.Set("main_menu", value); }
    }

    /// <summary>
    /// The current panel is stored in Data as the enum's int value and cast back on read; Enter
    /// resets it to MainScreen.
    /// </summary>
    private PanelEnum Panel
    {
      get { return (PanelEnum)Data.GetInt(HangarState.Fields.Panel); }
      set { Data.Set(HangarState.Fields.Panel, (int)value); }
    }

    /// <summary>
    /// Stays true until the player answers the blood warning once. Enter loads it from the
    /// blood_warning_accepted preference, which the blood_warning reply sets to 1.
    /// </summary>
    private bool isNeedShowBloodWarning;

    public HangarState()
    {}

    /// <summary>
    /// Static, so one logging delegate is created on the first entry with a ready promo and is
    /// reused on every later entry.
    /// </summary>
    static Promo.DPromoResult promoResultCallback;

    public override string Enter(string prevState, params object[] args)
    {
      Debug.Log("--------- HangarState ---------");

      // Data must be bound first, because the Panel and IsMenuEnabled properties used below read
      // and write through it.
      Data = Main.Instance.Data;

      CharacterData.Instance.UpdateInterface();

      WebClient.RequestLadder();

      AudioListener.volume = 1f;
      // The hangar scene (build index 2) is loaded only when another scene is active, so entering
      // while already in it does not reload it.
      if (SceneManager.GetActiveScene().buildIndex != 2)
      {
        SceneManager.LoadScene(2);
      }
      Resources.UnloadUnusedAssets();

      Main.Instance.Data.Set("player_joined_to_room", false);
      Main.Instance.Data.Set("close_scene_loader_fader", false);

      // Every entry starts on the main screen with the burger menu closed.
      Panel = PanelEnum.MainScreen;
      IsMenuEnabled = false;

      Main.Instance.InitClient();
      Main.Instance.PhotonClient.LocalPlayer.ClearProps();
      // Each handler added here is removed in Exit. Adding one without the matching removal would
      // leave it attached after leaving, and it would run twice after the next entry.
      Main.Instance.OnlineClient.PhotonClient.OnDisconnect += OnDisconnect;
      Main.Instance.OnlineClient.PhotonClient.OnStateChangeAction +=
        this.OnChangeState; 

      SGStoreGameServices.OnLoadSnapshotResult += SGStoreGameServices_OnLoadSnapshotResult;

      // Subscribed after LoadScene is called. Unity completes LoadScene on the next frame, so this
      // handler still sees scene 2 load and initialises Facebook then.
      SceneManager.sceneLoaded += OnLevelFinishedLoading;

      Main.Instance.Data.Set("top_menu_button", 0);

      isNeedShowBloodWarning = PlayerPrefs.GetInt("blood_warning_accepted", 0) == 0;

      // The level and day-of-playing dimensions are set just before LogScreen so that they
      // accompany that screen log.
      SGAnalytics.NextCallCustomDimensions =
        new SGAnalytics.CustomDimension[]
        {
          new SGAnalytics.CustomDimension(1, CharacterData.Instance.Level.ToString()),
          new SGAnalytics.CustomDimension(2, CharacterData.Instance.DayOfPlaying.ToString()),
        };

      SGAnalytics.LogScreen("Hangar");

      if (Promo.IsPromoReady)
      {
        if (promoResultCallback == null)
          promoResultCallback = (status) => { Debug.Log("Promo result: " + status.ToString()); };

        Promo.ShowPromo(promoResultCallback);
      }

      Data.Set("squad_setup_game_info", null);

      LoadDataState.UpdateServerSettings(force: false);

      // The flag is cleared before the message is sent, so the cheater warning appears only once.
      if (CharacterData.Instance.NeedShowCheaterMessage)
      {
        CharacterData.Instance.NeedShowCheaterMessage = false;
        var warningMessage = MessageContent.GetNotificationWindow(L._("warning_text"));
        Main.Send("messagebox_show", this, warningMessage);
      }

      // This is a call with a callback, not an event subscription, so Exit has nothing to remove
      // for it.
      SGNotification.IdsAvailable(IdsAvailableCallback);
      FacebookManager.OnLoginResult += FacebookCallback;

      UpdateReminderNotification();

      return base.Enter(prevState, args);
    }

    /// <summary>
    /// Runs on every scene load while subscribed, but acts only when the hangar scene, index 2, has
    /// loaded.
    /// </summary>
    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
      if(scene.buildIndex == 2)
      {
        FacebookManager.Init();
      }
    }

    /// <summary>
    /// Reschedules the reminder under a fixed id. TimeSpan(0, n, 0) reads the setting as minutes,
    /// so a setting of 30 gives a 30-minute first delay.
    /// </summary>
    void UpdateReminderNotification()
    {
      TimeSpan firstRemindDelay = new TimeSpan(0, ServerSettings.ReminderNotificationDelay, 0);
      SGNotification.UpdateNotification("reminder_notify_id", L._("reminder_notification"), firstRemindDelay, 1500);
    }

    /// <summary>
    /// Chat connects only after a successful Facebook login; a failed login does nothing.
    /// </summary>
    void FacebookCallback(bool success)
    {
      if(success)
      {
        Main.Instance.Chat.Connect();
      }
    }

    /// <summary>
    /// The snapshot contents are ignored; any snapshot result triggers a cloud credentials check.
    /// </summary>
    void SGStoreGameServices_OnLoadSnapshotResult(Snapshot snapshot)
    {
     CharacterData.Manager.LoadCredentials(OnCheckCredentialsCallback);
    }

    /// <summary>
    /// A null result ends the check. Otherwise the parsed cloud credentials are compared with the
    /// local ones, and only a difference loads cloud data. A parse error is logged and ends the
    /// check without further action.
    /// </summary>
    void OnCheckCredentialsCallback(string result)
    {
      Debug.Log("[HangarState] cloud credentials recived");
      if (result != null)
      {
        try
        {
          var cloudCredentials = CredentialsInfo.Parse(result);
          if (Options.Credentials != cloudCredentials) 
          {
            LoadDataForCloudCredentials(cloudCredentials);
          } 
          else
          {
            Debug.Log("[HangarState] cloud credentials equals local");
          }
        }
        catch (Exception exc)
        {
          Debug.LogWarning(exc.Message);
          Debug.Log("[HangarState] check cloud credentials completed");
        }
      }
      else {
        Debug.Log("[HangarState] check cloud credentials completed");
      }
    }

    /// <summary>
    /// Loads the server's saved data for the cloud credentials. If it parses, both the cloud and
    /// the local CharacterData get a device id, a device name and linked credentials, and both are
    /// sent to the account selector. An empty reply returns early, and a missing node or bad data
    /// throws inside the try and is only logged.
    /// </summary>
    void LoadDataForCloudCredentials(CredentialsInfo cloudCredentials)
    {
      Debug.Log("[HangarState] load data for cloud credentials");
      WebClient.LoadSavedData(cloudCredentials, savedDataNode =>
      {
        if (savedDataNode == null)
        {
          Debug.Log("[HangarState] EMPTY data recived from server for cloud credentials");
          return;
        }

        try
        {
          var cloudCharacterData = CharacterData.Load(savedDataNode["data"].InnerText);
          cloudCharacterData.DeviceId = savedDataNode["device_id"].InnerText;
          cloudCharacterData.DeviceName = savedDataNode["device_name"].InnerText;
          cloudCharacterData.LinkedCredentials = cloudCredentials;

          var localCharacterData = CharacterData.Instance;
          localCharacterData.DeviceId = SystemInfo.deviceUniqueIdentifier;
          localCharacterData.DeviceName = SystemInfo.deviceModel;
          localCharacterData.LinkedCredentials = Options.Credentials;

          Main.Send("show_account_selector_window", this, 
            localCharacterData, 
            cloudCharacterData,
            L._("account_select_gpgs"),
            L._("select_local_account"),
            L._("select_gpgs_account")
          );
        }
        catch (Exception exc)
        {
          Debug.Log("[HangarState] FAIL to get saved data from server  for cloud credentials");
          Debug.LogWarning(exc.Message);
        }
      });
    }

    /// <summary>
    /// Push ids are stored on CharacterData on every call but sent to the server only when the
    /// player id differs from the one saved in PlayerPrefs, which is updated after sending. With
    /// nothing saved yet, any non-empty id is sent once.
    /// </summary>
    void IdsAvailableCallback(string playerID, string pushToken)
    {
      CharacterData.Instance.PushId = playerID;
      CharacterData.Instance.PushToken = pushToken;

      var curPushId = PlayerPrefs.GetString("pushId", string.Empty);
      if(playerID != curPushId)
      {
        WebClient.AttachPushId(playerID, pushToken);
        PlayerPrefs.SetString("pushId", playerID);
        PlayerPrefs.Save();
      }
    }

    /// <summary>
    /// Checked on every service tick: a server version above 1 moves the machine to LoadFailedState
    /// instead of running base.Service.
    /// </summary>
    public override void Service()
    {
      if(ServerSettings.serverVersion > 1)
      {
        Parent.ChangeState("LoadFailedState");
      }
      else
        base.Service();
    }

    /// <summary>
    /// Removes every handler that Enter added; keep this list in step with Enter.
    /// </summary>
    public override string Exit(string nextState, params object[] args)
    {
      SceneManager.sceneLoaded -= OnLevelFinishedLoading;
      FacebookManager.OnLoginResult -= FacebookCallback;
      Main.Instance.OnlineClient.PhotonClient.OnDisconnect -= OnDisconnect;
      Main.Instance.OnlineClient.PhotonClient.OnStateChangeAction -= this.OnChangeState;

      SGStoreGameServices.OnLoadSnapshotResult -= SGStoreGameServices_OnLoadSnapshotResult;

      return base.Exit(nextState, args);
    }

    /// <summary>
    /// Returns the name of a state to move to, or empty. Cases that end in break fall through to
    /// the messagebox_closed checks below and then to base.Event, while cases that return skip
    /// both.
    /// </summary>
    public override string Event(string name, params object[] args)
    {
      // During a tutorial every hangar event is swallowed, including back and play.
      if (Data.GetBool(HangarState.Fields.TutorialInProgress, false))
        return string.Empty;

      switch (name)
      {
        case "facebook_in_friends_btn":
          {
            FacebookManager.Login();

            break;
          }
        case "popup_close":
          {
            Main.Send(HangarState.Events.CloseShopItemWindow, this);

            break;
          }
        // Back closes things in a fixed priority: the burger menu, then the level-up window, then
        // the elo reward window. On the main screen it opens the menu. Elsewhere it closes the
        // shop popup, then the reward window, and otherwise returns to the main screen.
        case HangarState.Events.MenuButton:
          {
            if (IsMenuEnabled)
            {
              IsMenuEnabled = false;
            }
            else
            {
              if (Main.Instance.Data.GetBool("level_up_window_state"))
              {
                Main.Send("close_level_up_window", this);
              }
              else if (Main.Instance.Data.GetBool("elo_reward_window_state"))
              {
                Main.Send("close_elo_reward_window", this);
              }
              else if (this.Panel == PanelEnum.MainScreen)
              {
                // On the main screen the shop popup and reward window checks below are never
                // reached.
                Main.Instance.Data.Set(Fields.TopBurgerButton, 0);

                IsMenuEnabled = true;
              }
              else if (Main.Instance.Data.GetBool(HangarState.Fields.ShopPopupWindowState))
              {
                Main.Send(Events.CloseShopItemWindow, this);
              }
              else if (Main.Instance.Data.GetBool("reward_window_state"))
              {
                Main.Send("close_reward_window", this);
              }
              else
              {
                Main.Instance.Data.Set(Fields.TopBurgerButton, 0);
                Panel = PanelEnum.MainScreen;
              }              
            }

            break;
          }

        case "mission":
        case "battle":
          {
            // The first time, a yes/no blood warning is shown instead. Its reply, handled under
            // messagebox_closed with blood_warning, opens the missions panel whatever the answer.
            if (isNeedShowBloodWarning)
            {
              Main.Send("messagebox_show", this, MessageContent.GetWindowYesNo("blood_warning", L._("blood_warning")));
              return string.Empty;
            }
            IsMenuEnabled = false;
            this.Panel = PanelEnum.Missions;

            break;
          }
        case "armory":
          {
            IsMenuEnabled = false;
            this.Panel = PanelEnum.Armory;
            break;
          }
        case "craft":
          {
            IsMenuEnabled = false;

            this.Panel = PanelEnum.Craft;

            break;
          }
        case HangarState.Events.ShopButton:
          {
            IsMenuEnabled = false;
            this.Panel = PanelEnum.Shop;
            break;
          }
        case "agreement_ok": { this.Panel = PanelEnum.MainScreen; break; }
        // Gold opens shop tab 3 and tags open tab 2, the same numbers used for the
        // isnt_enough_gold and isnt_enough_tags replies below; an open shop popup is closed first.
        case "currency_gold":
          {
            if (Main.Instance.Data.GetBool("show_popup_window_state"))
            {
              Main.Send(Events.CloseShopItemWindow, this);
            }
            Main.Send(HangarState.Events.ShopOpenTab, this, 3);
            this.Panel = PanelEnum.Shop;

            break;
          }


        case "currency_tags":
          {
            // Only the tags path also sets the top burger button to 1.
            Main.Instance.Data.Set(HangarState.Fields.TopBurgerButton, 1);
            if (Main.Instance.Data.GetBool("show_popup_window_state"))
            {
              Main.Send(Events.CloseShopItemWindow, this);
            }
            Main.Send(HangarState.Events.ShopOpenTab, this, 2);
            this.Panel = PanelEnum.Shop;

            break;
          }

        case HangarState.Events.JoinCustomRoom:
          {
            // args are passed on unchanged, and JoinRoomState reads the room name from args[0].
            Parent.ChangeState("JoinRoomState", args);

            return string.Empty;
          }
        case HangarState.Events.StartCombatButton:
          {
            return OnButtonPlay();
          }
        
        case "select_account_btn": 
        {
          // args[0] must be a CharacterData. It replaces the current instance, its linked
          // credentials become the local ones and are saved, a save is flagged, and the state
          // reloads through LoadDataState.
          CharacterData.Instance = args[0] as CharacterData;
          Options.Credentials = CharacterData.Instance.LinkedCredentials;
          Options.Credentials.Save();
          CharacterData.Manager.NeedSave(true);
          return("LoadDataState");
        }
      }

      // For message-box replies, args[0] is the box id and args[1] the answer index; 0 is the
      // accepting answer in each case below.
      if (name == "messagebox_closed" && args[0].ToString() == "fatal")
      {
        return "LoadDataState";
      }
      if (name == "messagebox_closed" && args[0].ToString() == "isnt_enough_gold" && (int)args[1] == 0)
      {
        if (Main.Instance.Data.GetBool("show_popup_window_state"))
        {
          Main.Send(Events.CloseShopItemWindow, this);
        }
        Main.Send(Events.ShopOpenTab, this, 3);
        this.Panel = PanelEnum.Shop;
      }
      if (name == "messagebox_closed" && args[0].ToString() == "isnt_enough_tags" && (int)args[1] == 0)
      {
        if (Main.Instance.Data.GetBool("show_popup_window_state"))
        {
          Main.Send(Events.CloseShopItemWindow, this);
        }
        Main.Send(Events.ShopOpenTab, this, 2);
        this.Panel = PanelEnum.Shop;
      }
      if (name == "messagebox_closed" && args[0].ToString() == "blood_warning")
      {
        // Answer 0 enables blood and any other answer disables it. Either way the warning is
        // marked accepted, so it never shows again, and the missions panel opens.
        Options.IsBloodEnabled = (int)args[1] == 0;
        isNeedShowBloodWarning = false;
        PlayerPrefs.SetInt("blood_warning_accepted", 1);
        PlayerPrefs.Save();

        IsMenuEnabled = false;
        this.Panel = PanelEnum.Missions;
      }
      if (name == "messagebox_closed" && args[0].ToString() == "invite_question")
      {
        // args[2] carries the squad game. Accepting (0) goes to squad setup; any other answer
        // sends the squad master a LeaveSquad message.
        var gameInfo = (SquadGameInfo)args[2];
        if ((int)args[1] == 0)
        {
          Main.Instance.PanelSelect(PanelEnum.TeamSetupCombat);
          Parent.ChangeState("SquadSetupState", gameInfo);
        }
        else
        {
          var message = new PrivateMessage();
          message.Type = PrivateMessage.TypeEnum.LeaveSquad;

          Main.Instance.Chat.SendPrivateMessage(gameInfo.Master, message);
        }

        return string.Empty;
      }

      return base.Event(name, args);
    }

    /// <summary>
    /// Picks the next state from the selected combat mode. Friends needs a connected chat and goes
    /// to SquadSetupState, Offline always goes to EnterGameState, and Online goes there only when
    /// the online status is Ready. Failures show ping_is_too_large and, like any other mode, return
    /// empty, so the hangar stays.
    /// </summary>
    private string OnButtonPlay()
    {
      OnlineClientStatusEnum onlineStatus = Data.Get<OnlineClientStatusEnum>("online_status");
      CombatModeEnum status = Data.Get<CombatModeEnum>("selected_online_status");

      switch(status)
      {
        case CombatModeEnum.Friends:
          if(Main.Instance.Chat.IsConnected) 
          {
            Main.Instance.PanelSelect(PanelEnum.TeamSetupCombat);
            return "SquadSetupState";
          }
          else
          {
            Main.Send("messagebox_show", this, MessageContent.GetNotificationWindow(L._("ping_is_too_large")));
            break;
          }
        case CombatModeEnum.Offline: 
          return "EnterGameState"; 
        case CombatModeEnum.Online:
          if(onlineStatus == OnlineClientStatusEnum.Ready)
          {
            return "EnterGameState";
          }
          else
          {
            Main.Send("messagebox_show", this, MessageContent.GetNotificationWindow(L._("ping_is_too_large")));
            break;
          }
      }

      return string.Empty;
    }

    /// <summary>
    /// Ignores every client state change; it is still added in Enter and removed in Exit.
    /// </summary>
    void OnChangeState(ClientState state)
    {
    }

    /// <summary>
    /// Only logs; the hangar stays active after a disconnect.
    /// </summary>
    void OnDisconnect()
    {
      Debug.LogWarning("[HangarState] Photon disconnected");
    }
  }
}
