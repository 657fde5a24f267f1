/*
 * Reads a package settings XML file into a keyed store and writes each step as text to Logging.
 * Initialize must run before GetData, GetExportedKeys or GetRegExpMatches return anything. It
 * reads four sections in order: data features, UI language ids, product info and exported
 * properties. Each section has its own try block, so a failure ends only that section and is
 * logged. Exported property values are derived, according to their Type code, from environment
 * variables, the registry, the current UI culture or earlier entries such as Company. An optional
 * regex filter collects the feature names it matches.
 */
using Quadato.Installer.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Quadato.Installer.XmlData {
    class PackageXmlData {
        /// <summary>
        /// Codes compared with the Type attribute of exported properties. Code 0 leaves the text
        /// unchanged. Any unlisted number also leaves it unchanged, but writes a log line.
        /// </summary>
        public enum PropertyType {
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
            InstallLanguages = 1000
        }
        public List<string> Logging {
            get { return m_Logging; }
        }

        private List<string> m_Logging = new List<string>();
        private string m_FilePath = null;
        private string m_FileName = null;
        /// <summary>
        /// Null when no filter was given, which turns off match collection.
        /// </summary>
        private Regex m_RegExp = null;
        private List<string> m_RegExpMatches = new List<string>();
        private DataList m_DataDictionary = new DataList();
        /// <summary>
        /// filter is a regular expression pattern, so an invalid pattern throws here in the
        /// constructor.
        /// </summary>
        public PackageXmlData(string pathname, string filename, string filter = null) {
            m_FileName = filename;
            m_FilePath = pathname;
            if (filter != null) m_RegExp = new Regex(filter);
        }
        public bool Initialize() {
            var retVal = false;
            m_Logging.Add("Start collecting data");
            // Set before any entry is added, so the setting covers every Add call below.
            m_DataDictionary.Overwrite = true;
            var pathname = Path.Combine(m_FilePath, m_FileName);
            if (File.Exists(pathname)) {
                m_Logging.Add("Get data from file " + pathname);
                var xmldoc = new XmlDocument();
                // Load sits outside the try blocks, so a malformed file throws to the caller
                // instead of being logged.
                xmldoc.Load(pathname);
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/DataInfo/Info");
                    string features = "";
                    // Each Info node adds its Feature name to a ';'-joined list such as "A;B;C",
                    // which is stored at the end as DataFeatures. Its text is stored under that
                    // name along with the matching max path. With no Info nodes, DataFeatures is
                    // not stored. A node without a Feature attribute throws and ends the section
                    // before DataFeatures is stored.
                    foreach (XmlNode node in nodelist) {
                        if (features.Length > 0) features += ";";
                        if (m_RegExp != null) {
                            // A match anywhere in the name counts, since only the match count is
                            // tested.
                            MatchCollection mc = m_RegExp.Matches(node.Attributes["Feature"].Value);
                            if (mc.Count > 0) {
                                m_RegExpMatches.Add(node.Attributes["Feature"].Value);
                            }
                        }
                        features += node.Attributes["Feature"].Value;
                        var maxpath = GetMaxPath(xmldoc, node.Attributes["Feature"].Value);
                        AddDataToDictionary(node.Attributes["Feature"].Value, node.InnerText, null, maxpath);
                    }
                    if (features.Length > 0) AddDataToDictionary("DataFeatures", features);
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting data features exception: " + ex);
                }
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/UiLanguageInfo/Info");
                    string languageids = "";
                    foreach (XmlNode node in nodelist) {
                        if (languageids.Length > 0) languageids += ";";
                        // A missing Id adds an empty string, so ids 1, none and 3 give "1;;3". An
                        // empty first Id adds nothing, because no separator follows an empty list.
                        languageids += GetAttributeValue(node, "Id");
                    }
                    if (languageids.Length > 0) AddDataToDictionary("LanguageUids", languageids);
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting language ids exception: " + ex);
                }
                try {
                    // Product info is read before exported properties, so keys stored here, such
                    // as Company, are available to the path cases below.
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/ProductInfo/Info");
                    foreach (XmlNode node in nodelist) {
                        string key = GetAttributeValue(node, "Name");
                        string val = node.InnerText;
                        AddDataToDictionary(key, val);
                    }
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting product information exception: " + ex);
                }
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/ExportedProperties/Property");
                    foreach (XmlNode node in nodelist) {
                        string key = GetAttributeValue(node, "Name");
                        // A missing or non-numeric Type throws a FormatException, which skips all
                        // remaining properties in this section.
                        int typev = Convert.ToInt32(GetAttributeValue(node, "Type"));
                        string val = node.InnerText;
                        string visAttr = node.Attributes["Visibility"]?.Value;
                        switch (typev) {
                            case 0: break;
                            case (int)PropertyType.SystemRoot:
                                // The text names one variable, or two as "A;B": a 64-bit process
                                // reads A, any other process reads B. The Company entry is then
                                // appended as a subfolder.
                                val = GetDataFromEnvlist(val);
                                val = Path.Combine(val, GetData("Company"));
                                break;
                            case (int)PropertyType.DataRoot:
                                val = GetDataFromEnv(val);
                                // GetData("Company") needs a value stored by an earlier entry. The
                                // DataRoot, DataRootWrk and settings cases differ only in the last
                                // folder name.
                                val = Path.Combine(val, GetData("Company"), "O_Data");
                                break;
                            case (int)PropertyType.DataRootWrk:
                                val = GetDataFromEnv(val);
                                val = Path.Combine(val, GetData("Company"), "Data");
                                break;
                            case (int)PropertyType.CompanySettings:
                            case (int)PropertyType.StationSettings:
                            case (int)PropertyType.UserSettings:
                                val = GetDataFromEnv(val);
                                val = Path.Combine(val, GetData("Company"), "Settings");
                                break;
                            case (int)PropertyType.CompanyCode:
                                // The node text is a registry key path, DefaultKey names the value
                                // to read, and DefaultValue is used when it can't be read.
                                val = GetCompany(val, GetAttributeValue(node, "DefaultKey"), GetAttributeValue(node, "DefaultValue"));
                                break;
                            case (int)PropertyType.Measurement:
                                val = GetMeasurement(val);
                                break;
                            case (int)PropertyType.OnlineHelp:
                                val = GetOnlineHelp(val);
                                break;
                            case (int)PropertyType.GUIColorScheme:
                                val = GetGUIColorScheme(val);
                                break;
                            case (int)PropertyType.DataFormats:
                                val = GetDataFormats(val);
                                break;
                            case (int)PropertyType.InstallLanguages:
                                val = GetInstallLanguages(val);
                                break;
                            default:
                                // An unknown code keeps the node text as it is, and the text is
                                // still stored below.
                                m_Logging.Add("Property type " + GetAttributeValue(node, "Type") + " not defined");
                                break;
                        }
                        // Every exported property is flagged "true" so GetExportedKeys can list
                        // it. Visibility is passed on as read; without the attribute none is
                        // stored, and GetData gives null, which Convert.ToBoolean reads as false.
                        AddDataToDictionary(key, val, visAttr, null, "true");
                    }
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting exported properties exception: " + ex);
                }
                retVal = true;
            }
            else {
                m_Logging.Add("File " + pathname + " not found");
                retVal = false;
            }
            m_Logging.Add("End collecting data");
            return retVal;
        }
        public string GetData(string key) {
            return m_DataDictionary.Value(key);
        }
        /// <summary>
        /// atr picks which stored field to return: Value, Visibility, MaxPath or Exported. Any
        /// other name returns an empty string, and a null atr throws.
        /// </summary>
        public string GetData(string key, string atr) {
            if (atr.Equals("Value")) {
                return m_DataDictionary.Value(key);    
            }
            else if (atr.Equals("Visibility")) {
                return m_DataDictionary.Visibility(key);
            }
            else if (atr.Equals("MaxPath")) {
                return m_DataDictionary.MaxPath(key);
            }
            else if (atr.Equals("Exported")) {
                return m_DataDictionary.Exported(key);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the live list that Initialize fills in document order. It stays empty when no
        /// filter was given.
        /// </summary>
        public List<string> GetRegExpMatches() {
            return m_RegExpMatches;
        }
        public List<string> GetExportedKeys() {
            return m_DataDictionary.GetExportedKeys();
        }
        /// <summary>
        /// The store's Add result picks the log text: true is logged as a change to an existing
        /// key, false as a new key.
        /// </summary>
        private void AddDataToDictionary(string key, string val, string visibility = null, string maxpath = null, string exported = null) {
            if (m_DataDictionary.Add(key, val, null, visibility, maxpath, exported)) {
                m_Logging.Add("Changing value of key " + key + " to " + val);
            }
            else {
                m_Logging.Add("Adding key " + key + " value " + val);
            }
        }
        /// <summary>
        /// Returns the value of the first attribute whose name compares equal to attr. With no such
        /// attribute it returns an empty string, so callers never get null.
        /// </summary>
        private string GetAttributeValue(XmlNode item, string attr) {
            string retVal = string.Empty;
            var attrcollection = item.Attributes;
            foreach (XmlAttribute att in attrcollection) {
                if (att.Name.CompareTo(attr) == 0) {
                    retVal = att.Value;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// For example, "A;B" in a 64-bit process reads variable A. A missing or empty variable, or
        /// a failed read, falls back to "c:".
        /// </summary>
        private string GetDataFromEnvlist(string env) {
            string[] names = null;
            string path = null;
            if (env.Contains(';')) {
                names = env.Split(';');
                try {
                    if (Environment.Is64BitProcess) path = Environment.GetEnvironmentVariable(names[0]);
                    else path = Environment.GetEnvironmentVariable(names[1]);
                }
                catch { }
            } else {
                path = Environment.GetEnvironmentVariable(env);
            }
            if (path == null || path.Length == 0) {
                path = @"c:";
            }
            return path;
        }
        /// <summary>
        /// Only a missing variable or a failed read falls back to "c:". A variable set to an empty
        /// string is returned empty, unlike in GetDataFromEnvlist.
        /// </summary>
        private string GetDataFromEnv(string env) {
            var path = @"c:";
            try {
                path = Environment.GetEnvironmentVariable(env) ?? path;
            } catch { }
            return path;
        }
        private string GetCompany(string regpath, string regkey, string defval) {
            string compval = null;
            try {
                // Registry.GetValue returns null when the key doesn't exist, so ToString throws
                // and the catch leaves compval null. It returns defval when only the value name is
                // missing.
                compval = Registry.GetValue(regpath, regkey, defval).ToString();
            }
            catch { }
            if(compval == null) compval = defval;
            // A null or empty result from both the registry and the default becomes "Company
            // name".
            if (compval == null) compval = "Company name";
            if (compval.Length == 0) compval = "Company name";
            return compval;
        }
        /// <summary>
        /// The text lists choices separated by ';', with any leading or trailing ';' trimmed off.
        /// The first choice is the default, and under UI culture LCID 1033 the second is taken when
        /// present. For example, "X;Y;" gives "Y" for 1033 and "X" otherwise, and an empty text
        /// gives "".
        /// </summary>
        private string GetMeasurement(string values) {
            string measure = null;
            var trimmedvals = values.Trim(';');
            string[] valkombi = trimmedvals.Split(';');
            if(valkombi.Count() > 0) measure = valkombi[0];
            string lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString();
            if (lcid.CompareTo("1033") == 0) {
                if (valkombi.Count() > 1) measure = valkombi[1];
            }
            return measure;
        }
        private string GetOnlineHelp(string value) {
            // Returns "1" whatever the input.
            return "1";
        }
        private string GetGUIColorScheme(string value) {
            return value;
        }
        private string GetDataFormats(string value) {
            return value;
        }
        private string GetInstallLanguages(string value) {
            return value;
        }
        /// <summary>
        /// Scans every MaxPath/Path node on each call. When several share the feature's Id the last
        /// one wins, and with none the result is an empty string. Errors are logged and also give
        /// an empty string.
        /// </summary>
        private string GetMaxPath(XmlDocument xdoc, string feature) {
            string maxpath = string.Empty;
            try {
                XmlNodeList nodelist = xdoc.SelectNodes("//Settings/MaxPath/Path");
                foreach (XmlNode node in nodelist) {
                    string id = GetAttributeValue(node, "Id");
                    if (id.Equals(feature)) {
                        maxpath = node.InnerText;
                    }
                }
            }
            catch (Exception ex) {
                m_Logging.Add("Getting max path exception: " + ex);
            }
            return maxpath;
        }
    }
}
