/*
 * Holds fixed identity strings for the x64 platform package: target system, variant, product name,
 * version, build number and a braced GUID, all as public static fields.
 */
namespace Quadato.Installer.Configurations
{
    // Do not change! 
    internal struct Platform
    {
        public static string sTargetSystem = "x64"; 
        public static string sVariante = "Platform";
        public static string sProduct = "QUADATO Platform 2025";
        public static string sVersion = "2025.0.3";
        public static string sBuild = "23406";
        public static string sUid = "{E33135BC-30A2-41F4-957E-1E4831DD1CDD}";
    }
}
