/*
 * Main window of a music player. On load it starts the BASS audio library, restores saved settings
 * into the controls and may check for a newer version on a pool thread. PlaySong swaps the BASS
 * stream handle in _stream for a new URL stream and starts a 200 ms BASS timer. Each tick moves
 * the progress bar, time label and lyric labels, and when the stream stops it picks the next entry
 * of _srList by _playMode. InitBass must run before PlaySong, because it creates _updateTimer.
 */
namespace MiviVio
{
    using DSkin;
    using DSkin.Controls;
    using DSkin.DirectUI;
    using DSkin.Forms;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Tags;
    using MiviVio.Music;

    public partial class MainFrm : DSkinForm
    {
        private readonly List<TaskInfo> _tasks = new List<TaskInfo>();
        private int _downNum;
        /// <summary>
        /// Songs that auto-advance plays from; when it is null or empty, a stopped stream is not
        /// followed by another song.
        /// </summary>
        private List<SongResult> _srList = new List<SongResult>();
        /// <summary>
        /// BASS handle of the current stream, 0 when creation failed; PlaySong frees it before
        /// opening the next one.
        /// </summary>
        private int _stream;
        /// <summary>
        /// Index into _srList for the repeat case of auto-advance; reset to 0 when it falls outside
        /// the list.
        /// </summary>
        private int _currentPlayIndex;
        /// <summary>
        /// Volume as a percent: PlaySong divides it by 100f for the BASS volume attribute, so 75
        /// becomes 0.75.
        /// </summary>
        private int _currentVolume;
        private bool _isSilent;
        private BASSTimer _updateTimer;
        private string _searchText;
        private int _pageIndex;
        private string _type;
        /// <summary>
        /// While true, a stopped stream does not trigger auto-advance or reset the play button.
        /// </summary>
        private bool _playError;
        /// <summary>
        /// Auto-advance rule read by the tick: 0 plays the next song, 1 a random one, any other
        /// value replays _currentPlayIndex.
        /// </summary>
        private int _playMode;
        /// <summary>
        /// While true, the tick leaves the progress bar, time label and lyrics untouched.
        /// </summary>
        private bool _isDrag;
        private string[] _txts;
        /// <summary>
        /// Lyric start times in seconds, parallel to the labels in myLrcPanel; the tick reads
        /// _times[i + 1] for i up to Controls.Count - 2, so it needs an entry for each label.
        /// </summary>
        private double[] _times;
        private DSkin.DirectUI.DuiButton btnVolume;
        private System.ComponentModel.IContainer components;
        private DSkinBaseControl panelBtm;
        private DuiLabel labPlayMode;
        private DuiButton btnChangeMode;
        private DuiLabel labTime;
        private DuiLabel labSongName;
        private DuiButton btnNext;
        private DuiButton btnPlay;
        private DuiButton btnPriv;
        private DSkinTrackBar timeProgress;
        private DSkinTrackBar trackVolume;
        private DSkinDragBar dSkinDragBar;
        private DSkinTabControl myMainTab;
        private DSkinTabBar dSkinTabBar1;
        private DSkinTabItem tabSearch;
        private DSkinTabItem tabFm;
        private DSkinTabItem dSkinTabItem1;
        private DSkinTabItem tabSuggest;
        private DSkinTabItem tabPlay;
        private DSkinTabItem dSkinTabItem2;
        private DSkinTabItem tabDown;
        private DSkinTabItem tabDownSetting;
        private DSkinTabPage dSkinTabPage7;
        private DSkinTabPage dSkinTabPage8;
        private DSkinTabPage dSkinTabPage6;
        private DSkinTabPage myLrcPanel;
        private DSkinTabPage dSkinTabPage3;
        private DSkinTabPage dSkinTabPage2;
        private DSkinTabPage mySearchPage;
        private DSkinTabItem dSkinTabItem3;
        private DSkinTabItem tabSetting;
        private DSkinButton btnSearch;
        private PictureBox picSong;
        private DSkinTabItem tabSkinSetting;
        private DSkinTabPage dSkinTabPage5;
        private DSkinContextMenuStrip musicMenu;
        private ToolStripMenuItem toolMenuWy;
        private ToolStripMenuItem toolMenuDx;
        private ToolStripMenuItem toolMenuMg;
        private ToolStripMenuItem toolMenuLl;
        private ToolStripMenuItem toolMenuQq;
        private ToolStripMenuItem toolMenuXm;
        private ToolStripMenuItem toolMenuTt;
        private ToolStripMenuItem toolMenuBd;
        private ToolStripMenuItem toolMenuKw;
        private ToolStripMenuItem toolMenuKg;
        private ToolStripMenuItem toolMenuDm;
        private ToolStripMenuItem toolMenuFs;
        private ToolStripMenuItem toolMenuPan;
        private ControlHost controlHost2;
        private DSkinDataGridView myDowngrid;
        private DSkinDataGridView myDownHistory;
        private ControlHost controlHost1;
        private DSkinPanel dSkinPanel1;
        private DSkinButton btnChangePath;
        private DSkinTextBox txtDownBase;
        private DSkinLabel dSkinLabel1;
        private DSkinPanel dSkinPanel2;
        private DSkinNumericUpDown txtDownMax;
        private DSkinLabel dSkinLabel2;
        private DSkinCheckBox chbDownInfo;
        private DSkinCheckBox chbDownPic;
        private DSkinCheckBox chbDownLrc;
        private DSkinPanel dSkinPanel3;
        private DSkinRadioButton rdbDown128;
        private DSkinLabel dSkinLabel3;
        private DSkinRadioButton rdbDownws;
        private DSkinRadioButton rdbDown320;
        private DSkinRadioButton rdbDown192;
        private DSkinPanel dSkinPanel4;
        private DSkinRadioButton rdbDownUser;
        private DSkinLabel dSkinLabel5;
        private DSkinRadioButton rdbDownAuto;
        private DSkinRadioButton rdbDownBase;
        private DSkinLabel dSkinLabel4;
        private DSkinLabel dSkinLabel6;
        private DSkinTextBox txtPathType;
        private DSkinPanel dSkinPanel5;
        private DSkinLabel dSkinLabel7;
        private DSkinTextBox txtNameType;
        private DSkinLabel dSkinLabel8;
        private DSkinRadioButton rdbNameAuto;
        private DSkinLabel dSkinLabel9;
        private DSkinRadioButton rdbNameUser;
        private DSkinContextMenuStrip gridMenu;
        private ToolStripMenuItem privPageMenuItem;
        private ToolStripMenuItem nextPageMenuItem;
        private ToolStripMenuItem downQuickMenuItem;
        private ToolStripMenuItem copyNameMenuItem;
        private ToolStripMenuItem copyMenuItem;
        private ToolStripMenuItem qQ空间专用地址ToolStripMenuItem;
        private ToolStripMenuItem flac链接ToolStripMenuItem;
        private ToolStripMenuItem ape链接ToolStripMenuItem;
        private ToolStripMenuItem k链接ToolStripMenuItem;
        private ToolStripMenuItem k链接ToolStripMenuItem1;
        private ToolStripMenuItem k链接ToolStripMenuItem2;
        private ToolStripMenuItem 图片链接ToolStripMenuItem;
        private ToolStripMenuItem lRC地址ToolStripMenuItem;
        private ToolStripMenuItem 高品质视频ToolStripMenuItem;
        private ToolStripMenuItem 高清MVToolStripMenuItem;
        private ToolStripMenuItem downMenuItem;
        private ToolStripMenuItem 无损ToolStripMenuItem;
        private ToolStripMenuItem 无损品质ApeToolStripMenuItem;
        private ToolStripMenuItem 超品质320KToolStripMenuItem;
        private ToolStripMenuItem 高品质192KToolStripMenuItem;
        private ToolStripMenuItem 低品质128KToolStripMenuItem;
        private ToolStripMenuItem downAllMenuItem;
        private ToolStripMenuItem 优先FlacToolStripMenuItem;
        private ToolStripMenuItem 优先320KToolStripMenuItem;
        private ToolStripMenuItem 优先192KToolStripMenuItem;
        private ToolStripMenuItem 优先128KToolStripMenuItem;
        private ToolStripMenuItem searchArtistMenuItem;
        private ToolStripMenuItem searchAlbumMenuItem;
        private System.Windows.Forms.Timer timerDown;
        private ToolStripMenuItem ape优先ToolStripMenuItem;
        private DSkinPanel dSkinPanel7;
        private DSkinRadioButton rdbColorUser;
        private DSkinRadioButton rdbColorPicBtm;
        private DSkinLabel dSkinLabel11;
        private DSkinRadioButton rdbColorPic;
        private DSkinTrackBar trackColorOpacity;
        private DSkinLabel dSkinLabel12;
        private DSkinRadioButton rdbColorPicHeader;
        private DataGridViewTextBoxColumn Column11;
        private DataGridViewTextBoxColumn Column10;
        private DataGridViewTextBoxColumn Column9;
        private DataGridViewTextBoxColumn Column8;
        private DSkinContextMenuStrip downMenu;
        private ToolStripMenuItem pauseTaskMenu;
        private ToolStripMenuItem resumeTaskMenu;
        private ToolStripMenuItem deleteTaskMenu;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DSkinButton picLogo;
        private DSkinPanel searchBoxPanel;
        private DSkinTextBox txtSearch;
        private DSkinPanel dSkinPanel9;
        private DSkinButton cmbSelect;
        private DSkinLabel btnSelect;
        private DSkinPanel dSkinPanel10;
        private DSkinCheckBox chbCopy;
        private DSkinLabel dSkinLabel18;
        private DSkinLabel dSkinLabel10;
        private DSkinRadioButton rdbListen128;
        private DSkinRadioButton rdbListen192;
        private DSkinRadioButton rdbListen320;
        private DSkinRadioButton rdbListenws;
        private DSkinPanel dSkinPanel6;
        private DSkinLabel dSkinLabel15;
        private DSkinCheckBox chbProxy;
        private DSkinLabel dSkinLabel13;
        private DSkinTextBox txtIp;
        private DSkinLabel dSkinLabel14;
        private DSkinTextBox txtPort;
        private DSkinLabel dSkinLabel17;
        private DSkinTextBox txtUserName;
        private DSkinLabel dSkinLabel16;
        private DSkinTextBox txtPwd;
        private DSkinPanel dSkinPanel8;
        private DSkinCheckBox chbUpdate;
        private DSkinLabel dSkinLabel19;
        private ToolStripMenuItem toolMenuLr;
        private ToolStripMenuItem toolMenuEcho;
        private ToolStripMenuItem MenuItemSina;
        private ToolStripMenuItem toolMenuYyt;
        private ToolStripMenuItem toolMenuMiui;
        private ToolStripMenuItem toolMenuXmly;
        private DSkinPanel dSkinPanel12;
        private DSkinNumericUpDown txtLrcNum;
        private DSkinCheckBox chbEnableLrc;
        private DSkinLabel dSkinLabel20;
        private DSkinLabel dSkinLabel21;
        private ControlHost controlHost3;
        private DSkinDataGridView mySearchGrid;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column6;
        private DSkinNumericUpDown txtLrcTime;
        private DSkinLabel dSkinLabel22;
        private DSkinCheckBox chbLrcAuto;
        private DSkinPanel dSkinPanel13;
        private DSkinLabel txtAboutSoft;
        /// <summary>
        /// Colour of each lyric line that is not the current one.
        /// </summary>
        private readonly Color _lrcColor = Color.DarkCyan;
        /// <summary>
        /// Stays true until InitControls ends, so background changes made while settings load don't
        /// re-run the colour handler.
        /// </summary>
        private bool _isInit = true;
        private MiviVio.Music.Lyric _lrc;
        /// <summary>
        /// Highlighted lyric label; it keeps its value across ticks in which no time interval
        /// matches.
        /// </summary>
        private int _currentLabelIndex;
        /// <summary>
        /// Playback position in seconds plus the LrcTime offset; at 30.0 s with LrcTime 0.5 it is
        /// 30.5, so lines are matched half a second early.
        /// </summary>
        private double _current;
        private bool _isShowed;


