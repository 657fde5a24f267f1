/*
 * Loads a user settings XML file into a string lookup, a list of product subfolders and a language
 * list. Set PathName first, then call Initialize; Value4Key, AutoRun and the lists hold data only
 * after that. Initialized becomes true only when the file was found. Each of the three XML
 * sections is read in its own try block, so an error stops only that section and is written to
 * Logging.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Quadato.Installer.XmlData {
    class UserXmlData {
        public enum PropertyType {
            Unprocessed,
            SubstitudeEnv
        }
        private bool m_Initialized = false;
        private string m_FilePath = null;
        private string m_FileName = null;
        private List<string> m_Logging = new List<string>();
        /// <summary>
        /// Shared by the exported properties and app control sections. A key that appears twice
        /// makes Dictionary.Add throw, which ends the section where it happens.
        /// </summary>
        private Dictionary<string, string> m_KeyValuePairs = new Dictionary<string, string>();
        private List<string> m_ValueList = new List<string>();
        private List<string> m_LanguageList = new List<string>();
        public UserXmlData() {
            m_Initialized = false;
        }
        public List<string> Logging {
            get { return m_Logging; }
        }
        /// <summary>
        /// Splits a full path into folder and file name, which Initialize combines again.
        /// </summary>
        public string PathName {
            set { m_FileName = Path.GetFileName(value); m_FilePath = Path.GetDirectoryName(value); }
        }
        public bool Initialized {
            get { return m_Initialized; }
        }
        public List<string> SubDirectories {
            get { return m_ValueList; }
        }
        public bool AutoRun {
            get {
                bool retVal = false;
                string val = Value4Key("AutoRun");
                // Matches "true" in any letter case. A missing key gives an empty string and so
                // false.
                if (val.Length > 0 && val.ToUpper().CompareTo("TRUE") == 0) retVal = true;
                return retVal;
            }
        }
        public List<string> Languages {
            get { return m_LanguageList; }
        }
        public bool IsLanguageListEmpty {
            get { if (m_LanguageList.Count == 0) return true; else return false; }
        }
        public bool LanguageListContainsLanguage(string l) {
            if (m_LanguageList.Contains(l)) return true; else return false;
        }
        public void Initialize() {
            m_Logging.Add("Start collecting user data");
            // Path.Combine throws on null parts, so calling this before PathName is set throws
            // outside every try block.
            var pathfile = Path.Combine(m_FilePath, m_FileName);
            if (File.Exists(pathfile)) {
                m_Logging.Add("Get data from file " + pathfile);
                var xmldoc = new XmlDocument();
                // A malformed file throws from Load to the caller.
                xmldoc.Load(pathfile);
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/ExportedProperties/Property");
                    foreach (XmlNode node in nodelist) {
                        string key = node.Attributes["Name"].Value;
                        // A missing Name or Type attribute, or a non-numeric Type, throws and ends
                        // the remaining properties.
                        int typev = Convert.ToInt32(node.Attributes["Type"].Value);
                        string val = node.InnerText;
                        switch (typev) {
                            case (int)PropertyType.Unprocessed:
                                m_KeyValuePairs.Add(key, val);
                                break;
                            case (int)PropertyType.SubstitudeEnv:
                                // Type 1 expands %NAME% references from the environment, so
                                // "%TEMP%\x" becomes the temp folder plus "\x". Type 0 keeps the
                                // text as it is.
                                val = System.Environment.ExpandEnvironmentVariables(val);
                                m_KeyValuePairs.Add(key, val);
                                break;
                            default:
                                m_Logging.Add("Type " + typev.ToString() + " not defined");
                                break;
                        }
                    }
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting exported properties exception: " + ex);
                }
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/AppControl/Control");
                    foreach (XmlNode node in nodelist) {
                        string key = node.Attributes["Name"].Value;
                        string val = node.InnerText;
                        m_KeyValuePairs.Add(key, val);
                    }
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting app control entries exception: " + ex);
                }
                try {
                    XmlNodeList nodelist = xmldoc.SelectNodes("//Settings/ProductSubdirs/ProductDir");
                    foreach (XmlNode node in nodelist) {
                        // The id attribute must exist or the section stops, although only the text
                        // is kept.
                        string key = node.Attributes["id"].Value;
                        string val = node.InnerText;
                        m_ValueList.Add(val);
                    }
                }
                catch (Exception ex) {
                    m_Logging.Add("Getting app control product subdirs exception: " + ex);
                }
                // LanguageList may come from either section above. "A;B" gives two entries, and a
                // trailing ';' adds an empty entry.
                string languages = Value4Key("LanguageList");
                if(languages.Length != 0) {
                    m_LanguageList.AddRange(languages.Split(';'));
                }
            }
            else {
                m_Logging.Add("File " + pathfile + " not found");
                // Returns before m_Initialized is set and without the closing log line.
                return;
            }
           
            m_Initialized = true;
            m_Logging.Add("End collecting user data");
        }
        public string Value4Key(string key) {
            string retVal = string.Empty;
            // TryGetValue leaves retVal null on a miss, so it is reset to empty. Every missing key
            // is also logged.
            if (m_KeyValuePairs.TryGetValue(key, out retVal) == false) {
                m_Logging.Add("Key " + key + " not found");
                retVal = string.Empty;
            }
            return retVal;
        }
    }
}
