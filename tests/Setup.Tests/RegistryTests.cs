/*
 * Tests that write installed-product data and log settings into the Windows registry and read them
 * back through InstalledProductList, InstalledProductData and LogSettings. The Version and Product
 * helpers build variant\version\subkey trees under Constants.reg_QuadatoKey in HKEY_LOCAL_MACHINE.
 * The product tests wipe that fixed key before and after each test, and their collection
 * definition stops them running in parallel. The log-settings tests use a root key made unique per
 * instance, so each one deletes only its own tree in both hives.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Quadato.Installer.Configurations;
using Quadato.Installer.RegistryData;
using Quadato.SetupManager;
using Xunit;

namespace Setup.Tests
{
    /// <summary>
    /// The installed products live under one fixed key, so the tests that write it run one at a
    /// time and leave it empty.
    /// </summary>
    [CollectionDefinition("ProductKey", DisableParallelization = true)]
    public class ProductKeyCollection
    {
    }

    [Collection("ProductKey")]
    public class InstalledProductTests : IDisposable
    {
        public InstalledProductTests()
        {
            // Clearing in the constructor removes leftovers from an aborted run, so each test
            // starts from an empty product key. Passing false keeps DeleteSubKeyTree from throwing
            // when the key is absent.
            Dispose();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.reg_QuadatoKey, false);
        }

        /// <summary>
        /// Creates the key HKLM\&lt;product key&gt;\variant\version\subkey, or opens it if present,
        /// and returns it writable.
        /// </summary>
        private static RegistryKey Version(string variant, string version, string subkey)
        {
            return Registry.LocalMachine.CreateSubKey(Constants.reg_QuadatoKey + "\\" + variant + "\\" + version + "\\" + subkey);
        }

        /// <summary>
        /// Writes the four values a version entry is read by. A null type leaves ApplicationType
        /// out, which gives an entry with incomplete properties.
        /// </summary>
        private static void Product(string variant, string version, string code, string type = "10")
        {
            RegistryKey properties = Version(variant, version, Constants.reg_InfoPropertiesSubkey);
            properties.SetValue("ApplicationId", variant);
            properties.SetValue("ApplicationName", variant);
            if (type != null)
                properties.SetValue("ApplicationType", type);
            properties.SetValue("ProductCode", code);
        }

        [Fact]
        public void ListsInstalledVersionsAndFindsTheLastOneUpToAVersion()
        {
            // Layout: Base has two versions, and Gui shares 2025.0.3 with type 11. Test has one
            // version without ApplicationType. Copy sits at 2025.0.3 with its ApplicationId
            // changed to Base. Base\notes is a key with no properties subkey.
            Product("Base", "2024.0.1", "{A}");
            Product("Base", "2025.0.3", "{B}");
            Product("Gui", "2025.0.3", "{C}", "11");
            Product("Test", "2023.0.9", "{D}", null);
            // A second product of the version with the same ApplicationId.
            Product("Copy", "2025.0.3", "{E}");
            // Re-opens the Copy entry after Product wrote it and overwrites its ApplicationId.
            Version("Copy", "2025.0.3", Constants.reg_InfoPropertiesSubkey).SetValue("ApplicationId", "Base");
            // A version-named key without the properties subkey, which must not show up as a
            // version.
            Version("Base", "notes", "InstallInfo");

            var list = new InstalledProductList();
            list.InitVersionList(true);
            list.AppendVersionList(true);
            List<string> versions = list.VersionList;
            // Sorted so the assert does not depend on the order the list was filled in.
            versions.Sort();
            // 2023.0.9 is absent because Test lacks ApplicationType, and notes is absent as well.
            // 2025.0.3 appears once even though three products share it.
            Assert.Equal(new[] { "2024.0.1", "2025.0.3" }, versions);

            // A version whose properties are incomplete only counts once the caught list is added.
            string last = "2024.0.0";
            // With only the complete versions known, none qualifies below 2024.0.0. The call
            // returns false and writes 0.0 into the ref argument.
            Assert.False(list.GetLastVersion(ref last));
            Assert.Equal("0.0", last);
            list.AppendCatchedVersionList();
            last = "2024.0.0";
            Assert.True(list.GetLastVersion(ref last));
            // After AppendCatchedVersionList, Test's 2023.0.9 becomes the answer below 2024.0.0.
            Assert.Equal("2023.0.9", last);
            last = "2025.0.2";
            Assert.True(list.GetLastVersion(ref last));
            // Short of 2025.0.2, the newer 2024.0.1 is chosen over 2023.0.9, so the highest
            // qualifying version wins.
            Assert.Equal("2024.0.1", last);

            list.InitVersionData("2025.0.3");
            // At 2025.0.3 the product codes B, C and E are installed. Excluding B leaves 2, and
            // excluding all three leaves 0. The count is unsigned.
            Assert.Equal(2u, list.CountExcept(new List<string> { "{B}" }));
            Assert.Equal(0u, list.CountExcept(new List<string> { "{B}", "{C}", "{E}" }));
        }

        [Fact]
        public void ReadsTheLastVersionPropertiesOfTheInstalledProduct()
        {
            Product("Base", "2025.0.3", "{B}");
            RegistryKey properties = Version("Base", "2025.0.3", Constants.reg_InfoPropertiesSubkey);
            properties.SetValue("CompanyCode", "C42");
            properties.SetValue("UILanguage", "1031");

            var data = new InstalledProductData("2025.0.3", "{B}");

            // The MSI property names reach the registry names through the mappings.
            Assert.Equal("C42", data.GetData("ESS_CMDCOMPANYCODE"));
            Assert.Equal("1031", data.GetData("ESS_CMDUILANGUAGES"));
            // IsToAppendVariante is expected to be true for the data-root install name and false
            // for the company code.
            Assert.True(data.IsToAppendVariante("ESSDATAROOTINST"));
            Assert.False(data.IsToAppendVariante("ESS_CMDCOMPANYCODE"));
            // No value was written for the measurement name, so GetData gives null and records a
            // line in Logging instead of throwing.
            Assert.Null(data.GetData("ESS_CMDMEASUREMENT"));
            Assert.Contains(data.Logging, l => l == "Can't get data for key ESS_CMDMEASUREMENT");
        }

        [Fact]
        public void InstalledFoldersAreReadFromAfterTheDrive()
        {
            Product("Base", "2025.0.3", "{B}");
            RegistryKey directories = Version("Base", "2025.0.3", Constants.reg_InfoDirectoriesSubkey);
            // Each value has the form =drive?path. The expected results below use only the path
            // after the question mark, without its trailing backslash.
            directories.SetValue("SystemRoot", @"=C:?C:\a\b\");
            directories.SetValue("DataRootWork", @"=C:?C:\w\x\");
            directories.SetValue("ESSDATAROOTINST", @"=C:?C:\p\q\");

            var data = new InstalledProductData("2025.0.3", "{B}");

            // SystemRoot loses its last directory, the product folder; DataRootWork is kept whole.
            Assert.Equal(@"C:\a", data.GetData("ESS_CMDSYSTEMROOT"));
            Assert.Equal(@"C:\w\x", data.GetData("ESS_CMDDATAROOTWRK"));
            // An MSI property name is cut like the name it maps to.
            Assert.Equal(@"C:\p", data.GetData("ESSDATAROOTINST"));
        }
    }

    public class LogSettingsTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps each test's registry tree apart, since xUnit builds
        /// a new instance for every test.
        /// </summary>
        private readonly string m_RegRoot = @"Software\QUADATO\SetupTest" + Guid.NewGuid().ToString("N");
        private readonly Version m_Version = new Version(2025, 0, 3);

        public void Dispose()
        {
            // Both hives are cleared; false tolerates a tree that was never created.
            Registry.LocalMachine.DeleteSubKeyTree(m_RegRoot, false);
            Registry.CurrentUser.DeleteSubKeyTree(m_RegRoot, false);
        }

        private LogSettings Read()
        {
            var settings = new LogSettings();
            // Initialize is called with the test root before LogFileGetConfig loads the stored
            // values.
            settings.Initialize(m_RegRoot, 4096, 1, m_Version);
            settings.LogFileGetConfig();
            return settings;
        }

        [Fact]
        public void SavedSettingsAreReadBack()
        {
            LogSettings settings = Read();
            settings.LogAppend = false;
            settings.LogMsi = false;
            settings.LogSetup = true;
            settings.LogMsiMsg = true;
            settings.DeactivatePathCheck = true;
            settings.GuiColorScheme = "2";
            // Stores the values so that a second, separate LogSettings instance reads them back.
            settings.LogFileSetConfig();

            LogSettings read = Read();
            Assert.False(read.LogAppend);
            Assert.False(read.LogMsi);
            Assert.True(read.LogSetup);
            Assert.True(read.LogMsiMsg);
            Assert.True(read.DeactivatePathCheck);
            Assert.Equal("2", read.GuiColorScheme);
        }

        [Fact]
        public void OnlyTheExactOppositeTextChangesADefault()
        {
            // Only the machine hive under \Setup is seeded here.
            RegistryKey machine = Registry.LocalMachine.CreateSubKey(m_RegRoot + @"\Setup");
            machine.SetValue("LogAppend", "FALSE");
            machine.SetValue("LogMsi", "false");
            machine.SetValue("LogMsiMsg", "yes");

            // "FALSE" in capitals leaves LogAppend true, while lower-case "false" turns LogMsi
            // off, and "yes" does not turn LogMsiMsg on. Values never written keep their defaults,
            // GuiColorScheme "1" among them.
            LogSettings read = Read();
            Assert.True(read.LogAppend);
            Assert.False(read.LogMsi);
            Assert.True(read.LogSetup);
            Assert.False(read.LogMsiMsg);
            Assert.False(read.DeactivatePathCheck);
            Assert.Equal("1", read.GuiColorScheme);
        }
    }
}
