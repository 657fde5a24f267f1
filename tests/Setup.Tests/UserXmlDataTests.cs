/*
 * Tests UserXmlData, which reads the XML settings file named by PathName when Initialize runs. One
 * test writes a file with exported properties, application controls and product subdirectories,
 * then checks each part. The other test points at a file that never exists and checks the
 * defaults. Each instance gets its own temp file name, which Dispose deletes.
 */
using System;
using System.IO;
using Quadato.Installer.XmlData;
using Xunit;

namespace Setup.Tests
{
    public class UserXmlDataTests : IDisposable
    {
        private readonly string m_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw for an absent file, which the missing-file test relies
            // on.
            File.Delete(m_File);
        }

        [Fact]
        public void ReadsPropertiesControlsSubdirsAndLanguages()
        {
            // Set for the whole process so the expansion of the placeholder below can be checked.
            Environment.SetEnvironmentVariable("SETUP_TEST_USERROOT", "/srv/data");
            File.WriteAllText(m_File,
                "<Settings>" +
                "<ExportedProperties>" +
                "<Property Name=\"ESS_CMDDATAROOT\" Type=\"1\">%SETUP_TEST_USERROOT%/x</Property>" +
                "<Property Name=\"ESS_CMDCOMPANYCODE\" Type=\"0\">%SETUP_TEST_USERROOT%</Property>" +
                "<Property Name=\"IGNORED\" Type=\"7\">y</Property>" +
                "</ExportedProperties>" +
                "<AppControl><Control Name=\"AutoRun\">True</Control><Control Name=\"LanguageList\">1031;1033</Control></AppControl>" +
                "<ProductSubdirs><ProductDir id=\"1\">PkgA</ProductDir><ProductDir id=\"2\">PkgB</ProductDir></ProductSubdirs>" +
                "</Settings>");

            var user = new UserXmlData();
            user.PathName = m_File;
            user.Initialize();

            Assert.True(user.Initialized);
            // Type 1 expands environment variables, so %SETUP_TEST_USERROOT%/x becomes
            // /srv/data/x. Type 0 keeps the text as written. The unknown type 7 yields an empty
            // value plus a log line.
            Assert.Equal("/srv/data/x", user.Value4Key("ESS_CMDDATAROOT"));
            Assert.Equal("%SETUP_TEST_USERROOT%", user.Value4Key("ESS_CMDCOMPANYCODE"));
            Assert.Equal(string.Empty, user.Value4Key("IGNORED"));
            Assert.Contains(user.Logging, l => l == "Type 7 not defined");
            Assert.True(user.AutoRun);
            // The subdirectories come back as PkgA then PkgB, and the semicolon-separated
            // LanguageList is searched for a single language.
            Assert.Equal(new[] { "PkgA", "PkgB" }, user.SubDirectories);
            Assert.True(user.LanguageListContainsLanguage("1033"));
        }

        [Fact]
        public void MissingFileLeavesItUninitialized()
        {
            var user = new UserXmlData();
            user.PathName = m_File;
            // m_File was never written, so Initialize finds no file.
            user.Initialize();

            Assert.False(user.Initialized);
            Assert.True(user.IsLanguageListEmpty);
            Assert.False(user.AutoRun);
        }
    }
}
