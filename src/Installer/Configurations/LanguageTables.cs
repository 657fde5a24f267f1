using System.Globalization;
using System.Linq;

namespace Quadato.Installer.Configurations
{
    /// <summary>
    /// The languages the setup and its packages know, by Windows LCID. The program's language id
    /// is the LCID of one of them, as text.
    /// </summary>
    internal static class LanguageTables
    {
        private static readonly int[] m_Languages = { 1028, 1029, 1030, 1031, 1033, 1034, 1036, 1038, 1040, 1041, 1042, 1043, 1045, 1046, 1048, 1049, 1053, 1055, 2052, 2070 };
        private const int m_DefaultLanguage = 1033;

        /// <summary>
        /// A known LCID is kept. Any other goes to the first known one of the same primary
        /// language (the low ten bits), e.g. 2055 German (Switzerland) to 1031, and else to
        /// English, 1033, as does text that is not a number.
        /// </summary>
        public static string sQuadatoLanguage(string lcid)
        {
            int id;
            if (!int.TryParse(lcid, out id))
                return m_DefaultLanguage.ToString();
            if (m_Languages.Contains(id))
                return id.ToString();
            foreach (int known in m_Languages)
            {
                if ((known & 0x3FF) == (id & 0x3FF))
                    return known.ToString();
            }
            return m_DefaultLanguage.ToString();
        }

        /// <summary>
        /// Culture name of a language id: with region for specific, e.g. "de-DE" for 1031, else
        /// the language alone, "de".
        /// </summary>
        public static string sLanguageName(string languageId, bool specific)
        {
            CultureInfo ci = new CultureInfo(int.Parse(sQuadatoLanguage(languageId)));
            return specific ? ci.Name : ci.TwoLetterISOLanguageName;
        }
    }
}
