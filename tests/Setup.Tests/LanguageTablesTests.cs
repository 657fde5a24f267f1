using Quadato.Installer.Configurations;
using Xunit;

namespace Setup.Tests
{
    public class LanguageTablesTests
    {
        [Fact]
        public void WindowsLanguageMapsToAKnownLanguageAndItsCultureName()
        {
            Assert.Equal("1031", LanguageTables.sQuadatoLanguage("1031"));
            // German (Switzerland) falls back to German, Hindi and non-numbers to English.
            Assert.Equal("1031", LanguageTables.sQuadatoLanguage("2055"));
            Assert.Equal("1033", LanguageTables.sQuadatoLanguage("1081"));
            Assert.Equal("1033", LanguageTables.sQuadatoLanguage("4096x"));

            // true asks for the full culture name and false for the language part only. 2055 is
            // named by its fallback, so it yields de-DE.
            Assert.Equal("de-DE", LanguageTables.sLanguageName("2055", true));
            Assert.Equal("de", LanguageTables.sLanguageName("1031", false));
            Assert.Equal("zh-TW", LanguageTables.sLanguageName("1028", true));
        }
    }
}
