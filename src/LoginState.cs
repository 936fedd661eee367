/*
 * Picks the character save to play with once data has loaded. Enter sets a step value and Service,
 * called repeatedly, acts on it: it checks credentials, fetches cloud credentials, then the server
 * save, a device-linked save and a legacy save, falling back to the tutorial when nothing is
 * found. Web callbacks only change the step, and each request first moves the step to a waiting
 * value that Service ignores, so no request repeats on later ticks. When server and local saves
 * clash, ResolveSavesConflict picks one or asks the player through a selector window whose answer
 * arrives in Event.
 */
namespace DalriVex.FlatArmy
{
    using FSM;
    using Prime31;
    using System;
    using System.Xml;
    using UnityEngine;

    internal class LoginState : State
    {
        /// <summary>
        /// Current step of the load flow; written by Service, Event and the web callbacks, read by
        /// Service and Event.
        /// </summary>
        protected LoadCharacterDataStateEnum characterDataState;
        /// <summary>
        /// True when the player arrived without valid credentials; once a save has been recovered,
        /// this makes Service ask whether to create a new account or keep the restored one.
        /// </summary>
        protected bool wasRestored;

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- LoginState ---------");
            base.Data = Main.Instance.Data;
            this.wasRestored = !Options.Credentials.IsValid;
            this.characterDataState = LoadCharacterDataStateEnum.CheckForSavedData;
            return string.Empty;
        }

        public override string Event(string name, params object[] args)
        {
            // Accepted only while the selector window is open. args[0] is the CharacterData the
            // player picked, and its linked credentials become the stored ones. Setting
            // SavedDataReady hands over to Service, which finishes the login on its next tick.
            if ((this.characterDataState == LoadCharacterDataStateEnum.NeedSelectAccount) && (name == "select_account_btn"))
            {
                CharacterData.Instance = args[0] as CharacterData;
                Options.Credentials = CharacterData.Instance.LinkedCredentials;
                Options.Credentials.Save();
                PlayerPrefs.SetString("pushId", string.Empty);
                CharacterData.Instance.IsReady = true;
                CharacterData.Manager.NeedSave(false);
                this.characterDataState = LoadCharacterDataStateEnum.SavedDataReady;
            }
            // Answer to the create-or-restore question; args[1] is the index of the pressed button
            // in the array shown from Service, so 0 means create_new and any other value restore.
            if (((this.characterDataState == LoadCharacterDataStateEnum.CreateNewAccountQuestion) && (name == "messagebox_closed")) && (args[0].ToString() == "create_or_restore_account"))
            {
                if (((int)args[1]) == 0)
                {
                    // P31Prefs.removeAll wipes stored preferences, so the test-server switch is
                    // read first and put back; the Uid is then cleared and saved, and the player
                    // starts over in the tutorial.
                    bool isServerTest = Options.IsServerTest;
                    P31Prefs.removeAll();
                    PlayerPrefs.Save();
                    Options.IsServerTest = isServerTest;
                    Options.Credentials.Uid = string.Empty;
                    Options.Credentials.Save();
                    Parent.ChangeState("TutorialCombatState");
                }
                else
                {
                    // Keeping the restored save: it is uploaded and play moves to the hangar, as
                    // for a normal login.
                    CharacterData.Manager.Upload(true);
                    Parent.ChangeState("HangarState");
                }
            }
            return base.Event(name, args);
        }

        public override string Exit(string nextState, params object[] args)
        {
            return base.Exit(nextState, args);
        }

