/*
 * Queries the search service and turns its JSON into SongResult lists. Both Search overloads fetch
 * with CommonHelper.GetHtmlContent and return null for an empty reply, the literal text null, or
 * JSON that fails to deserialize, the last also logged through MainFrm.AddLog. The keyword
 * overload targets the host named by Address, while the id overload builds a path from subTitle,
 * type and id, as LoadAlbumSongs does for albums.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using DSkin.DirectUI;
using DSkin.Forms;
using Newtonsoft.Json;

namespace MiviVio.Music
{
    public class SearchAction
    {
        /// <summary>
        /// Read from the appSettings key Address on every access; a missing key gives null.
        /// </summary>
        public static string Address
        {
            get { return ConfigurationManager.AppSettings["Address"]; }
        }

        public static List<SongResult> Search(string key, int page, string type)
        {
            // An empty key returns null without any request.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            // Each page asks for 30 results from the configured Address host. The key is
            // URL-encoded for every source, so characters such as & and # stay in the word.
            var url = string.Format("http://{0}/musicspy/search.aspx?source={1}&word={2}&page={3}&num=30", Address, type, Uri.EscapeDataString(key), page);
            // The request url and the raw response are both written to the console.
            Console.WriteLine(url);
            var source = CommonHelper.GetHtmlContent(url, System.Text.Encoding.UTF8, "GET");//utf8
            Console.WriteLine(source);
            if (string.IsNullOrEmpty(source) || source == "null")
            {
                return null;
            }
            List<SongResult> list;
            try
            {
                list = JsonConvert.DeserializeObject<List<SongResult>>(source);
            }
            catch (Exception e)
            {
                MainFrm.AddLog(e.ToString());
                list = null;
            }
            // Each song name is printed; the list is returned as deserialized, empty or not.
            if (list != null)
                foreach (var songResult in list)
                {
                    Console.WriteLine(songResult.SongName);
                }
            return list;
        }

        public static List<SongResult> Search(string id, string type, string subTitle)
        {
            // The segments go into the path unescaped, in the order subTitle/type/id, with
            // format=json as a query value.
            var source = CommonHelper.GetHtmlContent("http://api.musicsource.example/music/" + subTitle + "/" + type + "/" + id + "?format=json&sign=YOUR_SIGN", System.Text.Encoding.UTF8);
            if (string.IsNullOrEmpty(source) || source == "null")
            {
                return null;
            }
            List<SongResult> list;
            try
            {
                list = JsonConvert.DeserializeObject<List<SongResult>>(source);
            }
            catch (Exception e)
            {
                MainFrm.AddLog(e.ToString());
                list = null;
            }
            return list;
        }
    }
}
