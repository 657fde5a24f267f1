/*
 * Stores named entries, each a small dictionary of attributes under the fixed names "Value",
 * "Availability", "Visibility", "MaxPath" and "Exported". Add inserts an entry, and replaces an
 * existing one only when Overwrite is set or the stored Value is empty. The readers look up one
 * attribute and return null when the key or the attribute is absent. GetExportedKeys collects the
 * keys whose Exported attribute is exactly "true".
 */
using System.Collections.Generic;

namespace Quadato.Installer.Data
{
    public class DataList
    {
        /// <summary>
        /// Defaults to true; when false, Add keeps an existing non-empty entry and drops the new
        /// data without an error.
        /// </summary>
        public bool Overwrite { get { return m_Overwrite; } set { m_Overwrite = value; } }

        private Dictionary<string, Dictionary<string, string>> m_DataList = null;
        private bool m_Overwrite = true;

        public DataList()
        {
            m_DataList = new Dictionary<string, Dictionary<string, string>>();
        }

        public List<string> GetExportedKeys()
        {
            List<string> l = new List<string>();
            Dictionary<string, string> d = null;
            foreach (KeyValuePair<string, Dictionary<string, string>> p in m_DataList)
            {
                d = p.Value;
                string e = null;
                if (d.TryGetValue("Exported", out e))
                {
                    // The comparison is case-sensitive, so "True" is not counted; entries with no
                    // Exported attribute are skipped.
                    if (e.Equals("true"))
                        l.Add(p.Key);
                }
            }
            return l;
        }

        /// <summary>
        /// Returns true only when an existing entry was removed and stored again. Example: "A"
        /// holds Value "x" and Overwrite is false, so Add("A","y") returns false and "A" keeps "x";
        /// if "A" held "" it is replaced and the call returns true.
        /// </summary>
        public bool Add(string key, string value, string availability = null, string visibility = null, string maxpath = null, string exported = null)
        {
            bool bexisted = false;
            Dictionary<string, string> d = null;

            try
            {
                if (m_DataList.TryGetValue(key, out d))
                {
                    string v = null;

                    if (d.TryGetValue("Value", out v))
                    {
                        // A null stored Value throws here, and the empty catch then leaves the
                        // entry unchanged and returns false.
                        if (m_Overwrite || v.Length == 0)
                        {
                            // The whole attribute set is removed, so attributes left out of the
                            // new call are dropped rather than merged.
                            m_DataList.Remove(key);
                            bexisted = true;
                        }
                    }
                }

                d = null;
                // This second lookup decides whether to insert: the entry is new, or it was just
                // removed above.
                if (!m_DataList.TryGetValue(key, out d))
                {
                    d = new Dictionary<string, string>();
                    d.Add("Value", value);

                    if (availability != null)
                        d.Add("Availability", availability);

                    if (visibility != null)
                        d.Add("Visibility", visibility);

                    if (maxpath != null)
                        d.Add("MaxPath", maxpath);

                    if (exported != null)
                        d.Add("Exported", exported);

                    m_DataList.Add(key, d);
                }
            }
            catch
            {
            }

            return bexisted;
        }

        /// <summary>
        /// Value, Visibility, MaxPath and Exported share one pattern: null for a missing key, a
        /// missing attribute, or a null key swallowed by the catch.
        /// </summary>
        public string Value(string key)
        {
            string val = null;
            Dictionary<string, string> d = null;

            try
            {
                if (m_DataList.TryGetValue(key, out d))
                {
                    d.TryGetValue("Value", out val);
                }
            }
            catch
            {
            }

            return val;
        }

        public string Visibility(string key)
        {
            string val = null;
            Dictionary<string, string> d = null;

            try
            {
                if (m_DataList.TryGetValue(key, out d))
                {
                    d.TryGetValue("Visibility", out val);
                }
            }
            catch
            {
            }

            return val;
        }

        public string MaxPath(string key)
        {
            string val = null;
            Dictionary<string, string> d = null;

            try
            {
                if (m_DataList.TryGetValue(key, out d))
                {
                    d.TryGetValue("MaxPath", out val);
                }
            }
            catch
            {
            }

            return val;
        }

        public string Exported(string key)
        {
            string val = null;
            Dictionary<string, string> d = null;

            try
            {
                if (m_DataList.TryGetValue(key, out d))
                {
                    d.TryGetValue("Exported", out val);
                }
            }
            catch
            {
            }

            return val;
        }
   }
}
