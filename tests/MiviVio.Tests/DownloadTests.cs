using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DSkin.Controls;
using MiviVio.Music;
using Xunit;

namespace MiviVio.Tests
{
    public class DownloadTests
    {
        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mivivio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Searches, selects the rows and clicks the download menu item.</summary>
        private static void Download(Window w, string source, string word, string menuItem, params int[] rows)
        {
            PlayTests.SearchAndPlay(w, source, word, -1);
            var grid = w.Get<DSkinDataGridView>("mySearchGrid");
            w.Ui(() =>
            {
                grid.ClearSelection();
                foreach (var r in rows) grid.Rows[r].Selected = true;
            });
            w.Click(menuItem);
        }

        private static List<TaskInfo> Tasks(Window w)
        {
            return w.Ui(() => w.Get<List<TaskInfo>>("_tasks").ToList());
        }

        /// <summary>Runs the download timer's tick by hand until the list holds at most that many rows.</summary>
        private static void TickUntil(Window w, int rows)
        {
            for (var i = 0; i < 50 && w.Rows("myDowngrid").Length > rows; i++)
            {
                System.Threading.Thread.Sleep(100);
                w.Call("timerDown_Tick", null, EventArgs.Empty);
            }
        }

        private static void WaitDone(Window w, int history)
        {
            w.WaitFor(() => w.Rows("myDownHistory").Length == history && w.Rows("myDowngrid").Length == 0);
        }

