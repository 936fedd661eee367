// Stands in for DalriVex.Center's SGStoreGameServices (play-games sign-in, achievements, scores, cloud saves):
// the device is signed in from the start to the account a test sets (Account) or the FLATARMY_PLAYGAMES_USER
// setting names (unset: never signed in); achievements and scores are logged; an account's snapshots (read and
// written only while signed in) are files under FLATARMY_PLAYGAMES_CLOUD/<account>, the folder every device
// on this machine reads (unset: under this device's persistentDataPath).
using System;
using System.IO;
using UnityEngine;

namespace DalriVex.Center
{
    public class Snapshot
    {
        public Snapshot(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public static class SGStoreGameServices
    {
        // Test hook: the account this device is signed in to (null: the setting's).
        public static string Account;

        public static event Action<bool, string> OnConnectResult;
        public static event Action<Snapshot> OnLoadSnapshotResult;

        static string SignedIn
        {
            get
            {
                string account = Account ?? Environment.GetEnvironmentVariable("FLATARMY_PLAYGAMES_USER");
                return string.IsNullOrEmpty(account) ? null : account;
            }
        }

        public static bool IsConnected
        {
            get { return SignedIn != null; }
        }

        public static void Authenticate(bool silent)
        {
            if (OnConnectResult != null)
                OnConnectResult(IsConnected, IsConnected ? null : "Not signed in");
        }

        public static void UnlockAchievement(string id, bool unlock)
        {
            Debug.Log("[SGStoreGameServices] achievement unlocked " + id);
        }

        public static void IncrementAchievementProgress(string id, int steps, int totalSteps)
        {
            Debug.LogFormat("[SGStoreGameServices] achievement {0} +{1}/{2}", id, steps, totalSteps);
        }

        public static void SubmitScore(string leaderboardId, long score)
        {
            Debug.LogFormat("[SGStoreGameServices] score {0} on {1}", score, leaderboardId);
        }

        static string SnapshotPath(string name)
        {
            string cloud = Environment.GetEnvironmentVariable("FLATARMY_PLAYGAMES_CLOUD");
            return Path.Combine(string.IsNullOrEmpty(cloud) ? Path.Combine(Application.persistentDataPath, "snapshots") : cloud, SignedIn, name);
        }

        public static void SaveSnapshot(string name, byte[] data)
        {
            if (!IsConnected)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(SnapshotPath(name)));
            File.WriteAllBytes(SnapshotPath(name), data);
        }

        public static void LoadSnapshot(string name)
        {
            var snapshot = IsConnected && File.Exists(SnapshotPath(name)) ? new Snapshot(File.ReadAllBytes(SnapshotPath(name))) : null;
            if (OnLoadSnapshotResult != null)
                OnLoadSnapshotResult(snapshot);
        }
    }
}
