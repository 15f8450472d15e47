/*
 * Saves the form's options, runs the search grid's context menu, and drives the download queue. On
 * close, each option control is copied into Settings.Default and saved. Menu actions page through
 * results, copy a chosen URL, search again by artist or album, or queue downloads through
 * AddDownTask. AddDownTask resolves a URL, creates the target folder and an Xl download task, and
 * appends a row to myDowngrid and an entry to _tasks at the same position. timerDown_Tick starts
 * tasks up to the txtDownMax limit and polls their state; on completion ChangeId3 moves the file
 * and writes tags on a pool thread. Theme color and opacity choices are also saved here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Web;
using DSkin.Common;
using DSkin.Forms;
using System.Net;
using MiviVio.Music;
using MiviVio.Properties;
using System.Threading;
using DSkin;
using System.Linq;

namespace MiviVio
{
    public partial class MainFrm : DSkinForm
    {
        
        #region 代理设置
        /// <summary>
        /// Every value is written to Settings.Default first, and Save runs once at the end. Radio
        /// groups are stored as small indices rather than as booleans.
        /// </summary>
        private void MainFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Settings.Default.DownBase = txtDownBase.Text;
            Settings.Default.DownInfo = chbDownInfo.Checked;
            Settings.Default.DownLrc = chbDownLrc.Checked;
            // NumericUpDown values are decimal, so these casts truncate toward zero before saving.
            Settings.Default.DownMax = (int) txtDownMax.Value;
            Settings.Default.DownPic = chbDownPic.Checked;
            Settings.Default.LastVolume = _currentVolume;
            Settings.Default.NameChoose = rdbNameUser.Checked ? 1 : 0;
            Settings.Default.NameType = txtNameType.Text.Trim();
            // PathChoose is 0 for rdbDownBase, 1 for rdbDownAuto and 2 for anything else, the same
            // three branches GetDownPath tests.
            Settings.Default.PathChoose = rdbDownBase.Checked ? 0 : (rdbDownAuto.Checked ? 1 : 2);
            Settings.Default.PathType = txtPathType.Text.Trim();
            Settings.Default.UseProxy = chbProxy.Checked;
            Settings.Default.ProxyIp = txtIp.Text.Trim();
            Settings.Default.ProxyPort = txtPort.Text.Trim();
            Settings.Default.ProxyName = txtUserName.Text.Trim();
            Settings.Default.ProxyPwd = txtPwd.Text.Trim();
            // Quality maps 128 to 0, 192 to 1 and 320 to 2; any other state, including none
            // checked, maps to 3. ListenQuality below uses the same scheme.
            Settings.Default.DownQuality = rdbDown128.Checked ? 0 : (rdbDown192.Checked ? 1 : (rdbDown320.Checked ? 2 : 3));
            Settings.Default.ListenQuality = rdbListen128.Checked ? 0 : (rdbListen192.Checked ? 1 : (rdbListen320.Checked ? 2 : 3));
            Settings.Default.SearchType = _type;
            Settings.Default.CopySetting = chbCopy.Checked;
            Settings.Default.UpdateSetting = chbUpdate.Checked;
            Settings.Default.EnableLrc = chbEnableLrc.Checked;
            Settings.Default.LrcSpeed = (int) txtLrcNum.Value;
            Settings.Default.LrcAuto = chbLrcAuto.Checked;
            Settings.Default.LrcTime = (float) txtLrcTime.Value;
            Settings.Default.Save();
        }

        #endregion
        #region 菜单相关

        /// <summary>
        /// Only a right click opens gridMenu, placed at the cursor relative to the grid. This
        /// handler does not change the selection, so the menu handlers act on rows that were
        /// already selected.
        /// </summary>
        private void mySearchGrid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                gridMenu.Show(mySearchGrid, e.X, e.Y);
            }
        }

        private void privPageMenuItem_Click(object sender, EventArgs e)
        {
            // Page 1 is the floor, so going back from it does nothing.
            if (_pageIndex <= 1) return;
            _pageIndex--;
            // For channel URLs the page number sits in the query string, so the URL is rebuilt
            // from the digits after "channel/" plus the new page. For example,
            // ".../channel/123?&page=3" becomes ".../channel/123?&page=2". Other search text is
            // left as is, and Search runs with the updated _pageIndex.
            if (_searchText.Contains(".app-echo.com/channel"))
                _searchText =
                    "http://www.app-echo.com/channel/" + Regex.Match(_searchText, @"(?<=channel/)\d+").Value + "?&page=" +
                    _pageIndex;
            Search();
        }

        private void nextPageMenuItem_Click(object sender, EventArgs e)
        {
            // Moving forward needs a non-empty current result list. No upper page limit is
            // checked, so the next page may come back empty.
            if (_srList == null || _srList.Count <= 0) return;
            _pageIndex++;
            if (_searchText.Contains(".app-echo.com/channel"))
                _searchText =
                    "http://www.app-echo.com/channel/" + Regex.Match(_searchText, @"(?<=channel/)\d+").Value + "?&page=" +
                    _pageIndex;
            Search();
        }

        private void copyMenuItem_Click(object sender, EventArgs e)
        {
            var item = ((ToolStripMenuItem)sender);
            // With no row selected, or only the no-result row shown, there is nothing to act on.
            if (mySearchGrid.SelectedRows.Count == 0 || _srList == null || _srList.Count == 0) return;
            // Column 0 holds a 1-based row number, so 1 is subtracted to index _srList; a row
            // showing 5 maps to _srList[4].
            var index = Convert.ToInt32(mySearchGrid.SelectedRows[0].Cells[0].Value) - 1;
            var srResult = _srList[index];

            if (srResult == null) return;
            string copystring;
            // The clicked item's Tag picks which URL to copy, and any unlisted tag falls back to
            // CopyUrl.
            switch (item.Tag.ToString())
            {
                case "copyName":
                    copystring = srResult.Artist + " - " + srResult.SongName;
                    break;
                case "copyFlac":
                    copystring = srResult.FlacUrl;
                    break;
                case "copyApe":
                    copystring = srResult.AacUrl;
                    break;
                case "copySq":
                    copystring = srResult.SqUrl;
                    break;
                case "copyHq":
                    copystring = srResult.HqUrl;
                    break;
                case "copyLq":
                    copystring = srResult.LqUrl;
                    break;
                case "copyPic":
                    copystring = srResult.PicUrl;
                    break;
                case "copyLrc":
                    copystring = srResult.LrcUrl;
                    break;
                case "copyFlv":
                    copystring = srResult.MvUrl;
                    break;
                case "copyMp4":
                    copystring = srResult.VideoUrl;
                    break;
                default:
                    copystring = srResult.CopyUrl;
                    break;
            }
            // A null or empty address shows a message instead of reaching Clipboard.SetText, which
            // rejects null and empty text.
            if (string.IsNullOrEmpty(copystring))
            {
                MessageBox.Show(@"地址不存在");
            }
            else
                Clipboard.SetText(copystring);
        }

        private void downMenuItem_Click(object sender, EventArgs e)
        {
            var item = ((ToolStripMenuItem)sender);
            // Only the no-result row shown means there is nothing to queue.
            if (_srList == null || _srList.Count == 0) return;

            // Tags starting with "all" walk every grid row, and other tags walk only the selected
            // rows. The full tag goes to AddDownTask as the type used to pick the song URL.
            if (item.Tag.ToString().StartsWith("all"))
            {
                foreach (DataGridViewRow row in mySearchGrid.Rows)
                {
                    var i = Convert.ToInt32(row.Cells[0].Value) - 1;
                    // Reaching a row of type bdy, yyt or xly ends the loop, so rows after it in
                    // this pass are not queued either.
                    if (_srList[i].Type == "bdy" || _srList[i].Type == "yyt" || _srList[i].Type == "xly")
                    {
                        break;
                    }
                    if (!AddDownTask(_srList[i], item.Tag.ToString()))
                    {
                        // The logged number is the zero-based list index, one less than the number
                        // shown in the grid.
                        AddLog("第" + i + "号添加任务失败：" + _srList[i].SongName);
                    }
                }
            }
            else
            {
                foreach (DataGridViewRow rows in mySearchGrid.SelectedRows)
                {
                    int index = Convert.ToInt32(rows.Cells[0].Value) - 1;
                    if (_srList[index].Type == "bdy" || _srList[index].Type == "yyt" || _srList[index].Type == "xly")
                    {
                        break;
                    }
                    // Each selected row is converted back to its _srList index from column 0, the
                    // same way as in the copy handler.
                    if (!AddDownTask(_srList[index], item.Tag.ToString()))
                    {
                        AddLog("第" + index + "号添加任务失败：" + _srList[index].SongName);
                    }
                }
            }
        }

        private void searchArtistMenuItem_Click(object sender, EventArgs e)
        {
            // With no row selected, or only the no-result row shown, there is nothing to act on.
            if (mySearchGrid.SelectedRows.Count == 0 || _srList == null || _srList.Count == 0) return;
            var index = Convert.ToInt32(mySearchGrid.SelectedRows[0].Cells[0].Value) - 1;
            var srResult = _srList[index];

            if (srResult == null) return;
            // Non-echo results search by the plain artist text. Echo results instead build a user
            // page URL from the same Artist value.
            _searchText = srResult.Artist;
            if (srResult.Type == "echo")
            {
                _searchText = "http://www.app-echo.com/user/" + srResult.Artist;
            }

            Search();
        }

        private void searchAlbumMenuItem_Click(object sender, EventArgs e)
        {
            // With no row selected, or only the no-result row shown, there is nothing to act on.
            if (mySearchGrid.SelectedRows.Count == 0 || _srList == null || _srList.Count == 0) return;
            var index = Convert.ToInt32(mySearchGrid.SelectedRows[0].Cells[0].Value) - 1;
            var srResult = _srList[index];
            // A missing AlbumId, or the value "0", leaves the handler without doing anything.
            if (string.IsNullOrEmpty(srResult?.AlbumId) || srResult.AlbumId == "0")
            {
            }
            else
            {
                // Echo albums map straight to a channel URL, so the search runs at once on the UI
                // thread without a lookup.
                if (srResult.Type == "echo")
                {
                    _searchText = "http://www.app-echo.com/channel/" + srResult.AlbumId;
                    Search();
                }
                else
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        // The album URL is resolved on a pool thread. Search then runs on the UI
                        // thread, and only when a URL came back; else the search text is kept.
                        var albumUrl = new WangyiMusic().GetAlbumUrl(srResult.AlbumId, (int)QualityType.Sq);
                        if (string.IsNullOrEmpty(albumUrl)) return;
                        _searchText = albumUrl;
                        // BeginInvoke brings the call back to the UI thread. _searchText has
                        // already been set on the pool thread before Search reads it there.
                        this.BeginInvoke(new MethodInvoker(delegate
                           {
                               Search();
                           }));
                    });
            }
        }
        #endregion

        #region 下载相关
        /// <summary>
        /// Returns false and adds nothing when the URL is empty or any step throws; the exception
        /// text is logged. On success it adds one grid row and one _tasks entry together, and
        /// starts the timer if it is idle.
        /// </summary>
        private bool AddDownTask(SongResult srResult, string type)
        {
            try
            {
                var url = GetSongUrl(srResult, type);
                if (string.IsNullOrEmpty(url)) return false;
                // The final folder is created now so OriginalFolder holds a full path. The Xl task
                // saves into ErrorSongs under the startup path, and ChangeId3 later moves the file
                // from there.
                var folderPath = GetDownPath(srResult);
                DirectoryInfo dir = !Directory.Exists(folderPath)
                    ? Directory.CreateDirectory(folderPath)
                    : new System.IO.DirectoryInfo(folderPath);
                var param = new Xl.DownTaskParam
                {
                    szTaskUrl = url,
                    szSavePath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ErrorSongs"),
                };
                // The temporary name is the cleaned SongId, or SongName when SongId is empty, plus
                // an extension guessed from the URL. For example, SongId "12/3" with a flac URL
                // gives "123.flac".
                param.szFilename = GetPathPart(string.IsNullOrEmpty(srResult.SongId) ? srResult.SongName : srResult.SongId) +
                                   GetFormatType(param.szTaskUrl);
                // The returned handle is kept in TaskInfo and is used for every later start, query
                // and release call on this task.
                var ptr = Xl.XL_CreateTask(param);
                var taskInfo = new TaskInfo
                {
                    DwDownTaskInfo = new Xl.DownTaskInfo(),
                    SrResult = srResult,
                    TaskParam = param,
                    TaskIntPtr = ptr,
                    OriginalFolder = dir.FullName,
                    FileName = GetSongName(srResult, param.szFilename),
                    UserPause = false
                };
                // This row pairs with the _tasks entry appended next, so a failure above adds
                // neither. timerDown_Tick addresses a row and a list entry by the same index, so
                // both must always be added and removed together and in the same order.
                myDowngrid.Rows.Add(srResult.Artist + "-" + srResult.SongName, "0 KB/s", "排队中");
                _tasks.Add(taskInfo);
                // Queued tasks are started by timerDown_Tick, not here, so the timer only needs
                // starting when it is stopped.
                if (!timerDown.Enabled)
                {
                    timerDown.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                AddLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Removes every character in Path.GetInvalidFileNameChars, then trims trailing dots and
        /// spaces. Null or empty input gives "". For example, "A/B: C. " becomes "AB C".
        /// </summary>
        private static string GetPathPart(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var invalid = Path.GetInvalidFileNameChars();
            var part = new string(value.Where(c => Array.IndexOf(invalid, c) < 0).ToArray());
            return part.TrimEnd('.', ' ');
        }

        /// <summary>
        /// 获取文件类型
        /// </summary>
        /// <returns></returns>
        string GetFormatType(string szTaskUrl)
        {
            // The extension is guessed by substring of the lower-cased URL path, without host and
            // query, checked in the order flac, aac, ape, ogg. Anything else is treated as mp3.
            var path = new Uri(szTaskUrl).AbsolutePath.ToLower();
            // A URL such as ".../song.FLAC?x=1" becomes ".flac". A match anywhere in the path
            // counts, including a folder name. A relative URL makes the Uri constructor throw,
            // which AddDownTask catches.
            if (path.Contains("flac"))
            {
                return ".flac";
            }
            else if (path.Contains("aac"))
            {
                return ".aac";
            }
            else if (path.Contains("ape"))
            {
                return ".ape";
            }
            else if (path.Contains("ogg"))
            {
                return ".ogg";
            }
            return ".mp3";
        }

        /// <summary>
        /// Builds the final file name from a pattern: the txtNameType text, or in automatic mode a
        /// pattern chosen from _searchText. The tokens %ARTIST%, %INDEX%, %NAME% and %ALBUM% are
        /// replaced, and a missing field becomes empty.
        /// </summary>
        private string GetSongName(SongResult srResult, string fileName)
        {
            var nameType = (txtNameType.Text.Trim());
            if (rdbNameAuto.Checked)
            {
                // Album, singer and artist URLs all use the track-number pattern. Other URLs and
                // plain keyword searches use artist and song name.
                if (_searchText.Contains("http"))
                {
                    if (_searchText.Contains("album"))
                    {
                        nameType = @"%INDEX% - %NAME%";
                    }
                    else if (_searchText.Contains("singer") || _searchText.Contains("artist"))
                    {
                        nameType = @"%INDEX% - %NAME%";
                    }
                    else
                    {
                        nameType = "%ARTIST% - %NAME%";
                    }
                }
                else
                {
                    nameType = "%ARTIST% - %NAME%";
                }
            }
            if (nameType.Contains("%ARTIST%"))
            {
                // Slashes become "|" here, but the final regex also strips "|", so an artist "A/B"
                // ends up as "AB".
                nameType = nameType.Replace("%ARTIST%",
                    string.IsNullOrEmpty(srResult.Artist) ? "" : srResult.Artist.Replace("/", "|"));
            }
            if (nameType.Contains("%INDEX%"))
            {
                // Track numbers are padded to two digits, so "3" becomes "03" and "12" stays "12".
                nameType = nameType.Replace("%INDEX%",
                    string.IsNullOrEmpty(srResult.TrackNum) ? "" : srResult.TrackNum.PadLeft(2, '0'));
            }
            if (nameType.Contains("%NAME%"))
            {
                nameType = nameType.Replace("%NAME%",
                    string.IsNullOrEmpty(srResult.SongName) ? "" : srResult.SongName.Replace("/", "|"));
            }
            if (nameType.Contains("%ALBUM%"))
            {
                nameType = nameType.Replace("%ALBUM%",
                    string.IsNullOrEmpty(srResult.Album) ? "" : srResult.Album.Replace("/", "|"));
            }

            // The characters ?:*"<>|\/ are removed, the extension from the last dot of fileName is
            // appended, and leading and trailing spaces and dashes are trimmed. For example,
            // "%INDEX% - %NAME%" with no TrackNum expands to " - Song", which gives " - Song.mp3"
            // and then "Song.mp3".
            return (Regex.Replace(nameType, @"[?:*""<>|\\/]", "") +
                   fileName.Substring(fileName.LastIndexOf("."))).Trim(' ', '-');
        }

        /// <summary>
        /// Picks the folder by the PathChoose radio group: the fixed base, a subfolder chosen from
        /// the search type, or the txtPathType pattern placed under the base.
        /// </summary>
        private string GetDownPath(SongResult srResult)
        {
            // The placeholder "程序根目录" in the base text is replaced with Application.StartupPath,
            // so the saved setting can point at the program folder.
            string basePath = txtDownBase.Text.Trim().Replace("程序根目录", Application.StartupPath);
            string pathType = txtPathType.Text.Trim();
            if (rdbDownBase.Checked)
            {
                return basePath;
            }
            else if (rdbDownAuto.Checked)
            {
                // Automatic mode adds a subfolder only for URL searches. Album URLs use the album,
                // singer and artist URLs use the artist, and playlist-like URLs use the collection
                // name; everything else uses the base.
                if (_searchText.Contains("http"))
                {
                    if (_searchText.Contains("album"))
                    {
                        // A null or empty Album cleans to "", and Path.Combine then returns
                        // basePath unchanged.
                        return Path.Combine(basePath, GetPathPart(srResult.Album));
                    }
                    else if (_searchText.Contains("singer") || _searchText.Contains("artist"))
                    {
                        return Path.Combine(basePath, GetPathPart(srResult.Artist));
                    }
                    else if (_searchText.Contains("collect") || _searchText.Contains("playlist") ||
                             _searchText.Contains("songlist") || _searchText.Contains("taoge"))
                    {
                        // A playlist without CollectName gets a random suffix from 0 to 99, drawn
                        // from the search text, so all songs of one playlist share one folder.
                        return Path.Combine(basePath,
                                            string.IsNullOrEmpty( srResult.CollectName)
                                                ? "默认精选集" + new Random(_searchText.GetHashCode()).Next(0, 100)
                                                : GetPathPart(srResult.CollectName));
                    }
                }
                return basePath;
            }
            else
            {
                // Tokens are replaced in the order %ALBUM%, %ARTIST%, %YEAR%, %DATE%, %DISC%,
                // %COMP%. Each value is cleaned by GetPathPart, so it cannot add separators, while
                // separators typed in the pattern still make subfolders; "%ARTIST%\%ALBUM%" gives
                // "Artist\Album".
                if (pathType.Contains("%ALBUM%"))
                {
                    pathType = pathType.Replace("%ALBUM%",
                                                  string.IsNullOrEmpty(srResult.Album)
                                                          ? ""
                                                          : GetPathPart(srResult.Album.Trim()));
                }
                if (pathType.Contains("%ARTIST%"))
                {
                    pathType = pathType.Replace("%ARTIST%",
                                                  string.IsNullOrEmpty(srResult.Artist)
                                                          ? ""
                                                          : GetPathPart(srResult.Artist.Trim()));
                }
                if (pathType.Contains("%YEAR%"))
                {
                    // %YEAR% takes the first four characters of Year, so "2015-06-01" becomes
                    // "2015"; %DATE% below keeps the whole value.
                    pathType = pathType.Replace("%YEAR%",
                                                  string.IsNullOrEmpty(srResult.Year)
                                                          ? ""
                                                          : GetPathPart(srResult.Year.Trim().Substring(0, 4)));
                }
                if (pathType.Contains("%DATE%"))
                {
                    pathType = pathType.Replace("%DATE%",
                                                  string.IsNullOrEmpty(srResult.Year)
                                                          ? ""
                                                          : GetPathPart(srResult.Year.Trim()));
                }
                if (pathType.Contains("%DISC%"))
                {
                    // A disc value "2" becomes "CD2".
                    pathType = pathType.Replace("%DISC%",
                                                  string.IsNullOrEmpty(srResult.Disc)
                                                          ? ""
                                                          : "CD" + GetPathPart(srResult.Disc.Trim()));
                }
                if (pathType.Contains("%COMP%"))
                {
                    pathType = pathType.Replace("%COMP%",
                                                  string.IsNullOrEmpty(srResult.Company)
                                                          ? ""
                                                          : GetPathPart(srResult.Company.Trim()));
                }
                // Path.Combine returns the pattern alone if the pattern is itself a rooted path.
                basePath = Path.Combine(basePath, pathType.Trim());
                // This regex removes ?*"<>| but keeps ':' and separators, so a drive letter in the
                // base path survives.
                return Regex.Replace(basePath, "[?*\"<>|]", "");
            }
        }
        /// <summary>
        /// xunlei下载方式
        /// </summary>
        private void timerDown_Tick(object sender, EventArgs e)
        {
            // Each tick runs two passes. First it starts tasks until _downNum reaches txtDownMax,
            // then it polls the first tasks to update their rows or finish them. _downNum counts
            // tasks this code started and has not yet seen complete.
            if (_tasks == null || _tasks.Count <= 0) return;
            if (_downNum < (int)txtDownMax.Value && _tasks.Count > 0)
            {
                for (int i = 0; i < _tasks.Count; i++)
                {
                    // The limit is checked again on each pass through the loop because _downNum
                    // rises as tasks start. With a maximum of 3 and _downNum at 1, at most two
                    // tasks start on this tick.
                    if (_downNum >= txtDownMax.Value) break;
                    if (i >= _tasks.Count) break;
                    if (_tasks[i].UserPause) continue;//手动停止跳过
                    var info = _tasks[i].DwDownTaskInfo;
                    Xl.XL_QueryTaskInfoEx(_tasks[i].TaskIntPtr, info);
                    // Any task that is not already downloading is started, and _downNum rises only
                    // when XL_StartTask reports success.
                    if (info.stat != Xl.DownTaskStatus.TscDownload)
                    {
                        if (Xl.XL_StartTask(_tasks[i].TaskIntPtr))
                        {
                            _downNum++;
                        }
                    }
                }
            }
            var num = _downNum + _tasks.Count(t => t.UserPause);//暂停数量
            // When every task is paused, the running count is reset to zero so slots are free once
            // tasks resume. num was computed before this reset.
            if (_tasks.Count(t => t.UserPause) == _tasks.Count)//全部是暂停
            {
                _downNum = 0;
            }
            // The loop bound is the smaller of _tasks.Count and num. For example, with _downNum 2,
            // one paused task and 10 entries, only indices 0 to 2 are polled.
            for (var i = 0; i < (_tasks.Count > num ? num : _tasks.Count); i++)
            {
                // A negative running count stops polling for this tick.
                if (_downNum < 0) break;
                var task = _tasks[i];
                var info = task.DwDownTaskInfo;
                Xl.XL_QueryTaskInfoEx(task.TaskIntPtr, info);
                // index keeps this iteration's position for the delegates below. The complete case
                // changes i but still removes the row at index.
                var index = i;
                switch (info.stat)
                {
                    case Xl.DownTaskStatus.TscError:
                        // The error case re-enables the column 11 button on each search row whose
                        // column 1 matches task.GetName(). It then writes the speed and status to
                        // the download row and passes the task and its row index to
                        // DownloadFailed.
                        ControlThreadSafe(mySearchGrid, delegate
                        {
                            foreach (DataGridViewRow row in mySearchGrid.Rows)
                            {
                                if (row.Cells[1].Value == null) continue;
                                if (row.Cells[1].Value.ToString() != task.GetName()) continue;
                                ((DataGridViewDisableButtonCell)row.Cells[11]).Enabled = true;
                                row.Cells[11].Style.SelectionForeColor = SystemColors.ControlText;
                            }
                            myDowngrid.Rows[index].Cells[1].Value = info.def_bytes_rate / 1024 + " KB/s";
                            myDowngrid.Rows[index].Cells[2].Value = "下载中";
                            DownloadFailed(task, index);
                        });
                        break;
                    case Xl.DownTaskStatus.TscDownload:
                        ControlThreadSafe(mySearchGrid, delegate
                        {
                            //状态为“下载中”，更新下载界面中的下载速度
                            myDowngrid.Rows[index].Cells[1].Value = info.def_bytes_rate / 1024 + " KB/s";
                            myDowngrid.Rows[index].Cells[2].Value = "下载中";
                        });
                        break;
                    case Xl.DownTaskStatus.TscComplete:
                        // The finished entry is removed from _tasks and its row from myDowngrid at
                        // this same index inside the delegate below. The loop therefore steps back
                        // one to visit the entry that moves into this slot. Decrementing _downNum
                        // frees a download slot for the next tick.
                        i--;
                        _downNum--;
                        ControlThreadSafe(mySearchGrid, delegate
                                                            {
                            // The matching search row's column 11 button is enabled again, using
                            // the same name match as the error case.
                            foreach (DataGridViewRow row in mySearchGrid.Rows)
                            {
                                if (row.Cells[1].Value == null) continue;
                                if (row.Cells[1].Value.ToString() != task.GetName()) continue;
                                ((DataGridViewDisableButtonCell)row.Cells[11]).Enabled = true;
                                row.Cells[11].Style.SelectionForeColor = SystemColors.ControlText;
                            }
                            try
                                {
                                    myDowngrid.Rows[index].Cells[1].Value = info.def_bytes_rate / 1024 + " KB/s";
                                    myDowngrid.Rows[index].Cells[2].Value = "下载完毕";
                                    // The task is queried again so ulTotalsize holds the finished
                                    // size before it is written to history.
                                    Xl.XL_QueryTaskInfoEx(task.TaskIntPtr, info);

                                    //下载历史
                                    myDownHistory.Rows.Add(
                                        DateTime.Now.ToString(),
                                        task.SrResult.Artist + " - " + task.SrResult.SongName,
                                        info.ulTotalsize < 1048576
                                            ? (info.ulTotalsize / 1024) + "Kb"
                                            : (info.ulTotalsize / 1048576) + "M",
                                        task.OriginalFolder);
                                    // The engine task is released and dropped from _tasks before
                                    // tagging; ChangeId3 works only from the captured TaskInfo on
                                    // a pool thread.
                                    Xl.XL_ReleaseTask(task.TaskIntPtr);
                                    _tasks.Remove(task);
                                    myDowngrid.Rows.RemoveAt(index);
                                    ThreadPool.QueueUserWorkItem(delegate
                                    {
                                        ChangeId3(task);

                                        AddLog("下载成功：" + task.SrResult.Artist + " - " + task.SrResult.SongName);
                                    });

                                }
                                catch (Exception ex)
                                {
                                    AddLog(ex.ToString());
                                }
                            });
                        // The notifier and clipboard update run through BeginInvoke. They use the
                        // task captured before it was removed from _tasks.
                        this.BeginInvoke(new MethodInvoker(delegate
                        {
                            if (checkDownMsg.Checked)
                            {
                                cnYaNotifier.IconText = @"[雅音]" + task.SrResult.Artist + " - " + task.SrResult.SongName;
                                cnYaNotifier.Visible = true;
                            }
                            if (Settings.Default.CopySetting)
                            {
                                Clipboard.SetText(task.SrResult.Artist + " - " + task.SrResult.SongName);
                            }
                        }));
                        break;
                    case Xl.DownTaskStatus.TscStartpending:
                        ControlThreadSafe(mySearchGrid, delegate
                        {
                            //状态为“等待下载”，显示“等待下载中”
                            myDowngrid.Rows[index].Cells[1].Value = "0 KB/s";
                            myDowngrid.Rows[index].Cells[2].Value = "等待下载中";
                        });
                        break;
                    // Noitem clears the running count and stops the timer. AddDownTask starts the
                    // timer again when a new task is queued.
                    case Xl.DownTaskStatus.Noitem:
                        //状态为没有项目，将下载中标记置0，停止timer1
                        _downNum = 0;
                        timerDown.Stop();
                        break;
                    // Paused and stop-pending tasks leave their rows and the running count
                    // unchanged. The default case below resets _downNum to zero for any unlisted
                    // state.
                    case Xl.DownTaskStatus.TscPause:
                        break;
                    case Xl.DownTaskStatus.TscStoppending:
                        break;
                    default:
                        //置下载中标记为0
                        _downNum = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread after the engine task is released. It moves the file from
        /// ErrorSongs into OriginalFolder, writes tags when chbDownInfo is checked, and saves the
        /// optional cover and lyrics files. Any exception is logged and ends the method.
        /// </summary>
        private void ChangeId3(TaskInfo taskInfo)
        {
            try
            {
                //移动文件

                var name = taskInfo.FileName;
                // oldFile is where the engine saved the download: szSavePath plus the temporary
                // szFilename built in AddDownTask.
                var oldFile = Path.Combine(taskInfo.TaskParam.szSavePath, taskInfo.TaskParam.szFilename);
                // imgPath is a cover file named after SongId. It is used only for embedding and is
                // deleted at the end.
                var imgPath = Path.Combine(taskInfo.OriginalFolder, GetPathPart(taskInfo.SrResult.SongId) + ".jpg");
                var newFile = Path.Combine(taskInfo.OriginalFolder, name);
                //如果文件名重复则添加guid
                while (File.Exists(newFile))
                {
                    // On a name clash, a fresh four-character GUID prefix is tried until the name
                    // is free, giving something like "a1b2_Artist - Song.mp3".
                    newFile = Path.Combine(taskInfo.OriginalFolder,
                                           string.Concat(Guid.NewGuid().ToString().Substring(0, 4), "_", name));
                }
                File.Move(oldFile, newFile);
                // History is sorted descending by its first column, which holds the time text
                // added on completion.
                ControlThreadSafe(myDownHistory, delegate
                                                    {
                                                        myDownHistory.Sort(myDownHistory.Columns[0],
                                                                           ListSortDirection.Descending);
                                                    });
                // These are static TagLib settings. They make every later ID3v2 save in the
                // process use version 2.3 with UTF-8 text.
                TagLib.Id3v2.Tag.DefaultVersion = 3;
                TagLib.Id3v2.Tag.ForceDefaultVersion = true;
                TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.UTF8;
                var f = TagLib.File.Create(newFile);
                if (f != null)
                {
                    TagLib.Ogg.XiphComment tag;
                    // The tag kind is chosen by the extension of the destination file, tested in
                    // the order ogg, ape, flac, with ID3v2 for anything else.
                    if (Path.GetExtension(newFile) == ".ogg")
                    {
                        tag = (TagLib.Ogg.XiphComment)f.GetTag(TagLib.TagTypes.Xiph, true);
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.SongName))
                            tag.Title = taskInfo.SrResult.SongName;
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Artist))
                            tag.Performers = taskInfo.SrResult.Artist.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Album))
                            tag.Album = taskInfo.SrResult.Album;
                        // TrackNum is converted to a number. Year below contributes only its first
                        // four characters.
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.TrackNum))
                            tag.Track = Convert.ToUInt32(taskInfo.SrResult.TrackNum);
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Year))
                            tag.Year = Convert.ToUInt32(taskInfo.SrResult.Year.Substring(0, 4));
                        // The Ogg branch sets only these text fields and embeds no picture or
                        // lyrics.
                        tag.Comment = "雅音FM";
                    }

                    else
                    {
                        TagLib.Tag tag1;
                        if (Path.GetExtension(newFile) == ".ape")
                        {
                            tag1 = f.GetTag(TagLib.TagTypes.Ape, true);
                        }
                        else if (Path.GetExtension(newFile) == ".flac")
                        {
                            tag1 = f.GetTag(TagLib.TagTypes.FlacMetadata, true);
                        }

                        else
                        {
                            tag1 = f.GetTag(TagLib.TagTypes.Id3v2, true);
                        }
                        #region 图片
                        try
                        {
                            // The cover is downloaded only when PicUrl is set and imgPath does not
                            // exist yet. A failure is logged, and tagging continues without a
                            // picture.
                            if ((!string.IsNullOrEmpty(taskInfo.SrResult.PicUrl)) && (!File.Exists(imgPath)))
                            {
                                new WebClient().DownloadFile(taskInfo.SrResult.PicUrl, imgPath);
                            }


                        }
                        catch (Exception ex)
                        {
                            AddLog(ex.ToString());
                        }
                        if (File.Exists(imgPath))
                        {
                            // The image becomes the only picture, a front cover with a fixed JPEG
                            // MIME type, and it replaces any pictures already in the tag.
                            TagLib.Id3v2.AttachedPictureFrame pic =
                                new TagLib.Id3v2.AttachedPictureFrame
                                    (new TagLib.Picture(imgPath)) { MimeType = "image/jpeg", Description = "YA.jpg", Type = TagLib.PictureType.FrontCover };
                            tag1.Pictures = new TagLib.IPicture[] { pic };
                        }
                        #endregion
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.SongName))
                            tag1.Title = taskInfo.SrResult.SongName;
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Artist))
                            tag1.Performers = taskInfo.SrResult.Artist.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Album))
                            tag1.Album = taskInfo.SrResult.Album;
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.TrackNum))
                            tag1.Track = Convert.ToUInt32(taskInfo.SrResult.TrackNum);
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.Year))
                        {
                            tag1.Year = Convert.ToUInt32(taskInfo.SrResult.Year.Substring(0, 4));
                            // For ID3v2 the full Year text is also stored in a TDAT frame, which
                            // is created if absent.
                            if (tag1.TagTypes == TagLib.TagTypes.Id3v2)
                            {
                                TagLib.Id3v2.TextInformationFrame.Get((TagLib.Id3v2.Tag)tag1, TagLib.ByteVector.FromString("TDAT", TagLib.StringType.UTF8), true).Text = new string[] { taskInfo.SrResult.Year };
                            }

                        }
                        tag1.Copyright = @"雅音FM";
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.AlbumArtist))
                            tag1.AlbumArtists = taskInfo.SrResult.AlbumArtist.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        // Publisher, language, length and subtitle go into the ID3v2 text frames
                        // TPUB, TLAN, TLEN and TIT3, each created if absent. APE and FLAC tags
                        // skip them.
                        if (tag1.TagTypes == TagLib.TagTypes.Id3v2)
                        {
                            if (!string.IsNullOrEmpty(taskInfo.SrResult.Company))
                                TagLib.Id3v2.TextInformationFrame.Get((TagLib.Id3v2.Tag)tag1, TagLib.ByteVector.FromString("TPUB", TagLib.StringType.UTF8), true).Text = new string[] { taskInfo.SrResult.Company };

                            if (!string.IsNullOrEmpty(taskInfo.SrResult.Language))
                                TagLib.Id3v2.TextInformationFrame.Get((TagLib.Id3v2.Tag)tag1, TagLib.ByteVector.FromString("TLAN", TagLib.StringType.UTF8), true).Text = new string[] { taskInfo.SrResult.Language };

                            if (!string.IsNullOrEmpty(taskInfo.SrResult.Length))
                                TagLib.Id3v2.TextInformationFrame.Get((TagLib.Id3v2.Tag)tag1, TagLib.ByteVector.FromString("TLEN", TagLib.StringType.UTF8), true).Text = new string[] { taskInfo.SrResult.Length };

                            if (!string.IsNullOrEmpty(taskInfo.SrResult.SubTitle))
                                TagLib.Id3v2.TextInformationFrame.Get((TagLib.Id3v2.Tag)tag1, TagLib.ByteVector.FromString("TIT3", TagLib.StringType.UTF8), true).Text = new string[] { taskInfo.SrResult.SubTitle };
                        }
                        #region 歌词

                        // Errors while fetching lyrics are swallowed, leaving the lyrics field
                        // unset.
                        if (!string.IsNullOrEmpty(taskInfo.SrResult.LrcUrl))
                        {
                            try
                            {
                                tag1.Lyrics = new WebClient() { Encoding = Encoding.UTF8 }.DownloadString(taskInfo.SrResult.LrcUrl);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion
                    }
                    // Written only when 写入歌曲信息 is checked, and saved before the optional
                    // cover and .lrc downloads, so a failure in either still keeps the tags written.
                    if (chbDownInfo.Checked)
                        f.Save();
                    // When chbDownPic is checked, a separate cover named after the album is saved
                    // in the folder, so all songs of one album share one .jpg.
                    if (chbDownPic.Checked && !string.IsNullOrEmpty(taskInfo.SrResult.PicUrl))
                    {
                        try
                        {
                            new WebClient().DownloadFile(taskInfo.SrResult.PicUrl,
                                                         Path.Combine(taskInfo.OriginalFolder,
                                                                      GetPathPart(taskInfo.SrResult.Album) + ".jpg"));
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex.ToString());
                        }
                    }
                    // The .lrc name is the final song name without its extension, so "Artist -
                    // Song.mp3" gives "Artist - Song.lrc". This download has no try block of its
                    // own, so an error goes to the outer catch and skips the imgPath delete.
                    if (chbDownLrc.Checked && !string.IsNullOrEmpty(taskInfo.SrResult.LrcUrl))
                    {
                        var lrc = new WebClient() { Encoding = Encoding.UTF8 }.DownloadString(taskInfo.SrResult.LrcUrl);
                        if (!string.IsNullOrEmpty(lrc))
                        {
                            File.WriteAllText(
                                Path.Combine(taskInfo.OriginalFolder,
                                             name.Substring(0, name.LastIndexOf("."))) + ".lrc",
                                lrc);
                        }
                    }
                    // File.Delete does not throw when the file is already absent.
                    try { File.Delete(imgPath); }
                    catch (Exception ex) { AddLog(ex.ToString()); }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.ToString());
            }
        }

        /// <summary>
        /// Only the text box changes here; the path is saved to settings when the form closes.
        /// </summary>
        private void btnChangePath_Click(object sender, EventArgs e)
        {
            var folder = new FolderBrowserDialog();
            if (folder.ShowDialog() == DialogResult.OK)
            {
                txtDownBase.Text = folder.SelectedPath;
            }
        }


        /// <summary>
        /// Picks the theme color by mode. Type 0 is the user color, 1 the average of the whole
        /// background, 3 the average of its bottom 60 pixels, and 2 the average of its top 60
        /// pixels. The mode and color are saved, and ChangeBackColor runs unless the form is still
        /// initializing.
        /// </summary>
        private void rdbColorUser_CheckedChanged(object sender, EventArgs e)
        {
            Color maincolor = Color.DodgerBlue;
            int type = 0;
            if (rdbColorUser.Checked)
            {
                // During init, and once the dialog has been shown, the saved "R,G,B" color is
                // restored instead of prompting.
                if (_isInit || _isShowed)
                {
                    if (!string.IsNullOrEmpty(Settings.Default.UserColor))
                    {
                        // The stored text "30,144,255", for example, gives Color.FromArgb(30, 144,
                        // 255).
                        var splitcolor = Settings.Default.UserColor.Split(',');
                        maincolor = Color.FromArgb(Convert.ToInt32(splitcolor[0]), Convert.ToInt32(splitcolor[1]),
                                                   Convert.ToInt32(splitcolor[2]));
                    }
                }
                else if (!_isShowed)
                {
                    // Cancelling the dialog keeps DodgerBlue, and that color is then saved as the
                    // user color.
                    var color = new ColorDialog();
                    if (color.ShowDialog() == DialogResult.OK)
                    {
                        type = 0;//用户选择 
                        maincolor = color.Color;
                    }
                    _isShowed = true;
                }

            }
            else if (rdbColorPic.Checked)
            {
                type = 1;
                if (BackgroundImage != null)
                    maincolor = BitmapHelper.GetImageAverageColor(BackgroundImage);
            }
            else if (rdbColorPicBtm.Checked)
            {
                type = 3;
                if (BackgroundImage != null)
                    maincolor = BitmapHelper.GetImageAverageColor(BitmapHelper.CutImage(BackgroundImage, new Rectangle(0, BackgroundImage.Height - 60, BackgroundImage.Width, 60)));
            }
            else
            {
                type = 2;
                if (BackgroundImage != null)
                    maincolor = BitmapHelper.GetImageAverageColor(BitmapHelper.CutImage(BackgroundImage, new Rectangle(0, 0, BackgroundImage.Width, 60)));
            }
            // _isShowed stays true only in user mode, so leaving the user option and choosing it
            // again shows the dialog again.
            _isShowed = type == 0;
            Settings.Default.MainColorMode = type;

            Settings.Default.UserColor = maincolor.R + "," + maincolor.G + "," + maincolor.B;
            Settings.Default.Save();
            if (!_isInit) ChangeBackColor();
        }

        private void trackColorOpacity_ValueChanged(object sender, EventArgs e)
        {
            // Each slider change is saved at once, and the color is applied again unless the form
            // is still initializing.
            Settings.Default.ColorOpacity = trackColorOpacity.Value;

            Settings.Default.Save();
            if (!_isInit) ChangeBackColor();
        }
        #endregion
    }
}
