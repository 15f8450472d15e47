using System;
using System.Configuration;

namespace MiviVio.Properties
{
    /// <summary>User settings, saved per user and loaded at the next start.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// Mono's settings provider writes an empty value for every setting not assigned since
        /// loading, so each one is assigned its own value before saving.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime LastCheck { get { return (DateTime)this["LastCheck"]; } set { this["LastCheck"] = value; } }

        /// <summary>Seconds added to the playback position when matching lyric lines.</summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public float LrcTime { get { return (float)this["LrcTime"]; } set { this["LrcTime"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableLrc { get { return (bool)this["EnableLrc"]; } set { this["EnableLrc"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DownLrc { get { return (bool)this["DownLrc"]; } set { this["DownLrc"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DownPic { get { return (bool)this["DownPic"]; } set { this["DownPic"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DownInfo { get { return (bool)this["DownInfo"]; } set { this["DownInfo"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseProxy { get { return (bool)this["UseProxy"]; } set { this["UseProxy"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CopySetting { get { return (bool)this["CopySetting"]; } set { this["CopySetting"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpdateSetting { get { return (bool)this["UpdateSetting"]; } set { this["UpdateSetting"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool LrcAuto { get { return (bool)this["LrcAuto"]; } set { this["LrcAuto"] = value; } }

        /// <summary>0 to 9; the lyric scroll divides by 10 minus this.</summary>
        [UserScopedSetting, DefaultSettingValue("5")]
        public int LrcSpeed { get { return (int)this["LrcSpeed"]; } set { this["LrcSpeed"] = value; } }

        /// <summary>0 to 100.</summary>
        [UserScopedSetting, DefaultSettingValue("80")]
        public int LastVolume { get { return (int)this["LastVolume"]; } set { this["LastVolume"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int LastPlayMode { get { return (int)this["LastPlayMode"]; } set { this["LastPlayMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int DownMax { get { return (int)this["DownMax"]; } set { this["DownMax"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int PathChoose { get { return (int)this["PathChoose"]; } set { this["PathChoose"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int NameChoose { get { return (int)this["NameChoose"]; } set { this["NameChoose"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public int DownQuality { get { return (int)this["DownQuality"]; } set { this["DownQuality"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public int ListenQuality { get { return (int)this["ListenQuality"]; } set { this["ListenQuality"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int MainColorMode { get { return (int)this["MainColorMode"]; } set { this["MainColorMode"] = value; } }

        /// <summary>0 to 155; hover and press add 50 and 100.</summary>
        [UserScopedSetting, DefaultSettingValue("100")]
        public int ColorOpacity { get { return (int)this["ColorOpacity"]; } set { this["ColorOpacity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string BackImagePath { get { return (string)this["BackImagePath"]; } set { this["BackImagePath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("wy")]
        public string SearchType { get { return (string)this["SearchType"]; } set { this["SearchType"] = value; } }

        /// <summary>The first-run value NorsaZo stands for the Music folder beside the program.</summary>
        [UserScopedSetting, DefaultSettingValue("NorsaZo")]
        public string DownBase { get { return (string)this["DownBase"]; } set { this["DownBase"] = value; } }

        [UserScopedSetting, DefaultSettingValue(@"%ARTIST%\%ALBUM%")]
        public string PathType { get { return (string)this["PathType"]; } set { this["PathType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("%ARTIST% - %NAME%")]
        public string NameType { get { return (string)this["NameType"]; } set { this["NameType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyIp { get { return (string)this["ProxyIp"]; } set { this["ProxyIp"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyPort { get { return (string)this["ProxyPort"]; } set { this["ProxyPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyName { get { return (string)this["ProxyName"]; } set { this["ProxyName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyPwd { get { return (string)this["ProxyPwd"]; } set { this["ProxyPwd"] = value; } }

        /// <summary>"R,G,B".</summary>
        [UserScopedSetting, DefaultSettingValue("30,144,255")]
        public string UserColor { get { return (string)this["UserColor"]; } set { this["UserColor"] = value; } }
    }
}
