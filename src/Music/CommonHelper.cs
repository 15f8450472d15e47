/*
 * Static helpers for HTTP fetches, text and time formatting, and registry lookups. Both fetch
 * methods build an HttpWebRequest with a browser-like User-Agent, print any exception to the
 * console, and turn it or a non-200 status into null. GetHtmlContent reads the body in the given
 * encoding and uses the shared proxy fields, while GetHtmlUrl returns only the final response
 * address. The remaining methods depend neither on each other nor on that state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MiviVio.Music
{
    public static class CommonHelper
    {
        public static string ProxyIp;
        public static string ProxyPort;
        public static string ProxyName;
        public static string ProxyPwd;
        public static bool UseProxy;

        /// <summary>
        /// WinINet import that stores a cookie for a URL in the system cookie store; SetLastError
        /// lets a false result be followed by Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);


        //获取HTML或URL响应
        public static string GetHtmlContent(string url, Encoding charset, string method = "GET")
        {
            try
            {
                // A null, empty or malformed url throws here and the catch turns it into null.
                Uri uri = new Uri(url);

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                if (UseProxy)
                {
                    var proxy = new WebProxy("http://" + ProxyIp + ":" + ProxyPort);

                    //传递代理凭证
                    proxy.Credentials = new NetworkCredential(ProxyName, ProxyPwd);
                    httpWebRequest.Proxy = proxy;
                }

                httpWebRequest.Method = method;
                // A server that does not answer within 5000 ms also ends as null.
                httpWebRequest.Timeout = 5000;
                httpWebRequest.Accept = "text/html,application/xhtml+xml,application/xml;*/*";
                httpWebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";

                // A non-200 status gives null. GetResponse already throws for 4xx and 5xx, and
                // those also end as null. The response, and with it its stream, is closed here.
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), charset))
                    return response.StatusCode != HttpStatusCode.OK
                        ? null
                        : reader.ReadToEnd();
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                return null;
            }
        }

        //获取HTML或URL响应
        public static string GetHtmlUrl(string url, string referer = "", string agent = "")
        {
            try
            {
                Uri uri = new Uri(url);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                if (!string.IsNullOrEmpty(referer))
                {
                    // The Referer header is sent only when one is given.
                    httpWebRequest.Referer = referer;
                }
                httpWebRequest.Method = "GET";
                httpWebRequest.Timeout = 2000;
                httpWebRequest.Accept = "text/html,application/xhtml+xml,application/xml;*/*";
                // An empty agent falls back to the same default User-Agent as GetHtmlContent; the
                // timeout here is 2000 ms.
                httpWebRequest.UserAgent = string.IsNullOrEmpty(agent) ? "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)" : agent;
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                // HttpWebRequest follows redirects by default, so ResponseUri is the address after
                // any redirect; the body is never read.
                using (var response = (HttpWebResponse)httpWebRequest.GetResponse())
                    return response.StatusCode != HttpStatusCode.OK ? null : response.ResponseUri.ToString();
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
                return null;
            }
        }

        //秒数转时间:04:43
        public static string NumToTime(string originalTime)
        {
            // Null or empty input gives "00:00"; non-numeric text makes Convert.ToInt32 throw,
            // which is not caught here.
            if (string.IsNullOrEmpty(originalTime))
            {
                return "00:00";
            }
            int timeNum = Convert.ToInt32(originalTime);
            // Example: 283 splits into 4 and 43 and pads to "04:43"; minutes are not wrapped into
            // hours, so 3725 gives "62:05".
            var minute = timeNum / 60;
            var second = timeNum % 60;

            var newTime = minute.ToString(CultureInfo.InvariantCulture).Length == 1 ? "0" + minute : minute.ToString(CultureInfo.InvariantCulture);
            newTime += ":";
            newTime += second.ToString(CultureInfo.InvariantCulture).Length == 1 ? "0" + second : second.ToString(CultureInfo.InvariantCulture);
            return newTime;
        }
        //unicode 转 汉字
        public static string UnicodeToString(string input)
        {
            var mc = Regex.Matches(input, @"\\u([0-9a-fA-F]{4})");
            foreach (Match m in mc)
            {
                var c = (char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber);
                input = input.Replace(m.Value, c.ToString(CultureInfo.InvariantCulture));
            }
            return input;
        }

        //获取系统默认浏览器的路径
        public static string GetDefaultWebBrowserFilePath()
        {
            // Reads the default value of HKCR\http\shell\open\command; without that key the
            // fallback is iexplore.exe.
            const string registryLocation = @"http\shell\open\command\";
            var registryKey = Registry.ClassesRoot.OpenSubKey(registryLocation);
            if (registryKey == null)
                return "iexplore.exe";

            string browserPathAndName = registryKey.GetValue("").ToString();
            registryKey.Close();
            // Takes the text between the leading quote and the next quote: a value of "C:\b.exe"
            // "%1" gives C:\b.exe.
            string browserPath =
                browserPathAndName.Substring(1,
                    browserPathAndName.IndexOf("\"", 1, StringComparison.Ordinal) - 1);
            return browserPath;
        }
        //判断是否安装4.5
        public static bool Is45Install()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // A missing key gives false; otherwise the Release value must be at least 378389.
                // The 32-bit registry view is read.
                return ndpKey != null && !(Convert.ToInt32(ndpKey.GetValue("Release")) < 378389);
            }
        }
    }




}
