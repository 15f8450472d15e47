/*
 * Builds MainFrm's side of searching, playback control and appearance: a search turns typed
 * keywords or a pasted music-site link into a result list, and playback controls drive the BASS
 * library from that list. A search runs on a thread-pool thread that stores results in _srList and
 * fills the grid through ControlThreadSafe. Double-clicking a row, or the next and previous
 * buttons, goes through Play, which sets _currentPlayIndex, picks a URL with GetSongUrl from the
 * quality radio buttons and hands it to ShowPlayResult on the UI thread. Volume, mute, seeking and
 * play mode share _stream, _currentVolume, _isSilent, _isDrag and _playMode, and mode and
 * background choices are saved to application settings.
 */
using DSkin.Controls;
using DSkin.DirectUI;
using DSkin.Forms;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Configuration;
using Un4seen.Bass;

namespace MiviVio
{
    public partial class MainFrm : DSkinForm
    {
        #region 事件
        /// <summary>
        /// 修改颜色
        /// </summary>
        private void ChangeBackColor()
        {
            // UserColor is read as comma-separated red, green and blue values, so "30,144,255"
            // gives Color(30,144,255); with fewer than three parts, indexing color[2] throws.
            string[] color = Properties.Settings.Default.UserColor.Split(',');
            Color c = Color.FromArgb(Convert.ToInt32(color[0]), Convert.ToInt32(color[1]), Convert.ToInt32(color[2]));
            // Progress, volume and drag bars are made transparent so the tinted panels behind them
            // show through.
            timeProgress.BackColor = trackVolume.BackColor = dSkinDragBar.BackColor = System.Drawing.Color.Transparent;
            // ColorOpacity is the alpha for both the bottom panel and the tab bar, so they share
            // one translucent tint of the user colour.
            this.panelBtm.BackColor = Color.FromArgb(Properties.Settings.Default.ColorOpacity, c.R, c.G, c.B);
            this.dSkinTabBar1.BackColor = Color.FromArgb(Properties.Settings.Default.ColorOpacity, c.R, c.G, c.B);
            foreach (var tab in dSkinTabBar1.Items)
            {
                var tabReal = tab as DSkinTabItem;
                // Only tab items whose Name starts with "tab" get the hover and press tints; other
                // items in the bar keep their colours.
                if (tabReal != null && tabReal.Name.StartsWith("tab"))
                {
                    // Hover and press are more opaque than the base tint: with ColorOpacity 100
                    // they get alpha 150 and 200. Color.FromArgb rejects alpha above 255, so this
                    // needs ColorOpacity of 155 or less.
                    tabReal.HoverColor = Color.FromArgb(Properties.Settings.Default.ColorOpacity + 50, c.R, c.G, c.B);
                    tabReal.PressColor = Color.FromArgb(Properties.Settings.Default.ColorOpacity + 100, c.R, c.G, c.B);
                }
            }
        }
        /// <summary>
        /// 窗口大小改变
        /// </summary>
        private void MainFrm_SizeChanged(object sender, EventArgs e)
        {
            // Progress bar width and tab bar height follow the form, keeping fixed margins of 518
            // and 102 pixels for the rest of the layout.
            this.timeProgress.Width = this.Width - 518;
            this.dSkinTabBar1.Height = this.Height - 102;
        }
        /// <summary>
        /// Appends one timestamped line to a per-day file named yyyy_MM_dd.log in a "log" folder
        /// beside the executable; being static, it can be called without a form instance.
        /// </summary>
        public static void AddLog(string str)
        {
            // Each entry gets a "yyyy-MM-dd HH:mm:ss " prefix and ends with CRLF, so one call
            // writes one line.
            str = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + str + "\r\n";
            var filePath = Path.Combine(Application.StartupPath, "log");
            // When the folder exists the text is appended, and any write failure is swallowed so
            // logging never interrupts the caller.
            if (Directory.Exists(filePath))
            {
                // 直接追加文字串  
                try
                {
                    File.AppendAllText(Path.Combine(filePath, DateTime.Now.ToString("yyyy_MM_dd") + ".log"), str,
                        Encoding.Default);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // First use creates the folder and a new file holding this entry; exceptions from
                // this branch are not caught.
                Directory.CreateDirectory(filePath);
                var fs = File.Create(Path.Combine(filePath, DateTime.Now.ToString("yyyy_MM_dd") + ".log"));
                // Writes with Encoding.Default, the same encoding the append branch uses, so all
                // lines in a file share one encoding.
                fs.Write(Encoding.Default.GetBytes(str), 0, Encoding.Default.GetBytes(str).Length);
                fs.Close();
            }
        }
        /// <summary>
        /// 下一首点击事件
        /// </summary>
        private void btnNext_MouseClick(object sender, DuiMouseEventArgs e)
        {
            // With no search result list there is nothing to advance through.
            if (_srList == null)
            {
                return;
            }
            // Play mode 1 picks a random row; modes 0 and 2 both step forward here.
            if (_playMode == 1)
            {
                // Random.Next excludes its upper bound, so the index lies between 0 and Count - 1.
                Play(new Random(DateTime.Now.Millisecond).Next(0, _srList.Count));
            }
            else
            {
                // Sequential step wraps to the first row: with 5 results and index 4, next is 5,
                // which is not below Count, so Play(0) runs.
                int next = _currentPlayIndex + 1;
                if (_srList.Count > next)
                {
                    Play(next);
                }
                else if (_srList.Count > 0)
                {
                    Play(0);
                }
            }
            // Moves the grid's current cell to the new index; Play sets _currentPlayIndex before
            // looking up a link, so the row moves even when no URL is found.
            ControlThreadSafe(mySearchGrid, delegate
            {
                mySearchGrid.CurrentCell = mySearchGrid.Rows[_currentPlayIndex].Cells[0];
            });
        }
        /// <summary>
        /// 播放按钮点击
        /// </summary>
        private void btnPlay_MouseClick(object sender, DuiMouseEventArgs e)
        {
            // BASS_Pause and BASS_Start pause and resume the whole output device, not just
            // _stream.
            if (Bass.BASS_ChannelIsActive(_stream) == BASSActive.BASS_ACTIVE_PLAYING)
            {
                Bass.BASS_Pause();
                // While paused, the button shows the play image; pressing shows the hover image of
                // the state a click switches to.
                btnPlay.NormalImage = Properties.Resources.play;
                btnPlay.HoverImage = Properties.Resources.playhover;
                btnPlay.PressedImage = Properties.Resources.zanhover;
            }
            else
            {
                Bass.BASS_Start();
                btnPlay.NormalImage = Properties.Resources.zan;
                btnPlay.HoverImage = Properties.Resources.zanhover;
                btnPlay.PressedImage = Properties.Resources.playhover;
            }

        }
        /// <summary>
        /// 上一首点击
        /// </summary>
        private void btnPriv_MouseClick(object sender, DuiMouseEventArgs e)
        {
            if (_srList == null)
            {
                return;
            }
            // Steps back one row; the checks below return early for an empty list or an index
            // beyond the list.
            int priv = _currentPlayIndex - 1;
            if (!(_srList.Count > 0))
            {
                return;
            }
            if (!(_srList.Count > priv))
            {
                return;
            }
            // Wraps from the first row to the last: at index 0, priv is -1, so with 5 results
            // Play(4) runs.
            if (priv < 0)
            {
                Play(_srList.Count - 1);
            }
            else
            {
                Play(priv);
            }
            ControlThreadSafe(mySearchGrid, delegate
            {
                mySearchGrid.CurrentCell = mySearchGrid.Rows[_currentPlayIndex].Cells[0];
            });

        }
        /// <summary>
        /// Marks a drag in progress so MouseMove updates the time label only while the button is
        /// held.
        /// </summary>
        private void timeProgress_MouseDown(object sender, MouseEventArgs e)
        {
            _isDrag = true;
        }

        private void timeProgress_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDrag)
            {
                long length = Bass.BASS_ChannelGetLength(_stream);
                // unit is bytes per progress step: a 10,000,000-byte stream with Maximum 1000
                // gives 10,000, so Value 250 maps to byte 2,500,000, converted to seconds for the
                // label.
                long unit = length / timeProgress.Maximum;
                int position = timeProgress.Value * (int)unit;
                double total = Bass.BASS_ChannelBytes2Seconds(_stream, length);
                double now = Bass.BASS_ChannelBytes2Seconds(_stream, position);
                // The label shows position and total length, both formatted by Utils.FixTimespan
                // with "MMSS".
                labTime.Text = Utils.FixTimespan(now, "MMSS") + "/" + Utils.FixTimespan(total, "MMSS");
            }
        }

