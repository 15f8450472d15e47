using System.Drawing;

namespace MiviVio.Properties
{
    /// <summary>The images embedded from src/Resources (blank placeholders).</summary>
    internal static class Resources
    {
        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MiviVio.Resources." + name + ".png"));
        }

        internal static Bitmap play { get { return Load("play"); } }
        internal static Bitmap playhover { get { return Load("playhover"); } }
        internal static Bitmap zan { get { return Load("zan"); } }
        internal static Bitmap zanhover { get { return Load("zanhover"); } }
        internal static Bitmap sound { get { return Load("sound"); } }
        internal static Bitmap soundhover { get { return Load("soundhover"); } }
        internal static Bitmap sound_2 { get { return Load("sound_2"); } }
        internal static Bitmap sound_2hover { get { return Load("sound_2hover"); } }
        internal static Bitmap suiji { get { return Load("suiji"); } }
        internal static Bitmap suijihover { get { return Load("suijihover"); } }
        internal static Bitmap xunhuan { get { return Load("xunhuan"); } }
        internal static Bitmap xunhuanhover { get { return Load("xunhuanhover"); } }
        internal static Bitmap shunxu { get { return Load("shunxu"); } }
        internal static Bitmap shunxunhover { get { return Load("shunxunhover"); } }
        internal static Bitmap netsong_recommend { get { return Load("netsong_recommend"); } }
        internal static Bitmap netsong_radio { get { return Load("netsong_radio"); } }
        internal static Bitmap netsong_rating { get { return Load("netsong_rating"); } }
        internal static Bitmap netsong_mv { get { return Load("netsong_mv"); } }
        internal static Bitmap netsong_bestof { get { return Load("netsong_bestof"); } }
        internal static Bitmap netsong_artist { get { return Load("netsong_artist"); } }
        internal static Bitmap net_down { get { return Load("net_down"); } }
        internal static Bitmap net_setting { get { return Load("net_setting"); } }
    }
}
