/*
 * Finds the selectable product package folders listed in a setup.xml file next to the running
 * assembly and sorts them by target platform. Initialize must run first. It resolves the file path
 * and the packages root (the parent of the assembly folder), then fills the x64 and Win32 lists
 * that GetPackageList and ContainingPackages read. FileExists reports the result of the file
 * check.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Quadato.Installer.XmlData {
    class PackageXmlList {
        public List<string> Logging {
            get { return m_Logging; }
        }

        private List<string> m_Logging = new List<string>();
        /// <summary>
        /// 0 before Initialize, 1 when setup.xml was found and -1 when it was missing. FileExists
        /// is true only for 1.
        /// </summary>
        private int m_FileExists = 0;
        private string m_XmlFilePath = null;
        private string m_PackagesRootPath = null;
        /// <summary>
        /// Holds each target name at most once, in first-seen order.
        /// </summary>
        private List<string> m_PackagesTargets = new List<string>();
        private List<string> m_Packages_x64 = new List<string>();
        private List<string> m_Packages_Win32 = new List<string>();
        public PackageXmlList() { }
        public string XmlFilePath {
            get { return m_XmlFilePath; }
            set { m_XmlFilePath = value; }
        }
        public string PackagesRootPath {
            get { return m_PackagesRootPath; }
            set { m_PackagesRootPath = value; }
        }
        public bool FileExists() {
            if (m_FileExists > 0) return true; else return false;
        }
        /// <summary>
        /// Returns the live list for "x64" or "Win32", matched case-sensitively. Any other target
        /// gets a new empty list.
        /// </summary>
        public List<string> GetPackageList(string target) {
            if (target.Equals("x64")) return m_Packages_x64;
            else if (target.Equals("Win32")) return m_Packages_Win32;
            else return new List<string>();
        }
        /// <summary>
        /// Looks only at the x64 list, so Win32 entries alone give false.
        /// </summary>
        public bool ContainingPackages() {
            if (m_Packages_x64.Count > 0) return true; else return false;
        }
        public bool Initialize() {
            bool retval = false;
            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblypathfile = assembly.Location;
            FileInfo fi = new FileInfo(assemblypathfile);
            DirectoryInfo di = fi.Directory;
            try {
                // Paths
                XmlFilePath = Path.Combine(di.FullName, "setup.xml");
                // Folders named in ProductDir are looked up under this parent folder. At a drive
                // root Parent is null, and the resulting exception lands in the catch.
                PackagesRootPath = di.Parent.FullName;
                if (File.Exists(m_XmlFilePath)) {
                    m_FileExists = 1;
                    // Load xml file
                    XDocument doc = XDocument.Load(m_XmlFilePath);
                    var productdirlist = from ProductDir in doc.Descendants("StartDialogSettings").Descendants("ProductSubdirs").Descendants("ProductDir")
                                         select ProductDir 
                                         ;
                    // collect settings
                    foreach (XElement productdir in productdirlist) {
                        // Selectable is compared upper-cased, so "yes" and "Yes" both count. A
                        // ProductDir missing Selectable or TargetSystem throws, which ends the
                        // scan with false and keeps any packages already added.
                        if (productdir.Attribute("Selectable").Value.ToUpper().CompareTo("YES") == 0) {
                            // check if d:\package_in\path exists
                            if (Directory.Exists(Path.Combine(m_PackagesRootPath, productdir.Value))) {
                                // TargetSystem values other than exactly x64 or Win32 are skipped
                                // without a log line.
                                if (productdir.Attribute("TargetSystem").Value.Equals("x64")) {
                                    if (!m_PackagesTargets.Contains("x64")) m_PackagesTargets.Add("x64");
                                    m_Packages_x64.Add(productdir.Value);
                                }
                                else if (productdir.Attribute("TargetSystem").Value.Equals("Win32")) {
                                    if (!m_PackagesTargets.Contains("Win32")) m_PackagesTargets.Add("Win32");
                                    m_Packages_Win32.Add(productdir.Value);
                                }
                            }
                        }
                    }
                    retval = true;
                } else {
                    m_Logging.Add("File " + XmlFilePath + " not exists");
                    m_FileExists = -1;
                }
            }
            catch (Exception ex) {
                m_Logging.Add("Error getting product subdirectories from file: " + XmlFilePath + ". Exception: " + ex);
                retval = false;
            }
            return retval;
        }
    }
}
