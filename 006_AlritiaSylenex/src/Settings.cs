using System.Configuration;

namespace Alritia.Sylenex.Properties
{
    /// <summary>
    /// Sylenex 的设置，值在 sylenex.exe.config 的 userSettings 中
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting] public string PathTemp { get { return (string)this["PathTemp"]; } set { this["PathTemp"] = value; } }
        [UserScopedSetting] public string SoftType { get { return (string)this["SoftType"]; } set { this["SoftType"] = value; } }
        [UserScopedSetting] public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        [UserScopedSetting] public string upgradeserverpath { get { return (string)this["upgradeserverpath"]; } set { this["upgradeserverpath"] = value; } }
        [UserScopedSetting] public string smskey { get { return (string)this["smskey"]; } set { this["smskey"] = value; } }
        [UserScopedSetting] public string smsiv { get { return (string)this["smsiv"]; } set { this["smsiv"] = value; } }
        [UserScopedSetting] public string Food_BackupService_BackupService { get { return (string)this["Food_BackupService_BackupService"]; } set { this["Food_BackupService_BackupService"] = value; } }
        [UserScopedSetting] public string Food_ActivateService_ActivateService { get { return (string)this["Food_ActivateService_ActivateService"]; } set { this["Food_ActivateService_ActivateService"] = value; } }
        [UserScopedSetting] public string Food_UpgradeService_UpgradeService { get { return (string)this["Food_UpgradeService_UpgradeService"]; } set { this["Food_UpgradeService_UpgradeService"] = value; } }
        [UserScopedSetting] public string Sylenex_ReportService_ReportService { get { return (string)this["Sylenex_ReportService_ReportService"]; } set { this["Sylenex_ReportService_ReportService"] = value; } }
    }
}
