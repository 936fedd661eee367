using UnityEngine;
using DalriVex.Center;
using System.Text;
using Prime31;
using System;

namespace DalriVex.FlatArmy
{
	public class GPGSAccountManager : AccountManager
	{
		private Action<string> resultCallback;
		public GPGSAccountManager() {}
		
		public override void OnEnable()
		{
			// Must be paired with OnDisable so the handler does not stay subscribed to the static
			// event.
			SGStoreGameServices.OnLoadSnapshotResult += SGStoreGameServices_OnLoadSnapshotResult;
		}
		
		public override void OnDisable()
		{
			SGStoreGameServices.OnLoadSnapshotResult -= SGStoreGameServices_OnLoadSnapshotResult;
		}

		/// <summary>
		/// Every outcome, including a null snapshot or a decode error, reports back once, with null
		/// on failure, to the load waiting for it; a snapshot that no load of this manager waits for
		/// reaches no callback.
		/// </summary>
		void SGStoreGameServices_OnLoadSnapshotResult (Snapshot snapshot)
		{
			var callback = resultCallback;
			resultCallback = null;
			if (snapshot != null)
			{
				string data = null;
				try
				{
					data = Encoding.UTF8.GetString(snapshot.Data);
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}
				if(callback != null)
					callback.Invoke(data);
				return;
			}
			
			if(callback != null)
				callback.Invoke(null);
		}

		public override void LoadCredentials(Action<string> callback)
		{
			// Only one pending callback is kept; a second load before the result replaces the
			// first.
			resultCallback = callback;
			// Credentials are kept in a cloud snapshot, separate from the progress save key.
			SGStoreGameServices.LoadSnapshot(this.CredentialsKey);
		}
		
		public override void UploadCredentials()
		{
			var data = Encoding.UTF8.GetBytes(Options.Credentials.BuildString());
			SGStoreGameServices.SaveSnapshot(CredentialsKey, data);
		}
	}
}
