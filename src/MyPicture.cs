/*
 * Static properties that cut small icon bitmaps out of embedded resource images with
 * BitmapHelper.CutImage. Every getter runs the cut again on each read, and nothing is cached.
 */
using System.Drawing;
using System.Windows.Forms;
using DSkin.Common;

namespace MiviVio
{
    public static class MyPicture
    {
        public static Bitmap IconMusicNormal
        {
            // The first six icons all use the same 16 by 14 rectangle starting at x 34, y 0, so
            // those resources must share a layout.
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_recommend, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconFmNormal
        {
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_radio, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconJxNormal
        {
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_rating, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconPlayNormal
        {
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_mv, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconDownManagerNormal
        {
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_bestof, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconSkinSettingNormal
        {
            get { return BitmapHelper.CutImage(Properties.Resources.netsong_artist, new Rectangle(34, 0, 16, 14)); }
        }

        public static Bitmap IconDownSettingNormal
        {
            // This icon uses its own rectangle: it starts at offset 4,4 and is 16 by 15.
            get { return BitmapHelper.CutImage(Properties.Resources.net_down, new Rectangle(4, 4, 16, 15)); }
        }

        public static Bitmap IconSettingNormal
        {
            // This icon is an 18 by 18 square starting at offset 3,3, larger than the others.
            get { return BitmapHelper.CutImage(Properties.Resources.net_setting, new Rectangle(3, 3, 18, 18)); }
        }
    }
}
