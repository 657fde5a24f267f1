using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

using Quadato.Installer.Configurations;
using Quadato.Installer.Data;

namespace Quadato.Installer.RegistryData
{
    internal class InstalledProductData
    {
        public List<string> Logging { get { return m_Logging; } }

        private List<string> m_Logging = new List<string>();

        private string m_Version = null;
        private string m_Uid = null;
        /// <summary>
        /// Maps an MSI property name to the value name it is stored under in the registry data.
        /// Several property names can share one target, so either spelling reads the same entry.
        /// </summary>
        private Dictionary<string, string> m_PropertyRegistrykeyMapping = new Dictionary<string, string>() // Properties per MSI-API, registry key per QUADATO 2.9 (same values as GUI keys)
        {
              { "1028", "1028" }
            , { "1029", "1029" }
            , { "1030", "1030" }
            , { "1031", "1031" }
            , { "1033", "1033" }
            , { "1034", "1034" }
            , { "1036", "1036" }
            , { "1038", "1038" }
            , { "1040", "1040" }
            , { "1041", "1041" }
            , { "1042", "1042" }
            , { "1043", "1043" }
            , { "1045", "1045" }
            , { "1046", "1046" }
            , { "1048", "1048" }
            , { "1049", "1049" }
            , { "1053", "1053" }
            , { "1055", "1055" }
            , { "2052", "2052" }
            , { "2070", "2070" }

            , { "EssVarianteInternalId", "ApplicationId" }
            , { "EssVarianteInternalName", "ApplicationModifier" }
            , { "EssVarianteExternalName", "ApplicationName" }
            , { "EssTargetSystem", "ApplicationTargetSystem" }
            , { "ApplicationType", "ApplicationType" }
            , { "EssAvailableDataTypeIds", "AvailableDataTypes" }
            , { "EssAvailableUiLanguageIds", "AvailableUILanguage" }
            , { "AvailableUILanguageIds", "AvailableUILanguage" }
            , { "EssDataTypes", "DataTypes" }
            , { "EssDataFormats", "DataFormats" }
            , { "EssHelpLanguages", "HelpLanguage" }
            , { "MeasurementString", "Measurement" }
            , { "EssOnlineHelp", "OnlineHelp" }
            , { "EssGUIColorScheme", "GUIColorScheme" }
            , { "ProductCode", "ProductCode" }
            , { "ProductCodesUsed", "ProductCodesUsed" }
            , { "EssUiLanguages", "UILanguage" }
            , { "EssInstallLanguages", "InstallLanguages" }

            , { "BIN", "Binaries" }
            , { "TCMP_CFG", "CompanyConfigurations" }
            , { "CFG", "Configurations" }
            , { "TSTA_CFG", "StationConfigurations" }
            , { "TUSR_CFG", "UserConfigurations" }
            , { "ESSSYSTEMROOT", "SystemRoot" }
            , { "ESS_CMDSYSTEMROOT", "SystemRoot" }
            , { "ESSAUTOREGISTERADDONPATH", "AlternativeRegisterAddonRoot" }
            , { "ESS_CMDDATACFGROOT", "AlternativeRegisterAddonRoot" }
            , { "ESSDATAROOTINST", "DataRoot" }
            , { "ESS_CMDDATAROOT", "DataRoot" }
            , { "ESSDATAROOTWRK", "DataRootWork" }
            , { "ESS_CMDDATAROOTWRK", "DataRootWork" }
            , { "ESSUSERSETTINGS", "UserConfigurationsRoot" }
            , { "ESS_CMDUSERSETTINGS", "UserConfigurationsRoot" }
            , { "ESSSTATIONSETTINGS", "StationConfigurationsRoot" }
            , { "ESS_CMDSTATIONSETTINGS", "StationConfigurationsRoot" }
            , { "ESSCOMPANYSETTINGS", "CompanyConfigurationsRoot" }
            , { "ESS_CMDCOMPANYSETTINGS", "CompanyConfigurationsRoot" }
            , { "ESSCOMPANYCODE", "CompanyCode" }
            , { "ESS_CMDCOMPANYCODE", "CompanyCode" }
            , { "ESSCONFIGURATIONPATH", "ConfigurationPath" }
            , { "ESS_CMDCONFIGURATIONPATH", "ConfigurationPath" }
            , { "ESS_CMDMEASUREMENT", "Measurement" }
            , { "ESS_CMDONLINEHELP", "OnlineHelp" }
            , { "ESS_GUICOLORSCHEME", "GUIColorScheme" }
            , { "ESS_CMDUILANGUAGES", "UILanguage" }
            , { "ESS_CMDINSTALLLANGUAGES", "InstallLanguages" }
            , { "ESS_CMDHELPLANGUAGES", "HelpLanguage" }
            , { "ESS_CMDDATATYPES", "DataTypes" }
            , { "ESS_CMDDATAFORMATS", "DataFormats" }
        };
        /// <summary>
        /// Maps an MSI property name to another MSI property name. GetData uses it as a second hop
        /// into m_PropertyRegistrykeyMapping when neither the key nor its direct mapping holds a
        /// value.
        /// </summary>
        private Dictionary<string, string> m_PropertyPropertyMapping = new Dictionary<string, string>() // Properties per MSI-API, registry key per QUADATO 2.9 (same values as GUI keys)
        {
              { "EssSettingsUserRoot", "ESSUSERSETTINGS" }
            , { "EssSettingsUser", "TUSR_CFG" }
            , { "ESSSYSTEMROOT", "ESSSYSTEMROOT" }
            , { "EssSettingsStationRoot", "ESSSTATIONSETTINGS" }
            , { "EssSettingsStation", "TSTA_CFG" }
            , { "ESSDATAROOTWRK", "ESSDATAROOTWRK" }
            , { "ESSDATAROOTINST", "ESSDATAROOTINST" }
            , { "CFG", "CFG" }
            , { "EssSettingsCompanyRoot", "ESSCOMPANYSETTINGS" }
            , { "EssSettingsCompany", "TCMP_CFG" }
            , { "BIN", "BIN" }
            , { "ESSAUTOREGISTERADDONPATH", "ESSAUTOREGISTERADDONPATH" }
            , { "ESSCONFIGURATIONPATH", "ESSCONFIGURATIONPATH" }
        };
        /// <summary>
        /// Values read for these keys, directly or through the mapping (ESSSYSTEMROOT as SystemRoot),
        /// have their last directory removed when loaded from the Directories subkey.
        /// IsToAppendVariante reports the same keys, so callers can add a directory back.
        /// </summary>
        private string[] m_CutLastDirectory = new string[] { "SystemRoot", "DataRoot", "UserConfigurationsRoot", "StationConfigurationsRoot", "CompanyConfigurationsRoot" }; // In case of mapped values, first the SetupManagers key is evaluated and - if needed - a listed occurence is corrected
        private DataList m_DataDictionary = new DataList();

