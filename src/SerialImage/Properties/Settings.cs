/*
 * Each property stores a user-scoped value through the ApplicationSettingsBase indexer. The key is
 * the property's own name, and the value is cast back to the property's declared type on read.
 * Until a value is saved, it comes from the DefaultSettingValue string, parsed into that type. The
 * four format flags are separate booleans, and nothing here keeps exactly one set, though the
 * defaults set only GRAY8.
 */
using System.Configuration;

namespace SerialImage.Properties
{
    /// <summary>
    /// Port, format and size choices kept between runs; MainWindow reads them on start and saves them on closing.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is locked, and the
        /// property returns that same instance each time.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int RateList
        {
            // The key string must match the property name exactly, or the read throws at run time
            // instead of failing to compile.
            get { return (int)this["RateList"]; }
            set { this["RateList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ParityCom
        {
            get { return (int)this["ParityCom"]; }
            set { this["ParityCom"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int DataBits
        {
            get { return (int)this["DataBits"]; }
            set { this["DataBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int StopBits
        {
            get { return (int)this["StopBits"]; }
            set { this["StopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GRAY1
        {
            get { return (bool)this["GRAY1"]; }
            set { this["GRAY1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GRAY4
        {
            get { return (bool)this["GRAY4"]; }
            set { this["GRAY4"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool GRAY8
        {
            get { return (bool)this["GRAY8"]; }
            set { this["GRAY8"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RGB565
        {
            get { return (bool)this["RGB565"]; }
            set { this["RGB565"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("320")]
        public short ImageWidth
        {
            get { return (short)this["ImageWidth"]; }
            set { this["ImageWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("240")]
        public short ImageHeight
        {
            get { return (short)this["ImageHeight"]; }
            set { this["ImageHeight"] = value; }
        }
    }
}
