namespace MiviVio
{
    using DSkin.Controls;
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
            foreach (DataGridViewRow obj2 in myDowngrid.SelectedRows)
            {
                MethodInvoker invoker2 = null;
                int index = obj2.Cells[0].RowIndex;
                if (index < _list.Count)
                {
                    TaskInfo info = _list[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        IntPtr taskIntPtr = info.TaskIntPtr;
                        Xl.DownTaskInfo dwDownTaskInfo = info.DwDownTaskInfo;
                        Xl.XL_QueryTaskInfoEx(taskIntPtr, dwDownTaskInfo);
                        if (dwDownTaskInfo.stat == Xl.DownTaskStatus.TscDownload)
                        {
                            Xl.XL_StopTask(info.TaskIntPtr);
                            _downNum--;
                        }
                        info.UserPause = true;
                        DSkinDataGridView grid = this.myDowngrid;
                        if (invoker2 == null)
                        {
                            invoker2 = delegate
                            {
                                grid.Rows[index].Cells[9].Value = "用户暂停";
                            };
                        }
                        ControlThreadSafe(grid, invoker2);
                    }
                }
            }
        }

        private void resumeTaskMenu_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow obj2 in myDowngrid.SelectedRows)
            {
                MethodInvoker invoker2 = null;
                int index = obj2.Cells[0].RowIndex;
                if (index < _list.Count)
                {
                    TaskInfo info = _list[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        IntPtr taskIntPtr = info.TaskIntPtr;
                        Xl.DownTaskInfo dwDownTaskInfo = info.DwDownTaskInfo;
                        Xl.XL_QueryTaskInfoEx(taskIntPtr, dwDownTaskInfo);
                        if (dwDownTaskInfo.stat == Xl.DownTaskStatus.TscPause)
                        {
                            Xl.XL_StartTask(info.TaskIntPtr);
                        }
                        info.UserPause = false;
                        DSkinDataGridView grid = this.myDowngrid;
                        if (invoker2 == null)
                        {
                            invoker2 = delegate
                            {
                                grid.Rows[index].Cells[9].Value = "正在下载";
                            };
                        }
                        ControlThreadSafe(grid, invoker2);
                    }
                }
            }
        }

        private void deleteTaskMenu_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow obj2 in myDowngrid.SelectedRows)
            {
                MethodInvoker invoker = null;
                int index = obj2.Cells[0].RowIndex;
                if (index < _list.Count)
                {
                    TaskInfo info = _list[index];
                    if (info.TaskIntPtr != IntPtr.Zero)
                    {
                        Xl.XL_DeleteTask(info.TaskIntPtr);
                        Xl.XL_DelTempFile(info.TaskParam);
                        DSkinDataGridView grid = this.myDowngrid;
                        if (invoker == null)
                        {
                            invoker = delegate
                            {
                                grid.Rows.Remove(grid.Rows[index]);
                            };
                        }
                        ControlThreadSafe(grid, invoker);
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
            string str = myDownHistory.Rows[e.RowIndex].Cells[3].Value.ToString();
            if (System.IO.Directory.Exists(str))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Explorer.exe")
                {
                    Arguments = "\"" + str + "\""
                });
            }
        }

        private void cmbSelect_Click(object sender, EventArgs e)
        {
            musicMenu.Show(btnSelect, new Point(-1, 0x18));
        }

        private void chbEnableLrc_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.EnableLrc = chbEnableLrc.Checked;
            Settings.Default.LrcSpeed = (int)txtLrcNum.Value;
            Settings.Default.Save();
        }

        private void chbLrcAuto_CheckedChanged(object sender, EventArgs e)
        {
            Settings.Default.LrcAuto = chbLrcAuto.Checked;
            Settings.Default.LrcTime = (float)txtLrcTime.Value;
            Settings.Default.Save();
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
