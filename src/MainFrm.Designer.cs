namespace MiviVio
{
    using DSkin.Controls;
    using DSkin.DirectUI;
    using DSkin.Forms;
    using Music;
    using Properties;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class MainFrm : DSkinForm
    {
        private void chbProxy_CheckedChanged(object sender, EventArgs e)
        {
            CommonHelper.UseProxy = chbProxy.Checked;
            CommonHelper.ProxyIp = txtIp.Text.Trim();
            CommonHelper.ProxyPort = txtPort.Text.Trim();
            CommonHelper.ProxyName = txtUserName.Text.Trim();
            CommonHelper.ProxyPwd = txtPwd.Text.Trim();
        }

        private void myDowngrid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                downMenu.Show(myDowngrid, e.X, e.Y);
            }
        }

        private void pauseTaskMenu_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in myDowngrid.SelectedRows)
            {
                int index = row.Index;
                if (index < _tasks.Count)
                {
                    TaskInfo info = _tasks[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        Xl.XL_QueryTaskInfoEx(info.TaskIntPtr, info.DwDownTaskInfo);
                        if (info.DwDownTaskInfo.stat == Xl.DownTaskStatus.TscDownload)
                        {
                            Xl.XL_StopTask(info.TaskIntPtr);
                            _downNum--;
                        }
                        info.UserPause = true;
                        ControlThreadSafe(myDowngrid, delegate
                        {
                            SetDownloadPaused(index);
                        });
                    }
                }
            }
        }

        private void resumeTaskMenu_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in myDowngrid.SelectedRows)
            {
                int index = row.Index;
                if (index < _tasks.Count)
                {
                    TaskInfo info = _tasks[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        Xl.XL_QueryTaskInfoEx(info.TaskIntPtr, info.DwDownTaskInfo);
                        if (info.DwDownTaskInfo.stat == Xl.DownTaskStatus.TscPause && Xl.XL_StartTask(info.TaskIntPtr))
                        {
                            _downNum++;
                        }
                        info.UserPause = false;
                        ControlThreadSafe(myDowngrid, delegate
                        {
                            SetDownloadReady(index);
                        });
                    }
                }
            }
        }

        private void deleteTaskMenu_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in myDowngrid.SelectedRows)
            {
                int index = row.Index;
                if (index < _tasks.Count)
                {
                    TaskInfo info = _tasks[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        Xl.XL_QueryTaskInfoEx(info.TaskIntPtr, info.DwDownTaskInfo);
                        if (info.DwDownTaskInfo.stat == Xl.DownTaskStatus.TscDownload)
                        {
                            _downNum--;
                        }
                        Xl.XL_DeleteTask(info.TaskIntPtr);
                        Xl.XL_DelTempFile(info.TaskParam);
                        _tasks.Remove(info);
                        ControlThreadSafe(myDowngrid, delegate
                        {
                            RemoveDownloadRow(index);
                        });
                    }
                }
            }
        }

        private void myDownHistory_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }
            string folder = myDownHistory.Rows[e.RowIndex].Cells[3].Value.ToString();
            if (System.IO.Directory.Exists(folder))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Explorer.exe")
                {
                    Arguments = "\"" + folder + "\""
                });
            }
        }

        private void cmbSelect_Click(object sender, EventArgs e)
        {
            musicMenu.Show(btnSelect, new Point(-1, 24));
        }

        private void chbEnableLrc_CheckedChanged(object sender, EventArgs e)
        {
            if (_isInit)
            {
                return;
            }
            Settings.Default.EnableLrc = chbEnableLrc.Checked;
            Settings.Default.LrcSpeed = (int)txtLrcNum.Value;
            Settings.Default.Save();
        }

        private void chbLrcAuto_CheckedChanged(object sender, EventArgs e)
        {
            if (_isInit)
            {
                return;
            }
            Settings.Default.LrcAuto = chbLrcAuto.Checked;
            Settings.Default.LrcTime = (float)txtLrcTime.Value;
            Settings.Default.Save();
        }

        private DSkinCheckBox checkDownMsg;
        private YaNotifier cnYaNotifier;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            cnYaNotifier = new YaNotifier(components);
            timerDown = new Timer(components) { Interval = 500 };
            timerDown.Tick += new EventHandler(timerDown_Tick);

            // Source menu: each Tag is the source code sent to the server.
            musicMenu = new DSkinContextMenuStrip(components);
            toolMenuWy = new ToolStripMenuItem("网易云音乐") { Tag = "wy" };
            toolMenuQq = new ToolStripMenuItem("QQ音乐") { Tag = "qq" };
            toolMenuKg = new ToolStripMenuItem("酷狗音乐") { Tag = "kg" };
            toolMenuKw = new ToolStripMenuItem("酷我音乐") { Tag = "kw" };
            toolMenuXm = new ToolStripMenuItem("虾米音乐") { Tag = "xm" };
            toolMenuBd = new ToolStripMenuItem("百度音乐") { Tag = "bd" };
            toolMenuDm = new ToolStripMenuItem("多米音乐") { Tag = "dm" };
            toolMenuTt = new ToolStripMenuItem("天天动听") { Tag = "tt" };
            toolMenuDx = new ToolStripMenuItem("爱音乐") { Tag = "dx" };
            toolMenuMg = new ToolStripMenuItem("咪咕音乐") { Tag = "mg" };
            toolMenuMiui = new ToolStripMenuItem("小米音乐") { Tag = "miui" };
            MenuItemSina = new ToolStripMenuItem("新浪音乐") { Tag = "sina" };
            toolMenuXmly = new ToolStripMenuItem("喜马拉雅") { Tag = "xmly" };
            toolMenuEcho = new ToolStripMenuItem("echo回声") { Tag = "echo" };
            toolMenuFs = new ToolStripMenuItem("5sing") { Tag = "fs" };
            toolMenuYyt = new ToolStripMenuItem("音悦台MV") { Tag = "yyt" };
            toolMenuPan = new ToolStripMenuItem("百度云盘") { Tag = "bdy" };
            toolMenuLr = new ToolStripMenuItem("迅雷资源") { Tag = "xly" };
            toolMenuLl = new ToolStripMenuItem("全网搜索") { Tag = "ll" };
            musicMenu.Items.AddRange(new ToolStripItem[] { toolMenuWy, toolMenuQq, toolMenuKg, toolMenuKw, toolMenuXm, toolMenuBd, toolMenuDm, toolMenuTt, toolMenuDx, toolMenuMg, toolMenuMiui, MenuItemSina, toolMenuXmly, toolMenuEcho, toolMenuFs, toolMenuYyt, toolMenuPan, toolMenuLr, toolMenuLl });
            musicMenu.ItemClicked += new ToolStripItemClickedEventHandler(musicMenu_ItemClicked);

            // Result grid menu.
            gridMenu = new DSkinContextMenuStrip(components);
            privPageMenuItem = new ToolStripMenuItem("上一页");
            nextPageMenuItem = new ToolStripMenuItem("下一页");
            downQuickMenuItem = new ToolStripMenuItem("快速下载") { Tag = "quick" };
            copyNameMenuItem = new ToolStripMenuItem("复制歌名") { Tag = "copyName" };
            qQ空间专用地址ToolStripMenuItem = new ToolStripMenuItem("QQ空间专用地址") { Tag = "copyQzone" };
            flac链接ToolStripMenuItem = new ToolStripMenuItem("Flac链接") { Tag = "copyFlac" };
            ape链接ToolStripMenuItem = new ToolStripMenuItem("Ape链接") { Tag = "copyApe" };
            k链接ToolStripMenuItem = new ToolStripMenuItem("320K链接") { Tag = "copySq" };
            k链接ToolStripMenuItem1 = new ToolStripMenuItem("192K链接") { Tag = "copyHq" };
            k链接ToolStripMenuItem2 = new ToolStripMenuItem("128K链接") { Tag = "copyLq" };
            图片链接ToolStripMenuItem = new ToolStripMenuItem("图片链接") { Tag = "copyPic" };
            lRC地址ToolStripMenuItem = new ToolStripMenuItem("LRC地址") { Tag = "copyLrc" };
            高品质视频ToolStripMenuItem = new ToolStripMenuItem("高品质视频") { Tag = "copyFlv" };
            高清MVToolStripMenuItem = new ToolStripMenuItem("高清MV") { Tag = "copyMp4" };
            copyMenuItem = new ToolStripMenuItem("复制链接");
            copyMenuItem.DropDownItems.AddRange(new ToolStripItem[] { qQ空间专用地址ToolStripMenuItem, flac链接ToolStripMenuItem, ape链接ToolStripMenuItem, k链接ToolStripMenuItem, k链接ToolStripMenuItem1, k链接ToolStripMenuItem2, 图片链接ToolStripMenuItem, lRC地址ToolStripMenuItem, 高品质视频ToolStripMenuItem, 高清MVToolStripMenuItem });
            无损ToolStripMenuItem = new ToolStripMenuItem("无损品质Flac") { Tag = "flac" };
            无损品质ApeToolStripMenuItem = new ToolStripMenuItem("无损品质Ape") { Tag = "ape" };
            超品质320KToolStripMenuItem = new ToolStripMenuItem("超品质320K") { Tag = "sq" };
            高品质192KToolStripMenuItem = new ToolStripMenuItem("高品质192K") { Tag = "hq" };
            低品质128KToolStripMenuItem = new ToolStripMenuItem("低品质128K") { Tag = "lq" };
            downMenuItem = new ToolStripMenuItem("下载");
            downMenuItem.DropDownItems.AddRange(new ToolStripItem[] { 无损ToolStripMenuItem, 无损品质ApeToolStripMenuItem, 超品质320KToolStripMenuItem, 高品质192KToolStripMenuItem, 低品质128KToolStripMenuItem });
            优先FlacToolStripMenuItem = new ToolStripMenuItem("Flac优先") { Tag = "allflac" };
            ape优先ToolStripMenuItem = new ToolStripMenuItem("Ape优先") { Tag = "allape" };
            优先320KToolStripMenuItem = new ToolStripMenuItem("320K优先") { Tag = "allsq" };
            优先192KToolStripMenuItem = new ToolStripMenuItem("192K优先") { Tag = "allhq" };
            优先128KToolStripMenuItem = new ToolStripMenuItem("128K优先") { Tag = "alllq" };
            downAllMenuItem = new ToolStripMenuItem("下载全部");
            downAllMenuItem.DropDownItems.AddRange(new ToolStripItem[] { 优先FlacToolStripMenuItem, ape优先ToolStripMenuItem, 优先320KToolStripMenuItem, 优先192KToolStripMenuItem, 优先128KToolStripMenuItem });
            searchArtistMenuItem = new ToolStripMenuItem("搜索歌手");
            searchAlbumMenuItem = new ToolStripMenuItem("搜索专辑");
            gridMenu.Items.AddRange(new ToolStripItem[] { privPageMenuItem, nextPageMenuItem, downQuickMenuItem, downMenuItem, downAllMenuItem, copyNameMenuItem, copyMenuItem, searchArtistMenuItem, searchAlbumMenuItem });
            privPageMenuItem.Click += new EventHandler(privPageMenuItem_Click);
            nextPageMenuItem.Click += new EventHandler(nextPageMenuItem_Click);
            searchArtistMenuItem.Click += new EventHandler(searchArtistMenuItem_Click);
            searchAlbumMenuItem.Click += new EventHandler(searchAlbumMenuItem_Click);
            copyNameMenuItem.Click += new EventHandler(copyMenuItem_Click);
            foreach (ToolStripItem item in copyMenuItem.DropDownItems) item.Click += new EventHandler(copyMenuItem_Click);
            downQuickMenuItem.Click += new EventHandler(downMenuItem_Click);
            foreach (ToolStripItem item in downMenuItem.DropDownItems) item.Click += new EventHandler(downMenuItem_Click);
            foreach (ToolStripItem item in downAllMenuItem.DropDownItems) item.Click += new EventHandler(downMenuItem_Click);

            // Download list menu.
            downMenu = new DSkinContextMenuStrip(components);
            pauseTaskMenu = new ToolStripMenuItem("暂停");
            resumeTaskMenu = new ToolStripMenuItem("继续");
            deleteTaskMenu = new ToolStripMenuItem("删除");
            downMenu.Items.AddRange(new ToolStripItem[] { pauseTaskMenu, resumeTaskMenu, deleteTaskMenu });
            pauseTaskMenu.Click += new EventHandler(pauseTaskMenu_Click);
            resumeTaskMenu.Click += new EventHandler(resumeTaskMenu_Click);
            deleteTaskMenu.Click += new EventHandler(deleteTaskMenu_Click);

            // Top bar: logo, source picker, search box.
            dSkinDragBar = new DSkinDragBar { Dock = DockStyle.Top, Size = new Size(1000, 42) };
            picLogo = new DSkinButton { Text = "MiviVio", Location = new Point(10, 6), Size = new Size(100, 30) };
            picLogo.Click += new EventHandler(picLogo_Click);
            btnSelect = new DSkinLabel { Text = "网易云音乐", Location = new Point(0, 0), Size = new Size(85, 28), TextAlign = ContentAlignment.MiddleCenter };
            cmbSelect = new DSkinButton { Text = "▼", Location = new Point(85, 2), Size = new Size(24, 24) };
            cmbSelect.Click += new EventHandler(cmbSelect_Click);
            dSkinPanel9 = new DSkinPanel { Dock = DockStyle.Left, Width = 110 };
            dSkinPanel9.Controls.AddRange(new Control[] { btnSelect, cmbSelect });
            txtSearch = new DSkinTextBox { Location = new Point(115, 4), Width = 310, BorderStyle = BorderStyle.None };
            txtSearch.KeyDown += new KeyEventHandler(txtSearch_KeyDown);
            searchBoxPanel = new DSkinPanel { Location = new Point(200, 6), Size = new Size(430, 30), BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
            searchBoxPanel.Controls.AddRange(new Control[] { txtSearch, dSkinPanel9 });
            btnSearch = new DSkinButton { Text = "搜索", Location = new Point(640, 6), Size = new Size(70, 30) };
            btnSearch.Click += new EventHandler(btnSearch_Click);
            dSkinDragBar.Controls.AddRange(new Control[] { picLogo, searchBoxPanel, btnSearch });

            // Pages.
            myMainTab = new DSkinTabControl { Location = new Point(140, 42), Size = new Size(860, 538), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            mySearchPage = new DSkinTabPage { Text = "搜索结果" };
            dSkinTabPage2 = new DSkinTabPage { Text = "私人电台" };
            dSkinTabPage3 = new DSkinTabPage { Text = "精选推荐" };
            myLrcPanel = new DSkinTabPage { Text = "正在播放" };
            dSkinTabPage5 = new DSkinTabPage { Text = "下载管理" };
            dSkinTabPage6 = new DSkinTabPage { Text = "下载设置" };
            dSkinTabPage7 = new DSkinTabPage { Text = "皮肤设置" };
            dSkinTabPage8 = new DSkinTabPage { Text = "软件设置" };
            myMainTab.TabPages.AddRange(new TabPage[] { mySearchPage, dSkinTabPage2, dSkinTabPage3, myLrcPanel, dSkinTabPage5, dSkinTabPage6, dSkinTabPage7, dSkinTabPage8 });

            // Search results.
            Column1 = new DataGridViewTextBoxColumn { HeaderText = "序号", FillWeight = 30 };
            Column2 = new DataGridViewTextBoxColumn { HeaderText = "歌手" };
            Column3 = new DataGridViewTextBoxColumn { HeaderText = "歌曲", FillWeight = 150 };
            Column4 = new DataGridViewTextBoxColumn { HeaderText = "专辑" };
            Column5 = new DataGridViewTextBoxColumn { HeaderText = "音轨", FillWeight = 40 };
            Column6 = new DataGridViewTextBoxColumn { HeaderText = "码率", FillWeight = 50 };
            mySearchGrid = NewGrid(Column1, Column2, Column3, Column4, Column5, Column6);
            // Mono never raises CellContentDoubleClick, so a double-click anywhere on the cell plays.
            mySearchGrid.CellDoubleClick += new DataGridViewCellEventHandler(mySearchGrid_CellContentDoubleClick);
            mySearchGrid.MouseDown += new MouseEventHandler(mySearchGrid_MouseDown);
            controlHost3 = new ControlHost { Dock = DockStyle.Fill };
            controlHost3.Controls.Add(mySearchGrid);
            mySearchPage.Controls.Add(controlHost3);

            // Downloads and their history.
            dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn { HeaderText = "歌曲", FillWeight = 200 };
            dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn { HeaderText = "速度" };
            dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn { HeaderText = "状态" };
            myDowngrid = NewGrid(dataGridViewTextBoxColumn2, dataGridViewTextBoxColumn4, dataGridViewTextBoxColumn5);
            myDowngrid.MouseDown += new MouseEventHandler(myDowngrid_MouseDown);
            controlHost2 = new ControlHost { Dock = DockStyle.Top, Height = 250 };
            controlHost2.Controls.Add(myDowngrid);
            Column8 = new DataGridViewTextBoxColumn { HeaderText = "时间" };
            Column9 = new DataGridViewTextBoxColumn { HeaderText = "歌曲", FillWeight = 150 };
            Column10 = new DataGridViewTextBoxColumn { HeaderText = "大小", FillWeight = 50 };
            Column11 = new DataGridViewTextBoxColumn { HeaderText = "保存位置", FillWeight = 200 };
            myDownHistory = NewGrid(Column8, Column9, Column10, Column11);
            myDownHistory.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(myDownHistory_CellMouseDoubleClick);
            controlHost1 = new ControlHost { Dock = DockStyle.Fill };
            controlHost1.Controls.Add(myDownHistory);
            dSkinTabPage5.Controls.AddRange(new Control[] { controlHost1, controlHost2 });

            // Download settings.
            dSkinLabel1 = NewLabel("下载目录：", 10, 10);
            txtDownBase = new DSkinTextBox { Location = new Point(100, 7), Width = 440 };
            btnChangePath = new DSkinButton { Text = "更改", Location = new Point(550, 5), Size = new Size(70, 26) };
            btnChangePath.Click += new EventHandler(btnChangePath_Click);
            dSkinPanel1 = NewPanel(0, 40, dSkinLabel1, txtDownBase, btnChangePath);
            dSkinLabel2 = NewLabel("同时下载：", 10, 10);
            txtDownMax = new DSkinNumericUpDown { Location = new Point(100, 7), Width = 50, Minimum = 1, Maximum = 10, Value = 3 };
            chbDownLrc = new DSkinCheckBox { Text = "下载歌词", Location = new Point(170, 8), Size = new Size(76, 24) };
            chbDownPic = new DSkinCheckBox { Text = "下载专辑封面", Location = new Point(270, 8), Size = new Size(102, 24) };
            chbDownInfo = new DSkinCheckBox { Text = "写入歌曲信息", Location = new Point(390, 8), Size = new Size(102, 24) };
            checkDownMsg = new DSkinCheckBox { Text = "下载完成提示", Location = new Point(510, 8), Size = new Size(102, 24), Checked = true };
            dSkinPanel2 = NewPanel(40, 40, dSkinLabel2, txtDownMax, chbDownLrc, chbDownPic, chbDownInfo, checkDownMsg);
            dSkinLabel3 = NewLabel("下载音质：", 10, 10);
            rdbDown128 = new DSkinRadioButton { Text = "128K", Location = new Point(100, 8), Size = new Size(56, 24) };
            rdbDown192 = new DSkinRadioButton { Text = "192K", Location = new Point(170, 8), Size = new Size(56, 24) };
            rdbDown320 = new DSkinRadioButton { Text = "320K", Location = new Point(240, 8), Size = new Size(56, 24) };
            rdbDownws = new DSkinRadioButton { Text = "无损", Location = new Point(310, 8), Size = new Size(50, 24) };
            dSkinPanel3 = NewPanel(80, 40, dSkinLabel3, rdbDown128, rdbDown192, rdbDown320, rdbDownws);
            dSkinLabel4 = NewLabel("保存目录：", 10, 10);
            rdbDownBase = new DSkinRadioButton { Text = "下载目录", Location = new Point(100, 8), Size = new Size(76, 24) };
            rdbDownAuto = new DSkinRadioButton { Text = "自动分类", Location = new Point(190, 8), Size = new Size(76, 24) };
            rdbDownUser = new DSkinRadioButton { Text = "自定义", Location = new Point(280, 8), Size = new Size(63, 24) };
            txtPathType = new DSkinTextBox { Location = new Point(360, 7), Width = 260 };
            dSkinLabel5 = NewLabel("%ALBUM% 专辑  %ARTIST% 歌手  %YEAR% 年份  %DATE% 日期  %DISC% 碟号  %COMP% 公司", 100, 38);
            dSkinLabel6 = NewLabel(@"如 %ARTIST%\%ALBUM%", 630, 10);
            dSkinPanel4 = NewPanel(120, 64, dSkinLabel4, rdbDownBase, rdbDownAuto, rdbDownUser, txtPathType, dSkinLabel5, dSkinLabel6);
            dSkinLabel7 = NewLabel("文件命名：", 10, 10);
            rdbNameAuto = new DSkinRadioButton { Text = "自动", Location = new Point(100, 8), Size = new Size(50, 24) };
            rdbNameUser = new DSkinRadioButton { Text = "自定义", Location = new Point(280, 8), Size = new Size(63, 24) };
            txtNameType = new DSkinTextBox { Location = new Point(360, 7), Width = 260 };
            dSkinLabel8 = NewLabel("%ARTIST% 歌手  %INDEX% 音轨  %NAME% 歌名  %ALBUM% 专辑", 100, 38);
            dSkinLabel9 = NewLabel("如 %ARTIST% - %NAME%", 630, 10);
            dSkinPanel5 = NewPanel(184, 64, dSkinLabel7, rdbNameAuto, rdbNameUser, txtNameType, dSkinLabel8, dSkinLabel9);
            dSkinTabPage6.Controls.AddRange(new Control[] { dSkinPanel1, dSkinPanel2, dSkinPanel3, dSkinPanel4, dSkinPanel5 });

            // Skin settings.
            dSkinLabel11 = NewLabel("主色调：", 10, 10);
            rdbColorUser = new DSkinRadioButton { Text = "自选颜色", Location = new Point(100, 8), Size = new Size(76, 24) };
            rdbColorPic = new DSkinRadioButton { Text = "背景平均色", Location = new Point(200, 8), Size = new Size(89, 24) };
            rdbColorPicHeader = new DSkinRadioButton { Text = "背景顶部色", Location = new Point(320, 8), Size = new Size(89, 24) };
            rdbColorPicBtm = new DSkinRadioButton { Text = "背景底部色", Location = new Point(440, 8), Size = new Size(89, 24) };
            dSkinLabel12 = NewLabel("不透明度：", 10, 44);
            trackColorOpacity = new DSkinTrackBar { Location = new Point(100, 40), Width = 300, Maximum = 155, TickStyle = TickStyle.None };
            foreach (var rdb in new[] { rdbColorUser, rdbColorPic, rdbColorPicHeader, rdbColorPicBtm }) rdb.CheckedChanged += new EventHandler(rdbColorUser_CheckedChanged);
            trackColorOpacity.ValueChanged += new EventHandler(trackColorOpacity_ValueChanged);
            dSkinPanel7 = NewPanel(0, 90, dSkinLabel11, rdbColorUser, rdbColorPic, rdbColorPicHeader, rdbColorPicBtm, dSkinLabel12, trackColorOpacity);
            dSkinTabPage7.Controls.Add(dSkinPanel7);

            // Software settings: proxy, listening, update, lyrics, about.
            dSkinLabel15 = NewLabel("网络代理：", 10, 10);
            chbProxy = new DSkinCheckBox { Text = "使用代理", Location = new Point(100, 8), Size = new Size(76, 24) };
            dSkinLabel13 = NewLabel("地址", 190, 10);
            txtIp = new DSkinTextBox { Location = new Point(225, 7), Width = 120 };
            dSkinLabel14 = NewLabel("端口", 355, 10);
            txtPort = new DSkinTextBox { Location = new Point(390, 7), Width = 50 };
            dSkinLabel17 = NewLabel("用户", 450, 10);
            txtUserName = new DSkinTextBox { Location = new Point(485, 7), Width = 90 };
            dSkinLabel16 = NewLabel("密码", 585, 10);
            txtPwd = new DSkinTextBox { Location = new Point(620, 7), Width = 90, PasswordChar = '*' };
            chbProxy.CheckedChanged += new EventHandler(chbProxy_CheckedChanged);
            foreach (var txt in new[] { txtIp, txtPort, txtUserName, txtPwd }) txt.TextChanged += new EventHandler(chbProxy_CheckedChanged);
            dSkinPanel6 = NewPanel(0, 40, dSkinLabel15, chbProxy, dSkinLabel13, txtIp, dSkinLabel14, txtPort, dSkinLabel17, txtUserName, dSkinLabel16, txtPwd);
            dSkinLabel18 = NewLabel("剪贴板：", 10, 10);
            chbCopy = new DSkinCheckBox { Text = "启动时读取剪贴板到搜索框，下载完成时复制歌名", Location = new Point(100, 8), Size = new Size(310, 24) };
            dSkinLabel10 = NewLabel("试听音质：", 10, 40);
            rdbListen128 = new DSkinRadioButton { Text = "128K", Location = new Point(100, 38), Size = new Size(56, 24) };
            rdbListen192 = new DSkinRadioButton { Text = "192K", Location = new Point(170, 38), Size = new Size(56, 24) };
            rdbListen320 = new DSkinRadioButton { Text = "320K", Location = new Point(240, 38), Size = new Size(56, 24) };
            rdbListenws = new DSkinRadioButton { Text = "无损", Location = new Point(310, 38), Size = new Size(50, 24) };
            dSkinPanel10 = NewPanel(40, 70, dSkinLabel18, chbCopy, dSkinLabel10, rdbListen128, rdbListen192, rdbListen320, rdbListenws);
            dSkinLabel19 = NewLabel("软件更新：", 10, 10);
            chbUpdate = new DSkinCheckBox { Text = "每天检查一次新版本", Location = new Point(100, 8), Size = new Size(141, 24) };
            dSkinPanel8 = NewPanel(110, 40, dSkinLabel19, chbUpdate);
            dSkinLabel20 = NewLabel("歌词：", 10, 10);
            chbEnableLrc = new DSkinCheckBox { Text = "平滑滚动", Location = new Point(100, 8), Size = new Size(76, 24) };
            dSkinLabel21 = NewLabel("速度(0-9)", 190, 10);
            txtLrcNum = new DSkinNumericUpDown { Location = new Point(260, 7), Width = 50, Maximum = 9, Value = 5 };
            chbLrcAuto = new DSkinCheckBox { Text = "播放时显示歌词页", Location = new Point(330, 8), Size = new Size(128, 24) };
            dSkinLabel22 = NewLabel("提前(秒)", 480, 10);
            txtLrcTime = new DSkinNumericUpDown { Location = new Point(545, 7), Width = 60, Minimum = -10, Maximum = 10, DecimalPlaces = 1, Increment = 0.5m };
            chbEnableLrc.CheckedChanged += new EventHandler(chbEnableLrc_CheckedChanged);
            txtLrcNum.ValueChanged += new EventHandler(chbEnableLrc_CheckedChanged);
            chbLrcAuto.CheckedChanged += new EventHandler(chbLrcAuto_CheckedChanged);
            txtLrcTime.ValueChanged += new EventHandler(chbLrcAuto_CheckedChanged);
            dSkinPanel12 = NewPanel(150, 40, dSkinLabel20, chbEnableLrc, dSkinLabel21, txtLrcNum, chbLrcAuto, dSkinLabel22, txtLrcTime);
            txtAboutSoft = NewLabel("MiviVio 3.4  在线搜索、试听、下载音乐。", 10, 10);
            dSkinPanel13 = NewPanel(190, 40, txtAboutSoft);
            dSkinTabPage8.Controls.AddRange(new Control[] { dSkinPanel6, dSkinPanel10, dSkinPanel8, dSkinPanel12, dSkinPanel13 });

            // Tab bar: the items select the pages; dSkinTabItem1-3 are group headings.
            dSkinTabBar1 = new DSkinTabBar { Location = new Point(0, 42), Size = new Size(140, 538), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left };
            dSkinTabItem1 = NewTabItem("dSkinTabItem1", "在线音乐", null);
            tabSearch = NewTabItem("tabSearch", "搜索结果", mySearchPage);
            tabFm = NewTabItem("tabFm", "私人电台", dSkinTabPage2);
            tabSuggest = NewTabItem("tabSuggest", "精选推荐", dSkinTabPage3);
            dSkinTabItem2 = NewTabItem("dSkinTabItem2", "我的音乐", null);
            tabPlay = NewTabItem("tabPlay", "正在播放", myLrcPanel);
            tabDown = NewTabItem("tabDown", "下载管理", dSkinTabPage5);
            dSkinTabItem3 = NewTabItem("dSkinTabItem3", "设置", null);
            tabDownSetting = NewTabItem("tabDownSetting", "下载设置", dSkinTabPage6);
            tabSkinSetting = NewTabItem("tabSkinSetting", "皮肤设置", dSkinTabPage7);
            tabSetting = NewTabItem("tabSetting", "软件设置", dSkinTabPage8);
            dSkinTabBar1.Items.AddRange(new Control[] { dSkinTabItem1, tabSearch, tabFm, tabSuggest, dSkinTabItem2, tabPlay, tabDown, dSkinTabItem3, tabDownSetting, tabSkinSetting, tabSetting });
            tabSearch.Checked = true;

            // Player bar. With blank art the buttons also carry a short text.
            panelBtm = new DSkinBaseControl { Dock = DockStyle.Bottom, Size = new Size(1000, 60) };
            // Loaded at once: Mono's PictureBox fails when a new cover is asked for while the last one loads.
            picSong = new PictureBox { Location = new Point(5, 5), Size = new Size(50, 50), SizeMode = PictureBoxSizeMode.Zoom, Cursor = Cursors.Hand, WaitOnLoad = true };
            picSong.Click += new EventHandler(picSong_Click);
            btnPriv = NewDuiButton("上一首", 60, 16, 55);
            btnPriv.MouseClick += new DSkin.DuiMouseEventHandler(btnPriv_MouseClick);
            btnPlay = NewDuiButton("播放", 118, 16, 55);
            btnPlay.NormalImage = Resources.play;
            btnPlay.MouseClick += new DSkin.DuiMouseEventHandler(btnPlay_MouseClick);
            btnNext = NewDuiButton("下一首", 176, 16, 55);
            btnNext.MouseClick += new DSkin.DuiMouseEventHandler(btnNext_MouseClick);
            timeProgress = new DSkinTrackBar { AutoSize = false, Location = new Point(240, 4), Size = new Size(498, 30), Maximum = 1000, TickStyle = TickStyle.None };
            timeProgress.MouseDown += new MouseEventHandler(timeProgress_MouseDown);
            timeProgress.MouseMove += new MouseEventHandler(timeProgress_MouseMove);
            timeProgress.MouseUp += new MouseEventHandler(timeProgress_MouseUp);
            labSongName = new DuiLabel { Text = "MiviVio", Location = new Point(245, 36), Size = new Size(400, 20), Cursor = Cursors.Hand };
            labSongName.MouseClick += new DSkin.DuiMouseEventHandler(labSongName_MouseClick);
            labTime = new DuiLabel { Text = "00:00/00:00", Location = new Point(745, 8), Size = new Size(90, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            labPlayMode = new DuiLabel { Location = new Point(745, 34), Size = new Size(90, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btnChangeMode = NewDuiButton("模式", 838, 16, 40);
            btnChangeMode.MouseClick += new DSkin.DuiMouseEventHandler(btnChangeMode_MouseClick);
            btnVolume = NewDuiButton("静音", 880, 16, 45);
            btnVolume.NormalImage = Resources.sound;
            btnVolume.MouseClick += new DSkin.DuiMouseEventHandler(btnVolume_MouseClick);
            trackVolume = new DSkinTrackBar { AutoSize = false, Location = new Point(928, 16), Size = new Size(68, 28), Maximum = 100, TickStyle = TickStyle.None, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            trackVolume.ValueChanged += new EventHandler(trackVolume_ValueChanged);
            panelBtm.Controls.AddRange(new Control[] { picSong, btnPriv, btnPlay, btnNext, timeProgress, labSongName, labTime, labPlayMode, btnChangeMode, btnVolume, trackVolume });

            // The form.
            ClientSize = new Size(1000, 640);
            MinimumSize = new Size(900, 500);
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MiviVio";
            SystemButtons.Add(new DSkin.Menus.SystemButton { Name = "btnSkin", Text = "换肤", Location = new Point(-130, 8), Size = new Size(60, 26) });
            SystemButtons.Add(new DSkin.Menus.SystemButton { Name = "btnSetting", Text = "官网", Location = new Point(-65, 8), Size = new Size(60, 26) });
            Controls.AddRange(new Control[] { panelBtm, myMainTab, dSkinTabBar1, dSkinDragBar });
            Load += new EventHandler(MainFrm_Load);
            FormClosing += new FormClosingEventHandler(MainFrm_FormClosing);
            SizeChanged += new EventHandler(MainFrm_SizeChanged);
            BackgroundImageChanged += new EventHandler(MainFrm_BackgroundImageChanged);
            SystemButtonMouseClick += new EventHandler<SystemButtonMouseClickEventArgs>(MainFrm_SystemButtonMouseClick);
        }

        private static DSkinDataGridView NewGrid(params DataGridViewColumn[] columns)
        {
            var grid = new DSkinDataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White
            };
            grid.Columns.AddRange(columns);
            return grid;
        }

        private static DSkinLabel NewLabel(string text, int x, int y)
        {
            return new DSkinLabel { Text = text, Location = new Point(x, y), AutoSize = true };
        }

        private static DSkinPanel NewPanel(int top, int height, params Control[] controls)
        {
            var panel = new DSkinPanel { Location = new Point(0, top), Size = new Size(850, height), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            panel.Controls.AddRange(controls);
            return panel;
        }

        private static DSkinTabItem NewTabItem(string name, string text, TabPage page)
        {
            // A heading has no page and is not checked by a click.
            return new DSkinTabItem { Name = name, Text = text, TabPage = page, AutoCheck = page != null, Size = new Size(134, 32), Font = page == null ? new Font(SystemFonts.DefaultFont, FontStyle.Bold) : SystemFonts.DefaultFont };
        }

        private static DuiButton NewDuiButton(string text, int x, int y, int width)
        {
            return new DuiButton { Text = text, Location = new Point(x, y), Size = new Size(width, 28), TextImageRelation = TextImageRelation.Overlay };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
