// Stand-in for the support mail server that InGameLog's reports go to: a loopback SMTP receiver that keeps each mail as a file (nothing is relayed).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FlatArmy.GameServer
{
    public sealed class MailSink : IDisposable
    {
        readonly TcpListener listener;
        readonly string folder;

        /// <summary>"smtp://127.0.0.1:port" to give the game as FLATARMY_SMTP.</summary>
        public string Url { get; private set; }

        /// <summary>port 0: a free one. Mails go to folder/mail-N.eml.</summary>
        public static MailSink Start(int port, string folder)
        {
            return new MailSink(port, folder);
        }

        MailSink(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Url = "smtp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        void Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => { try { Session(client); } catch (Exception) { } finally { client.Close(); } }) { IsBackground = true }.Start();
            }
        }

        void Session(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 127.0.0.1 mail sink");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                // Command order is not checked: DATA is accepted even with no MAIL or RCPT before
                // it, where an SMTP server answers 503.
                if (command != "DATA")
                {
                    writer.WriteLine(command == "EHLO" || command == "HELO" || command == "MAIL" || command == "RCPT" || command == "RSET" || command == "NOOP" ? "250 OK" : "502 not implemented");
                    continue;
                }
                writer.WriteLine("354 end with <CRLF>.<CRLF>");
                var mail = new StringBuilder();
                while ((line = reader.ReadLine()) != null && line != ".")
                    mail.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                // A mail cut off by a closed connection before the final dot is still kept here;
                // SMTP leaves such a transaction incomplete.
                string path;
                lock (this)
                {
                    path = Path.Combine(folder, "mail-" + (Directory.GetFiles(folder, "mail-*.eml").Length + 1) + ".eml");
                    File.WriteAllText(path, mail.ToString());
                }
                Console.WriteLine("[MailSink] mail kept in " + path);
                writer.WriteLine("250 OK kept");
            }
        }
    }
}
