/*
 * Exposes the application-scoped settings as typed, read-only properties. Each property reads its
 * value by key from the configuration and falls back to its DefaultSettingValue when the
 * configuration has no entry. Default is the single shared instance.
 */
using System.Configuration;
using System.Diagnostics;

namespace DalreMex.Properties
{
    /// <summary>
    /// The application's settings; their values are in App.config (DalreMex.exe.config),
    /// section applicationSettings/DalreMex.Properties.Settings.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so that it can be read from several threads.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped, so the property has no setter and the value can't be changed or
        /// saved at run time.
        /// </summary>
        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("UseDevelopmentStorage=true")]
        public string GalronexLabStorageConnectionString
        {
            // The indexer key must match the property name exactly, or the lookup throws at run
            // time.
            get { return (string)this["GalronexLabStorageConnectionString"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("UseDevelopmentStorage=true")]
        public string StorageConnectionString
        {
            get { return (string)this["StorageConnectionString"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("emails")]
        public string QueueName
        {
            get { return (string)this["QueueName"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool UseStorageEmulator
        {
            // The configuration text is converted to bool, and "True" applies when there is no
            // entry.
            get { return (bool)this["UseStorageEmulator"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool PdfReport
        {
            get { return (bool)this["PdfReport"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("dalremex-cases")]
        public string AmazonS3BucketName
        {
            get { return (string)this["AmazonS3BucketName"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("us-east-1")]
        public string AmazonS3Region
        {
            get { return (string)this["AmazonS3Region"]; }
        }
    }
}
