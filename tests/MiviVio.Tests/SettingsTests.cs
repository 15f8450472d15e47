using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DSkin.Common;
using DSkin.Controls;
using DSkin.DirectUI;
using MiviVio.Music;
using Xunit;

namespace MiviVio.Tests
{
    public class SettingsTests
    {
        private static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (match(c)) return c;
                var found = Find(c, match);
                if (found != null) return found;
            }
            return null;
        }

        private static void PressButton(Control parent, string text)
        {
            ((Button)Find(parent, c => c is Button && c.Text == text)).PerformClick();
        }

        private static void SystemButton(Window w, string name)
        {
            w.Raise(w.Ui(() => w.Form.Controls.Find(name, true)[0]), "OnClick", EventArgs.Empty);
        }

        [Fact]
        public void SettingsComeBackAfterRestart()
        {
            using (var w = new Window())
            {
                Window.Answer = dialog =>
                {
                    var tree = (TreeView)Find(dialog, c => c is TreeView);
                    tree.SelectedNode = tree.Nodes[0];
                    PressButton(dialog, "OK");
                };
                w.Raise(w.Get<DSkinButton>("btnChangePath"), "OnClick", EventArgs.Empty);
                Assert.StartsWith("/", w.Get<DSkinTextBox>("txtDownBase").Text);
                w.Ui(() =>
                {
                    w.Get<DSkinTextBox>("txtDownBase").Text = "/tmp/songs";
                    w.Get<DSkinNumericUpDown>("txtDownMax").Value = 4;
                    w.Get<DSkinCheckBox>("chbDownLrc").Checked = false;
                    w.Get<DSkinRadioButton>("rdbDownAuto").Checked = true;
                    w.Get<DSkinRadioButton>("rdbNameUser").Checked = true;
                    w.Get<DSkinTextBox>("txtNameType").Text = "%NAME%";
                    w.Get<DSkinRadioButton>("rdbDown128").Checked = true;
                    w.Get<DSkinRadioButton>("rdbListenws").Checked = true;
                    w.Get<DSkinCheckBox>("chbUpdate").Checked = true;
                    w.Get<DSkinNumericUpDown>("txtLrcNum").Value = 7;
                    w.Get<DSkinNumericUpDown>("txtLrcTime").Value = 1.5m;
                });
            }
            using (var w = new Window(reset: false))
            {
                Assert.Equal("/tmp/songs", w.Get<DSkinTextBox>("txtDownBase").Text);
                Assert.Equal(4m, w.Get<DSkinNumericUpDown>("txtDownMax").Value);
                Assert.False(w.Get<DSkinCheckBox>("chbDownLrc").Checked);
                Assert.True(w.Get<DSkinRadioButton>("rdbDownAuto").Checked);
                Assert.True(w.Get<DSkinRadioButton>("rdbNameUser").Checked);
                Assert.Equal("%NAME%", w.Get<DSkinTextBox>("txtNameType").Text);
                Assert.True(w.Get<DSkinRadioButton>("rdbDown128").Checked);
                Assert.True(w.Get<DSkinRadioButton>("rdbListenws").Checked);
                Assert.True(w.Get<DSkinCheckBox>("chbUpdate").Checked);
                Assert.Equal(7m, w.Get<DSkinNumericUpDown>("txtLrcNum").Value);
                Assert.Equal(1.5m, w.Get<DSkinNumericUpDown>("txtLrcTime").Value);
            }
        }

        [Fact]
        public void SkinPictureColourModesAndOpacity()
        {
            var picture = Path.Combine(Path.GetTempPath(), "mivivio-skin.png");
            using (var image = new Bitmap(100, 120))
            {
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.FromArgb(255, 0, 0));
                    g.FillRectangle(Brushes.Blue, 0, 60, 100, 60);
                }
                image.Save(picture);
                Assert.Equal(Color.FromArgb(0, 0, 255), BitmapHelper.GetImageAverageColor(BitmapHelper.CutImage(image, new Rectangle(10, 70, 20, 20))));
            }
            using (var w = new Window(s => s.ColorOpacity = 100))
            {
                Window.Answer = dialog =>
                {
                    Find(dialog, c => c is ComboBox && c.Text == "").Text = picture;
                    PressButton(dialog, "Open");
                };
                SystemButton(w, "btnSkin");
                w.WaitFor(() => w.Form.BackgroundImage != null);
                Assert.Equal(picture, Properties.Settings.Default.BackImagePath);
                var bottom = w.Get<DSkinBaseControl>("panelBtm");
                var tab = w.Get<DSkinTabItem>("tabSearch");
                w.Ui(() => w.Get<DSkinRadioButton>("rdbColorPic").Checked = true);
                Assert.Equal(Color.FromArgb(100, 127, 0, 127), bottom.BackColor);
                w.Ui(() => w.Get<DSkinRadioButton>("rdbColorPicHeader").Checked = true);
                Assert.Equal(Color.FromArgb(100, 255, 0, 0), w.Get<DSkinTabBar>("dSkinTabBar1").BackColor);
                w.Ui(() => w.Get<DSkinRadioButton>("rdbColorPicBtm").Checked = true);
                Assert.Equal(Color.FromArgb(100, 0, 0, 255), bottom.BackColor);
                Assert.Equal(3, Properties.Settings.Default.MainColorMode);
                w.Ui(() => w.Get<DSkinTrackBar>("trackColorOpacity").Value = 40);
                Assert.Equal(Color.FromArgb(40, 0, 0, 255), bottom.BackColor);
                Assert.Equal(Color.FromArgb(90, 0, 0, 255), tab.HoverColor);
                Assert.Equal(Color.FromArgb(140, 0, 0, 255), tab.PressColor);
                Window.Answer = dialog => PressButton(dialog, "OK");
                w.Ui(() => w.Get<DSkinRadioButton>("rdbColorUser").Checked = true);
                Assert.Equal("0,0,0", Properties.Settings.Default.UserColor);
                Assert.Equal(Color.FromArgb(40, 0, 0, 0), bottom.BackColor);
            }
            using (var w = new Window(reset: false))
            {
                Assert.Equal(new Size(100, 120), w.Ui(() => w.Form.BackgroundImage.Size));
                Assert.Equal(Color.FromArgb(40, 0, 0, 0), w.Get<DSkinBaseControl>("panelBtm").BackColor);
            }
        }

        [Fact]
        public void ProxySettingsRouteRequestsAndComeBack()
        {
            var proxy = new HttpListener();
            proxy.Prefixes.Add("http://*:18932/");
            proxy.Start();
            var asked = proxy.GetContextAsync();
            try
            {
                using (var w = new Window())
                {
                    w.Ui(() =>
                    {
                        w.Get<DSkinCheckBox>("chbProxy").Checked = true;
                        w.Get<DSkinTextBox>("txtIp").Text = "127.0.0.1";
                        w.Get<DSkinTextBox>("txtPort").Text = "18932";
                        w.Get<DSkinTextBox>("txtUserName").Text = "me";
                    });
                    Assert.Equal(new object[] { true, "127.0.0.1", "18932", "me" }, new object[] { CommonHelper.UseProxy, CommonHelper.ProxyIp, CommonHelper.ProxyPort, CommonHelper.ProxyName });
                    w.Ui(() => w.Get<DSkinTextBox>("txtSearch").Text = "http://music.163.com/#/album?id=501");
                    w.Ui(() => w.Get<DSkinButton>("btnSearch").PerformClick());
                    Assert.True(asked.Wait(5000));
                    Assert.Equal("http://api.musicsource.example/music/album/wy/501?format=json&sign=YOUR_SIGN", asked.Result.Request.RawUrl);
                    asked.Result.Response.Close();
                    w.WaitFor(() => w.Rows("mySearchGrid").Length == 1 && w.Get<DSkinTextBox>("txtSearch").Enabled);
                }
                CommonHelper.UseProxy = false;
                CommonHelper.ProxyPort = null;
                using (var w = new Window(reset: false))
                {
                    Assert.True(CommonHelper.UseProxy);
                    Assert.Equal("18932", CommonHelper.ProxyPort);
                    w.Ui(() => w.Get<DSkinCheckBox>("chbProxy").Checked = false);
                }
            }
            finally
            {
                proxy.Close();
            }
        }

        [Fact]
        public void LyricOffsetAndAutoPageOptions()
        {
            using (var w = new Window())
            {
                w.Ui(() =>
                {
                    w.Get<DSkinCheckBox>("chbLrcAuto").Checked = false;
                    w.Get<DSkinNumericUpDown>("txtLrcTime").Value = 2;
                });
                Assert.False(Properties.Settings.Default.LrcAuto);
                Assert.Equal(2f, Properties.Settings.Default.LrcTime);
                PlayTests.SearchAndPlay(w, "wy", "Morning Light", 0);
                var lrc = w.Get<DSkinTabPage>("myLrcPanel");
                var start = DateTime.Now;
                w.WaitFor(() => lrc.Controls.Count == 4 && lrc.Controls[2].ForeColor == Color.OrangeRed);
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(1.6));
                Assert.Same(w.Get<DSkinTabPage>("mySearchPage"), w.Ui(() => w.Get<DSkinTabControl>("myMainTab").SelectedTab));
            }
        }

        [Fact]
        public void ClipboardFillsTheSearchBoxAtStart()
        {
            using (var w = new Window())
            {
                w.Ui(() => Clipboard.SetText("river"));
            }
            using (var w = new Window(s => s.CopySetting = true))
            {
                Assert.Equal("river", w.Get<DSkinTextBox>("txtSearch").Text);
            }
        }

        [Fact]
        public void UpdateCheckTellsOfANewerVersionOnceADay()
        {
            using (var w = new Window(s => { s.UpdateSetting = true; s.LastCheck = new DateTime(2020, 1, 1); }))
            {
                w.WaitFor(() => Window.MessagesSeen.Any(m => m.Contains("3.5.0")));
                w.WaitFor(() => Properties.Settings.Default.LastCheck > DateTime.Now.AddMinutes(-1));
            }
            using (var w = new Window(reset: false))
            {
                System.Threading.Thread.Sleep(1000);
                Assert.Empty(Window.MessagesSeen);
            }
        }

        [Fact]
        public void LogoSiteButtonAndCoverOpenInTheBrowser()
        {
            using (var w = new Window())
            {
                File.WriteAllText(Window.Opened, "");
                w.Raise(w.Get<DSkinButton>("picLogo"), "OnClick", EventArgs.Empty);
                SystemButton(w, "btnSetting");
                w.WaitFor(() => File.ReadAllLines(Window.Opened).Count(l => l == "iexplore.exe http://127.0.0.1:18931/demo.aspx") == 2);
                PlayTests.SearchAndPlay(w, "wy", "river", 0);
                w.WaitFor(() => w.Get<DuiLabel>("labSongName").Text == "Chen Bo - River Song");
                w.Raise(w.Get<PictureBox>("picSong"), "OnClick", EventArgs.Empty);
                w.WaitOpened("iexplore.exe http://127.0.0.1:18931/files/cover_green.jpg");
            }
        }

        [Fact]
        public void CopyMenuPutsTheLinkOrNameOnTheClipboard()
        {
            using (var w = new Window())
            {
                PlayTests.SearchAndPlay(w, "wy", "light", -1);
                w.SelectRow("mySearchGrid", 1);
                w.Click("copyNameMenuItem");
                Assert.Equal("Lin Yu - Evening Rain", w.Ui(() => Clipboard.GetText()));
                w.Click("k链接ToolStripMenuItem1");
                Assert.Equal("http://127.0.0.1:18931/files/song2.mp3?q=hq", w.Ui(() => Clipboard.GetText()));
                w.Click("qQ空间专用地址ToolStripMenuItem");
                Assert.Equal("http://127.0.0.1:18931/files/song2.mp3?q=copy", w.Ui(() => Clipboard.GetText()));
                w.Click("k链接ToolStripMenuItem");
                w.WaitFor(() => Window.MessagesSeen.Contains("地址不存在"));
            }
        }
    }
}