        /// <summary>
        /// Settings, audio and control values are set up in MainFrm_Load, not here.
        /// </summary>
        public MainFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BASS and Xl.XL_Init start before InitControls restores settings. The update check runs
        /// only when enabled and LastCheck is more than one day old: a check 30 hours ago
        /// qualifies, one 20 hours ago does not.
        /// </summary>
        private void MainFrm_Load(object sender, EventArgs e)
        {
            InitBass();
            Xl.XL_Init();
            InitControls();
            if (chbUpdate.Checked && (DateTime.Now - MiviVio.Properties.Settings.Default.LastCheck > new TimeSpan(1, 0, 0, 0)))
            {
                // The HTTP request runs off the UI thread, and LastCheck is saved only after
                // CheckUpdate returns.
                ThreadPool.QueueUserWorkItem(a =>
                {
                    CheckUpdate();
                    MiviVio.Properties.Settings.Default.LastCheck = DateTime.Now;
                    MiviVio.Properties.Settings.Default.Save();
                });
            }
        }

        /// <summary>
        /// Registers with BassNet before BASS_Init, then creates the progress timer. Any exception
        /// is written to the log rather than stopping the load.
        /// </summary>
        private void InitBass()
        {
            try
            {
                BassNet.Registration("registered-user@example.com", "YOUR-BASS-REGISTRATION-KEY");
                // -1 selects the default output device and the rate is 44100 Hz. The form handle is
                // the window BASS is bound to.
                if (Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, base.Handle))
                {
                    BASS_INFO lpinfo = new BASS_INFO();
                    Bass.BASS_GetInfo(lpinfo);
                }
                else
                {
                    // A failed init only warns; the timer below is still created, so _updateTimer
                    // is not null when PlaySong runs.
                    MessageBox.Show("Bass_Init error!--请检查电脑的音频输出设备是否正常工作。");
                }
                // The null check keeps a single timer and a single Tick handler even if InitBass
                // runs again.
                if (_updateTimer == null)
                {
                    _updateTimer = new BASSTimer(200);
                    _updateTimer.Tick += new EventHandler(timerUpdate_Tick);
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.ToString());
            }
        }

