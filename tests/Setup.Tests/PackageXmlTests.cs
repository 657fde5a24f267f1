using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Quadato.Installer.XmlData;
using Xunit;

namespace Setup.Tests
{
    public class PackageXmlListTests : IDisposable
    {
        /// <summary>
        /// setup.xml is looked for beside the test assembly. Dispose deletes it again.
        /// </summary>
        private readonly string m_XmlFile = Path.Combine(Path.GetDirectoryName(typeof(PackageXmlList).Assembly.Location), "setup.xml");
        /// <summary>
        /// Package folders are looked up one level above the assembly folder. The list reports that
        /// folder as PackagesRootPath.
        /// </summary>
        private readonly string m_Root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(PackageXmlList).Assembly.Location));

        public void Dispose()
        {
            // Directory.Delete is not recursive, so the test must leave the folders empty. The
            // Exists check covers the test that never creates them.
            File.Delete(m_XmlFile);
            foreach (string dir in new[] { "PkgX64", "PkgWin32", "PkgHidden" })
                if (Directory.Exists(Path.Combine(m_Root, dir))) Directory.Delete(Path.Combine(m_Root, dir));
        }

        [Fact]
        public void ListsSelectablePackageFoldersThatExistPerTarget()
        {
            // PkgMissing gets no folder, so it must be dropped although it is selectable.
            foreach (string dir in new[] { "PkgX64", "PkgWin32", "PkgHidden" })
                Directory.CreateDirectory(Path.Combine(m_Root, dir));
            // Selectable is matched without regard to case: "YES" counts and "no" does not. Only
            // entries for the asked TargetSystem are returned.
            File.WriteAllText(m_XmlFile,
                "<Settings><StartDialogSettings><ProductSubdirs>" +
                "<ProductDir Selectable=\"yes\" TargetSystem=\"x64\">PkgX64</ProductDir>" +
                "<ProductDir Selectable=\"YES\" TargetSystem=\"Win32\">PkgWin32</ProductDir>" +
                "<ProductDir Selectable=\"no\" TargetSystem=\"x64\">PkgHidden</ProductDir>" +
                "<ProductDir Selectable=\"yes\" TargetSystem=\"x64\">PkgMissing</ProductDir>" +
                "</ProductSubdirs></StartDialogSettings></Settings>");

            var list = new PackageXmlList();
            Assert.True(list.Initialize());

            Assert.True(list.FileExists());
            Assert.Equal(m_Root, list.PackagesRootPath);
            Assert.Equal(new[] { "PkgX64" }, list.GetPackageList("x64"));
            Assert.Equal(new[] { "PkgWin32" }, list.GetPackageList("Win32"));
            // An unknown target gives an empty list, not null.
            Assert.Empty(list.GetPackageList("arm64"));
        }

        [Fact]
        public void MissingSetupXmlIsReportedAndListsNoPackage()
        {
            // Deleting an absent file does not throw, so this removes any file left by the other
            // test.
            File.Delete(m_XmlFile);
            var list = new PackageXmlList();

            Assert.False(list.Initialize());
            Assert.False(list.FileExists());
            Assert.False(list.ContainingPackages());
            Assert.Contains(list.Logging, l => l.Contains("not exists"));
        }
    }

    public class PackageXmlDataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own temp folder.
        /// </summary>
        private readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        private PackageXmlData Load(string body, string filter = null)
        {
            File.WriteAllText(Path.Combine(m_Dir, "setup.xml"), "<Settings>" + body + "</Settings>");
            var data = new PackageXmlData(m_Dir, "setup.xml", filter);
            Assert.True(data.Initialize());
            return data;
        }

        [Fact]
        public void ReadsFeaturesLanguagesProductInfoAndExportedProperties()
        {
            string company = "Acme";
            Environment.SetEnvironmentVariable("SETUP_TEST_ROOT", "/opt/root");
            // The filter "^T" is a regular expression. Of the features T0 and X1, only T0 is
            // returned as a match.
            var data = Load(
                "<DataInfo><Info Feature=\"T0\">Base data</Info><Info Feature=\"X1\" /></DataInfo>" +
                "<MaxPath><Path Id=\"X1\">a\\b</Path><Path Id=\"X1\">a\\bc</Path></MaxPath>" +
                "<UiLanguageInfo><Info Id=\"1031\" /><Info Id=\"1033\" /></UiLanguageInfo>" +
                "<ProductInfo><Info Name=\"Company\">" + company + "</Info><Info Name=\"ProductVersion\">2025.0.3.1</Info></ProductInfo>" +
                "<ExportedProperties>" +
                "<Property Name=\"ESS_CMDSYSTEMROOT\" Type=\"100\" Visibility=\"true\">SETUP_TEST_ROOT;SETUP_TEST_ROOT</Property>" +
                "<Property Name=\"ESS_CMDDATAROOT\" Type=\"200\" Visibility=\"false\">SETUP_TEST_UNSET</Property>" +
                "<Property Name=\"ESS_CMDUSERSETTINGS\" Type=\"303\">SETUP_TEST_ROOT</Property>" +
                "<Property Name=\"ESS_CMDONLINEHELP\" Type=\"700\">0</Property>" +
                "<Property Name=\"ESS_PLAIN\" Type=\"0\">as is</Property>" +
                "</ExportedProperties>", "^T");

            // Features are joined with ';' in file order.
            Assert.Equal("T0;X1", data.GetData("DataFeatures"));
            // Two MaxPath entries share the Id X1. The result is the later and also the longer
            // one, so this does not tell those two rules apart.
            Assert.Equal("a\\bc", data.GetData("X1", "MaxPath"));
            Assert.Equal(new[] { "T0" }, data.GetRegExpMatches());
            Assert.Equal("1031;1033", data.GetData("LanguageUids"));
            Assert.Equal("2025.0.3.1", data.GetData("ProductVersion"));

            // Type 100 takes the named variable's value and adds the Company from ProductInfo:
            // /opt/root and Acme.
            Assert.Equal(Path.Combine("/opt/root", company), data.GetData("ESS_CMDSYSTEMROOT"));
            Assert.Equal("true", data.GetData("ESS_CMDSYSTEMROOT", "Visibility"));
            // An unset variable falls back to drive c:.
            Assert.Equal(Path.Combine("c:", company, "O_Data"), data.GetData("ESS_CMDDATAROOT"));
            // Type 303 adds a Settings folder below the company folder, and type 700 turns "0"
            // into "1".
            Assert.Equal(Path.Combine("/opt/root", company, "Settings"), data.GetData("ESS_CMDUSERSETTINGS"));
            Assert.Equal("1", data.GetData("ESS_CMDONLINEHELP"));
            Assert.Equal("as is", data.GetData("ESS_PLAIN"));
            // Exported keys keep the order of the file.
            Assert.Equal(new[] { "ESS_CMDSYSTEMROOT", "ESS_CMDDATAROOT", "ESS_CMDUSERSETTINGS", "ESS_CMDONLINEHELP", "ESS_PLAIN" }, data.GetExportedKeys());
            // A property without a Visibility attribute is hidden, as its readers take it.
            Assert.False(Convert.ToBoolean(data.GetData("ESS_CMDUSERSETTINGS", "Visibility")));
        }

        [Fact]
        public void MeasurementTakesTheSecondValueOnlyForUsEnglish()
        {
            // The UI culture belongs to the thread, so it is set back in finally for later tests.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The value keeps its empty first and last items. de-DE must give mm and en-US
                // inch.
                string body = "<ExportedProperties><Property Name=\"ESS_CMDMEASUREMENT\" Type=\"600\">;mm;inch;</Property></ExportedProperties>";
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("mm", Load(body).GetData("ESS_CMDMEASUREMENT"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("inch", Load(body).GetData("ESS_CMDMEASUREMENT"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void UnknownTypeIsKeptRawAndAMissingTypeEndsTheSection()
        {
            // A with an unknown type is kept raw and logged. B has no Type, which ends reading
            // with an exception, so C is never read.
            var data = Load("<ExportedProperties>" +
                "<Property Name=\"A\" Type=\"42\">raw</Property>" +
                "<Property Name=\"B\">no type</Property>" +
                "<Property Name=\"C\" Type=\"0\">after</Property>" +
                "</ExportedProperties>");

            Assert.Equal("raw", data.GetData("A"));
            Assert.Contains(data.Logging, l => l == "Property type 42 not defined");
            Assert.Null(data.GetData("B"));
            Assert.Null(data.GetData("C"));
            Assert.Contains(data.Logging, l => l.StartsWith("Getting exported properties exception"));
        }

        [Fact]
        public void MissingFileReturnsFalse()
        {
            // The folder exists but holds no such file.
            var data = new PackageXmlData(m_Dir, "absent.xml");
            Assert.False(data.Initialize());
            Assert.Contains(data.Logging, l => l.EndsWith("not found"));
        }
    }
}