        /// <summary>
        /// Seeking happens only on release, so dragging moves the label and not the audio.
        /// </summary>
        private void timeProgress_MouseUp(object sender, MouseEventArgs e)
        {
            this._isDrag = false;
            double progress = timeProgress.Value;
            long length = Bass.BASS_ChannelGetLength(_stream);
            double len = Bass.BASS_ChannelBytes2Seconds(_stream, length);
            // Seconds are scaled from the bar: Value 250 of Maximum 1000 on a 200-second stream
            // gives 50 seconds, passed to the seconds overload of BASS_ChannelSetPosition.
            double pos = progress * len / timeProgress.Maximum;
            Bass.BASS_ChannelSetPosition(_stream, pos);
        }
        /// <summary>
        /// 音量条改变事件
        /// </summary>
        private void trackVolume_ValueChanged(object sender, EventArgs e)
        {
            // Setting trackVolume.Value to 0 while muting raises this event. This guard stops that
            // 0 from overwriting _currentVolume, which must keep the level to restore when
            // unmuting.
            if (_isSilent)
            {
                return;
            }
            // Track value 0 to 100 becomes BASS volume 0.0 to 1.0, so 75 sets 0.75.
            int value = trackVolume.Value;
            try
            {
                if (Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, value / 100f))
                {
                    // _currentVolume changes only when BASS accepts the new level, so unmuting
                    // restores the last level actually applied.
                    _currentVolume = value;
                }
            }
            catch (Exception ee)
            {
                // Failures while setting volume are logged to the daily file instead of being
                // raised.
                AddLog(ee.ToString());
            }

        }
        /// <summary>
        /// 静音
        /// </summary>
        private void btnVolume_MouseClick(object sender, DuiMouseEventArgs e)
        {
            if (!_isSilent)
            {
                //前往静音（音量至0）
                if (Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, 0))
                {
                    // _isSilent must be set before trackVolume.Value is changed, because that
                    // assignment re-enters trackVolume_ValueChanged. The flag makes that call
                    // return early.
                    _isSilent = true;
                    trackVolume.Value = 0;
                    // Button images switch to the muted set; the pressed image is the hover image
                    // of the unmuted state a click would switch to.
                    btnVolume.NormalImage = Properties.Resources.sound_2;
                    btnVolume.HoverImage = Properties.Resources.sound_2hover;
                    btnVolume.PressedImage = Properties.Resources.soundhover;
                }
            }
            else
            {
                //关闭静音
                if (Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, _currentVolume / 100f))
                {
                    // Clearing _isSilent first lets the ValueChanged raised by the next line run
                    // normally. It then re-applies the same _currentVolume.
                    _isSilent = false;
                    trackVolume.Value = _currentVolume;
                    btnVolume.NormalImage = Properties.Resources.sound;
                    btnVolume.HoverImage = Properties.Resources.soundhover;
                    btnVolume.PressedImage = Properties.Resources.sound_2hover;
                }

            }
        }
        /// <summary>
        /// 广告点击
        /// </summary>
        private void picLogo_Click(object sender, EventArgs e)
        {
            // Page address is built from the "Address" app setting.
            string url = "http://" + ConfigurationManager.AppSettings["Address"] + "/demo.aspx";
            try
            {
                // Opens in the browser found by CommonHelper; if starting it throws, explorer.exe
                // is given the URL instead.
                System.Diagnostics.Process.Start(Music.CommonHelper.GetDefaultWebBrowserFilePath(), url);
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("explorer.exe", url);
            }
        }
        #endregion
        #region 控件行为
        /// <summary>
        /// 搜索按钮点击
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // Search text is trimmed and the box cleared; Search writes _searchText back into the
            // box when it finishes.
            var search = txtSearch.Text.Trim();
            txtSearch.Text = "";
            this._searchText = search;
            // A new search always starts from the first page of results.
            _pageIndex = 1;
            // Switches to the search tab before the search starts, since the work continues on
            // another thread.
            this.myMainTab.SelectedTab = this.mySearchPage;
            this.Search();
        }
        /// <summary>
        /// 搜索数据
        /// </summary>
        private void Search()
        {
            // Work runs on a thread-pool thread so the window stays responsive; every control
            // access goes through ControlThreadSafe.
            ThreadPool.QueueUserWorkItem(delegate
            {
                ControlThreadSafe(txtSearch, delegate
                {
                    // Search box, button and grid are disabled until results are shown, so another
                    // search or double-click can't run against a list being replaced.
                    txtSearch.Enabled = btnSearch.Enabled = mySearchGrid.Enabled = false;
                });
                // Any text containing "http" is treated as a link: GetSearchParams derives site
                // code, id and kind, passed in that order to the link overload of Search.
                if (_searchText.Contains("http"))
                {
                    string type, id, key;
                    GetSearchParams(out type, out id, out key);
                    _srList = Music.SearchAction.Search(id, type, key);
                }
                else
                {
                    // Keyword searches default to "Netease" when no source has been chosen in the
                    // menu, which sets _type from an item's Tag.
                    if (string.IsNullOrEmpty(_type))
                    {
                        _type = "Netease";
                    }
                    _srList = Music.SearchAction.Search(_searchText, _pageIndex, _type);
                }
                // Grid is filled before input is re-enabled, so results are in place when the user
                // can interact again.
                LoadResultsToDgv();
                ControlThreadSafe(txtSearch, delegate
                {
                    txtSearch.Text = _searchText;
                    txtSearch.Enabled = btnSearch.Enabled = mySearchGrid.Enabled = true;
                });
                // Playback index resets to the first row of the new list; this runs on the worker
                // thread after the controls are enabled again.
                _currentPlayIndex = 0;
            });
        }
        /// <summary>
        /// 获取链接参数
        /// </summary>
        private void GetSearchParams(out string type, out string id, out string subTitle)
        {
            // Hosts are tested in a fixed order and the first match wins; each branch sets a site
            // code, a kind (album, artist, collect or song) and an id. Regex.Match yields an empty
            // Value when nothing matches, so a link of the right site with no recognisable id
            // gives id "".
            if (_searchText.Contains("xiami.com"))
            {
                type = "xm";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                    // Lookbehind takes only the digits after the path segment: a link containing
                    // album/123 gives id "123".
                    id = Regex.Match(_searchText, @"(?<=album/)\d+").Value;
                }
                else if (_searchText.Contains("artist"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=artist/)\d+").Value;
                }
                else if (_searchText.Contains("collect"))
                {
                    subTitle = "collect";
                    id = Regex.Match(_searchText, @"(?<=collect/)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=song/)\d+").Value;
                }
            }
            else if (_searchText.Contains("music.163"))
            {
                type = "wy";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                }
                else if (_searchText.Contains("artist"))
                {
                    subTitle = "artist";
                }
                else if (_searchText.Contains("playlist"))
                {
                    subTitle = "collect";
                }
                else
                {
                    subTitle = "song";
                }
                // For this site every kind takes its id from the "id=" query parameter; a
                // "playlist" link counts as collect.
                id = Regex.Match(_searchText, @"(?<=id=)\d+").Value;
            }
            else if (_searchText.Contains("music.baidu.com/"))
            {
                type = "bd";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                    id = Regex.Match(_searchText, @"(?<=album/)\d+").Value;
                }
                else if (_searchText.Contains("artist"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=artist/)\d+").Value;
                }
                else if (_searchText.Contains("songlist"))
                {
                    subTitle = "collect";
                    id = Regex.Match(_searchText, @"(?<=songlist/)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=song/)\d+").Value;
                }
            }
            else if (_searchText.Contains("y.qq.com/"))
            {
                type = "qq";
                // \w+ allows letters and underscores as well as digits in the id.
                id = Regex.Match(_searchText, @"(?<=id=)\w+").Value;
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                }
                else if (_searchText.Contains("singer"))
                {
                    subTitle = "artist";
                }
                else if (_searchText.Contains("taoge"))
                {
                    subTitle = "collect";
                }
                else subTitle = "song";
            }
            else if (_searchText.Contains("kuwo.cn/"))
            {
                // Artist ids are taken as word characters after mingxing/, and collect ids as
                // digits after pl_.
                type = "kw";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                    id = Regex.Match(_searchText, @"(?<=album/)\d+").Value;
                }
                else if (_searchText.Contains("mingxing"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=mingxing/)\w+").Value;
                }
                else if (_searchText.Contains("fang"))
                {
                    subTitle = "collect";
                    id = Regex.Match(_searchText, @"(?<=pl_)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=yinyue/)\d+").Value;
                }
            }
            else if (_searchText.Contains("ximalaya.com"))
            {
                type = "xmly";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                    id = Regex.Match(_searchText, @"(?<=album/)\d+").Value;
                }
                else if (_searchText.Contains("zhubo"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=zhubo/)\d+").Value;
                }
                else if (_searchText.Contains("sound"))
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=song/)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=song/)\d+").Value;
                }
            }
            else if (_searchText.Contains("kugou.com/"))
            {
                type = "kg";
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                    // Each kind reads digits after its own multi-part path, such as album/single/
                    // for albums.
                    id = Regex.Match(_searchText, @"(?<=album/single/)\d+").Value;
                }
                else if (_searchText.Contains("singer"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=singer/home/)\d+").Value;
                }
                else if (_searchText.Contains("special"))
                {
                    subTitle = "collect";
                    id = Regex.Match(_searchText, @"(?<=special/single/)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=album/)\d+").Value;
                }
            }
            else if (_searchText.Contains("duomi.com/"))
            {
                type = "dm";
                id = Regex.Match(_searchText, @"(?<=id=)\d+").Value;
                if (_searchText.Contains("album"))
                {
                    subTitle = "album";
                }
                else if (_searchText.Contains("singer"))
                {
                    subTitle = "artist";
                }
                else if (_searchText.Contains("taoge"))
                {
                    subTitle = "collect";
                }
                else subTitle = "song";
            }
            else if (_searchText.Contains("app-echo.com/"))
            {
                type = "echo";
                if (_searchText.Contains("channel"))
                {
                    // Channel links become album requests whose id joins the channel number and
                    // page: channel/42 followed by page=3 gives "42_3", and with no page it gives
                    // "42_1".
                    subTitle = "album";
                    // \W* skips the separator characters between the channel number and "page=",
                    // such as "?" or "&".
                    var match = Regex.Match(_searchText, @"(?<=channel/)(\d+)(?:\W*page=(\d+))?");
                    if (string.IsNullOrEmpty(match.Groups[2].Value))
                    {
                        id = match.Groups[1].Value + "_1";
                    }
                    else id = match.Groups[1].Value + "_" + match.Groups[2].Value;
                }
                else if (_searchText.Contains("user"))
                {
                    subTitle = "artist";
                    id = Regex.Match(_searchText, @"(?<=user/)\d+").Value;
                }
                else if (_searchText.Contains("special"))
                {
                    subTitle = "collect";
                    id = Regex.Match(_searchText, @"(?<=special/single/)\d+").Value;
                }
                else
                {
                    subTitle = "song";
                    id = Regex.Match(_searchText, @"(?<=sound/)\d+").Value;
                }
            }
            else if (_searchText.Contains("yinyuetai.com/"))
            {
                // This site is only handled as a song, with the id taken after video/.
                type = "yyt";
                subTitle = "song";
                id = Regex.Match(_searchText, @"(?<=video/)\d+").Value;
            }
            else
            {
                // Links of any other site give empty strings for all three values, which are still
                // passed to Search.
                type = "";
                subTitle = "";
                id = "";
            }
        }
        /// <summary>
        /// 加载结果
        /// </summary>
        private void LoadResultsToDgv()
        {
            // Null and empty lists both show a single placeholder row with a no-results message
            // across the six columns.
            if (_srList == null)
            {
                ControlThreadSafe(this.mySearchGrid, delegate
                {
                    this.mySearchGrid.Rows.Clear();
                    this.mySearchGrid.Rows.Add("", "没有搜索到任何结果！", "请更换关键词", "", "", "");
                });
            }
            else if(!(this._srList.Count > 0))
            {
                ControlThreadSafe(this.mySearchGrid, delegate
                {
                    this.mySearchGrid.Rows.Clear();
                    this.mySearchGrid.Rows.Add("", "没有搜索到任何结果！", "请更换关键词", "", "", "");
                });
            }
            else
                ControlThreadSafe(this.mySearchGrid, delegate
                {
                    this.mySearchGrid.Rows.Clear();
                    // index is the 1-based list position; it also increases for null entries, so a
                    // null entry leaves a gap in the numbering.
                    var index = 1;
                    foreach (var sr in _srList)
                    {
                        if (sr != null)
                        {
                            // Column content depends on each entry's Type: "fs", "bdy", "xly" and
                            // "yyt" have their own layouts, and the last column is normally the
                            // bit rate with "--MV" appended when an MV URL exists.
                            if (sr.Type == "fs")
                                this.mySearchGrid.Rows.Add(index, sr.Artist, sr.SongName, sr.AlbumArtist, sr.SubTitle,
                                   sr.BitRate +
                                   (string.IsNullOrEmpty(sr.MvUrl) ? "" : "--MV"));
                            else if (sr.Type == "bdy")
                                this.mySearchGrid.Rows.Add(index, sr.SubTitle, sr.SongName, sr.Year, sr.SubTitle
                                   , sr.BitRate + (string.IsNullOrEmpty(sr.MvUrl) ? "" : "--MV"));
                            else if (sr.Type == "xly")
                                this.mySearchGrid.Rows.Add(index, sr.Year, sr.SongName, "不同音质为备用地址", sr.SubTitle, sr.Size);
                            else if (sr.Type == "yyt")
                                this.mySearchGrid.Rows.Add(index, sr.Artist, sr.SongName, sr.Size, sr.TrackNum, sr.BitRate);
                            else if (this._type == "ll")
                                this.mySearchGrid.Rows.Add(index, sr.Artist, sr.SongName, sr.Album,
                                      sr.Type.ToUpper(),
                                      sr.BitRate + (string.IsNullOrEmpty(sr.MvUrl) ? "" : "--MV"));
                            else
                                this.mySearchGrid.Rows.Add(index, sr.Artist, sr.SongName, sr.Album, sr.TrackNum,
                                  sr.BitRate + (string.IsNullOrEmpty(sr.MvUrl) ? "" : "--MV"));
                        }
                        index++;
                    }
                });
        }
        /// <summary>
        /// 线程调度
        /// </summary>
        private void ControlThreadSafe(Control control, MethodInvoker function)
        {
            // Exceptions, including those thrown by function, are caught and written to the
            // console, so the calling thread continues.
            try
            {
                if (function != null && control != null)
                {
                    // From a worker thread, Control.Invoke runs function on the UI thread and
                    // blocks until it returns, keeping the caller's steps in order.
                    if (control.InvokeRequired)
                    {
                        control.Invoke(function);
                    }
                    else
                    {
                        function();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData equals Keys.Return only with no modifier keys held, so Shift+Enter does not
            // search.
            if (e.KeyData == Keys.Return)
            {
                btnSearch_Click(btnSearch, null);
            }
        }
        private void mySearchGrid_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            int index = e.RowIndex;
            // Rows outside the current list, such as the header with RowIndex -1 or the no-result
            // row after a search that gave no list, are ignored.
            if (this._srList != null && this._srList.Count > index && index >= 0)
            {
                // These entry types are opened in a browser at their SqUrl instead of being
                // played; iexplore.exe is tried if the default browser fails to start.
                if (this._srList[index].Type == "bdy" || _srList[index].Type == "yyt" || _srList[index].Type == "xly")
                {
                    try
                    {
                        System.Diagnostics.Process.Start(Music.CommonHelper.GetDefaultWebBrowserFilePath(), _srList[index].SqUrl);
                    }
                    catch (Exception)
                    {

                        System.Diagnostics.Process.Start("iexplore.exe", _srList[index].SqUrl);
                    }
                }
                else
                    this.Play(index);
            }
        }
        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="index"></param>
        private void Play(int index)
        {
            // Index is stored first, so next, previous and the grid selection follow it even if no
            // link is found below.
            _currentPlayIndex = index;
            var sr = _srList[index];
            // Quality comes from the listen radio buttons; later checks override earlier ones, and
            // "sq" is used when none is checked.
            string listenType = "sq";
            if (rdbListen128.Checked)
            {
                listenType = "lq";
            }
            if (rdbListen192.Checked)
            {
                listenType = "hq";
            }
            if (rdbListen320.Checked)
            {
                listenType = "sq";
            }
            if (rdbListenws.Checked)
            {
                listenType = "ws";
            }
            var link = GetSongUrl(sr, listenType);
            // A link containing "ape" is swapped for the result of the "sq" lookup.
            if (link != null && link.Contains("ape"))
            {
                link = GetSongUrl(sr, "sq");
            }
            // Without any usable link nothing is played.
            if (string.IsNullOrEmpty(link))
            {
                return;
            }
            // ShowPlayResult runs on the UI thread through myLrcPanel, since Play can be reached
            // from non-UI threads.
            ControlThreadSafe(this.myLrcPanel, delegate
            {
                ShowPlayResult(sr, link);
            });
        }
        /// <summary>
        /// 获取歌曲直链
        /// </summary>
        private string GetSongUrl(Music.SongResult srResult, string type)
        {
            // "quick" is resolved from the download radio buttons, falling back to "lq" when none
            // of ws, 320 or 192 is checked.
            if (type == "quick")
            {
                if (rdbDownws.Checked)
                {
                    type = "ws";
                }
                else if (rdbDown320.Checked)
                {
                    type = "sq";
                }
                else if (rdbDown192.Checked)
                {
                    type = "hq";
                }
                else
                {
                    type = "lq";
                }
            }

            // Removing "all" lets a type such as "sqall" pick the same URL as "sq".
            var t = type.Replace("all", "");

            switch (t)
            {

                // Each case falls back to lower quality: "ws" and "flac" try Flac, Aac, Sq, Hq
                // then Lq. A song with only HqUrl and LqUrl returns HqUrl, and LqUrl is returned
                // even when empty.
                case "ws":
                case "flac":
                    if (!string.IsNullOrEmpty(srResult.FlacUrl))
                    {
                        return srResult.FlacUrl;
                    }
                    if (!string.IsNullOrEmpty(srResult.AacUrl))
                    {
                        return srResult.AacUrl;
                    }
                    if (!string.IsNullOrEmpty(srResult.SqUrl))
                    {
                        return srResult.SqUrl;
                    }
                    if (string.IsNullOrEmpty(srResult.HqUrl))
                    {
                        return srResult.LqUrl;
                    }
                    return srResult.HqUrl;
                // "ape" uses the same chain as "flac" but tries AacUrl before FlacUrl.
                case "ape":
                    if (!string.IsNullOrEmpty(srResult.AacUrl))
                    {
                        return srResult.AacUrl;
                    }
                    if (!string.IsNullOrEmpty(srResult.FlacUrl))
                    {
                        return srResult.FlacUrl;
                    }
                    if (!string.IsNullOrEmpty(srResult.SqUrl))
                    {
                        return srResult.SqUrl;
                    }
                    if (string.IsNullOrEmpty(srResult.HqUrl))
                    {
                        return srResult.LqUrl;
                    }
                    return srResult.HqUrl;
                case "sq":
                    if (!string.IsNullOrEmpty(srResult.SqUrl))
                    {
                        return srResult.SqUrl;
                    }
                    if (string.IsNullOrEmpty(srResult.HqUrl))
                    {
                        return srResult.LqUrl;
                    }
                    return srResult.HqUrl;
                case "hq":
                    if (string.IsNullOrEmpty(srResult.HqUrl))
                    {
                        return srResult.LqUrl;
                    }
                    return srResult.HqUrl;
                case "lq":
                    return srResult.LqUrl;
                // Unknown types get the lowest-quality URL.
                default:
                    return srResult.LqUrl;
            }
        }
        #endregion

        private void MainFrm_SystemButtonMouseClick(object sender, SystemButtonMouseClickEventArgs e)
        {
            // Dispatches on the system button's Name; other buttons are ignored.
            if (e.Button.Name == "btnSkin")
            {
                OpenFileDialog ofd = new OpenFileDialog { Filter = "(*.jpg,*.png,*.jpeg,*.bmp|*.jpg;*.png;*.jpeg;*.bmp" };
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // Image.FromFile keeps the file open while the image is in use, so the image it
                    // replaces is disposed. The path is saved so the same background can be
                    // reloaded later.
                    var oldImage = BackgroundImage;
                    BackgroundImage = Image.FromFile(ofd.FileName);
                    // Old image is disposed only after the new one is assigned, so the form never
                    // refers to a disposed image.
                    oldImage?.Dispose();
                    Properties.Settings.Default.BackImagePath = ofd.FileName;
                    Properties.Settings.Default.Save();
                }
            }
            else if (e.Button.Name == "btnSetting")
            {
                Point point = base.PointToScreen(e.Button.Location);
                point.Y += e.Button.Size.Height + 1;
                // Settings button opens the same configured page as the logo, with iexplore.exe as
                // the fallback.
                string url = "http://" + ConfigurationManager.AppSettings["Address"] + "/demo.aspx";
                try
                {
                    System.Diagnostics.Process.Start(Music.CommonHelper.GetDefaultWebBrowserFilePath(), url);
                }
                catch (Exception)
                {
                    System.Diagnostics.Process.Start("iexplore.exe", url);
                }
            }
        }

        private void musicMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            var t = e.ClickedItem;
            btnSelect.Text = t.Text;
            // Menu item's Tag holds the source code stored in _type, used by keyword searches and
            // the grid layout; ToString on a null Tag throws, so each item needs one.
            this._type = t.Tag.ToString();
        }

        private void btnChangeMode_MouseClick(object sender, DuiMouseEventArgs e)
        {
            // Cycles 0, 1, 2 and back to 0; any other value also restarts at 0.
            if (_playMode == 0)
            {
                _playMode = 1;
            }
            else if (_playMode == 1)
            {
                _playMode = 2;
            }
            else
            {
                _playMode = 0;
            }
            // UI is refreshed first, then the mode is saved as LastPlayMode.
            InitPlayMode();
            Properties.Settings.Default.LastPlayMode = _playMode;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// 初始化播放模式
        /// </summary>
        private void InitPlayMode()
        {
            // Mode 1 is random, 2 single-track repeat and anything else sequential; each pressed
            // image is the hover image of the mode a click switches to.
            if (_playMode == 1)
            {
                labPlayMode.Text = "随机播放";
                btnChangeMode.NormalImage = Properties.Resources.suiji;
                btnChangeMode.HoverImage = Properties.Resources.suijihover;
                btnChangeMode.PressedImage = Properties.Resources.xunhuanhover;
            }
            else if (_playMode == 2)
            {
                labPlayMode.Text = "单曲循环";
                btnChangeMode.NormalImage = Properties.Resources.xunhuan;
                btnChangeMode.HoverImage = Properties.Resources.xunhuanhover;
                btnChangeMode.PressedImage = Properties.Resources.shunxunhover;
            }
            else
            {
                labPlayMode.Text = "顺序播放";
                btnChangeMode.NormalImage = Properties.Resources.shunxu;
                btnChangeMode.HoverImage = Properties.Resources.shunxunhover;
                btnChangeMode.PressedImage = Properties.Resources.suijihover;
            }
        }

        private void picSong_Click(object sender, EventArgs e)
        {
            // Opens the cover image URL of the current entry only when the list, the entry and its
            // PicUrl are all present.
            if (_srList != null && _srList.Count > 0 && _srList[_currentPlayIndex] != null && !string.IsNullOrEmpty(_srList[_currentPlayIndex].PicUrl))
            {
                try
                {
                    System.Diagnostics.Process.Start(Music.CommonHelper.GetDefaultWebBrowserFilePath(), _srList[_currentPlayIndex].PicUrl);
                }
                catch (Exception)
                {

                    System.Diagnostics.Process.Start("iexplore.exe", _srList[_currentPlayIndex].PicUrl);
                }
            }
        }

        private void labSongName_MouseClick(object sender, DuiMouseEventArgs e)
        {
            // Copies the song title shown in the label to the clipboard.
            Clipboard.SetText(labSongName.Text);
        }
    }
}
