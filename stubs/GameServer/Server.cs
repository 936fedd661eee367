// Stand-in for the game's web server: a loopback HTTP server that answers WebClient's and SGPromo's requests from its data files and from the accounts it keeps in a folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace FlatArmy.GameServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string storeDir, dataDir;

        public string Prefix { get; private set; }

        /// <summary>prefix: "http://127.0.0.1:port/"; storeDir: where accounts are kept; dataDir: settings, stuff and locales.</summary>
        public static Server Start(string prefix, string storeDir, string dataDir = null)
        {
            return new Server(prefix, storeDir, dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data"));
        }

        Server(string prefix, string storeDir, string dataDir)
        {
            Prefix = prefix;
            this.storeDir = storeDir;
            this.dataDir = dataDir;
            Directory.CreateDirectory(Path.Combine(storeDir, "promo"));
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                // A client that went away before its answer was written.
                try { Handle(ctx); }
                catch (Exception) { }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            // The promo banners' images (GET promo/<file>).
            string image = Path.Combine(dataDir, "promo", Path.GetFileName(ctx.Request.Url.AbsolutePath));
            if (ctx.Request.Url.AbsolutePath.StartsWith("/promo/") && File.Exists(image))
            {
                ctx.Response.ContentType = "image/png";
                ctx.Response.Close(File.ReadAllBytes(image), false);
                return;
            }
            int code = 200;
            string body;
            try
            {
                string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                body = path.StartsWith("api/") ? Promo(path.Substring(4), XElement.Parse(text)) : Answer(path, HttpUtility.ParseQueryString(text));
            }
            catch (Exception e)
            {
                code = 500;
                body = e.Message;
            }
            if (body == null)
            {
                code = 404;
                body = "unknown request";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string Result(int status, params object[] content)
        {
            return new XElement("result", new XAttribute("status", status), new XAttribute("time", DateTime.UtcNow.Ticks), content).ToString(SaveOptions.DisableFormatting);
        }

        string Answer(string method, NameValueCollection f)
        {
            XElement account = Auth(f);
            switch (method)
            {
                case "settings":
                case "stuff":
                case "locales":
                    return Result(0, XElement.Load(Path.Combine(dataDir, method + ".xml")).Elements());
                case "register":
                    return Register((f["nickname"] ?? string.Empty).Trim(), f);
                case "ladder":
                    return Ladder(Load(f["uid"]));
            }
            if (method == "load_device")
            {
                account = All().Where(o => (string)o.Element("device_id") == f["device_id"] && (string)o.Element("data") != string.Empty)
                    .OrderByDescending(o => (long)o.Element("saved")).FirstOrDefault();
                method = "load_saved";
            }
            if (account == null)
                return Result(1);
            switch (method)
            {
                case "load_saved":
                    if ((string)account.Element("data") == string.Empty)
                        return Result(3);
                    return Result(0, account.Elements().Where(o => SaveFields.Contains(o.Name.LocalName)));
                case "legacy":
                    var legacy = account.Element("legacy");
                    return legacy == null ? Result(3) : Result(0, legacy.Elements());
                case "save":
                    Set(account, "data", f["data"], "device_id", f["device_id"], "device_name", f["device_name"], "level", f["level"], "elo", f["elo"], "saved", DateTime.UtcNow.Ticks);
                    break;
                case "attach_facebook":
                    Set(account, "facebook_id", f["facebook_id"], "email", f["email"]);
                    break;
                case "attach_push":
                    Set(account, "push_id", f["push_id"], "push_token", f["push_token"]);
                    break;
                case "friends":
                    var ids = (f["facebook_ids"] ?? string.Empty).Split(',');
                    return Result(0, All().Where(o => ids.Contains((string)o.Element("facebook_id"))).Select(o => Player("friend", o, 0)));
                case "report_combat":
                    Set(account, "level", f["level"], "elo", f["elo"], "games", (int)account.Element("games") + 1,
                        "kills", (int)account.Element("kills") + int.Parse(f["kills"]), "last_rewards", f["rewards"]);
                    break;
                case "abuse":
                    var target = All().FirstOrDefault(o => (string)o.Element("nickname") == f["nickname"]);
                    string report = (string)account.Element("uid") + "@" + f["room"];
                    if (target == null || (string)target.Element("uid") == (string)account.Element("uid"))
                        return Result(3);
                    if (!target.Elements("report").Any(o => o.Value == report))
                    {
                        target.Add(new XElement("report", report));
                        Set(target, "warnings_score", (int)target.Element("warnings_score") + 1);
                    }
                    break;
                default:
                    return null;
            }
            return Result(0);
        }

        static readonly string[] SaveFields = { "data", "device_id", "device_name", "nickname", "uid", "pwd", "warnings_score" };

        string Register(string nick, NameValueCollection f)
        {
            if (nick.Length < 4 || nick.Length > 16)
                return Result(4);
            if (!nick.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '\'') || nick.Contains("  ") || nick.Count(c => c == '\'') > 1)
                return Result(6);
            var all = All().ToList();
            if (all.Any(o => string.Equals((string)o.Element("nickname"), nick, StringComparison.OrdinalIgnoreCase)))
                return Result(2);
            string uid = (all.Select(o => (long)o.Element("uid")).DefaultIfEmpty(100000).Max() + 1).ToString();
            string pwd = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLower();
            var account = new XElement("account");
            Set(account, "uid", uid, "pwd", pwd, "nickname", nick, "created", DateTime.UtcNow.ToString("o"), "data", string.Empty,
                "device_id", f["device_id"], "device_name", f["device_name"], "warnings_score", 0, "level", 0, "elo", 0, "games", 0, "kills", 0, "saved", 0);
            return Result(0, new XElement("id", uid), new XElement("password", pwd));
        }

        /// <summary>Top ten by elo of every player, and of the caller's league (1500 elo a league).</summary>
        string Ladder(XElement account)
        {
            var players = All().Where(o => (string)o.Element("data") != string.Empty).OrderByDescending(o => Elo(o)).ToList();
            int league = account == null ? 1 : League(Elo(account));
            return Result(0,
                new XElement("global", players.Take(10).Select((o, i) => Player("player", o, i + 1))),
                new XElement("league", players.Where(o => League(Elo(o)) == league).Take(10).Select((o, i) => Player("player", o, i + 1))));
        }

        static int League(float elo)
        {
            return (int)elo / 1500 + 1;
        }

        static float Elo(XElement account)
        {
            return float.Parse((string)account.Element("elo"), CultureInfo.InvariantCulture);
        }

        static XElement Player(string name, XElement a, int place)
        {
            return new XElement(name, new XAttribute("place", place), new XAttribute("id", (string)a.Element("uid")), new XAttribute("nickname", (string)a.Element("nickname")),
                new XAttribute("level", (string)a.Element("level")), new XAttribute("elo", (string)a.Element("elo")), new XAttribute("facebook_id", (string)a.Element("facebook_id") ?? string.Empty));
        }

        /// <summary>SGPromo's requests: the offers of the data file that this user has not taken yet; no rewards.</summary>
        string Promo(string method, XElement request)
        {
            string uuid = new string(((string)request.Element("uuid") ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            string path = Path.Combine(storeDir, "promo", uuid + ".xml");
            var user = File.Exists(path) ? XElement.Load(path) : new XElement("user");
            if (method == "offer")
            {
                user.Add(new XElement("campaign", new XAttribute("id", (string)request.Element("campaign")), new XAttribute("result", (string)request.Element("result"))));
                user.Save(path);
                return new XElement("response").ToString();
            }
            if (method != "start" && method != "check")
                return null;
            var taken = user.Elements("campaign").Where(o => (string)o.Attribute("result") == "1").Select(o => (string)o.Attribute("id")).ToList();
            var offers = XElement.Load(Path.Combine(dataDir, "promo.xml")).Elements("offer").Where(o => !taken.Contains((string)o.Attribute("id"))).ToList();
            // Image paths of the data file are served by this server: the client gets them as full URLs.
            foreach (var a in offers.Attributes().Where(o => o.Name.LocalName.EndsWith("_image") && !o.Value.Contains("://")))
                a.Value = Prefix + a.Value;
            return new XElement("response", new XElement("offers", offers), new XElement("rewards"), new XElement("my_reward", new XAttribute("amount", 0), new XAttribute("icon", string.Empty))).ToString();
        }

        XElement Load(string uid)
        {
            string path = uid != null && uid.Length > 0 && uid.All(char.IsDigit) ? Path.Combine(storeDir, uid + ".xml") : null;
            return path != null && File.Exists(path) ? XElement.Load(path) : null;
        }

        XElement Auth(NameValueCollection f)
        {
            XElement account = Load(f["uid"]);
            return account != null && (string)account.Element("pwd") == f["pwd"] ? account : null;
        }

        IEnumerable<XElement> All()
        {
            return Directory.GetFiles(storeDir, "*.xml").Select(XElement.Load);
        }

        /// <summary>Sets name/value pairs as child elements and writes the account file.</summary>
        void Set(XElement account, params object[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2)
                account.SetElementValue((string)pairs[i], Convert.ToString(pairs[i + 1] ?? string.Empty, CultureInfo.InvariantCulture));
            // Written aside, then moved in place: a reader never sees half a file.
            string path = Path.Combine(storeDir, (string)account.Element("uid") + ".xml");
            File.WriteAllText(path + ".new", account.ToString());
            File.Move(path + ".new", path, true);
        }
    }
}
