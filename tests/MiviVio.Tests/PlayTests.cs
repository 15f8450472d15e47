using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DSkin.Controls;
using DSkin.DirectUI;
using MiviVio.Music;
using Un4seen.Bass;
using Xunit;

namespace MiviVio.Tests
{
    public class PlayTests
    {
        /// <summary>Searches the word on a source and double-clicks the row, as a user plays a song.</summary>
        internal static void SearchAndPlay(Window w, string source, string word, int row)
        {
            w.Set("_type", source);
            var box = w.Get<DSkinTextBox>("txtSearch");
            w.Ui(() => w.Get<DSkinDataGridView>("mySearchGrid").Rows.Clear());
            w.Ui(() => box.Text = word);
            w.Ui(() => w.Get<DSkinButton>("btnSearch").PerformClick());
            w.WaitFor(() => w.Rows("mySearchGrid").Length > Math.Max(row, 0) && box.Enabled);
            if (row >= 0) w.Raise(w.Get<DSkinDataGridView>("mySearchGrid"), "OnCellDoubleClick", new DataGridViewCellEventArgs(1, row));
        }

        private static string Playing(Window w)
        {
            return w.Get<DuiLabel>("labSongName").Text;
        }

        private static int Stream(Window w)
        {
            return w.Get<int>("_stream");
        }

        private static void Press(Window w, string button)
        {
            var b = w.Get<DuiButton>(button);
            w.Ui(() => b.PerformClick());
        }

