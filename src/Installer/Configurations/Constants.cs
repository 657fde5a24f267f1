/*
 * Holds shared string settings: registry key paths and subkey names, folder and executable names,
 * and the identity fields of a download manager package. The fields are public static and not
 * const, so any caller can reassign them at runtime, and every later reader sees the new value.
 */
namespace Quadato.Installer.Configurations
{
    static class Constants
    {
        public static string reg_UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        public static string reg_QuadatoKey = @"Software\QUADATO\QUADATO W3";
        public static string reg_Quadato5Key = @"Software\QUADATO\QUADATO 5";
        /// <summary>
        /// These subkey names are relative; callers join them with backslashes after the product
        /// key, a variant name and a version, as in
        /// reg_QuadatoKey\variant\version\InstallInfo\Properties.
        /// </summary>
        public static string reg_InfoInstallSubkey = @"InstallInfo";
        public static string reg_InfoPropertiesSubkey = @"InstallInfo\Properties";
        public static string reg_InfoPropertiesGuiSubkey = @"InstallInfo\Properties\Gui";
        public static string reg_InfoDirectoriesSubkey = @"InstallInfo\Directories";
        public static string reg_InfoVersionSubkey = @"VersionInfo";
        public static string reg_MSHelpKey = @"Software\Microsoft\Help\v2.3";
        public static string reg_MSHelpAppRootValuename = @"AppRoot";
        public static string reg_MSHelpLocalStoreValuename = @"LocalStore";
        public static string reg_MSVisualStudioKey = @"Software\Microsoft\VisualStudio";
        public static string reg_MSVisualStudioGeneralValuename = @"General";
        public static string default_CustomerCode = "CustomerCode";

        public static string pathApp_SetupManager = "Setup Manager";
        public static string pathApp_DownloadManager = "Download Manager";
        public static string exeApp_SetupManager = "Setup.exe";
        public static string exeApp_DownloadManager = "Download.exe";
        public static string pathApp_Platform = "Platform";
    }

    /// <summary>
    /// Holds only static fields, so an instance of this struct carries no data of its own.
    /// </summary>
    struct DownloadManager
    {
        public static string sTargetSystem = "x64";
        public static string sVariante = "Download Manager";
        public static string sProduct = "QUADATO Download Manager 2025";
        public static string sVersion = "2025.0.3";
        public static string sBuild = "";
        public static string sUid = "{6FCA053D-904A-431F-A377-5C88C54C54EE}";
    }
}
