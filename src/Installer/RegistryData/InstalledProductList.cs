/*
 * Scans the product registry key for version subkeys in the 64-bit and then the 32-bit view, and
 * merges them into one VersionList. Versions that fail the property checks go to a separate list,
 * which AppendCatchedVersionList can merge in later. InitVersionData then maps each product key to
 * its ProductCode for one version, and CountExcept compares that map against a list of codes.
 * GetLastVersion reads VersionList, so it needs a prior scan. Logging keeps collecting across
 * calls and is never cleared.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

using Quadato.Installer.Configurations;

namespace Quadato.Installer.RegistryData
{
    /// <summary>
    /// Lists installed product versions under the product registry key, and records the
    /// ProductCode of each product key for one chosen version.
    /// </summary>
    internal class InstalledProductList
    {
        public List<string> Logging { get { return m_Logging; } }
        /// <summary>
        /// Holds the subkey names as strings, with duplicates removed by exact text, so "2.9" and
        /// "2.9.0" are both kept.
        /// </summary>
        public List<string> VersionList { get { return m_VersionList; } }

        private List<string> m_Logging = new List<string>();
        private Dictionary<string, string> m_VersionProducts = new Dictionary<string, string>();
        private List<string> m_VersionList = new List<string>();
        /// <summary>
        /// Holds versions that parse but failed the property check. A version can be here and in
        /// VersionList as well, if another product key had it in standard form.
        /// </summary>
        private List<string> m_VersionListCatched = new List<string>();
        private string m_Version = null;

        public InstalledProductList()
        {
        }

        public void InitVersionList(bool checkall = true)
        {
            InitVersionList(Microsoft.Win32.RegistryView.Registry64, checkall);
        }

        /// <summary>
        /// Appends to the same lists as InitVersionList, so the results merge with the 64-bit scan
        /// instead of replacing it.
        /// </summary>
        public void AppendVersionList(bool checkall = true)
        {
            InitVersionList(Microsoft.Win32.RegistryView.Registry32, checkall);
        }

        public void AppendCatchedVersionList()
        {
            foreach (string catchedversion in m_VersionListCatched)
            {
                if (!m_VersionList.Contains(catchedversion))
                {
                    m_VersionList.Add(catchedversion);
                }
            }
        }

        /// <summary>
        /// Counts the product entries whose ProductCode is not in uid. Example: the map {A:"{1}",
        /// B:"{2}", C:""} with uid ["{1}"] gives 2, because C's empty code also counts. uid must
        /// not be null, and the map is only filled by InitVersionData.
        /// </summary>
        public uint CountExcept(List<string> uid)
        {
            uint count = 0;

            foreach (KeyValuePair<string, string> product in m_VersionProducts)
            {
                if (!uid.Contains(product.Value))
                {
                    count += 1;
                }
            }

            return count;
        }

        /// <summary>
        /// A null version only resets m_Version and keeps the previous product map. A non-null
        /// version clears the map and reads it again.
        /// </summary>
        public void InitVersionData(string version = null)
        {
            m_Version = version;

            if (m_Version != null)
            {
                m_VersionProducts.Clear();
                InitVersion();
            }
        }

        /// <summary>
        /// version is the upper bound on input and the result on output; it must parse as a
        /// Version, or the call throws. Example: the list ["2.8","2.9.1","3.0"] with the bound
        /// "2.9.5" gives "2.9.1" and true. With no match the result is "0.0" and false. Missing
        /// components count as lower, so the bound "2.9" excludes "2.9.0".
        /// </summary>
        public bool GetLastVersion(ref string version)
        {
            bool foundatall = false;
            var versionMax = new Version(version);
            var versionFound = new Version();

            foreach (string v in m_VersionList)
            {
                Version versionV = new Version(v);

                if (versionV >= versionFound && versionV <= versionMax)
                {
                    foundatall = true;
                    versionFound = versionV;
                }
            }

            version = versionFound.ToString();

            return foundatall;
        }

        /// <summary>
        /// Returns the listed versions strictly below versionLT, in list order.
        /// </summary>
        private List<string> VersionsLT(Version versionLT)
        {
            List<string> list = new List<string>();

            foreach (string v in m_VersionList)
            {
                Version versionV = new Version(v);

                if (versionV < versionLT)
                    list.Add(v);
            }

            return list;
        }

        /// <summary>
        /// Uses two nested try blocks. The outer one skips subkeys whose name is not a version. The
        /// inner one sends versions whose property read fails to the caught list.
        /// </summary>
        private void InitVersionList(RegistryView rv, bool checkall)
        {
            m_Logging.Add("Start collecting data for all versions");

            using RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, rv);
            using RegistryKey registryKeyProducts = registryKey.OpenSubKey(Constants.reg_QuadatoKey);

            if (registryKeyProducts != null)
            {
                foreach (string productname in registryKeyProducts.GetSubKeyNames())
                {
                    using RegistryKey registryKeyProduct = registryKeyProducts.OpenSubKey(productname);

                    if (registryKeyProduct != null)
                    {
                        foreach (string version in registryKeyProduct.GetSubKeyNames())
                        {
                            try
                            {
                                // Version needs two to four numeric parts, so a name such as "2"
                                // or "beta" throws here and is logged and skipped.
                                var v = new Version(version);
                                try
                                {
                                    string appid = string.Empty;
                                    string appname = string.Empty;
                                    string apptype = string.Empty;

                                    // When checkall is false, any parsable version is accepted as
                                    // long as opening the subkey does not throw.
                                    if (checkall)
                                    {
                                        using RegistryKey propertiesKey = registryKeyProduct.OpenSubKey(version + "\\" + Constants.reg_InfoPropertiesSubkey); // i.e. QUADATO Platform 2.8 and less
                                        // A missing Properties subkey or a missing value gives
                                        // null, and ToString then throws, which moves this version
                                        // to the caught list.
                                        appid = propertiesKey.GetValue("ApplicationId").ToString();
                                        appname = propertiesKey.GetValue("ApplicationName").ToString();
                                        apptype = propertiesKey.GetValue("ApplicationType").ToString();
                                    }
                                    else
                                    {
                                        using RegistryKey installInfoKey = registryKeyProduct.OpenSubKey(version);
                                    }

                                    if (!m_VersionList.Contains(version))
                                        m_VersionList.Add(version);
                                }
                                catch // Checking keys failed, obviously mixed versions test and non standards, so set as catched
                                {
                                    m_Logging.Add("No QUADATO standard key " + registryKeyProduct.Name + " version " + version);
                                    if (!m_VersionListCatched.Contains(version))
                                        m_VersionListCatched.Add(version);
                                }
                            }
                            catch
                            {
                                m_Logging.Add("Invalid version string  " + version + " in " + registryKeyProduct.Name);
                                continue;
                            }
                        }
                    }
                }
            }

            m_Logging.Add("End collecting data for all versions");
        }

        /// <summary>
        /// Reads the other product key in the 32-bit view and returns a fixed prefix joined to each
        /// subkey name by a space, or an empty list when the key is absent.
        /// </summary>
        private List<string> GetE5Products()
        {
            List<string> list = new List<string>();

            // get QUADATO 5.60
            RegistryKey registryKeyMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey registryKeyProducts32 = registryKeyMachine32.OpenSubKey(Constants.reg_Quadato5Key);

            if (registryKeyProducts32 != null)
            {
                string pname = "QUADATO";

                foreach (string version in registryKeyProducts32.GetSubKeyNames())
                {
                    list.Add(pname + " " + version);
                }
            }

            return list;
        }

        /// <summary>
        /// Collects the ProductCode of each product key for m_Version from the 64-bit view only.
        /// The key names are unique, so variants that share an ApplicationId, or both lack one,
        /// are each counted.
        /// </summary>
        private void InitVersion()
        {
            m_Logging.Add("Start collecting data for version " + m_Version);

            using RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using RegistryKey registryKeyProducts = registryKey.OpenSubKey(Constants.reg_QuadatoKey);

            // we expect here  registrykey HKEY_LOCAL_MACHINE\SOFTWARE\QUADATO\QUADATO W3\Version\VarianteZiel\InstallInfo\Properties
            // GUILD            'CD6E54BD-6E40-4E2F-B5F0-5B85DAC43859'
            // Eintrag1078      'Türkçe'
            // Eintrag1081      'Hindi'
            // Eintrag1086      'Bahasa Melayu'
            // Eintrag1098      'Telugu'
            // Eintrag1111      'Dogri'
            // Eintrag1148      'Bodo'
            // Eintrag1163      'Amharisch'
            // Eintrag2067      'Dutch (Belgium)'
            // Eintrag2108      'Scottish Gaelic'
            // Eintrag2117      'Bangla (India)'
            // Eintrag2144      'Kashmiri (India)'
            // Eintrag2155      'Quechua (Bolivia)'
            // Eintrag2167      'Quechua (Ecuador)'
            // Eintrag2180      'Quechua (Peru)'
            // InstalllDate     '20200909'
            // Reference        (empty)
            // Releasedatum     (empty)

            // for a list of available languages please refer to:
            // https://docs.microsoft.com/en-us/openspecs/office_standards/ms-oe376/6c085406-a698-4e12-9d4d-c3b0ee3dbc4a

            if (registryKeyProducts != null)
            {
                // Each subkey name is a product variant, and its Properties path for m_Version is
                // opened from the base key.
                foreach (string productname in registryKeyProducts.GetSubKeyNames())
                {
                    using RegistryKey registryKeyProperties = registryKey.OpenSubKey(Constants.reg_QuadatoKey + "\\" + productname + "\\" + m_Version + "\\" + Constants.reg_InfoPropertiesSubkey);

                    // Variants without a Properties subkey for this version are left out of the
                    // map, so CountExcept does not count them.
                    if (registryKeyProperties != null) // i.e. QUADATO Platform 2.8 and less
                    {
                        m_Logging.Add("Evaluating registry path " + Constants.reg_QuadatoKey + "\\" + productname + "\\" + m_Version + "\\" + Constants.reg_InfoPropertiesSubkey);

                        string appid = string.Empty;
                        string productuid = string.Empty;

                        foreach (string val in registryKeyProperties.GetValueNames())
                        {
                            string data = registryKeyProperties.GetValue(val).ToString();

                            // CompareTo is case-sensitive here, so only the exact spelling
                            // "ProductCode" is matched.
                            if (val.CompareTo("ProductCode") == 0)
                            {
                                productuid = data;
                            }

                            if (val.CompareTo("ApplicationId") == 0)
                            {
                                appid = data;
                            }
                        }

                        // A missing ProductCode value is stored as an empty string, not skipped.
                        m_VersionProducts.Add(productname, productuid);
                    }
                }
            }

            m_Logging.Add("End collecting data for version " + m_Version);
        }
    }
}