        [Fact]
        public void DoubleClickPlaysTheRowWithCoverAndLyricsOnTheLyricPage()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "wy", "light", 1);
                w.WaitFor(() => Playing(w) == "Lin Yu - Evening Rain");
                Assert.EndsWith("/files/cover_red.jpg", w.Get<PictureBox>("picSong").ImageLocation);
                var lrc = w.Get<DSkinTabPage>("myLrcPanel");
                Assert.Equal(new[] { "Evening Rain", "Falls on the road", "And I walk home" }, w.Ui(() => lrc.Controls.Cast<Control>().Select(c => c.Text).ToArray()));
                Assert.Same(lrc, w.Ui(() => w.Get<DSkinTabControl>("myMainTab").SelectedTab));
                Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(Stream(w)));
                Assert.Equal(4.0, Bass.BASS_ChannelBytes2Seconds(Stream(w), Bass.BASS_ChannelGetLength(Stream(w))), 1);
            }
        }

        [Fact]
        public void ListeningAt192KPlaysThe192KLink()
        {
            using (var w = new Window(s => s.ListenQuality = 1))
            {
                SearchAndPlay(w, "wy", "Morning Light", -1);
                // The 320K link is made unreachable, so the song plays only from its 192K link.
                w.Ui(() => { var sr = w.Get<System.Collections.Generic.List<SongResult>>("_srList")[0]; sr.SqUrl = sr.SqUrl.Replace("/files/", "/files/gone-"); });
                w.Raise(w.Get<DSkinDataGridView>("mySearchGrid"), "OnCellDoubleClick", new DataGridViewCellEventArgs(1, 0));
                w.WaitFor(() => Playing(w) == "Lin Yu - Morning Light");
            }
        }

        [Fact]
        public void ALinkThatCannotBeFetchedSaysSo()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "qq", "broken", 0);
                w.WaitFor(() => Window.MessagesSeen.Any(m => m.Contains("无法获取播放地址")));
                Assert.Equal("MiviVio", Playing(w));
            }
        }

        [Fact]
        public void TheLineInTimeIsHighlightedAndScrolledToTheMiddle()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "wy", "Morning Light", 0);
                var lrc = w.Get<DSkinTabPage>("myLrcPanel");
                w.WaitFor(() => lrc.Controls.Count == 4);
                var firstTop = w.Ui(() => lrc.Controls[1].Top);
                w.WaitFor(() => lrc.Controls[1].ForeColor == Color.OrangeRed && lrc.Controls[0].ForeColor != Color.OrangeRed);
                w.WaitFor(() => lrc.Controls[1].Top < firstTop && lrc.Controls[0].Top < lrc.Controls[1].Top);
                w.WaitFor(() => lrc.Controls[2].ForeColor == Color.OrangeRed && lrc.Controls[1].ForeColor != Color.OrangeRed);
            }
        }

        [Fact]
        public void PlayButtonPausesAndResumes()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "wy", "river", 0);
                w.WaitFor(() => Playing(w) == "Chen Bo - River Song");
                Press(w, "btnPlay");
                Assert.Equal(BASSActive.BASS_ACTIVE_PAUSED, Bass.BASS_ChannelIsActive(Stream(w)));
                var at = Bass.BASS_ChannelGetPosition(Stream(w));
                System.Threading.Thread.Sleep(300);
                Assert.Equal(at, Bass.BASS_ChannelGetPosition(Stream(w)));
                Press(w, "btnPlay");
                Assert.Equal(BASSActive.BASS_ACTIVE_PLAYING, Bass.BASS_ChannelIsActive(Stream(w)));
            }
        }

        [Fact]
        public void NextAndPreviousWrapAround()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "wy", "light", 0);
                w.WaitFor(() => Playing(w) == "Lin Yu - Morning Light");
                Press(w, "btnNext");
                w.WaitFor(() => Playing(w) == "Lin Yu - Evening Rain");
                Press(w, "btnNext");
                w.WaitFor(() => Playing(w) == "Lin Yu - Morning Light");
                var lines = w.Ui(() => w.Get<DSkinTabPage>("myLrcPanel").Controls.Cast<Control>().ToArray());
                Press(w, "btnPriv");
                w.WaitFor(() => Playing(w) == "Lin Yu - Evening Rain");
                Assert.Equal(1, w.Ui(() => w.Get<DSkinDataGridView>("mySearchGrid").CurrentCell.RowIndex));
                Assert.All(lines, l => Assert.True(l.IsDisposed));
                // In random mode either song, the last one too, can come next.
                Press(w, "btnChangeMode");
                var picked = Enumerable.Range(0, 20).Select(_ => { Press(w, "btnNext"); return w.Get<int>("_currentPlayIndex"); }).ToList();
                Assert.Contains(1, picked);
            }
        }

        [Fact]
        public void PlayModesCycleAreSavedAndDecideWhatPlaysAtTheEnd()
        {
            using (var w = new Window())
            {
                var mode = w.Get<DuiLabel>("labPlayMode");
                Assert.Equal("顺序播放", mode.Text);
                Press(w, "btnChangeMode");
                Assert.Equal("随机播放", mode.Text);
                Press(w, "btnChangeMode");
                Assert.Equal("单曲循环", mode.Text);
                Assert.Equal(2, Properties.Settings.Default.LastPlayMode);
                SearchAndPlay(w, "wy", "light", 0);
                w.WaitFor(() => Playing(w) == "Lin Yu - Morning Light");
                var first = Stream(w);
                w.WaitFor(() => Stream(w) != first, 10);
                Assert.Equal(0, w.Get<int>("_currentPlayIndex"));
                Press(w, "btnChangeMode");
                Assert.Equal("顺序播放", mode.Text);
                w.WaitFor(() => Playing(w) == "Lin Yu - Evening Rain", 10);
            }
            using (var w = new Window(reset: false))
            {
                Assert.Equal("顺序播放", w.Get<DuiLabel>("labPlayMode").Text);
            }
        }

        [Fact]
        public void DraggingTheProgressBarSeeks()
        {
            using (var w = new Window())
            {
                SearchAndPlay(w, "wy", "river", 0);
                w.WaitFor(() => Playing(w) == "Chen Bo - River Song");
                Press(w, "btnPlay");
                var bar = w.Get<DSkinTrackBar>("timeProgress");
                w.Raise(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 5, 0));
                w.Ui(() => bar.Value = 600);
                w.Raise(bar, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 300, 5, 0));
                Assert.Equal("00:03/00:05", w.Get<DuiLabel>("labTime").Text);
                w.Raise(bar, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 300, 5, 0));
                var seconds = Bass.BASS_ChannelBytes2Seconds(Stream(w), Bass.BASS_ChannelGetLength(Stream(w)));
                Assert.Equal(w.Ui(() => bar.Value) * seconds / 1000, Bass.BASS_ChannelBytes2Seconds(Stream(w), Bass.BASS_ChannelGetPosition(Stream(w))), 2);
                Assert.InRange(w.Ui(() => bar.Value), 500, 700);
            }
        }

        [Fact]
        public void VolumeSliderAndMuteKeepTheLevel()
        {
            using (var w = new Window(s => s.LastVolume = 50))
            {
                SearchAndPlay(w, "wy", "river", 0);
                w.WaitFor(() => Playing(w) == "Chen Bo - River Song");
                var volume = w.Get<DSkinTrackBar>("trackVolume");
                w.Ui(() => volume.Value = 30);
                Assert.Equal(30, w.Get<int>("_currentVolume"));
                Press(w, "btnVolume");
                Assert.Equal(0, volume.Value);
                Assert.Equal(30, w.Get<int>("_currentVolume"));
                Press(w, "btnVolume");
                Assert.Equal(30, volume.Value);
            }
            Assert.Equal(30, Properties.Settings.Default.LastVolume);
        }

        [Fact]
        public void LinkRowsOpenInTheBrowserAndTheSongNameIsCopied()
        {
            using (var w = new Window())
            {
                foreach (var source in new[] { "bdy", "yyt", "xly" })
                {
                    SearchAndPlay(w, source, "o", 0);
                    var link = w.Get<System.Collections.Generic.List<SongResult>>("_srList")[0].SqUrl;
                    Assert.Equal("iexplore.exe " + link, w.WaitOpened(link));
                }
                SearchAndPlay(w, "wy", "river", 0);
                w.WaitFor(() => Playing(w) == "Chen Bo - River Song");
                w.Raise(w.Get<DuiLabel>("labSongName"), "OnClick", System.EventArgs.Empty);
                Assert.Equal("Chen Bo - River Song", w.Ui(() => Clipboard.GetText()));
            }
        }

        [Fact]
        public void LyricParsingRules()
        {
            var lrc = new Lyric("[ti:Title]\n[offset:100]\r\n[00:05.50][01:02]Twice\n[00:01.2]First\n[00:03:250]Colon\nno tag\n[00:04.00]");
            Assert.Equal(new[] { "First", "Colon", "", "Twice", "Twice" }, lrc.LyricTextLine);
            Assert.Equal(new[] { 1.2, 3.25, 4.0, 5.5, 62.0 }, lrc.LyricTimeLine);
        }

        [Fact]
        public void GetSongUrlFallsBackInOrder()
        {
            using (var w = new Window())
            {
                var all = new SongResult { FlacUrl = "f", AacUrl = "a", SqUrl = "s", HqUrl = "h", LqUrl = "l" };
                var noFlac = new SongResult { AacUrl = "a", SqUrl = "s", HqUrl = "h", LqUrl = "l" };
                var lqOnly = new SongResult { LqUrl = "l" };
                var hqOnly = new SongResult { HqUrl = "h", LqUrl = "l" };
                var cases = new object[][]
                {
                    new object[] { all, "flac", "f" }, new object[] { all, "ws", "f" }, new object[] { all, "ape", "a" },
                    new object[] { noFlac, "ws", "a" }, new object[] { new SongResult { FlacUrl = "f", SqUrl = "s" }, "ape", "f" },
                    new object[] { all, "sqall", "s" }, new object[] { hqOnly, "sq", "h" }, new object[] { lqOnly, "ws", "l" },
                    new object[] { lqOnly, "hq", "l" }, new object[] { all, "lq", "l" }, new object[] { all, "other", "l" }
                };
                foreach (var c in cases)
                {
                    Assert.Equal(c[2], w.Call("GetSongUrl", c[0], c[1]));
                }
                w.Ui(() => w.Get<DSkinRadioButton>("rdbDown192").Checked = true);
                Assert.Equal("h", w.Call("GetSongUrl", all, "quick"));
                w.Ui(() => w.Get<DSkinRadioButton>("rdbDownws").Checked = true);
                Assert.Equal("f", w.Call("GetSongUrl", all, "quick"));
            }
        }
    }
}