        /// <summary>
        /// All registry reading happens in the constructor, so Logging and GetData reflect the
        /// state at construction time only.
        /// </summary>
        public InstalledProductData(string version, string uid)
        {
            m_Version = version;
            m_Uid = uid;

            Initialize();
        }

        /// <summary>
        /// True when the key, or the key it maps to, is one whose stored path was cut to its parent
        /// directory. For example, "ESSDATAROOTINST" maps to "DataRoot", which is listed, so this
        /// returns true.
        /// </summary>
        public bool IsToAppendVariante(string key)
        {
            if (m_CutLastDirectory.Contains(key)) // Take care of path correction due to mapping to setup manager keys
                return true;
            else
            {
                string mappedvalue;

                if (m_PropertyRegistrykeyMapping.TryGetValue(key, out mappedvalue))
                {
                    if (m_CutLastDirectory.Contains(mappedvalue))
                        return true;
                }

                return false;
            }
        }

        // Wrapper to access registry keys if mapping related to MSI properties is done
        public string GetData(string key)
        {
            try
            {
                // First direct access via registry key
                string val = m_DataDictionary.Value(key);

                if (val != null)
                    return val;
                else
                {
                    string registrykey;

                    if (m_PropertyRegistrykeyMapping.TryGetValue(key, out registrykey))
                    {
                        val = m_DataDictionary.Value(registrykey);

                        if (val != null)
                            return val;
                    }

                    string mapped;

                    if (m_PropertyPropertyMapping.TryGetValue(key, out mapped))
                    {
                        if (m_PropertyRegistrykeyMapping.TryGetValue(mapped, out registrykey))
                        {
                            val = m_DataDictionary.Value(registrykey);

                            if (val != null)
                                return val;
                        }
                    }

                    m_Logging.Add("Can't get data for key " + key);
                }
            }
            catch (Exception e)
            {
                m_Logging.Add("GetData(" + key + ") exception " + e);
            }

            return null;
        }

