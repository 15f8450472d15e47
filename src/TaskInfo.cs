using System;
using MiviVio.Music;

namespace MiviVio
{
    /// <summary>One download task: the song, its engine task and where the file goes.</summary>
    public class TaskInfo
    {
        public Xl.DownTaskInfo DwDownTaskInfo { get; set; }
        public SongResult SrResult { get; set; }
        public Xl.DownTaskParam TaskParam { get; set; }
        public IntPtr TaskIntPtr { get; set; }
        /// <summary>The folder the finished file is moved into.</summary>
        public string OriginalFolder { get; set; }
        /// <summary>The templated file name, fixed when the task is queued.</summary>
        public string FileName { get; set; }
        public bool UserPause { get; set; }

        /// <summary>The name the download list shows for the task.</summary>
        public string GetName()
        {
            return SrResult.Artist + "-" + SrResult.SongName;
        }
    }
}
