// Stand-in for the music server behind the Address setting and for the fixed host of id look-ups
// (reached as a proxy through http_proxy). It serves a small catalogue (data/catalog.json) with its
// own MP3 files, lyrics and covers, and every link it hands out points back at itself.
//   /musicspy/search.aspx?source=&word=&page=&num=  songs of a source (ll: all) matching the word
//   /music/{album|artist|collect|song}/{type}/{id}  songs by id; an echo album id may end in _page
//   /musicspy/version.aspx                          the newest version of the player
//   /files/{name}                                   the catalogue's files
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MusicServer
{
    public static class MusicServer
    {
        private static readonly string[] Links = { "flac", "aac", "sq", "hq", "lq", "copy", "mv" };
        private static readonly string[] LinkFields = { "FlacUrl", "AacUrl", "SqUrl", "HqUrl", "LqUrl", "CopyUrl", "MvUrl" };
        private static readonly string[] Hidden = { "File", "CopyFile", "Lrc", "Pic", "Links", "ArtistId", "CollectId" };

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8931;
            Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Console.WriteLine("music server on 127.0.0.1:" + port);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataDir)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            var self = "http://127.0.0.1:" + port;
            listener.BeginGetContext(Answer, Tuple.Create(listener, dataDir, self));
            return listener;
        }

        private static void Answer(IAsyncResult ar)
        {
            var state = (Tuple<HttpListener, string, string>)ar.AsyncState;
            HttpListenerContext context;
            try
            {
                context = state.Item1.EndGetContext(ar);
                state.Item1.BeginGetContext(Answer, state);
            }
            catch (Exception)
            {
                return;
            }
            var response = context.Response;
            try
            {
                var body = Route(context.Request, state.Item2, state.Item3);
                if (body == null) response.StatusCode = 404;
                else response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                Console.WriteLine(ex);
            }
            response.Close();
        }

        private static byte[] Route(HttpListenerRequest request, string dataDir, string self)
        {
            var path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var catalog = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "catalog.json")));
            var songs = catalog["songs"].Cast<JObject>();
            if (path.Length == 2 && path[0] == "files")
            {
                var file = Path.Combine(dataDir, Path.GetFileName(path[1]));
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            if (request.Url.AbsolutePath == "/musicspy/version.aspx")
            {
                return Encoding.UTF8.GetBytes((string)catalog["version"]);
            }
            if (request.Url.AbsolutePath == "/musicspy/search.aspx")
            {
                var q = request.QueryString;
                var word = q["word"] ?? "";
                int page = int.Parse(q["page"] ?? "1"), num = int.Parse(q["num"] ?? "30");
                var found = songs.Where(s => (q["source"] == "ll" || (string)s["Type"] == q["source"]) &&
                                             new[] { "SongName", "Artist", "Album" }.Any(f => ((string)s[f] ?? "").IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
                return Json(found.Skip((page - 1) * num).Take(num), self);
            }
            if (path.Length == 4 && path[0] == "music")
            {
                string kind = path[1], type = path[2], id = path[3];
                var field = kind == "album" ? "AlbumId" : kind == "artist" ? "ArtistId" : kind == "collect" ? "CollectId" : "SongId";
                var page = 1;
                if (kind == "album" && id.Contains("_"))
                {
                    page = int.Parse(id.Substring(id.IndexOf('_') + 1));
                    id = id.Substring(0, id.IndexOf('_'));
                }
                return Json(songs.Where(s => (string)s["Type"] == type && (string)s[field] == id).Skip((page - 1) * 30).Take(30), self);
            }
            return null;
        }

        /// <summary>The songs as the player reads them, with links to this server.</summary>
        private static byte[] Json(System.Collections.Generic.IEnumerable<JObject> songs, string self)
        {
            var list = new JArray();
            foreach (var song in songs)
            {
                var result = new JObject(song.Properties().Where(p => !Hidden.Contains(p.Name)));
                var links = song["Links"].Select(l => (string)l).ToList();
                for (int i = 0; i < Links.Length; i++)
                {
                    var file = Links[i] == "copy" ? (string)song["CopyFile"] ?? (string)song["File"] : (string)song["File"];
                    if (links.Contains(Links[i])) result[LinkFields[i]] = self + "/files/" + file + "?q=" + Links[i];
                }
                if (song["Lrc"] != null) result["LrcUrl"] = self + "/files/" + song["Lrc"];
                if (song["Pic"] != null) result["PicUrl"] = self + "/files/" + song["Pic"];
                list.Add(result);
            }
            return Encoding.UTF8.GetBytes(list.ToString(Formatting.None));
        }
    }
}
