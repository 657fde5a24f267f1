/*
 * Defines the enumerations used by the setup manager: install modes, product and property
 * categories, license package and internal product ids, wizard pages, setup mode and colour
 * scheme. Each member has an explicit value, so numeric conversions depend on those numbers, not
 * on declaration order.
 */
using Quadato.Installer.SetupManager;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Quadato.SetupManager
{
    public enum InstallMode
    {
        /// <summary>
        /// None is zero, so an unset InstallMode field reads as None.
        /// </summary>
        None = 0,
        Install = 1,
        Modify = 2,
        Remove = 3,
        Repair = 4,
        RemoveVersion = 5,
    }
    /// <summary>
    /// Values are grouped by range: 1 is license, 10 to 13 application and data, 20 and 21 addon
    /// and update, 97 to 99 external variants.
    /// </summary>
    public enum ProductType
    {
        License = 1,
        Application = 10,
        Shared = 11,
        SharedData = 12,
        ApplicationData = 13,

        Addon = 20,

        Update = 21,
        ExternLockAll = 97,
        ExternLockSysRoot = 98,
        Extern= 99,
    }
    /// <summary>
    /// These ids, 2000 to 2003, fall inside SetupType's Lic range of 2000 to 2009.
    /// </summary>
    public enum LicensePackageId
    {
        LicensClient = 2000,
        LicenseServer = 2001,
        LicenseTools = 2002,
        IdentityClient = 2003,
    }
    public enum InternalProductId
    {
        P8 = 10,
        Trial = 30,
        Education = 31,
        Fluid = 70,
        FluidAddon = 170,
        TrialEduAddon = 330,
    }
    public enum PropertyType
    {
        Unknown = 0,
        SystemRoot = 100,
        DataRoot = 200,
        DataRootWrk = 300,
        CompanySettings = 301,
        StationSettings = 302,
        UserSettings = 303,
        CompanyCode = 500,

        Measurement = 600,

        OnlineHelp = 700,

        GUIColorScheme = 800,

        DataFormats = 900,

        InstallLanguages = 1000,

    }

    /// <summary>
    /// PageType and PageIndex name the same six pages with different numbers. Casting between them
    /// mixes pages: PageType.SelectVersion is 2, which is PageIndex.Install.
    /// </summary>
    public enum PageType
    {
        SelectPackage = 1,
        SelectVersion = 2,
        Properties = 3,
        Install = 4,
        Remove = 5,
        UserExperience = 6,
    }
    public enum PageIndex
    {
        SelectPackage = 0,
        Properties = 1,
        Install = 2,
        Remove = 3,
        SelectVersion = 4,
        UserExperience = 5,
    }
    public enum SetupMode
    {
        Standard = 0,
        UserDefined = 1,
    }
    public enum GuiColorScheme
    {
        Auto = 0,   // Default auswählen
        Dark = 1,
        Light = 2,
    }
}
