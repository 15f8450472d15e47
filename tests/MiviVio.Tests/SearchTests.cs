using System.Linq;
using System.Windows.Forms;
using DSkin.Controls;
using Xunit;

namespace MiviVio.Tests
{
    public class SearchTests
    {
        private const string NoResult = "|没有搜索到任何结果！|请更换关键词|||";

        private static void Search(Window w, string text, bool enter = true)
        {
            var box = w.Get<DSkinTextBox>("txtSearch");
            w.Ui(() => box.Text = text);
            if (enter) w.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Return));
            else w.Ui(() => w.Get<DSkinButton>("btnSearch").PerformClick());
        }

        private static void WaitRows(Window w, params string[] rows)
        {
            w.WaitFor(() => w.Rows("mySearchGrid").SequenceEqual(rows) && w.Get<DSkinTextBox>("txtSearch").Enabled);
        }

        [Fact]
        public void KeywordSearchUsesTheSourcePickedFromTheMenuAndKeepsThePick()
        {
            using (var w = new Window())
            {
                w.Click("toolMenuQq");
                Assert.Equal("QQ音乐", w.Get<DSkinLabel>("btnSelect").Text);
                Search(w, "morning");
                WaitRows(w, "1|Zhou Ming|Morning Light|Covers|3|320K");
                Assert.Equal("morning", w.Get<DSkinTextBox>("txtSearch").Text);
            }
            using (var w = new Window(reset: false))
            {
                Assert.Equal("QQ音乐", w.Get<DSkinLabel>("btnSelect").Text);
            }
        }

        [Fact]
        public void SearchButtonOverAllSourcesShowsEachResultsSource()
        {
            using (var w = new Window())
            {
                w.Click("toolMenuLl");
                Search(w, "Morning Light", enter: false);
                WaitRows(w, "1|Lin Yu|Morning Light|First Light|WY|320K--MV", "2|Zhou Ming|Morning Light|Covers|QQ|320K");
            }
        }

        [Fact]
        public void EmptyOrUnmatchedKeywordShowsTheNoResultRow()
        {
            using (var w = new Window())
            {
                Search(w, "Evening");
                WaitRows(w, "1|Lin Yu|Evening Rain|First Light|2|192K");
                Search(w, "   ");
                WaitRows(w, NoResult);
                // The no-result row is neither played, queued nor copied, and the cover opens nothing.
                w.SelectRow("mySearchGrid", 0);
                w.Raise(w.Get<DSkinDataGridView>("mySearchGrid"), "OnCellDoubleClick", new DataGridViewCellEventArgs(1, 0));
                w.Click("downQuickMenuItem");
                w.Click("copyNameMenuItem");
                w.Raise(w.Get<PictureBox>("picSong"), "OnClick", System.EventArgs.Empty);
                Assert.Empty(w.Get<System.Collections.Generic.List<TaskInfo>>("_tasks"));
                Search(w, "Evening");
                WaitRows(w, "1|Lin Yu|Evening Rain|First Light|2|192K");
                Search(w, "nothing like this");
                WaitRows(w, NoResult);
            }
        }

        [Fact]
        public void PastedLinkIsLookedUpOnTheIdHost()
        {
            using (var w = new Window())
            {
                Search(w, "http://music.163.com/#/album?id=501");
                WaitRows(w, "1|Lin Yu|Morning Light|First Light|1|320K--MV", "2|Lin Yu|Evening Rain|First Light|2|192K");
                Search(w, "https://y.qq.com/n/yqq/singer/0025NhlN.html?id=0025NhlN");
                WaitRows(w, "1|Zhou Ming|Morning Light|Covers|3|320K", "2|Zhou Ming|Broken Link|Covers||320K");
            }
        }

        [Fact]
        public void GetSearchParamsReadsEachHostAndKind()
        {
            using (var w = new Window())
            {
                var cases = new[]
                {
                    "http://www.xiami.com/album/11|xm|11|album", "http://www.xiami.com/collect/12|xm|12|collect", "http://www.xiami.com/song/13|xm|13|song",
                    "http://music.163.com/#/artist?id=21|wy|21|artist", "http://music.163.com/#/playlist?id=22|wy|22|collect", "http://music.163.com/#/song?id=23|wy|23|song",
                    "http://music.baidu.com/songlist/31|bd|31|collect", "http://music.baidu.com/artist/32|bd|32|artist",
                    "https://y.qq.com/n/yqq/album/x.html?id=ab_1|qq|ab_1|album", "https://y.qq.com/taoge?id=42|qq|42|collect",
                    "http://www.kuwo.cn/mingxing/abc|kw|abc|artist", "http://www.kuwo.cn/fang/pl_51|kw|51|collect", "http://www.kuwo.cn/yinyue/52|kw|52|song",
                    "http://www.ximalaya.com/zhubo/61|xmly|61|artist", "http://www.ximalaya.com/sound/song/62|xmly|62|song",
                    "http://www.kugou.com/yy/album/single/601.html|kg|601|album", "http://www.kugou.com/yy/singer/home/72.html|kg|72|artist", "http://www.kugou.com/yy/special/single/73.html|kg|73|collect",
                    "http://www.duomi.com/singer?id=81|dm|81|artist",
                    "http://www.app-echo.com/channel/77|echo|77_1|album", "http://www.app-echo.com/channel/77?&page=3|echo|77_3|album", "http://www.app-echo.com/user/92|echo|92|artist", "http://www.app-echo.com/sound/93|echo|93|song",
                    "http://v.yinyuetai.com/video/7001|yyt|7001|song", "http://example.com/a/1|||"
                };
                foreach (var c in cases)
                {
                    var parts = c.Split('|');
                    w.Set("_searchText", parts[0]);
                    var args = new object[3];
                    w.Ui(() => typeof(MainFrm).GetMethod("GetSearchParams", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(w.Form, args));
                    Assert.Equal(parts[0] + "|" + string.Join("|", args), c);
                }
            }
        }

        [Fact]
        public void NextAndPreviousPageSearchAgain()
        {
            using (var w = new Window())
            {
                Search(w, "Light");
                var first = new[] { "1|Lin Yu|Morning Light|First Light|1|320K--MV", "2|Lin Yu|Evening Rain|First Light|2|192K" };
                WaitRows(w, first);
                w.Click("privPageMenuItem");
                Assert.Equal(1, w.Get<int>("_pageIndex"));
                w.Click("nextPageMenuItem");
                WaitRows(w, NoResult);
                Assert.Equal(2, w.Get<int>("_pageIndex"));
                w.Click("privPageMenuItem");
                WaitRows(w, first);
            }
        }

        [Fact]
        public void SearchBySelectedRowsArtist()
        {
            using (var w = new Window())
            {
                Search(w, "River");
                WaitRows(w, "1|Chen Bo|River Song|Rivers|1|128K");
                w.SelectRow("mySearchGrid", 0);
                w.Click("searchArtistMenuItem");
                WaitRows(w, "1|Chen Bo|River Song|Rivers|1|128K");
                Assert.Equal("Chen Bo", w.Get<string>("_searchText"));
                w.Click("toolMenuEcho");
                Search(w, "Echo");
                WaitRows(w, "1|12345|Echo Song|Echo Channel||128K");
                w.SelectRow("mySearchGrid", 0);
                w.Click("searchArtistMenuItem");
                w.WaitFor(() => w.Get<string>("_searchText") == "http://www.app-echo.com/user/12345");
                WaitRows(w, "1|12345|Echo Song|Echo Channel||128K");
            }
        }

        [Fact]
        public void SearchBySelectedRowsAlbum()
        {
            using (var w = new Window())
            {
                Search(w, "Evening");
                WaitRows(w, "1|Lin Yu|Evening Rain|First Light|2|192K");
                w.SelectRow("mySearchGrid", 0);
                w.Click("searchAlbumMenuItem");
                WaitRows(w, "1|Lin Yu|Morning Light|First Light|1|320K--MV", "2|Lin Yu|Evening Rain|First Light|2|192K");
                Assert.Equal("http://music.163.com/#/album?id=501", w.Get<string>("_searchText"));
                w.Click("toolMenuEcho");
                Search(w, "Echo");
                WaitRows(w, "1|12345|Echo Song|Echo Channel||128K");
                w.SelectRow("mySearchGrid", 0);
                w.Click("searchAlbumMenuItem");
                w.WaitFor(() => w.Get<string>("_searchText") == "http://www.app-echo.com/channel/77");
                WaitRows(w, "1|12345|Echo Song|Echo Channel||128K");
            }
        }
    }
}
