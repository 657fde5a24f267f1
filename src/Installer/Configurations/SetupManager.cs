/*
 * Holds the Setup Manager's identity strings as public static fields, with the same fields as the
 * platform configuration: target system, variant, product name, version, build and GUID.
 */
namespace Quadato.Installer.Configurations
{
    // Do not change! 
    internal struct SetupManager
    {
        public static string sTargetSystem = "x64";
        public static string sVariante = "Setup Manager";
        public static string sProduct = "QUADATO Setup Manager 2025";
        public static string sVersion = "2025.0.3";
        public static string sBuild = "";
        public static string sUid = "{46FD40D8-3A77-4A83-87E1-C3347FDBF2BB}";
    }
}
