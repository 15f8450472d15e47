// Stand-in for the Xunlei download engine (xldl.dll, Windows only) and its wrapper class Xl. Each
// task downloads its URL over HTTP on a background thread into a temporary file under szSavePath,
// renamed to szFilename when complete. Stopping a task pauses it; starting it again downloads anew.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace MiviVio
{
    public static class Xl
    {
        public enum DownTaskStatus { Noitem, TscError, TscPause, TscDownload, TscComplete, TscStartpending, TscStoppending }

        public class DownTaskParam
        {
            public string szTaskUrl;
            public string szSavePath;
            public string szFilename;
        }

        /// <summary>A class, so that XL_QueryTaskInfoEx fills the caller's object.</summary>
        public class DownTaskInfo
        {
            public DownTaskStatus stat;
            public float fPercent;
            public long nSpeed;
            public long ulTotalsize;
            public int fail_code;
            public long def_bytes_rate;
        }

        private class Task
        {
            public DownTaskParam Param;
            public DownTaskStatus Stat = DownTaskStatus.TscPause;
            public long Total;
            public long Done;
            public long Speed;
            public int FailCode;
            public int Run;
        }

        private static readonly Dictionary<IntPtr, Task> Tasks = new Dictionary<IntPtr, Task>();
        private static int _next;

        private static Task Get(IntPtr handle)
        {
            lock (Tasks)
            {
                Task t;
                return Tasks.TryGetValue(handle, out t) ? t : null;
            }
        }

        private static string TempFile(DownTaskParam param)
        {
            return Path.Combine(param.szSavePath, param.szFilename + ".part");
        }

        public static bool XL_Init()
        {
            return true;
        }

        public static IntPtr XL_CreateTask(DownTaskParam param)
        {
            lock (Tasks)
            {
                var handle = new IntPtr(++_next);
                Tasks[handle] = new Task { Param = param };
                return handle;
            }
        }

        /// <summary>Starts a created or paused task; false when it is unknown, running, finished or failed.</summary>
        public static bool XL_StartTask(IntPtr handle)
        {
            var task = Get(handle);
            lock (Tasks)
            {
                if (task == null || task.Stat != DownTaskStatus.TscPause) return false;
                task.Stat = DownTaskStatus.TscDownload;
                task.Done = 0;
                var run = ++task.Run;
                new Thread(() => Download(task, run)) { IsBackground = true }.Start();
                return true;
            }
        }

        public static bool XL_StopTask(IntPtr handle)
        {
            var task = Get(handle);
            lock (Tasks)
            {
                if (task == null) return false;
                task.Run++;
                if (task.Stat == DownTaskStatus.TscDownload) task.Stat = DownTaskStatus.TscPause;
                task.Speed = 0;
                return true;
            }
        }

        public static bool XL_DeleteTask(IntPtr handle)
        {
            XL_StopTask(handle);
            return XL_ReleaseTask(handle);
        }

        public static bool XL_ReleaseTask(IntPtr handle)
        {
            lock (Tasks)
            {
                return Tasks.Remove(handle);
            }
        }

        public static bool XL_DelTempFile(DownTaskParam param)
        {
            try
            {
                File.Delete(TempFile(param));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool XL_QueryTaskInfoEx(IntPtr handle, DownTaskInfo info)
        {
            var task = Get(handle);
            if (task == null)
            {
                info.stat = DownTaskStatus.Noitem;
                return false;
            }
            lock (Tasks)
            {
                info.stat = task.Stat;
                info.ulTotalsize = task.Total;
                info.fPercent = task.Total > 0 ? (float)task.Done / task.Total : 0f;
                info.nSpeed = info.def_bytes_rate = task.Speed;
                info.fail_code = task.FailCode;
            }
            return true;
        }

        private static void Download(Task task, int run)
        {
            var temp = TempFile(task.Param);
            try
            {
                Directory.CreateDirectory(task.Param.szSavePath);
                var clock = Stopwatch.StartNew();
                using (var response = WebRequest.Create(task.Param.szTaskUrl).GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(temp))
                {
                    task.Total = response.ContentLength;
                    var buffer = new byte[16384];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (task.Run != run) return;
                        output.Write(buffer, 0, n);
                        lock (Tasks)
                        {
                            task.Done += n;
                            task.Speed = (long)(task.Done / Math.Max(clock.Elapsed.TotalSeconds, 0.001));
                        }
                    }
                }
                var target = Path.Combine(task.Param.szSavePath, task.Param.szFilename);
                lock (Tasks)
                {
                    if (task.Run != run) return;
                    File.Delete(target);
                    File.Move(temp, target);
                    task.Total = task.Done;
                    task.Stat = DownTaskStatus.TscComplete;
                }
            }
            catch (Exception ex)
            {
                lock (Tasks)
                {
                    if (task.Run != run) return;
                    var web = ex as WebException;
                    var status = web == null ? null : web.Response as HttpWebResponse;
                    task.FailCode = status != null ? (int)status.StatusCode : 1;
                    task.Stat = DownTaskStatus.TscError;
                }
            }
        }
    }
}
