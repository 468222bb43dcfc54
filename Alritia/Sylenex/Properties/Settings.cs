/*
 * Exposes the program's configuration values as one shared, read-only settings object. Each
 * property reads the string stored under its own name in the applicationSettings section of the
 * program's config file. XmlConfig rewrites that file and then refreshes this same section, so
 * later reads can see the new values.
 */
using System.Configuration;

namespace Alritia.Sylenex.Properties
{
    /// <summary>
    /// Sylenex 的设置，值在 sylenex.exe.config 的 applicationSettings 中
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance, so callers on several threads all go through one
        /// synchronized wrapper.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default { get { return defaultInstance; } }

        /// <summary>
        /// Application-scoped, so the property has no setter. Changing a value means editing the
        /// config file, as XmlConfig does.
        /// </summary>
        [ApplicationScopedSetting] public string PathTemp { get { return (string)this["PathTemp"]; } }
        [ApplicationScopedSetting] public string SoftType { get { return (string)this["SoftType"]; } }
        [ApplicationScopedSetting] public string Server { get { return (string)this["Server"]; } }
        [ApplicationScopedSetting] public string upgradeserverpath { get { return (string)this["upgradeserverpath"]; } }
        [ApplicationScopedSetting] public string smskey { get { return (string)this["smskey"]; } }
        [ApplicationScopedSetting] public string smsiv { get { return (string)this["smsiv"]; } }
        [ApplicationScopedSetting] public string Food_BackupService_BackupService { get { return (string)this["Food_BackupService_BackupService"]; } }
        [ApplicationScopedSetting] public string Food_ActivateService_ActivateService { get { return (string)this["Food_ActivateService_ActivateService"]; } }
        [ApplicationScopedSetting] public string Food_UpgradeService_UpgradeService { get { return (string)this["Food_UpgradeService_UpgradeService"]; } }
        [ApplicationScopedSetting] public string Sylenex_ReportService_ReportService { get { return (string)this["Sylenex_ReportService_ReportService"]; } }
    }
}
