/*
 * Sorts numeric package ids into named categories, each mapped to an inclusive id range. The sIs
 * overloads take the id as unsigned, signed or text, convert it to ulong and pass it to one range
 * check. Unknown category names and unparsable text give false.
 */
using System;
using System.Collections.Generic;

namespace Quadato.Installer.Configurations
{
    // Do not change! 
    internal static class SetupType
    {
        /// <summary>
        /// Ranges overlap, so one id can match several names: 3 is both Platform and Base, 119 both
        /// TestZip and Test, 450 both Addon and CSConnector, and 2200 matches Tools, Manager and
        /// SetupManager.
        /// </summary>
        private static Dictionary<string, Tuple<uint, uint>> m_Types = new Dictionary<string, Tuple<uint, uint>>()
        {
      { "Platform",  new Tuple<uint, uint>(3,3)},
      { "TestZip",  new Tuple<uint, uint>(119,119)},
      { "Base",   new Tuple<uint, uint>(0,99)},
      { "Test",   new Tuple<uint, uint>(100,120)},
      { "Addon" ,  new Tuple<uint, uint>(121,499)},
      { "CSConnector" ,  new Tuple<uint, uint>(400,499)},
      { "Hotfix" ,  new Tuple<uint, uint>(1000,1000)},
      { "Lic",  new Tuple<uint, uint>(2000,2009)},
      { "Copy",  new Tuple<uint, uint>(2010,2010)},
      { "Api",  new Tuple<uint, uint>(2100,2101)},
      { "Tools",  new Tuple<uint, uint>(2110,2210)},
      { "Manager",  new Tuple<uint, uint>(2200,2201)},
      { "SetupManager", new Tuple<uint, uint>(2200, 2200)},
      { "DownloadManager", new Tuple<uint, uint>(2201, 2201)},
      { "ECO",  new Tuple<uint, uint>(9001,9001)},
      { "External", new Tuple<uint, uint>(88000,88999)},
      { "Gui",  new Tuple<uint, uint>(300001,309999)},
        };
        public static Boolean sIs(String chk, ulong v)
        {
            if (m_Types.ContainsKey(chk))
            {
                Tuple<uint, uint> v_chk;
                if (m_Types.TryGetValue(chk, out v_chk))
                {
                    // Both bounds are inclusive: for Lic, 2000 and 2009 match but 2010 does not.
                    if (v >= v_chk.Item1 && v <= v_chk.Item2)
                        return true;
                }
            }
            return false;
        }
        public static Boolean sIs(String chk, long v)
        {
            // The cast turns a negative value into a huge unsigned number, for example -1 becomes
            // 18446744073709551615, which lies outside every range in the table.
            return sIs(chk, (ulong)v);
        }
        public static Boolean sIs(String chk, String v)
        {
            ulong lng = 0;
            // Null, non-numeric or decimal text fails to parse, so the method returns false
            // instead of throwing.
            if (ulong.TryParse(v, out lng))
            {
                return (sIs(chk, lng));
            }
            return false;
        }
    }
}
