// Stands in for DalriVex.Center's SGStoreGameServices (play-games sign-in, achievements, scores, cloud saves):
// not signed in unless a test sets SignInAllowed; achievements and scores are logged; snapshots (read and
// written only while signed in) are files under persistentDataPath/snapshots.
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
        // Test hook: whether Authenticate signs in.
        public static bool SignInAllowed;

        public static event Action<bool, string> OnConnectResult;
        public static event Action<Snapshot> OnLoadSnapshotResult;

        public static bool IsConnected { get; private set; }

        public static void Authenticate(bool silent)
        {
            IsConnected = SignInAllowed;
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
            return Path.Combine(Application.persistentDataPath, "snapshots", name);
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