        /// <summary>
        /// Steps without a case (Loading, LoadingCredentials, LoadingLegacyData, NeedSelectAccount,
        /// CreateNewAccountQuestion) mean a reply or a player answer is pending, so those ticks do
        /// nothing here.
        /// </summary>
        public override void Service()
        {
            switch (this.characterDataState)
            {
                case LoadCharacterDataStateEnum.CheckForSavedData:
                    this.CheckForSavedData();
                    break;

                case LoadCharacterDataStateEnum.NotFoundCredentials:
                    // Moved to LoadingCredentials before the request so the next tick does not
                    // start a second one.
                    this.characterDataState = LoadCharacterDataStateEnum.LoadingCredentials;
                    Debug.Log("[LoginState] trying to get credentials");
                    CharacterData.Manager.LoadCredentials(new Action<string>(this.OnGetCredentialsCallback));
                    break;

                case LoadCharacterDataStateEnum.LoadDeviceData:
                    this.LoadDeviceData();
                    break;

                // Reached when neither the server nor the device lookup gave a save. Without
                // credentials there is nothing more to look up, so the tutorial starts; with
                // credentials the legacy store is tried.
                case LoadCharacterDataStateEnum.NotFoundSavedData:
                    if (!Options.Credentials.IsValid)
                    {
                        this.characterDataState = LoadCharacterDataStateEnum.NeedTutorial;
                    }
                    else
                    {
                        this.LoadLegacyData();
                    }
                    break;

                // A save has been chosen. Pending registration comes first; otherwise a player who
                // came in without credentials is asked whether to keep the restored account, and
                // everyone else uploads the save and enters the hangar.
                case LoadCharacterDataStateEnum.SavedDataReady:
                    CharacterData.Instance.IsReady = true;
                    Options.Credentials.Save();
                    if (CharacterData.Instance.TutorialNeedRegistration)
                    {
                        Parent.ChangeState("RegistrationState");
                    }
                    else if (this.wasRestored)
                    {
                        this.characterDataState = LoadCharacterDataStateEnum.CreateNewAccountQuestion;
                        // Button order sets the index that Event reads from args[1]: 0 for
                        // create_new, 1 for restore.
                        Main.Send("messagebox_show", null, new object[] { MessageContent.GetWindow("create_or_restore_account", L._("create_new_account_question"), new string[] { "create_new", "restore" }, null) });
                    }
                    else
                    {
                        CharacterData.Manager.Upload(true);
                        Parent.ChangeState("HangarState");
                    }
                    break;

                case LoadCharacterDataStateEnum.NeedTutorial:
                    Parent.ChangeState("TutorialCombatState");
                    break;
            }
            base.Service();
        }

        /// <summary>
        /// result is serialized credentials. On success the flow restarts at CheckForSavedData with
        /// them; on null or a parse error it goes on to the device lookup.
        /// </summary>
        private void OnGetCredentialsCallback(string result)
        {
            if (result != null)
            {
                try
                {
                    Options.Credentials = CredentialsInfo.Parse(result);
                    PlayerPrefs.SetString("pushId", string.Empty);
                    Options.Credentials.Save();
                    this.characterDataState = LoadCharacterDataStateEnum.CheckForSavedData;
                    Debug.Log("[LoginState] cloud credentials recived");
                    return;
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(exception);
                }
            }
            Debug.Log("[LoginState] FAIL to get cloud credentials");
            this.characterDataState = LoadCharacterDataStateEnum.LoadDeviceData;
        }

        /// <summary>
        /// Looks up a save linked to this device; the node carries the save text in its data
        /// element plus parameters read by ReadParams. A missing node or any error moves on to
        /// NotFoundSavedData.
        /// </summary>
        private void LoadDeviceData()
        {
            this.characterDataState = LoadCharacterDataStateEnum.Loading;    
            WebClient.LoadDeviceData(delegate (XmlNode node)
            {
                if (node != null)
                {
                    try
                    {
                        CharacterData data = CharacterData.Load(node["data"].InnerText);
                        data.ReadParams(node);
                        CharacterData.Instance = data;
                        Options.Credentials = CharacterData.Instance.LinkedCredentials;
                        PlayerPrefs.SetString("pushId", string.Empty);
                        this.characterDataState = LoadCharacterDataStateEnum.SavedDataReady;
                        return;
                    }
                    catch (Exception exception)
                    {
                        Debug.LogWarning(exception);
                    }
                }
                Debug.Log("[LoginState] FAIL to get device data");
                this.characterDataState = LoadCharacterDataStateEnum.NotFoundSavedData;
            });
        }

        /// <summary>
        /// Final lookup. A legacy save that is missing, fails to parse or fails IsValid sends the
        /// player to the tutorial; a valid one is marked ready and flagged with NeedSave(true).
        /// </summary>
        private void LoadLegacyData()
        {
            this.characterDataState = LoadCharacterDataStateEnum.LoadingLegacyData;
            Debug.Log("[LoginState] trying to get legacy data from server");
            WebClient.RequestLegacyData(delegate (XmlNode node)
            {
                if (node != null)
                {
                    try
                    {
                        CharacterData data = CharacterData.LoadLegacy(node);
                        if (data.IsValid())
                        {
                            CharacterData.Instance = data;
                            CharacterData.Instance.IsReady = true;
                            CharacterData.Manager.NeedSave(true);
                            this.characterDataState = LoadCharacterDataStateEnum.SavedDataReady;
                            Debug.Log("[LoginState] recived legacy data from server");
                        }
                        else
                        {
                            this.characterDataState = LoadCharacterDataStateEnum.NeedTutorial;
                            Debug.Log("[LoginState] FAIL to get legacy data from server");
                        }
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                        this.characterDataState = LoadCharacterDataStateEnum.NeedTutorial;
                        Debug.Log("[LoginState] FAIL to get legacy data from server");
                    }
                }
                else
                {
                    this.characterDataState = LoadCharacterDataStateEnum.NeedTutorial;
                    Debug.Log("[LoginState] FAIL to get legacy data from server");
                }
            });
        }

