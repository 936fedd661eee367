/*
 * Keeps the player's character save in local prefs and sends it to the server, using two flags so
 * that writes and uploads happen only after they are requested. NeedSave sets both flags. Update
 * writes CharacterData.Instance to prefs when needSave is set. Upload sends currentData together
 * with the live instance. currentData is shared state, filled by SaveData or TryToLoadData. The
 * base credential methods do nothing, or report null.
 */
using UnityEngine;
using DalriVex.Center;
using Prime31;
using System;

namespace DalriVex.FlatArmy
{
	public class AccountManager
	{
		protected bool needSave;
		protected bool needUpload;
		protected string currentData;
		
		public AccountManager() {}

		protected string PrefsKeySavedata
		{
			get
			{
				// Test-server runs use a key ending in "_test", so test saves and live saves do
				// not overwrite each other.
				return "savedata_name" + (!Options.IsServerTest ? string.Empty : "_test");
			}
		}

		protected string CredentialsKey
		{
			get
			{
				return "credentials_snapshot_name" + (!Options.IsServerTest ? string.Empty : "_test");
			}
		}

		public virtual void LoadCredentials(Action<string> callback){
			callback.Invoke(null);
		}

                
		public void ClearCurrentSaveData()
		{
			Prime31.P31Prefs.setString(PrefsKeySavedata, string.Empty);
			PlayerPrefs.Save();
		}

		public virtual void UploadCredentials()
		{
		}
	
		public virtual void OnDisable()
		{
		}
		
		public virtual void OnEnable()
		{
		}
	
		public CharacterData TryToLoadData()
		{
			try
			{
				currentData = Prime31.P31Prefs.getString(PrefsKeySavedata , string.Empty);
				if(!string.IsNullOrEmpty(currentData))
				{
					// A parse failure is caught below and logged, and it gives null, the same as
					// having no data.
					return CharacterData.Load(currentData);
				}
				return null;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}
		public virtual void Upload(bool force = false)
		{
			if (needUpload || force)
			{
				needUpload = false;

				// A forced upload always serializes again. Otherwise Update writes only if
				// needSave is set, so currentData may still be the last saved or loaded string.
				if (force)
				{
					SaveData();
				}
				else
				{
					Update();
				}

				WebClient.SendSavedData(currentData, CharacterData.Instance, force);
				Debug.Log("[AccountManager] sending data to server");
			}
		}


		protected void SaveData()
		{
		    currentData = CharacterData.Instance.SerializeToString();
			Prime31.P31Prefs.setString(PrefsKeySavedata, currentData);
			PlayerPrefs.Save();
			Debug.Log("[AccountManager] saving data to local Prefs");
		}

		public void NeedSave(bool forceUpload = false)
		{
			needSave = true;
			needUpload = true;

			if (forceUpload)
			{
				Update();
				Upload(false);
			}
		}
	
		public void Update()
		{
			if (needSave)
			{
				needSave = false;
				SaveData();
			}
		}
	}
}
