using System.ComponentModel;
using System.Configuration;
using System.Drawing;

namespace EasyScreenshot_2._3.Properties
{
    /// <summary>
    /// The settings, as the settings designer writes them: each user setting is kept per user and
    /// starts from its default until the settings page saves a change.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool redline
        {
            get { return ((bool)(this["redline"])); }
            set { this["redline"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool blueline
        {
            get { return ((bool)(this["blueline"])); }
            set { this["blueline"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool yourtwitter
        {
            get { return ((bool)(this["yourtwitter"])); }
            set { this["yourtwitter"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool yourtweet
        {
            get { return ((bool)(this["yourtweet"])); }
            set { this["yourtweet"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool estwitter
        {
            get { return ((bool)(this["estwitter"])); }
            set { this["estwitter"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user
        {
            get { return ((string)(this["user"])); }
            set { this["user"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string pass
        {
            get { return ((string)(this["pass"])); }
            set { this["pass"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool enableshuttersounds
        {
            get { return ((bool)(this["enableshuttersounds"])); }
            set { this["enableshuttersounds"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool watermark
        {
            get { return ((bool)(this["watermark"])); }
            set { this["watermark"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Screenshot")]
        public string watertext
        {
            get { return ((string)(this["watertext"])); }
            set { this["watertext"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Microsoft Sans Serif, 12pt")]
        public Font waterfont
        {
            get { return ((Font)(this["waterfont"])); }
            set { this["waterfont"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Red")]
        public Color watercolor
        {
            get { return ((Color)(this["watercolor"])); }
            set { this["watercolor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Copytoclipboard
        {
            get { return ((bool)(this["Copytoclipboard"])); }
            set { this["Copytoclipboard"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Prompttosave
        {
            get { return ((bool)(this["Prompttosave"])); }
            set { this["Prompttosave"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SavetoES
        {
            get { return ((bool)(this["SavetoES"])); }
            set { this["SavetoES"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool tooltip
        {
            get { return ((bool)(this["tooltip"])); }
            set { this["tooltip"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool messagebox
        {
            get { return ((bool)(this["messagebox"])); }
            set { this["messagebox"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool upsuc
        {
            get { return ((bool)(this["upsuc"])); }
            set { this["upsuc"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool upfail
        {
            get { return ((bool)(this["upfail"])); }
            set { this["upfail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://twitpic.com/api/")]
        public string uploadurl
        {
            get { return ((string)(this["uploadurl"])); }
            set { this["uploadurl"] = value; }
        }

        /// <summary>
        /// The shared upload account, set for all users in the program's .config file and kept off
        /// the settings page.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("SharedUploadAccount")]
        [Browsable(false)]
        public string esuser
        {
            get { return ((string)(this["esuser"])); }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("YOUR_PASSWORD_HERE")]
        [Browsable(false)]
        public string espass
        {
            get { return ((string)(this["espass"])); }
        }
    }
}