        private static TagLib.File Tagged(string file)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                try
                {
                    var f = TagLib.File.Create(file);
                    if (f.Tag.Title != null) return f;
                }
                catch (Exception) when (DateTime.Now < end)
                {
                }
                Assert.True(DateTime.Now < end, "not tagged: " + file);
                System.Threading.Thread.Sleep(200);
            }
        }

        [Fact]
        public void DownloadedSongLandsTaggedWithCoverLyricsAndNotice()
        {
            // The letters "ogg" in the folder's name leave an MP3 file's tag kind as it is.
            var dir = Path.Combine(NewFolder(), "Froggy");
            using (var w = new Window(s => { s.DownBase = dir; s.PathChoose = 2; s.PathType = @"%ARTIST%\%ALBUM%"; }))
            {
                Download(w, "wy", "light", "超品质320KToolStripMenuItem", 0);
                WaitDone(w, 1);
                w.Raise(w.Get<DSkinDataGridView>("mySearchGrid"), "OnCellDoubleClick", new DataGridViewCellEventArgs(1, 1));
                w.WaitFor(() => w.Get<DSkin.DirectUI.DuiLabel>("labSongName").Text == "Lin Yu - Evening Rain");
                var folder = Path.Combine(dir, "Lin Yu", "First Light");
                Assert.EndsWith("|Lin Yu - Morning Light|11Kb|" + folder, w.Rows("myDownHistory")[0]);
                var file = Tagged(Path.Combine(folder, "Lin Yu - Morning Light.mp3"));
                Assert.Equal(new[] { "Morning Light", "Lin Yu", "First Light" }, new[] { file.Tag.Title, file.Tag.FirstPerformer, file.Tag.Album });
                Assert.Equal(1u, file.Tag.Track);
                Assert.Equal(2015u, file.Tag.Year);
                Assert.Contains("Over the hill", file.Tag.Lyrics);
                Assert.Single(file.Tag.Pictures);
                w.WaitFor(() => File.Exists(Path.Combine(folder, "Lin Yu - Morning Light.lrc")) && File.Exists(Path.Combine(folder, "First Light.jpg")));
                var notifier = w.Get<YaNotifier>("cnYaNotifier");
                Assert.True(w.Ui(() => notifier.Visible));
                Assert.Equal("[雅音]Lin Yu - Morning Light", notifier.IconText);
                w.Raise(w.Get<DSkinDataGridView>("myDownHistory"), "OnCellMouseDoubleClick", new DataGridViewCellMouseEventArgs(1, 0, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
                Assert.Equal("Explorer.exe " + folder, w.WaitOpened(folder));
            }
        }

        [Fact]
        public void WithoutSongInfoTheFileIsLeftUntaggedButCoverAndLyricsAreSaved()
        {
            var dir = NewFolder();
            using (var w = new Window(s => { s.DownBase = dir; s.DownInfo = false; }))
            {
                Download(w, "wy", "light", "downQuickMenuItem", 0);
                WaitDone(w, 1);
                w.WaitFor(() => File.Exists(Path.Combine(dir, "Lin Yu - Morning Light.lrc")) && File.Exists(Path.Combine(dir, "First Light.jpg")));
                Assert.Equal(TagLib.TagTypes.None, TagLib.File.Create(Path.Combine(dir, "Lin Yu - Morning Light.mp3")).TagTypesOnDisk);
            }
        }

        [Fact]
        public void EachMenuQualityAndQuickDownloadPickTheirLink()
        {
            using (var w = new Window(s => { s.DownBase = NewFolder(); s.DownQuality = 1; }))
            {
                w.Set("timerDown", new Timer { Interval = 3600000 });
                var items = new[] { "无损ToolStripMenuItem", "无损品质ApeToolStripMenuItem", "超品质320KToolStripMenuItem", "高品质192KToolStripMenuItem", "低品质128KToolStripMenuItem", "downQuickMenuItem" };
                foreach (var item in items) Download(w, "wy", "light", item, 0);
                Assert.Equal(new[] { "sq", "sq", "sq", "hq", "lq", "hq" }, Tasks(w).Select(t => t.TaskParam.szTaskUrl.Substring(t.TaskParam.szTaskUrl.Length - 2)));
                Assert.All(w.Rows("myDowngrid"), r => Assert.Equal("Lin Yu-Morning Light|0 KB/s|排队中", r));
            }
        }

        [Fact]
        public void DownloadAllQueuesEveryRowUpToMaxAtOnce()
        {
            using (var w = new Window(s => { s.DownBase = NewFolder(); s.DownMax = 1; }))
            {
                w.Set("timerDown", new Timer { Interval = 3600000 });
                Download(w, "wy", "i", "优先128KToolStripMenuItem");
                var tasks = Tasks(w);
                Assert.Equal(new[] { "Morning Light", "Evening Rain", "River Song" }, tasks.Select(t => t.SrResult.SongName));
                Assert.All(tasks, t => Assert.EndsWith("?q=lq", t.TaskParam.szTaskUrl));
                w.Call("timerDown_Tick", null, EventArgs.Empty);
                var started = tasks.Count(t =>
                {
                    var info = new Xl.DownTaskInfo();
                    Xl.XL_QueryTaskInfoEx(t.TaskIntPtr, info);
                    return info.stat != Xl.DownTaskStatus.TscPause;
                });
                Assert.Equal(1, started);
                TickUntil(w, 0);
                Assert.Equal(3, w.Rows("myDownHistory").Length);
                Assert.Empty(Tasks(w));
            }
        }

        [Fact]
        public void PauseResumeAndDeleteFromTheDownloadMenu()
        {
            using (var w = new Window(s => { s.DownBase = NewFolder(); s.DownMax = 1; }))
            {
                w.Set("timerDown", new Timer { Interval = 3600000 });
                Download(w, "wy", "light", "低品质128KToolStripMenuItem", 0);
                Download(w, "wy", "river", "低品质128KToolStripMenuItem", 0);
                Download(w, "wy", "light", "低品质128KToolStripMenuItem", 1);
                w.SelectRow("myDowngrid", 0);
                w.Click("pauseTaskMenu");
                Assert.Equal("Lin Yu-Morning Light|0 KB/s|用户暂停", w.Rows("myDowngrid")[0]);
                w.SelectRow("myDowngrid", 2);
                w.Click("deleteTaskMenu");
                Assert.Equal(2, w.Rows("myDowngrid").Length);
                Assert.Equal(new[] { "Morning Light", "River Song" }, Tasks(w).Select(t => t.SrResult.SongName));
                TickUntil(w, 1);
                Assert.Equal(new[] { "Lin Yu-Morning Light|0 KB/s|用户暂停" }, w.Rows("myDowngrid"));
                Assert.Equal("Chen Bo - River Song", w.Rows("myDownHistory")[0].Split('|')[1]);
                w.SelectRow("myDowngrid", 0);
                w.Click("resumeTaskMenu");
                Assert.Equal("Lin Yu-Morning Light|0 KB/s|准备下载", w.Rows("myDowngrid")[0]);
                TickUntil(w, 0);
                Assert.Equal(2, w.Rows("myDownHistory").Length);
                Assert.Empty(Tasks(w));
            }
        }

        [Fact]
        public void FailedDownloadRetriesOnTheBackupLinkThenIsRemoved()
        {
            var dir = NewFolder();
            using (var w = new Window(s => { s.DownBase = dir; s.DownPic = false; s.DownLrc = false; }))
            {
                Download(w, "kg", "chance", "超品质320KToolStripMenuItem", 0);
                WaitDone(w, 1);
                Tagged(Path.Combine(dir, "Wu Fei - Second Chance.mp3"));
                Download(w, "qq", "broken", "超品质320KToolStripMenuItem", 0);
                w.WaitFor(() => w.Rows("myDowngrid").Length == 0 && Tasks(w).Count == 0);
                Assert.Single(w.Rows("myDownHistory"));
            }
        }

        [Fact]
        public void AFolderThatCannotBeMadeQueuesNoRow()
        {
            using (var w = new Window(s => s.DownBase = Path.Combine(Path.GetTempFileName(), "Music")))
            {
                Download(w, "wy", "light", "downQuickMenuItem", 0);
                Assert.Empty(w.Rows("myDowngrid"));
                Assert.Empty(Tasks(w));
            }
        }

        [Fact]
        public void FolderAndNameTemplates()
        {
            using (var w = new Window(s => s.DownBase = "/base"))
            {
                var sr = new SongResult { Artist = "A/B", SongName = "Song?", Album = "Album.", Year = "2015-06-01", Disc = "1", Company = "Co", TrackNum = "3", CollectName = "List" };
                Func<string> path = () => (string)w.Call("GetDownPath", sr);
                Func<string> name = () => (string)w.Call("GetSongName", sr, "x.mp3");
                w.Set("_searchText", "http://music.163.com/#/album?id=1");
                w.Ui(() => w.Get<DSkinRadioButton>("rdbDownAuto").Checked = true);
                Assert.Equal("/base/Album", path());
                Assert.Equal("03 - Song.mp3", name());
                w.Set("_searchText", "http://music.163.com/#/playlist?id=1");
                Assert.Equal("/base/List", path());
                Assert.Equal("AB - Song.mp3", name());
                w.Set("_searchText", "keyword");
                Assert.Equal("/base", path());
                w.Ui(() =>
                {
                    w.Get<DSkinRadioButton>("rdbDownUser").Checked = true;
                    w.Get<DSkinTextBox>("txtPathType").Text = "%YEAR%/%DATE%/%DISC%/%COMP%/%ALBUM%";
                    w.Get<DSkinRadioButton>("rdbNameUser").Checked = true;
                    w.Get<DSkinTextBox>("txtNameType").Text = "%INDEX%.%ALBUM% %NAME% - %ARTIST%";
                });
                Assert.Equal("/base/2015/2015-06-01/CD1/Co/Album", path());
                Assert.Equal("03.Album. Song - AB.mp3", name());
                w.Ui(() => w.Get<DSkinRadioButton>("rdbDownBase").Checked = true);
                Assert.Equal("/base", path());
            }
        }
    }
}
