// Stand-in for the Bass.Net audio library and the sound device behind it, which can't be had here.
// A stream is fetched over HTTP for real and its length read from the MP3 itself (NLayer); it then
// "plays" on a clock: nothing is heard, but position, length, seeking, pausing, volume and the end
// of the stream behave as the player expects. BassNet.Registration makes no key valid.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Un4seen.Bass.AddOn.Tags;

namespace Un4seen.Bass
{
    public enum BASSActive { BASS_ACTIVE_STOPPED, BASS_ACTIVE_PLAYING, BASS_ACTIVE_PAUSED }

    [Flags]
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }

    [Flags]
    public enum BASSFlag { BASS_DEFAULT = 0 }

    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }

    public enum BASSError { BASS_OK, BASS_ERROR_FILEOPEN, BASS_ERROR_FILEFORM, BASS_ERROR_HANDLE }

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public class BASS_INFO { }

    public static class BassNet
    {
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    /// <summary>Ticks on the UI thread.</summary>
    public class BASSTimer : System.Windows.Forms.Timer
    {
        public BASSTimer(int interval)
        {
            Interval = interval;
        }
    }

    public static class Utils
    {
        /// <summary>"MMSS" gives minutes and seconds, e.g. 283.4 gives "04:43".</summary>
        public static string FixTimespan(double seconds, string format)
        {
            var t = TimeSpan.FromSeconds(Math.Max(0, seconds));
            return ((int)t.TotalMinutes).ToString("00") + ":" + t.Seconds.ToString("00");
        }
    }

    public static class Bass
    {
        private class Channel
        {
            public double Seconds;
            public int BytesPerSecond;
            public double Played;
            public bool Playing;
            public float Volume = 1f;
            public readonly Stopwatch Clock = new Stopwatch();

            public double Position
            {
                get { return Math.Min(Seconds, Played + Clock.Elapsed.TotalSeconds); }
            }

            // The clock runs only while the channel plays and the output is started.
            public void Sync()
            {
                bool run = Playing && _outputStarted && Position < Seconds;
                if (run && !Clock.IsRunning) Clock.Start();
                if (!run && Clock.IsRunning)
                {
                    Played = Position;
                    Clock.Reset();
                }
            }
        }

        private static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        private static int _nextHandle;
        private static bool _outputStarted;
        private static BASSError _error;

        private static Channel Get(int handle)
        {
            Channel c;
            lock (Channels)
            {
                Channels.TryGetValue(handle, out c);
            }
            _error = c == null ? BASSError.BASS_ERROR_HANDLE : BASSError.BASS_OK;
            if (c != null) c.Sync();
            return c;
        }

        private static void SyncAll()
        {
            lock (Channels)
            {
                foreach (var c in Channels.Values) c.Sync();
            }
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            _outputStarted = true;
            return true;
        }

        public static bool BASS_GetInfo(BASS_INFO info)
        {
            return true;
        }

        public static bool BASS_Start()
        {
            _outputStarted = true;
            SyncAll();
            return true;
        }

        public static bool BASS_Pause()
        {
            _outputStarted = false;
            SyncAll();
            return true;
        }

        public static bool BASS_Stop()
        {
            return BASS_Pause();
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            byte[] data;
            try
            {
                using (var client = new WebClient())
                {
                    data = client.DownloadData(url);
                }
            }
            catch (Exception)
            {
                _error = BASSError.BASS_ERROR_FILEOPEN;
                return 0;
            }
            double seconds;
            int bytesPerSecond;
            if (!BassTags.ReadMp3(data, out seconds, out bytesPerSecond))
            {
                _error = BASSError.BASS_ERROR_FILEFORM;
                return 0;
            }
            lock (Channels)
            {
                var handle = ++_nextHandle;
                Channels[handle] = new Channel { Seconds = seconds, BytesPerSecond = bytesPerSecond };
                _error = BASSError.BASS_OK;
                return handle;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Channels)
            {
                return Channels.Remove(handle);
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            var c = Get(handle);
            if (c == null) return false;
            if (restart)
            {
                c.Clock.Reset();
                c.Played = 0;
            }
            c.Playing = true;
            c.Sync();
            return true;
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            var c = Get(handle);
            if (c == null || c.Position >= c.Seconds) return BASSActive.BASS_ACTIVE_STOPPED;
            return c.Clock.IsRunning ? BASSActive.BASS_ACTIVE_PLAYING : BASSActive.BASS_ACTIVE_PAUSED;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            var c = Get(handle);
            return c == null ? -1 : (long)(c.Position * c.BytesPerSecond);
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            var c = Get(handle);
            return c == null ? -1 : (long)(c.Seconds * c.BytesPerSecond);
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            var c = Get(handle);
            return c == null ? -1 : (double)pos / c.BytesPerSecond;
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            var c = Get(handle);
            if (c == null || seconds < 0 || seconds > c.Seconds) return false;
            c.Played = seconds;
            if (c.Clock.IsRunning) c.Clock.Restart();
            return true;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var c = Get(handle);
            if (c == null) return false;
            c.Volume = value;
            return true;
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return _error;
        }
    }
}

namespace Un4seen.Bass.AddOn.Tags
{
    public static class BassTags
    {
        /// <summary>Reads an MP3's duration and its decoded byte rate (16-bit samples).</summary>
        public static bool ReadMp3(byte[] data, out double seconds, out int bytesPerSecond)
        {
            seconds = 0;
            bytesPerSecond = 0;
            try
            {
                using (var mp3 = new NLayer.MpegFile(new MemoryStream(data)))
                {
                    seconds = mp3.Duration.TotalSeconds;
                    bytesPerSecond = mp3.SampleRate * mp3.Channels * 2;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return seconds > 0 && bytesPerSecond > 0;
        }
    }
}
