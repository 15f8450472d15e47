/*
 * Drives the main window's playback view and the download grid's rows. ShowPlayResult starts a
 * song and fills the now-playing controls. It then builds one stacked label per lyric line in
 * myLrcPanel. LoadAlbumSongs swaps the shown result list for an album's tracks. The download
 * methods address a row by its index in myDowngrid, writing speed into column 1 and status text
 * into column 2; on completion or final failure they drop the task from _tasks and remove that
 * row, so later rows move up one index. Tag writing and cover cleanup run on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DSkin;
using DSkin.Controls;
using DSkin.DirectUI;
using DSkin.Forms;
using TagLib;
using Un4seen.Bass;
using MiviVio.Music;
using DSkin.Menus;
using File = System.IO.File;
using Label = System.Windows.Forms.Label;

namespace MiviVio
{
    public partial class MainFrm : DSkinForm
    {
        #region 播放

        //播放歌曲并显示歌曲信息和歌词
        private void ShowPlayResult(SongResult sr, string link)
        {
            // On failure _playError is set and the BASS output stopped, and the now-playing
            // controls keep their previous contents.
            if (!PlaySong(link))
            {
                _playError = true;
                MessageBox.Show("该资源可能已经下架,无法获取播放地址！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Bass.BASS_Stop();
                return;
            }

            // Reached only after PlaySong succeeded: the cover loads from PicUrl, the title shows
            // as "Artist - SongName", and the play button's three images are swapped.
            _playError = false;
            picSong.ImageLocation = sr.PicUrl;
            labSongName.Text = sr.Artist + " - " + sr.SongName;
            btnPlay.NormalImage = Properties.Resources.zan;
            btnPlay.HoverImage = Properties.Resources.zanhover;
            btnPlay.PressedImage = Properties.Resources.playhover;
            // The old lyric labels are disposed and cleared and the index reset before any early
            // return, so a song without lyrics never shows the previous song's lines.
            for (var i = myLrcPanel.Controls.Count - 1; i >= 0; i--) myLrcPanel.Controls[i].Dispose();
            myLrcPanel.Controls.Clear();
            _currentLabelIndex = 0;
            if (string.IsNullOrEmpty(sr.LrcUrl))
            {
                return;
            }

            // Any exception while fetching, parsing or building labels is swallowed, leaving
            // whatever labels were already added.
            try
            {
                // The helper yields null on any network error or non-200 status, which ends
                // loading with an empty panel.
                var lrcText = CommonHelper.GetHtmlContent(sr.LrcUrl, Encoding.UTF8, "GET");
                if (string.IsNullOrEmpty(lrcText))
                {
                    return;
                }

                // The Lyric object and its text and time lines are kept in fields; labels are
                // built from _txts in the same order, so label k shows line k.
                _lrc = new Lyric(lrcText);
                _txts = _lrc.LyricTextLine;
                _times = _lrc.LyricTimeLine;
                if (_txts == null || _txts.Length == 0)
                {
                    return;
                }

                // With LrcAuto on, the lyric tab is brought forward only when there is at least
                // one line to show.
                if (Properties.Settings.Default.LrcAuto)
                {
                    myMainTab.SelectedTab = myLrcPanel;
                }

                foreach (var txt in _txts)
                {
                    // Each label starts 30 px high and as wide as the panel, in the colour held in
                    // _lrcColor.
                    var label = new DSkinLabel
                    {
                        AutoSize = false,
                        Text = txt,
                        TextAlign = ContentAlignment.MiddleCenter,
                        Size = new Size(myLrcPanel.Width, 30),
                        BackColor = Color.Transparent,
                        ForeColor = _lrcColor
                    };

                    //歌词过长时增加行高
                    var textWidth = TextRenderer.MeasureText(txt, Font).Width;
                    // Width is measured with the form's Font against the panel width less 5.
                    // Example: for a panel 305 wide the limit is 300, so text 450 wide gets 60 px
                    // and text 650 wide (over 600) gets 90 px.
                    if (textWidth > (myLrcPanel.Width - 5) * 2)
                    {
                        label.Height *= 3;
                    }
                    else if (textWidth > myLrcPanel.Width - 5)
                    {
                        label.Height *= 2;
                    }

                    // The first label is centred vertically in the panel; each later one starts at
                    // the previous label's Bottom, so lines stack without gaps.
                    label.Location = new Point(0,
                        myLrcPanel.Controls.Count != 0
                            ? myLrcPanel.Controls[myLrcPanel.Controls.Count - 1].Bottom
                            : myLrcPanel.Height / 2 - label.Height / 2);
                    // Anchoring to both sides makes the label width follow the panel when it is
                    // resized.
                    label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    myLrcPanel.Controls.Add(label);
                }
            }
            catch (Exception)
            {
            }
        }

        //加载专辑歌曲
        private void LoadAlbumSongs(SongResult srResult)
        {
            // Only a non-empty result replaces _srList and reloads the grid; a null or empty
            // answer leaves the current list shown.
            var songs = SearchAction.Search(srResult.AlbumId, srResult.Type, "album");
            if (songs != null && songs.Count > 0)
            {
                _srList = songs;
                LoadResultsToDgv();
            }
        }

        #endregion

        #region 下载

        //下载失败:先换备用地址重试,仍失败则删除任务
        private void DownloadFailed(TaskInfo task, int i)
        {
            // If stopping the task fails, the method returns here and the row stays marked as
            // failed.
            myDowngrid.Rows[i].Cells[2].Value = "下载失败";
            if (!Xl.XL_StopTask(task.TaskIntPtr))
            {
                return;
            }

            // A task already on the backup CopyUrl is given up: task and temp file deleted,
            // failure code logged, _downNum decremented, and list entry and row removed. Otherwise
            // the task is retried once on CopyUrl, so a second failure reaches this branch.
            if (task.TaskParam.szTaskUrl == task.SrResult.CopyUrl)
            {
                Xl.XL_DeleteTask(task.TaskIntPtr);
                Xl.XL_DelTempFile(task.TaskParam);
                myDowngrid.Rows[i].Cells[2].Value = "已删除";
                AddLog(task.DwDownTaskInfo.fail_code.ToString());
                _downNum--;
                _tasks.Remove(task);
                myDowngrid.Rows.RemoveAt(i);
            }
            else
            {
                // The handle from XL_CreateTask replaces the old one in TaskIntPtr, so later calls
                // act on the restarted task.
                task.TaskParam.szTaskUrl = task.SrResult.CopyUrl;
                task.TaskIntPtr = Xl.XL_CreateTask(task.TaskParam);
                Xl.XL_StartTask(task.TaskIntPtr);
            }
        }

        //显示下载速度和进度
        private void ShowDownloadProgress(Xl.DownTaskInfo info, int i)
        {
            // Example: nSpeed 2097152 gives 2048 > 1000, shown as "2 MB/s"; nSpeed 512000 gives
            // "500 KB/s".
            if (info.nSpeed / 1024 > 1000)
            {
                myDowngrid.Rows[i].Cells[1].Value = Math.Round(info.nSpeed / 1024d / 1024d, 2) + " MB/s";
            }
            else
            {
                myDowngrid.Rows[i].Cells[1].Value = info.nSpeed / 1024 + " KB/s";
            }
            // fPercent is scaled by 100 and truncated: 0.456 becomes "45%".
            myDowngrid.Rows[i].Cells[2].Value = (int)(info.fPercent * 100f) + "%";
        }

        /// <summary>
        /// Removes only the _tasks entry and the grid row; no history row or tag writing happens
        /// here.
        /// </summary>
        private void DownloadCompleted(TaskInfo task, int i)
        {
            myDowngrid.Rows[i].Cells[2].Value = "下载完毕";
            _tasks.Remove(task);
            myDowngrid.Rows.RemoveAt(i);
        }

        private void QueueChangeId3(TaskInfo task)
        {
            // The caller returns at once; the task object is captured and used on the pool thread.
            ThreadPool.QueueUserWorkItem(state => ChangeId3AndDeleteCover(task));
        }

        //写入标签后删除封面临时文件
        private void ChangeId3AndDeleteCover(TaskInfo task)
        {
            ChangeId3(task);
            try
            {
                // The cover is looked for as SongId.jpg in OriginalFolder and deleted only after
                // ChangeId3 returns; a failed delete is logged, not thrown.
                File.Delete(Path.Combine(task.OriginalFolder, task.SrResult.SongId + ".jpg"));
            }
            catch (Exception ex)
            {
                AddLog(ex.ToString());
            }
        }

        private void SetDownloadReady(int index)
        {
            myDowngrid.Rows[index].Cells[2].Value = "准备下载";
        }

        private void SetDownloadPaused(int index)
        {
            myDowngrid.Rows[index].Cells[2].Value = "用户暂停";
        }

        private void RemoveDownloadRow(int index)
        {
            myDowngrid.Rows.RemoveAt(index);
        }

        private void AddDownHistory(TaskInfo taskInfo)
        {
            // Columns are filled in the order song name, artist, album, folder.
            myDownHistory.Rows.Add(taskInfo.SrResult.SongName, taskInfo.SrResult.Artist, taskInfo.SrResult.Album, taskInfo.OriginalFolder);
        }

        #endregion
    }
}
