using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Collects the game log in memory, stores it on the device and emails it with bug reports.
    /// </summary>
    public class InGameLog : MonoBehaviour
    {
        public static InGameLog inst;
        private static bool created;
        public int maxAllowedLog = 10000;

        private class Log
        {
            public LogType logType;
            public string condition;
            public string stacktrace;
            public int count = 1;
        }

        void Awake()
        {
            // Only the first instance survives scene loads and is the static one; later ones are
            // destroyed right away.
            if (!created)
            {
                inst = this;
                DontDestroyOnLoad(gameObject);
                created = true;
            }
            else
            {
                Debug.LogWarning("tow manager is exists delete the second");
                DestroyImmediate(gameObject);
            }
        }

        private void OnEnable()
        {
            Application.logMessageReceived += CaptureLog;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= CaptureLog;
        }

        protected void Clear()
        {
            logs.Clear();
        }

        private System.Collections.Generic.List<Log> logs = new System.Collections.Generic.List<Log>();
        private void CaptureLog(string condition, string stacktrace, LogType type)
        {
            var log = new Log
            {
                logType = type,
                condition = condition,
                stacktrace = stacktrace
            };
            // The first entry is always added, so Last() below never meets an empty list.
            if (logs.Count == 0)
            {
                logs.Add(log);
                return;
            }

            // Once past maxAllowedLog, the oldest entry is removed and the new one is dropped, so
            // the list shrinks back by one per call.
            if (logs.Count > maxAllowedLog)
            {
                logs.RemoveAt(0);
                return;
            }

            var lastLog = logs.Last();
            // Consecutive messages with the same text are folded into one entry with a count, even
            // when their stack traces differ.
            if (lastLog != null && logs.Last().condition == log.condition)
            {
                lastLog.count++;
                return;
            }
            logs.Add(log);
        }

        protected string GetLogStack()
        {
            var logString = "\r\n\r\n";
            foreach (var log in logs)
            {
                if (log.count > 1)
                    logString += string.Format("\r\n[{0}]{1} #count: {3}\r\n{2}",
                        log.logType, log.condition, log.stacktrace, log.count);
                else
                    logString += string.Format("\r\n[{0}]{1}\r\n{2}",
                        log.logType, log.condition, log.stacktrace);
            }
            return logString;
        }

        private static string StoreFilePath
        {
            get { return Application.persistentDataPath + "/log_stash.txt"; }
        }
        /// <summary>
        /// Trims the stored file to its last 200000 characters, creating it with a marker text if
        /// it does not exist.
        /// </summary>
        public static void CheckLogVolume()
        {
            try
            {
                if (!File.Exists(StoreFilePath))
                {
                    File.WriteAllText(StoreFilePath, "INIT");
                }

                var log = File.ReadAllText(StoreFilePath);
                if (log.Length > 200000)
                {
                    log = log.Substring(log.Length - 200000);
                }
                File.WriteAllText(StoreFilePath, log);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public static void StoreLog()
        {
            try
            {
                // The memory log is cleared only after the append succeeds, so a failed write
                // keeps the entries for the next try.
                File.AppendAllText(StoreFilePath, inst.GetLogStack());
                inst.Clear();
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.LogWarning("[InGameLog] StoreLog" + e.Message);
                Debug.LogWarning("[InGameLog] StoreLog" + e.StackTrace);
            }
            catch (IOException e)
            {
                Debug.LogWarning("[InGameLog] SendLog" + e.Message);
                Debug.LogWarning("[InGameLog] SendLog" + e.StackTrace);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public static void SendLog(string attachMessage, string playerEmail)
        {
            var charInfo = CharacterData.Instance.ToString();
            // The memory log is the fallback attachment if storing it or reading the file back
            // fails.
            var logString = inst.GetLogStack();
            try
            {
                StoreLog();
                // On success the attachment is the whole stored file, including logs from earlier
                // sessions.
                logString = File.ReadAllText(StoreFilePath);
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.LogWarning("[InGameLog] SendLog" + e.Message);
                Debug.LogWarning("[InGameLog] SendLog" + e.StackTrace);
            }
            catch (IOException e)
            {
                Debug.LogWarning("[InGameLog] SendLog" + e.Message);
                Debug.LogWarning("[InGameLog] SendLog" + e.StackTrace);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            var fullMessage = attachMessage;
            fullMessage += "\n ---------";
            fullMessage += "\n attachEmail: " + playerEmail;
            fullMessage += "\n deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier;
            fullMessage += "\n version_str: " + Bundle.version;
            fullMessage += "\n Android version: " + Bundle.buildNuimberAndroid;
            fullMessage += "\n iOs version: " + Bundle.buildNuimberiOs;
            fullMessage += "\n platform: " + Application.platform;
            fullMessage += "\n device_model: " + SystemInfo.deviceModel;
            // Only the part of the OS string before the first slash is kept.
            fullMessage += "\n device_os: " + SystemInfo.operatingSystem.Split('/')[0];
            fullMessage += "\n ---------";
            fullMessage += "\n\n" + charInfo;
            var subject = string.Format("Flat Army bug report from {0} #{1}",
                CharacterData.Instance.Nickname, Options.Credentials.Uid);
            SendEmail(fullMessage, playerEmail, logString, subject);
        }

        protected static void SendEmail(string message, string playerEmail, string log, string subject)
        {
            var mail = new MailMessage();
            var data = Encoding.UTF8.GetBytes(log);
            var attachment = new Attachment(new MemoryStream(data), "output.txt");
            mail.From = new MailAddress("bot@mail.example");
            mail.To.Add("support@mail.example");
            // Setting the reply address to the player's email lets support answer them directly.
            if (!string.IsNullOrEmpty(playerEmail))
                mail.ReplyTo = new MailAddress(playerEmail);
            mail.Attachments.Add(attachment);

            mail.Subject = subject;
            mail.Body = message;

            // The mail server comes from FLATARMY_SMTP (e.g. smtp://127.0.0.1:2525), else the local one;
            // the account it may ask for is the setting's user info (smtp://user:password@host:port).
            var server = new Uri(Environment.GetEnvironmentVariable("FLATARMY_SMTP") ?? "smtp://127.0.0.1:25");
            var client = new SmtpClient(server.Host, server.Port);
            var account = server.UserInfo.Split(new[] { ':' }, 2);
            client.Credentials = new System.Net.NetworkCredential(Uri.UnescapeDataString(account[0]),
                account.Length > 1 ? Uri.UnescapeDataString(account[1]) : string.Empty);
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.EnableSsl = !server.IsLoopback;
            client.UseDefaultCredentials = false;
            // The send runs asynchronously, so this method returns before delivery and any send
            // error is not seen here; the client and the message (with its attachment) are released
            // once it ends.
            client.SendCompleted += (sender, e) => { mail.Dispose(); client.Dispose(); };
            client.SendAsync(mail, string.Empty);
        }

    }
}
