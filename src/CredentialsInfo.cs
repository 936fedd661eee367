/*
 * Keeps a user id and password pair, checks that both are present, and converts it between a
 * "uid|pwd" string (BuildString and Parse), local preferences (Save and LoadLocal) and value
 * equality. Preference keys get a "_test" suffix when Options.IsServerTest is set, so test-server
 * and live credentials are stored apart. LoadLocal falls back to empty strings, so with nothing
 * stored it returns an instance whose IsValid is false.
 */
using UnityEngine;
using Prime31;

namespace DalriVex.FlatArmy
{
    public class CredentialsInfo
    {
        #region public

        public CredentialsInfo(string uid, string pwd)
        {
            Uid = uid;
            Pwd = pwd;
        }

        public string Pwd
        {
            get;
            set;
        }

        public string Uid
        {
            get;
            set;
        }

        public bool IsValid
        {
            get
            {
                // A null or empty value in either part makes the pair invalid.
                return !string.IsNullOrEmpty(Uid) && !string.IsNullOrEmpty(Pwd);
            }
        }
        #endregion

        #region private
        private static string UidKey
        {
            get
            {
                // Yields "UID_test" against the test server and "UID" otherwise; UserPassKey
                // follows the same rule with "PWD".
                string testkey = Options.IsServerTest ? "_test" : string.Empty;
                return "UID" + testkey;
            }
        }

        private static string UserPassKey
        {
            get
            {
                string testkey = Options.IsServerTest ? "_test" : string.Empty;
                return "PWD" + testkey;
            }
        }
        #endregion

        #region Equals, HashCode

        public override bool Equals(object obj)
        {
            CredentialsInfo other = obj as CredentialsInfo;
            if (other == null)
            {
                return false;
            }

            return other.Uid == Uid && other.Pwd == Pwd;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares, so equal instances always hash
            // alike.
            return BuildString().GetHashCode();
        }
        #endregion

        #region Static
        public static CredentialsInfo Parse(string data)
        {
            // Empty pieces are dropped, so "|b" gives one piece and "a|b|c" gives three, and both
            // throw below.
            string[] result = data.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (result.Length == 2)
            {
                return new CredentialsInfo(result[0], result[1]);
            }

            throw new System.Exception("[CredentialsInfo] Parse FAILED, data: " + data);
        }
        #endregion
        #region Save and LoadLocal

        public void Save()
        {
            P31Prefs.setString(UidKey, Uid);
            P31Prefs.setString(UserPassKey, Pwd);

            Debug.LogFormat("Saved credentials: '{0}'", Uid);
            // Flushes Unity's PlayerPrefs to disk after both values are set.
            PlayerPrefs.Save();
        }

        public string BuildString()
        {
            return Uid + "|" + Pwd;
        }

        public static CredentialsInfo LoadLocal()
        {
            CredentialsInfo info = new CredentialsInfo(P31Prefs.getString(UidKey, string.Empty),
                                                       P31Prefs.getString(UserPassKey, string.Empty));
            Debug.LogFormat("Loaded credentials: '{0}'", info.Uid);
            return info;
        }
        #endregion

        #region operators

        public static bool operator ==(CredentialsInfo a, CredentialsInfo b)
        {
            // Also returns true when both sides are null.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object keep this check from calling this operator recursively.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(CredentialsInfo a, CredentialsInfo b)
        {
            return !(a == b);
        }
        #endregion
    }
}
