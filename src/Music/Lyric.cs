using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiviVio.Music
{
    /// <summary>
    /// Parses LRC text. A line may carry several time tags ([01:02.50][02:10.00]text) and gives
    /// one entry for each; tags that are not times ([ti:...], [offset:...]) are skipped. The
    /// entries are sorted by time, and LyricTextLine and LyricTimeLine hold them in that order.
    /// </summary>
    public class Lyric
    {
        private static readonly Regex TimeTag = new Regex(@"^\[(\d+):(\d{1,2})(?:[.:](\d{1,3}))?\]");

        public Lyric(string lrcText)
        {
            var lines = new List<KeyValuePair<double, string>>();
            foreach (var raw in lrcText.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                var rest = raw.Trim();
                var times = new List<double>();
                Match m;
                while ((m = TimeTag.Match(rest)).Success)
                {
                    var fraction = m.Groups[3].Value;
                    times.Add(int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value) +
                              (fraction.Length == 0 ? 0 : int.Parse(fraction) / Math.Pow(10, fraction.Length)));
                    rest = rest.Substring(m.Length).TrimStart();
                }
                lines.AddRange(times.Select(t => new KeyValuePair<double, string>(t, rest)));
            }
            var sorted = lines.OrderBy(l => l.Key).ToList();
            LyricTimeLine = sorted.Select(l => l.Key).ToArray();
            LyricTextLine = sorted.Select(l => l.Value).ToArray();
        }

        public string[] LyricTextLine { get; private set; }

        /// <summary>Start of each line in seconds, ascending.</summary>
        public double[] LyricTimeLine { get; private set; }
    }
}