        /// <summary>
        /// DataList.Add returns true when an existing entry was removed before the new one was
        /// stored. A false result covers both a new key and a kept old value when overwrite is off,
        /// so the log can say "Adding" even though nothing changed.
        /// </summary>
        private void AddDataToDictionary(string key, string val)
        {
            if (m_DataDictionary.Add(key, val))
            {
                m_Logging.Add("Changing value of key " + key + " to " + val);
            }
            else
            {
                m_Logging.Add("Adding key " + key + " value " + val);
            }
        }

        private void Initialize()
        {
            m_Logging.Add("Start collecting data");

            // Overwrite starts on, so values from later product variants replace earlier ones.
            // That lasts until the variant whose ProductCode equals m_Uid has been read.
            m_DataDictionary.Overwrite = true;
            // This holds the ProductCode of the last variant whose Properties key was read. It is
            // not reset per variant, so a variant without a Properties key is compared using the
            // previous variant's code.
            string productuid = "";

            // The 64-bit view is always used here, so entries written only to the 32-bit view are
            // not read.
            using RegistryKey registryKeyMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            using RegistryKey registryKeyProducts64 = registryKeyMachine64.OpenSubKey(Constants.reg_QuadatoKey);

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

            if (registryKeyProducts64 != null)
            {
                // Variants are read in the order the registry enumerates them. Which variant's
                // values survive depends on where the variant matching m_Uid falls in that order.
                foreach (string productvariante in registryKeyProducts64.GetSubKeyNames())
                {
                    using RegistryKey propertiesKey = registryKeyMachine64.OpenSubKey(Constants.reg_QuadatoKey + "\\" + productvariante + "\\" + m_Version + "\\" + Constants.reg_InfoPropertiesSubkey);

                    if (propertiesKey != null) // i.e. QUADATO Platform 2.8 and less
                    {
                        m_Logging.Add("Evaluating registry path " + Constants.reg_QuadatoKey + "\\" + productvariante + "\\" + m_Version + "\\" + Constants.reg_InfoPropertiesSubkey);

                        foreach (string val in propertiesKey.GetValueNames())
                        {
                            // GetValue returns null for a value that vanished after enumeration.
                            // ToString would then throw, and Initialize has no handler, so the
                            // exception escapes the constructor.
                            string data = propertiesKey.GetValue(val).ToString();

                            if (val.CompareTo("ProductCode") == 0)
                            {
                                productuid = data;
                            }

                            AddDataToDictionary(val, data);
                        }
                    }

                    using RegistryKey directoriesKey = registryKeyMachine64.OpenSubKey(Constants.reg_QuadatoKey + "\\" + productvariante + "\\" + m_Version + "\\" + Constants.reg_InfoDirectoriesSubkey);

                    // we expect here  registrykey HKEY_LOCAL_MACHINE\SOFTWARE\QUADATO\QUADATO W3\Version\VarianteZiel\InstallInfo\Directories
                    // key 'BIN'                        -> value '=C:?C:\Program Files\QUADATO\QUADATO Data Portal\2.9.2.242\QUADATO Data Portal\'
                    // key 'CFG'                        -> value '=C:?C:\Users\Public\Documents\QUADATO\Data Portal\2.9\Configurations\'
                    // key 'TCMP_CFG'                   -> value '=C:?C:\Users\Public\Documents\QUADATO\Data\2.9\Configurations\'
                    // key 'TSTA_CFG'                   -> value '=C:?C:\Users\<user>\AppData\Local\QUADATO\Data Portal\2.9\Configurations\'
                    // key 'TUSR_CFG'                   -> value '=C:?C:\Users\<user>\AppData\Roaming\QUADATO\Data Portal\2.9\Configurations\'
                    // key 'ESSSYSTEMROOT'              -> value '=C:?C:\Program Files\QUADATO\QUADATO Data Portal\2.9\QUADATO Data Portal\'
                    // key 'ESSAUTOREGISTERADDONPATH'   -> value '=C:?C:\Users\Public\Documents\QUADATO\Data Portal\2.9\Data\Configurations\'
                    // key 'ESSDATAROOTINST'            -> value '=C:?C:\ProgramData\QUADATO\Data Portal\2.9\Server\' 
                    // key 'ESSDATAROOTWRK'             -> value '=C:?C:\Users\Public\Documents\QUADATO\Data Portal\2.9\Data\' 
                    // key 'ESSUSERSETTINGS'            -> value '=C:?C:\Users\<user>\AppData\Roaming\QUADATO\Data Portal\2.9\Settings\' 
                    // key 'ESSSTATIONSETTINGS'         -> value '=C:?C:\Users\<user>\AppData\Local\QUADATO\Data Portal\2.9\Settings\' 
                    // key 'ESSCOMPANYSETTINGS'         -> value '=C:?C:\Users\Public\Documents\QUADATO\Data\2.9\Settings\' 
                    // key 'ESSCOMPANYCODE'             -> value '=C:?CustomerCode'
                    // key 'ESSCONFIGURATIONPATH'       -> value '=C:?C:\ProgramData\QUADATO\Data Portal\2.9'

                    if (directoriesKey != null) // i.e. QUADATO Platform 2.8 and less
                    {
                        m_Logging.Add("Evaluating registry path " + Constants.reg_QuadatoKey + "\\" + productvariante + "\\" + m_Version + "\\" + Constants.reg_InfoDirectoriesSubkey);

                        char[] charsToTrim = { '=', '?' };
                        foreach (string val in directoriesKey.GetValueNames())
                        {
                            string data = directoriesKey.GetValue(val).ToString();
                            // Stored values look like "=C:?C:\path\". Splitting on '=' and '?'
                            // gives "", "C:", "C:\path\", so the part used is index 2, the folder.
                            // Values without both characters are stored unchanged, including the
                            // trailing backslash.
                            if (data.Contains('=') && data.Contains('?'))
                            {
                                string[] dataparts = data.Split(charsToTrim);

                                if (dataparts.Length > 2)
                                    data = dataparts[2];                        

                                // Trailing backslashes are removed first so that LastIndexOf finds
                                // the separator before the last directory, not the final slash.
                                // For example, "C:\a\b\" becomes "C:\a\b", which becomes "C:\a".
                                data = data.TrimEnd('\\');
                                if (IsToAppendVariante(val))
                                {
                                    int idx = data.LastIndexOf('\\');
                                    if (idx >= 0)
                                    {
                                        data = data.Substring(0, idx);
                                    }
                                }
                            }

                            AddDataToDictionary(val, data);
                        }
                    }

                    // Once the variant for this package is found, later variants can only fill
                    // keys that are missing or empty. The flag is never set back to true.
                    if (productuid.CompareTo(m_Uid) == 0)
                    {
                        m_DataDictionary.Overwrite = false; // If we find the dictionary entry of the product, we do not want to overwrite existing keys
                        m_Logging.Add("ProductCode " + m_Uid + " of actual package found. Setting overwrite flag to false");
                    }
                }
            }

            m_Logging.Add("End collecting data");
        }
    }
}
