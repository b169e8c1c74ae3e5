// Replacement for the web services the app calls (googleapis, smihub, instagram, twimg, twitch,
// dailymotion, facebook, zen.yandex, tiktok, Firebase storage and functions), which can't be had
// here. It listens on 127.0.0.1 as an HTTP proxy: plain requests are answered at once, CONNECT is
// answered by speaking TLS with a certificate for the host asked, issued by a CA it creates and
// writes to a PEM file. Every answer is made from the data file, in the form the app parses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FollowerMonitor.WebServer
{
    public class Channel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Handle { get; set; }
        public string Description { get; set; }
        public string Picture { get; set; }
        public int Followers { get; set; }
        public List<string> Sources { get; set; } = new List<string>();
    }

    public class WebData
    {
        public List<Channel> YouTube { get; set; } = new List<Channel>();
        public List<Channel> Instagram { get; set; } = new List<Channel>();
        public List<Channel> Twitter { get; set; } = new List<Channel>();
        public List<Channel> Twitch { get; set; } = new List<Channel>();
        public List<Channel> Dailymotion { get; set; } = new List<Channel>();
        public List<Channel> Facebook { get; set; } = new List<Channel>();
        public List<Channel> YandexZen { get; set; } = new List<Channel>();
        public List<Channel> TikTok { get; set; } = new List<Channel>();
        public List<string> Themes { get; set; } = new List<string>();
        public string PurchaseList { get; set; }
    }

    public class WebReplacement
    {
        // A 1x1 transparent PNG: every theme digit and preview image is a blank one.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private readonly int port;
        private readonly string caPemFile;
        private readonly RSA leafKey = RSA.Create(2048);
        private readonly X509Certificate2 authority;
        private readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();

        public WebReplacement(int port, string caPemFile, string dataFile)
        {
            this.port = port;
            this.caPemFile = caPemFile;
            Data = JsonConvert.DeserializeObject<WebData>(File.ReadAllText(dataFile));

            var request = new CertificateRequest("CN=FollowerMonitor web replacement CA", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        public WebData Data { get; }

        /// <summary>How many requests it has answered.</summary>
        public int Answered => answered;

        private int answered;

        /// <summary>While set, every connection is closed unanswered, as when the network is lost.</summary>
        public bool Unreachable { get; set; }

        /// <summary>Each feedback received, as "appname|email|feedback".</summary>
        public List<string> Feedback { get; } = new List<string>();

        /// <summary>Each error report received.</summary>
        public List<JObject> ErrorReports { get; } = new List<JObject>();

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            File.WriteAllText(caPemFile, authority.ExportCertificatePem());
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var head = ReadHead(stream);
                    string host = null;
                    if (head != null && head.StartsWith("CONNECT "))
                    {
                        host = head.Split(' ')[1].Split(':')[0];
                        var established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(certificates.GetOrAdd(host, IssueCertificate));
                        stream = tls;
                        head = ReadHead(stream);
                    }
                    while (head != null && !Unreachable)
                    {
                        Answer(stream, host, head);
                        head = ReadHead(stream);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is AuthenticationException)
                {
                }
            }
        }

        private X509Certificate2 IssueCertificate(string host)
        {
            var request = new CertificateRequest($"CN={host}", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var serial = new byte[8];
            RandomNumberGenerator.Fill(serial);
            using (var certificate = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial))
                return X509CertificateLoader.LoadPkcs12(certificate.CopyWithPrivateKey(leafKey).Export(X509ContentType.Pkcs12), null);
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                    return null;
                head.Append((char)b);
            }
            return head.ToString();
        }

        private void Answer(Stream stream, string host, string head)
        {
            var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var target = lines[0].Split(' ')[1];
            var uri = host == null ? new Uri(target) : new Uri($"https://{host}{target}");
            var length = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2))
                .Where(h => h[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Select(h => int.Parse(h[1].Trim())).FirstOrDefault();
            var body = new byte[length];
            for (var read = 0; read < length;)
                read += stream.Read(body, read, length - read);

            var (status, contentType, content) = Route(uri, Encoding.UTF8.GetString(body));
            var response = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: {contentType}\r\nContent-Length: {content.Length}\r\n\r\n");
            stream.Write(response, 0, response.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
            Interlocked.Increment(ref answered);
        }

        private static (int, string, byte[]) Json(object value) =>
            (200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));

        private static (int, string, byte[]) Html(string html) => (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));

        private static (int, string, byte[]) NotFound() => (404, "text/html; charset=utf-8", Encoding.UTF8.GetBytes("<html><body>Not Found</body></html>"));

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static bool Holds(string text, string query) => (text ?? "").IndexOf(query ?? "", StringComparison.OrdinalIgnoreCase) >= 0;

        private static string Encode(string text) => WebUtility.HtmlEncode(text);

        private (int, string, byte[]) Route(Uri uri, string body)
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            var path = uri.AbsolutePath;
            Channel Find(List<Channel> channels, string id) => channels.FirstOrDefault(c => c.Id == id);
            bool In(Channel channel, string source) => channel != null && channel.Sources.Contains(source);

            switch (uri.Host)
            {
                case "www.googleapis.com" when path == "/youtube/v3/channels":
                    // The real channels endpoint takes a comma-separated list of ids, but here a
                    // channel matches only when its id equals the whole parameter, and
                    // hiddenSubscriberCount is always false.
                    return Json(new { kind = "youtube#channelListResponse", items = Data.YouTube.Where(c => c.Id == query["id"])
                        .Select(c => new { kind = "youtube#channel", id = c.Id, statistics = new { subscriberCount = c.Followers.ToString(), hiddenSubscriberCount = false } }) });
                case "www.googleapis.com" when path == "/youtube/v3/search":
                    // Real search results also carry an id object and honour parameters such as
                    // type and maxResults; here each hit has only a snippet, chosen by a
                    // case-insensitive substring of the channel name.
                    return Json(new { items = Data.YouTube.Where(c => Holds(c.Name, query["q"]))
                        .Select(c => new { snippet = new { channelId = c.Id, channelTitle = c.Name, title = c.Name, description = c.Description, thumbnails = new { @default = new { url = c.Picture } } } }) });

                case "smihub.com" when path.StartsWith("/v/"):
                    var smihub = Data.Instagram.FirstOrDefault(c => c.Name == path.Substring(3) && In(c, "smihub"));
                    return smihub == null ? NotFound() : Html($"<html><body><ul><li>{smihub.Followers:N0} Followers</li><li>Following</li></ul></body></html>");
                case "www.instagram.com" when path == "/graphql/query/" || path == "/graphql/query":
                    var graphql = Find(Data.Instagram, (string)JObject.Parse(query["variables"] ?? "{}")["id"]);
                    return In(graphql, "graphql") ? Json(new { data = new { user = new { edge_followed_by = new { count = graphql.Followers } } } }) : Html("<html><body>Login</body></html>");
                case "www.instagram.com" when path == "/web/search/topsearch/" || path == "/web/search/topsearch":
                    return Json(new { users = Data.Instagram.Where(c => Holds(c.Name, query["query"]) || Holds(c.Description, query["query"]))
                        .Select((c, i) => new { position = i, user = new { pk = c.Id, username = c.Name, full_name = c.Description, profile_pic_url = c.Picture } }) });
                case "www.instagram.com":
                    var profile = Data.Instagram.FirstOrDefault(c => c.Name == path.Trim('/') && In(c, "profile"));
                    return profile == null ? NotFound() : Json(new { graphql = new { user = new { edge_followed_by = new { count = profile.Followers } } } });

                case "cdn.syndication.twimg.com" when path == "/widgets/followbutton/info.json":
                    // The real endpoint accepts comma-separated screen names or ids; here each
                    // parameter is compared whole, so a list matches nothing.
                    return Json(Data.Twitter.Where(c => Same(c.Handle, query["screen_names"]?.TrimStart('@')) || c.Id == query["user_ids"])
                        .Select(c => new { id = c.Id, name = c.Name, screen_name = c.Handle, followers_count = c.Followers }));

                case "api.twitch.tv" when path == "/kraken/users":
                    // _total is fixed at 1 even when no user matches, whereas Twitch's Kraken API
                    // reports the number of users found.
                    return Json(new { _total = 1, users = Data.Twitch.Where(c => Same(c.Name, query["login"]))
                        .Select(c => new { _id = c.Id, display_name = c.Name, name = c.Name.ToLowerInvariant(), bio = c.Description, logo = c.Picture }) });
                case "api.twitch.tv" when path.StartsWith("/kraken/channels/") && path.EndsWith("/follows"):
                    var twitch = Find(Data.Twitch, path.Split('/')[3]);
                    // Twitch returns a page of follow records with the total; here follows is
                    // always empty and only _total carries the count.
                    return twitch == null ? NotFound() : Json(new { _total = twitch.Followers, follows = new object[0] });

                case "api.dailymotion.com" when path == "/users":
                    return Json(new { page = 1, list = Data.Dailymotion.Where(c => Same(c.Name, query["usernames"])).Select(Dailymotion) });
                case "api.dailymotion.com" when path.StartsWith("/user/"):
                    var dailymotion = Find(Data.Dailymotion, path.Substring(6));
                    return dailymotion == null ? NotFound() : Json(Dailymotion(dailymotion));

                case "www.facebook.com" when path == "/plugins/fan.php":
                    var page = Find(Data.Facebook, query["id"]);
                    return Html(page == null ? "<html><body><div>This page is not available</div></body></html>"
                        : $"<html><body><img class=\"_1drn _-s img\" src=\"{Encode(page.Picture)}\" /><a class=\"_1drp _5lv6\" href=\"#\">{Encode(page.Name)}</a>"
                          + $"<div class=\"_1drq\">{page.Followers:N0} likes</div></body></html>");

                case "zen.yandex.ru":
                    var author = Find(Data.YandexZen, path.Trim('/'));
                    var spaced = new System.Globalization.NumberFormatInfo { NumberGroupSeparator = " " };
                    return author == null ? NotFound()
                        : Html($"<html><head><title>{Encode(author.Name)} | Zen</title><meta itemprop=\"image\" content=\"{Encode(author.Picture)}\" />"
                          + $"<meta name=\"description\" content=\"{Encode(author.Description)}\" /></head>"
                          + $"<body><div class=\"desktop-channel-2-counter__value\">{author.Followers.ToString("#,0", spaced)}</div></body></html>");

                case "www.tiktok.com" when path.StartsWith("/@"):
                    var user = Find(Data.TikTok, path.Substring(2));
                    var next = user == null ? null : JsonConvert.SerializeObject(new
                    {
                        props = new { pageProps = new { userInfo = new { user = new { avatarThumb = user.Picture, nickname = user.Name, signature = user.Description }, stats = new { followerCount = user.Followers } } } }
                    }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
                    return user == null ? NotFound() : Html($"<html><body><script id=\"__NEXT_DATA__\" type=\"application/json\">{next}</script></body></html>");

                case "firebasestorage.googleapis.com" when path.StartsWith("/v0/b/sample-app.example/o/"):
                    // Firebase Storage gives object metadata as JSON unless alt=media is asked;
                    // this route ignores the query and always answers with the object's content.
                    return Storage(Uri.UnescapeDataString(uri.AbsolutePath.Substring("/v0/b/sample-app.example/o/".Length)));

                case "functions.sample-app.example" when path == "/sendFeedback":
                    lock (Feedback)
                        Feedback.Add($"{query["appname"]}|{query["email"]}|{query["feedback"]}");
                    Console.WriteLine($"[feedback] {query["appname"]} {query["email"]}: {query["feedback"]}");
                    return (200, "text/plain", Encoding.UTF8.GetBytes("OK"));
                case "functions.sample-app.example" when path == "/sendError":
                    lock (ErrorReports)
                        ErrorReports.Add(JObject.Parse(body));
                    Console.WriteLine($"[error report] {body}");
                    return (200, "text/plain", Encoding.UTF8.GetBytes("OK"));
            }
            // Any host or path not listed, including a listed host with an unknown path, gets a
            // 404 HTML page.
            return NotFound();
        }

        private static object Dailymotion(Channel c) =>
            new { id = c.Id, screenname = c.Name, description = c.Description, avatar_120_url = c.Picture, followers_total = c.Followers };

        private (int, string, byte[]) Storage(string name)
        {
            if (name == "purchase/purchase_list_PRD.txt")
                return (200, "text/plain", Encoding.UTF8.GetBytes(Data.PurchaseList));

            var parts = name.Split('/');
            var products = Data.PurchaseList.Split(';').Select(p => p.Split(',')[0]);
            var digit = parts.Length == 3 && parts[0] == "number" && Data.Themes.Contains(parts[1])
                && Enumerable.Range(0, 10).Any(d => parts[2] == $"{parts[1]}{d}.png");
            var preview = parts.Length == 2 && parts[0] == "preview" && products.Any(p => parts[1] == $"{p}.png");
            return digit || preview ? (200, "image/png", BlankPng) : NotFound();
        }
    }
}