        /// <summary>
        /// Works from the channel state: while playing it updates the display, in any other active
        /// state it does nothing, and once stopped it auto-advances unless _playError is set.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            BASSActive active = Bass.BASS_ChannelIsActive(_stream);
            if (active != BASSActive.BASS_ACTIVE_STOPPED)
            {
                if (active != BASSActive.BASS_ACTIVE_PLAYING)
                {
                    // Paused or stalled channels keep the progress and lyrics where they are.
                    return;
                }
                long pos = Bass.BASS_ChannelGetPosition(_stream);
                long length = Bass.BASS_ChannelGetLength(_stream);
                // Maps the byte position onto the track bar range, multiplying before dividing so
                // integer division keeps precision. With Maximum 1000, pos 2,000,000 and length
                // 8,000,000, the value is 250.
                long progress = (timeProgress.Maximum * pos) / length;
                if (!_isDrag)
                {
                    timeProgress.Value = (int)progress;
                    double total = Bass.BASS_ChannelBytes2Seconds(_stream, length);
                    double now = Bass.BASS_ChannelBytes2Seconds(_stream, pos);
                    labTime.Text = Utils.FixTimespan(now, "MMSS") + "/" + Utils.FixTimespan(total, "MMSS");
                    _current = now + MiviVio.Properties.Settings.Default.LrcTime;
                    // The lyric highlight and scroll run in a delegate passed to
                    // ControlThreadSafe; an exception inside it is caught there and doesn't reach
                    // the timer.
                    ControlThreadSafe(myLrcPanel, delegate
                    {
                        try
                        {
                            if (_times != null)
                            {
                                // Label i is current when _times[i] <= _current < _times[i + 1],
                                // so the last label is never matched. shift moves that label's
                                // centre to the panel's vertical centre: panel height 400, label
                                // height 30, top 250 gives 200 - 15 - 250 = -65, so it moves up 65
                                // px.
                                int shift = 0;
                                for (int i = 0; i < myLrcPanel.Controls.Count; i++)
                                {
                                    if ((i != (myLrcPanel.Controls.Count - 1)) && ((_current >= _times[i]) && (_current < _times[i + 1])))
                                    {
                                        _currentLabelIndex = i;
                                        shift = (myLrcPanel.Height / 2) - (myLrcPanel.Controls[i].Height / 2) - myLrcPanel.Controls[i].Top;
                                        break;
                                    }
                                }
                                // Highlights the first line before any interval has matched, so it
                                // shows as current from the start.
                                if (_currentLabelIndex == 0)
                                {
                                    myLrcPanel.Controls[_currentLabelIndex].ForeColor = Color.OrangeRed;
                                    myLrcPanel.Controls[_currentLabelIndex].Font = new Font("微软雅黑", 13.5f);
                                }
                                // A shift of 0 means no interval matched or the current label is
                                // already centred, so the colours and positions stay as they are.
                                if (shift != 0)
                                {
                                    for (int j = 0; j < myLrcPanel.Controls.Count; j++)
                                    {
                                        // The last label is neither restyled nor moved by this
                                        // loop.
                                        if (j != (myLrcPanel.Controls.Count - 1))
                                        {
                                            // The current line gets OrangeRed at 13.5 pt; every
                                            // other line gets _lrcColor at 12 pt.
                                            if (_currentLabelIndex == j)
                                            {
                                                myLrcPanel.Controls[_currentLabelIndex].ForeColor = Color.OrangeRed;
                                                myLrcPanel.Controls[_currentLabelIndex].Font = new Font("微软雅黑", 13.5f);
                                            }
                                            else
                                            {
                                                myLrcPanel.Controls[j].ForeColor = _lrcColor;
                                                myLrcPanel.Controls[j].Font = new Font("微软雅黑", 12f);
                                            }
                                            // Downward shifts, and upward shifts of more than 120
                                            // px, jump the full distance. An upward shift of up to
                                            // 120 px with EnableLrc on moves shift / (10 - LrcSpeed)
                                            // per tick instead. For example, shift -60 with LrcSpeed
                                            // 4 moves 10 px, and later ticks close the rest.
                                            // LrcSpeed must stay below 10.
                                            myLrcPanel.Controls[j].Location = new Point(myLrcPanel.Controls[j].Location.X, myLrcPanel.Controls[j].Location.Y + ((!((shift <= 0) && (Math.Abs(shift) <= 120))) ? shift : (MiviVio.Properties.Settings.Default.EnableLrc ? (shift / (10 - MiviVio.Properties.Settings.Default.LrcSpeed)) : shift)));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
            }
            else if (!_playError)
            {
                // The stream has stopped without an error: reset the progress bar and play button
                // images, then choose what plays next.
                timeProgress.Value = 0;
                btnPlay.NormalImage = MiviVio.Properties.Resources.play;
                btnPlay.HoverImage = MiviVio.Properties.Resources.playhover;
                btnPlay.PressedImage = MiviVio.Properties.Resources.zanhover;
                if (_srList != null)
                {
                    if (_srList.Count > 0)
                    {
                        // Mode 0 goes through the Next button handler; mode 1 picks an index in
                        // [0, Count). Other modes replay _currentPlayIndex, and an index past the
                        // end restarts at 0: with index 7 and a list cut to 5, it plays 0.
                        switch (_playMode)
                        {
                            case 0:
                                btnNext_MouseClick(btnNext, null);
                                break;

                            case 1:
                                // The seed is the current millisecond, so only 1000 different
                                // sequences are possible.
                                Play(new Random(DateTime.Now.Millisecond).Next(0, _srList.Count));
                                break;

                            default:
                                if (_currentPlayIndex >= _srList.Count)
                                {
                                    _currentPlayIndex = 0;
                                }
                                Play(_currentPlayIndex);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when a URL stream was created and started. It frees the old stream
        /// before checking the URL, so a rejected URL still stops the previous song; on failure it
        /// logs the BASS error code.
        /// </summary>
        private bool PlaySong(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            // Makes sure BASS output is running before a new channel is played.
            if (Bass.BASS_ChannelIsActive(_stream) != BASSActive.BASS_ACTIVE_PLAYING)
            {
                Bass.BASS_Start();
            }
            Bass.BASS_StreamFree(_stream);
            // Any URL containing "http" anywhere passes, including https URLs.
            if (!url.Contains("http"))
            {
                return false;
            }
            _stream = Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
            // A handle of 0 means creation failed; restart = true plays from the beginning.
            if ((_stream != 0) && Bass.BASS_ChannelPlay(_stream, true))
            {
                // The timer starts only once playback has begun, which lets the tick report
                // progress and auto-advance.
                _updateTimer.Start();
                try
                {
                    // Applies the stored volume to each new stream, since a fresh channel does not
                    // carry over the previous one's setting.
                    Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, _currentVolume / 100f);
                }
                catch (Exception exception)
                {
                    AddLog(exception.ToString());
                }
                return true;
            }
            AddLog(string.Format("Error={0}", Bass.BASS_ErrorGetCode()));
            return false;
        }

        /// <summary>
        /// Asks the Address server for the newest version and tells the user, on the UI thread,
        /// when it is newer than this build.
        /// </summary>
        private void CheckUpdate()
        {
            // A null response becomes an empty string, TryParse fails and no message appears.
            // Versions are compared field by field with this assembly's version, not as text.
            string newest = CommonHelper.GetHtmlContent("http://" + SearchAction.Address + "/musicspy/version.aspx", System.Text.Encoding.UTF8);
            Version version;
            if (Version.TryParse((newest ?? "").Trim(), out version) && version > GetType().Assembly.GetName().Version)
            {
                // CheckUpdate runs on a pool thread, so the message box is posted to the UI thread
                // with BeginInvoke, which doesn't wait for it.
                BeginInvoke(new MethodInvoker(delegate
                {
                    MessageBox.Show("发现新版本 " + version + "，请到官网下载。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }));
            }
        }

        /// <summary>
        /// Sets the tab icons and menu layout, then copies every saved setting into its control. It
        /// calls ChangeBackColor before clearing _isInit, then may paste the clipboard into the
        /// search box and focus it.
        /// </summary>
        private void InitControls()
        {
            tabFm.Image = MyPicture.IconFmNormal;
            tabPlay.Image = MyPicture.IconPlayNormal;
            tabSuggest.Image = MyPicture.IconJxNormal;
            tabSearch.Image = MyPicture.IconMusicNormal;
            tabSetting.Image = MyPicture.IconSettingNormal;
            tabDown.Image = MyPicture.IconDownManagerNormal;
            tabSkinSetting.Image = MyPicture.IconSkinSettingNormal;
            tabDownSetting.Image = MyPicture.IconDownSettingNormal;
            // Each gridMenu item's drop-down is shown without the image margin.
            foreach (ToolStripMenuItem item in gridMenu.Items)
            {
                ((ToolStripDropDownMenu)item.DropDown).ShowImageMargin = false;
            }
            // The background loads only when a path is saved and the file exists; Image.FromFile
            // keeps the file open while the image is in use.
            if (!(string.IsNullOrEmpty(MiviVio.Properties.Settings.Default.BackImagePath) || !File.Exists(MiviVio.Properties.Settings.Default.BackImagePath)))
            {
                base.BackgroundImage = Image.FromFile(MiviVio.Properties.Settings.Default.BackImagePath);
            }
            // The volume is restored before any stream exists; PlaySong applies it when a song
            // starts.
            _currentVolume = MiviVio.Properties.Settings.Default.LastVolume;
            trackVolume.Value = _currentVolume;
            _playMode = MiviVio.Properties.Settings.Default.LastPlayMode;
            InitPlayMode();

            _type = MiviVio.Properties.Settings.Default.SearchType;
            // The search type button takes its text from the musicMenu item whose Tag equals
            // _type. A later match overrides an earlier one, and with no match the designer text
            // stays.
            for (int i = 0; i < musicMenu.Items.Count; i++)
            {
                if (musicMenu.Items[i].Tag.ToString() == _type)
                {
                    btnSelect.Text = musicMenu.Items[i].Text;
                }
            }
            // When DownBase holds this exact marker value, a notice is shown and the path box gets
            // a default path text instead of the stored value.
            if (MiviVio.Properties.Settings.Default.DownBase == "NorsaZo")
            {
                MessageBox.Show("本软件为音乐间谍V3.4反编译二次开发复活版,支持网易,QQ,酷狗,酷我." + "\r\n                                                                             By 示例作者", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtDownBase.Text = "程序根目录\\Music";
            }
            else
            {
                txtDownBase.Text = MiviVio.Properties.Settings.Default.DownBase;
            }
            txtDownMax.Value = MiviVio.Properties.Settings.Default.DownMax;
            chbDownLrc.Checked = MiviVio.Properties.Settings.Default.DownLrc;
            chbDownPic.Checked = MiviVio.Properties.Settings.Default.DownPic;
            chbDownInfo.Checked = MiviVio.Properties.Settings.Default.DownInfo;
            // Each radio group is driven by a saved integer: PathChoose 0–2, NameChoose 0–1,
            // DownQuality, ListenQuality and MainColorMode 0–3. A value outside its range leaves
            // every button in the group unchecked.
            rdbDownBase.Checked = MiviVio.Properties.Settings.Default.PathChoose == 0;
            rdbDownAuto.Checked = MiviVio.Properties.Settings.Default.PathChoose == 1;
            rdbDownUser.Checked = MiviVio.Properties.Settings.Default.PathChoose == 2;
            txtPathType.Text = MiviVio.Properties.Settings.Default.PathType;
            rdbNameAuto.Checked = MiviVio.Properties.Settings.Default.NameChoose == 0;
            rdbNameUser.Checked = MiviVio.Properties.Settings.Default.NameChoose == 1;
            txtNameType.Text = MiviVio.Properties.Settings.Default.NameType;
            chbProxy.Checked = MiviVio.Properties.Settings.Default.UseProxy;
            txtIp.Text = MiviVio.Properties.Settings.Default.ProxyIp;
            txtPort.Text = MiviVio.Properties.Settings.Default.ProxyPort;
            txtUserName.Text = MiviVio.Properties.Settings.Default.ProxyName;
            txtPwd.Text = MiviVio.Properties.Settings.Default.ProxyPwd;
            rdbDown128.Checked = MiviVio.Properties.Settings.Default.DownQuality == 0;
            rdbDown192.Checked = MiviVio.Properties.Settings.Default.DownQuality == 1;
            rdbDown320.Checked = MiviVio.Properties.Settings.Default.DownQuality == 2;
            rdbDownws.Checked = MiviVio.Properties.Settings.Default.DownQuality == 3;
            rdbListen128.Checked = MiviVio.Properties.Settings.Default.ListenQuality == 0;
            rdbListen192.Checked = MiviVio.Properties.Settings.Default.ListenQuality == 1;
            rdbListen320.Checked = MiviVio.Properties.Settings.Default.ListenQuality == 2;
            rdbListenws.Checked = MiviVio.Properties.Settings.Default.ListenQuality == 3;
            rdbColorUser.Checked = MiviVio.Properties.Settings.Default.MainColorMode == 0;
            rdbColorPic.Checked = MiviVio.Properties.Settings.Default.MainColorMode == 1;
            rdbColorPicHeader.Checked = MiviVio.Properties.Settings.Default.MainColorMode == 2;
            rdbColorPicBtm.Checked = MiviVio.Properties.Settings.Default.MainColorMode == 3;
            trackColorOpacity.Value = MiviVio.Properties.Settings.Default.ColorOpacity;
            chbCopy.Checked = MiviVio.Properties.Settings.Default.CopySetting;
            chbUpdate.Checked = MiviVio.Properties.Settings.Default.UpdateSetting;
            chbEnableLrc.Checked = MiviVio.Properties.Settings.Default.EnableLrc;
            txtLrcNum.Value = MiviVio.Properties.Settings.Default.LrcSpeed;
            chbLrcAuto.Checked = MiviVio.Properties.Settings.Default.LrcAuto;
            txtLrcTime.Value = (decimal)MiviVio.Properties.Settings.Default.LrcTime;
            // The colour is applied while _isInit is still true, so the background handler doesn't
            // run it a second time.
            ChangeBackColor();
            // From here on, a change of background image re-runs the colour handler.
            _isInit = false;
            if (chbCopy.Checked)
            {
                // When enabled, the clipboard text is pasted into the search box at startup.
                txtSearch.Text = Clipboard.GetText();
            }
            base.ActiveControl = txtSearch;
            txtSearch.Focus();
        }

        /// <summary>
        /// After startup, a new background image re-applies the main colour through the
        /// rdbColorUser handler, which may take its colour from the picture.
        /// </summary>
        private void MainFrm_BackgroundImageChanged(object sender, EventArgs e)
        {
            if (!_isInit)
            {
                rdbColorUser_CheckedChanged(rdbColorUser, null);
            }
        }
    }
}
