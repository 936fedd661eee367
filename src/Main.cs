/*
 * Keeps one scene-persistent object that owns the shared ZData store, the state machine with every
 * game state, and the online and offline network clients. Awake attaches helper components and
 * calls Init, which builds the data store, registers the states and enters InitState. Each frame,
 * Update forwards the cancel key as "back", services the state machine, offline client and timers.
 * Send delivers every event first to the state machine and then to the data store's event
 * listeners. Push notifications can replace login credentials or change character values, and both
 * paths reload through LoadDataState.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

using Prime31;

using DalriVex.Center;
using DalriVex.FSM;


namespace DalriVex.FlatArmy
{
	public class Main : MonoBehaviour
	{
		public static Main Instance { get; private set; }

		public ZData Data { get; protected set; }

		public StateMachine StateMachine { get; private set; }

		/// <summary>
		/// Offline only when "selected_online_status" holds Offline; a missing value counts as
		/// Online.
		/// </summary>
		public bool IsOfflineMode
		{
			get
			{
				return Data.Get<CombatModeEnum>("selected_online_status", CombatModeEnum.Online) == CombatModeEnum.Offline;
			}
		}

		public Client PhotonClient
		{
			get
			{
				// Which client is returned follows the current offline setting, so callers get a
				// different object after that setting changes.
				return IsOfflineMode ? offlineClient : onlineManager.PhotonClient;
			}
		}

		public OnlineClientManager OnlineClient
		{
			get
			{
				return onlineManager;
			}
		}

		public ChatManager Chat { get; private set; }

		private OfflineClient offlineClient;

		private OnlineClientManager onlineManager;

		private DateTime pauseTime;

		private TimersManager timer;

		/// <summary>
		/// Disconnects and replaces the offline client, then asks the online manager to rebuild its
		/// own client.
		/// </summary>
		public void InitClient()
		{
			if (offlineClient != null)
				offlineClient.Disconnect();

			offlineClient = new OfflineClient();
			onlineManager.ReInitClient();
		}

		private void Awake()
		{
			// Only the first Main to wake performs setup; later ones return before touching
			// Instance.
			if (Instance != null)
			{
				return;
			}

			GameObject.DontDestroyOnLoad(gameObject);
			timer = new TimersManager(this);
			Instance = this;
			gameObject.AddComponent<InGameLog>();
			gameObject.AddComponent<WebClient>();
			gameObject.AddComponent<MessageBox>();
			gameObject.AddComponent<SceneLoadingFader>();
			onlineManager = gameObject.AddComponent<OnlineClientManager>();
			Chat = gameObject.AddComponent<ChatManager>();

			CharacterData.Manager = new GPGSAccountManager();
			pauseTime = DateTime.UtcNow;

			Instance.Init();
			InGameLog.CheckLogVolume();
		}

		private void OnEnable()
		{
			CharacterData.Manager.OnEnable();
		}

		private void OnDisable()
		{
			CharacterData.Manager.OnDisable();
		}

		private void Start()
		{
			SGIAP.OnProductsReceived += OnIapProductsReceived;
			SGNotification.OnNotificationReceived += SGNotification_OnNotificationReceived;
		}

		private void OnDestroy()
		{
			SGIAP.OnProductsReceived -= OnIapProductsReceived;
			SGNotification.OnNotificationReceived -= SGNotification_OnNotificationReceived;
		}

		[TimersManager.Timer(1.0f, false)]
		private void SaveUpdate()
		{
			CharacterData.Manager.Update();
		}

		/// <summary>
		/// Overload with a condition that always passes.
		/// </summary>
		private bool SetFromPush<T>(Dictionary<string, object> data, string key, System.Action<T> setter)
		{
			return SetFromPush<T>(data, key, (T o) => { return true; }, setter);
		}

		/// <summary>
		/// Returns true when the key is absent, because nothing needed setting. Returns false after
		/// logging when the condition fails or the value cannot be cast. The cast unboxes, so a
		/// value stored under a different numeric type, such as a double read as float, throws
		/// InvalidCastException.
		/// </summary>
		private bool SetFromPush<T>(Dictionary<string, object> data, string key, System.Func<T, bool> condition, System.Action<T> setter)
		{
			if (data.ContainsKey(key))
			{
				try
				{
					if (condition((T)data[key]))
						setter((T)data[key]);
					else
					{
						Debug.LogErrorFormat("Condition was not met. key:{0} value:{1}", key, data[key]);
						return false;
					}
				}
				catch (InvalidCastException ex)
				{
					Debug.LogErrorFormat("Can't cast [key:{0} value:{1}] to type {2}. {3}", key, data[key], typeof(T).FullName, ex);
					return false;
				}
			}

			return true;
		}

		private void SGNotification_OnNotificationReceived(OSNotification notification)
		{
			Dictionary<string, object> dic = notification.payload.additionalData;

			//Set new credentials
			if (dic.ContainsKey("new_id"))
			{
				// A credentials push resets the save data and reloads, then returns, so any value
				// keys in the same payload are ignored.
				string id = notification.payload.additionalData["new_id"].ToString();
				string pwd = notification.payload.additionalData["new_pwd"].ToString();

				Debug.LogWarning("New credentials received from PUSH with id: " + id);

				Options.Credentials = new CredentialsInfo(id, pwd);
				Options.Credentials.Save();
				CharacterData.Manager.ClearCurrentSaveData();
				StateMachine.ChangeState("LoadDataState");
				return;
			}

			CharacterData cd = CharacterData.Instance;

			bool allTrue = true;

			//Cache
			int oldLevel = cd.Level;

			//Do in order
			allTrue &= SetFromPush<float>(dic, "set_max_elo", (float checkValue) => { return checkValue >= 0; }, (float setValue) =>
			{
				cd.MaxRating.Elo = setValue;
			});
			allTrue &= SetFromPush<float>(dic, "set_elo", (float checkValue) => { return checkValue >= 0; }, (float setValue) =>
			{
				cd.Rating.Elo = setValue;
			});
			// Checked against the Elo in place at that moment; with Elo 100, a change_elo of -150
			// fails, is logged and leaves Elo unchanged.
			allTrue &= SetFromPush<float>(dic, "change_elo", (float checkValue) => { return cd.Rating.Elo + checkValue >= 0; }, (float setValue) =>
			{
				cd.AddElo(setValue);
			});

			allTrue &= SetFromPush<int>(dic, "set_exp", (int checkValue) => { return checkValue >= 0; }, (int setValue) =>
			{
				cd.SetExp(setValue);
			});
			// Only levels 1 to 40 are accepted.
			allTrue &= SetFromPush<int>(dic, "set_level", (int checkValue) => { return checkValue > 0 && checkValue < 41; }, (int setValue) =>
			{
				cd.Level = setValue;
			});
			allTrue &= SetFromPush<int>(dic, "change_level", (int checkValue) => { return cd.Level + checkValue > 0; }, (int setValue) =>
			{
				cd.Level += setValue;
			});
			allTrue &= SetFromPush<int>(dic, "change_exp", (int checkValue) => { return cd.Exp + checkValue >= 0; }, (int setValue) =>
			{
				cd.AddExp(setValue);
			});

			allTrue &= SetFromPush<int>(dic, "set_gold", (int checkValue) => { return checkValue >= 0; }, (int setValue) =>
			{
				// Absolute values are turned into a delta; with 200 gold, set_gold 500 calls
				// ChangeCurrency with +300.
				cd.ChangeCurrency(CurrencyEnum.Gold, setValue - cd.GetCurrency(CurrencyEnum.Gold));
			});
			allTrue &= SetFromPush<int>(dic, "change_gold", (int checkValue) => { return cd.GetCurrency(CurrencyEnum.Gold) + checkValue >= 0; }, (int setValue) =>
			{
				cd.ChangeCurrency(CurrencyEnum.Gold, setValue);
			});

			allTrue &= SetFromPush<int>(dic, "set_tags", (int checkValue) => { return checkValue >= 0; }, (int setValue) =>
			{
				cd.ChangeCurrency(CurrencyEnum.Tags, setValue - cd.GetCurrency(CurrencyEnum.Tags));
			});
			allTrue &= SetFromPush<int>(dic, "change_tags", (int checkValue) => { return cd.GetCurrency(CurrencyEnum.Tags) + checkValue >= 0; }, (int setValue) =>
			{
				cd.ChangeCurrency(CurrencyEnum.Tags, setValue);
			});

			//Recalculate perkPoints if level changed
			if (cd.Level != oldLevel)
			{
				// Any level change resets every perk to level 0 and regrants (Level - 1) *
				// PerkPointsPerLevel points, so level 5 gets four levels' worth.
				cd.PerkPoints = (cd.Level - 1) * ServerSettings.PerkPointsPerLevel;

				foreach (var p in cd.GetAllPerks())
					p.level = 0;
			}

			//Save state
			CharacterData.Manager.NeedSave(true);
			// Saves and reloads even when some keys failed; the error log is sent only afterwards.
			StateMachine.ChangeState("LoadDataState");

			if (!allTrue)
			{
				InGameLog.SendLog("Push notification set value error", string.Empty);
			}
		}

		[TimersManager.Timer(15.0f, false)]
		private void SaveUpload()
		{
			// Uploads only once character data exists and is ready; the log is stored on every
			// run.
			if (CharacterData.Instance != null && CharacterData.Instance.IsReady)
				CharacterData.Manager.Upload(false);

			InGameLog.StoreLog();
		}

		private void OnPanelChange(ZEventArgs args)
		{
			PanelEnum panel = Data.Get<PanelEnum>("panel");

			// The top menu button shows 0 on the main screen and 1 on any other panel.
			Data.Set("top_menu_button", panel == PanelEnum.MainScreen ? 0 : 1);
		}

		private void OnIapProductsReceived(Dictionary<string, IAPProduct> products)
		{
			Send("update_iap_prices", this);
		}

		protected void Init()
		{
			Debug.LogFormat("[Screen] size: {0}*{1}, dpi: {2}", Screen.width, Screen.height, Screen.dpi);

			CustomTypes.Register();
			ServerSettings.secretKey = (byte)UnityEngine.Random.Range(0, 255);

			// The data store must exist before options load and before the field listeners below
			// are added.
			Data = new ZData();

			Options.LoadSettings();

			Data.AddChangeFieldEvent("panel", OnPanelChange);
			Data.AddChangeFieldEvent("current_selected_item", OnNewItemEquip);

			StateMachine = new StateMachine();

			StateMachine.Add(new InitState());
			StateMachine.Add(new LoadDataState());
			StateMachine.Add(new HangarState());
			StateMachine.Add(new EnterGameState());
			StateMachine.Add(new JoinRoomState());
			StateMachine.Add(new CombatState());
			StateMachine.Add(new RewardState());
			StateMachine.Add(new TutorialCombatState());
			StateMachine.Add(new RegistrationState());
			StateMachine.Add(new LoadFailedState());
			StateMachine.Add(new LoginState());
			StateMachine.Add(new SquadSetupState());
			StateMachine.Add(new JoinSquadRoomState());

			// Every state has to be added before this call, since states are entered by name.
			StateMachine.ChangeState("InitState");
		}

		private void OnNewItemEquip(ZEventArgs args)
		{
			object item = Data.Get("current_selected_item");

			if (item is WeaponItem)
				CharacterData.Instance.ArmoryInfo.EquipWeapon(item as WeaponItem);

			if (item is ArmorItem)
				CharacterData.Instance.ArmoryInfo.EquipArmor(item as ArmorItem);

			// Both item kinds are followed by a save request; the model update is sent for any
			// item, even one that equips nothing.
			if (item is IArmoryItem)
				CharacterData.Manager.NeedSave();

			Send("update_character_model", this);
		}

		public void PanelSelect(PanelEnum panel)
		{
			Data.Set("main_menu", false);
			Data.Set("panel", (int)panel);
		}

		public static void Send(string eventName, object sender, params object[] args)
		{
			// The state machine handles the event first, so a state switch it causes happens
			// before the data listeners run. Instance must already be set.
			Instance.StateMachine.Event(eventName, args);
			Instance.Data.EventManager.Invoke(eventName, sender, args);
		}

		public static void SendNotifyMessage(string text)
		{
			Send("messagebox_show", null, MessageContent.GetWindow("notify", text, "ok"));
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				pauseTime = DateTime.UtcNow;
			}
			else
			{
				//30 minutes wait time
				double lag = (DateTime.UtcNow - pauseTime).TotalSeconds;
				// After more than 1800 seconds in the background the scene is reloaded and the
				// machine restarts from InitState; for example, a 45-minute pause gives 2700
				// seconds.
				if (lag > 30 * 60)
				{
					//reload
					SceneManager.LoadScene(4);
					StateMachine.ChangeState("InitState");
				}
			}
		}

		private void Update()
		{
			// Turns the platform cancel input into the "back" event that states such as
			// CombatState handle.
			if (Input.GetButtonDown("Cancel"))
				Send("back", this);

			// The state machine runs before the offline client and timers, so timer callbacks see
			// any state change made this frame.
			StateMachine.Service();

			if (offlineClient != null)
				offlineClient.Service(Time.deltaTime);

			timer.Service();
		}
	}
}