        private void CheckForSavedData()
        {
            // Loading keeps Service idle until the callback picks the next step, or until the
            // check below sets NotFoundCredentials.
            this.characterDataState = LoadCharacterDataStateEnum.Loading;
            if (!Options.Credentials.IsValid)
            {
                Debug.Log("[LoginState] BAD local credentials");
                this.characterDataState = LoadCharacterDataStateEnum.NotFoundCredentials;
            }
            else
            {
                Debug.Log("[LoginState] trying to get saved data from server");
                WebClient.LoadSavedData(Options.Credentials, delegate (XmlNode node)
                {
                    CharacterData loaded = null;
                    // The local save is stamped with this device's id, model and current
                    // credentials before the comparison, so local.DeviceId always names the
                    // current device.
                    CharacterData local = CharacterData.Manager.TryToLoadData();
                    if (local != null)
                    {
                        local.DeviceId = SystemInfo.deviceUniqueIdentifier;
                        local.DeviceName = SystemInfo.deviceModel;
                        local.LinkedCredentials = Options.Credentials;
                    }
                    if (node == null)
                    {
                        Debug.Log("[LoginState] EMPTY data recived from server");
                    }
                    else
                    {
                        try
                        {
                            loaded = CharacterData.Load(node["data"].InnerText);
                            loaded.ReadParams(node);
                        }
                        catch (Exception exception)
                        {
                            Debug.LogWarning(exception);
                            Debug.Log("[LoginState] FAIL to get saved data from server");
                        }
                    }
                    // loaded stays null when the server sent nothing or the reply failed to parse,
                    // which ResolveSavesConflict treats as no server copy.
                    ResolveSavesConflict(loaded, local);
                });
            }
        }

        /// <summary>
        /// Chooses between the server copy (loaded) and the device copy (local). With neither, the
        /// device lookup is tried; with one, it is used. With both and equal DeviceId the server
        /// copy came from this device, so local progress is kept but nickname, warnings and the
        /// cheater flag come from the server. Otherwise a save still needing registration loses to
        /// one that does not. If both need it, or the server copy has no DeviceId, local wins, and
        /// any remaining case asks the player.
        /// </summary>
        private void ResolveSavesConflict(CharacterData loaded, CharacterData local)
        {
            if ((loaded == null) && (local == null))
            {
                this.characterDataState = LoadCharacterDataStateEnum.LoadDeviceData;
                Debug.Log("[LoginState] FAIL to get any data");
                return;
            }
            if ((loaded != null) && (local == null))
            {
                CharacterData.Instance = loaded;
                // The stored pushId is cleared here and in the other branch that adopts the server
                // copy.
                PlayerPrefs.SetString("pushId", string.Empty);
            }
            else if ((local != null) && (loaded == null))
            {
                CharacterData.Instance = local;
            }
            else if ((loaded != null) && (local != null))
            {
                if (loaded.DeviceId == local.DeviceId)
                {
                    CharacterData.Instance = local;
                    CharacterData.Instance.Nickname = loaded.Nickname;
                    CharacterData.Instance.Warnings = loaded.Warnings;
                    CharacterData.Instance.NeedShowCheaterMessage = loaded.NeedShowCheaterMessage;
                }
                else if (loaded.TutorialNeedRegistration && local.TutorialNeedRegistration)
                {
                    CharacterData.Instance = local;
                }
                else if (!loaded.TutorialNeedRegistration && local.TutorialNeedRegistration)
                {
                    CharacterData.Instance = loaded;
                    PlayerPrefs.SetString("pushId", string.Empty);
                }
                else if (loaded.TutorialNeedRegistration && !local.TutorialNeedRegistration)
                {
                    CharacterData.Instance = local;
                }
                else if (string.IsNullOrEmpty(loaded.DeviceId))
                {
                    CharacterData.Instance = local;
                }
                else
                {
                    // Both saves are real and come from different devices: the selector gets local
                    // first, then the server copy, plus three localized texts. Returning skips
                    // SavedDataReady, which Event sets once the player picks.
                    Main.Send("show_account_selector_window", this, new object[] { local, loaded, L._("account_select_webdata"), L._("select_local_data"), L._("select_web_data") });
                    this.characterDataState = LoadCharacterDataStateEnum.NeedSelectAccount;
                    return;
                }
            }
            this.characterDataState = LoadCharacterDataStateEnum.SavedDataReady;
            Debug.Log("[LoginState] recived saved data from server");
        }

        public enum LoadCharacterDataStateEnum
        {
            Loading,
            CheckForSavedData,
            NotFoundSavedData,
            SavedDataReady,
            NotFoundCredentials,
            LoadingCredentials,
            NeedTutorial,
            LoadingLegacyData,
            NeedSelectAccount,
            LoadDeviceData,
            CreateNewAccountQuestion
        }
    }
}
