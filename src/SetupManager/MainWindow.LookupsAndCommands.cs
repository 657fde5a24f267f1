/*
 * Reads installed-product data from the local machine registry and from Windows Installer, and
 * turns the user's product selection into a list of msiexec command lines for the main window. The
 * registry readers search the 32-bit view first and the 64-bit view second, and return the first
 * hit. They log any exception and move on instead of throwing it to the caller. Several helpers
 * build ';'-separated strings of product codes, data types or names that other window code
 * consumes. AddCommandsToProductInfo combines the selected product, its properties and the
 * language and data-type lists to append uninstall and install lines to m_CommandLines.
 * ProgressEvent is a timer handler that moves a progress bar inside a per-package band, and
 * CheckAndCorrectInstallXML4zhTW rewrites an installed configuration file when the zh-TW language
 * is detected.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.XPath;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Management;

using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Quadato.SetupManager
{
    public partial class MainWindow : Window
    {
        // ##########  REGISTRY VERSION INDEPENDENT ##############################################################

        #region unversioned registry value reading
        private string GetUnversionedPropertyByUuid(string uuid, string pprop)
        {
            // first search in 32 bit registry
            using RegistryKey key = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot);
            // Looks for a product whose Properties subkey holds the given ProductCode among the
            // direct subkeys of m_RegLicenseRoot, and returns its pprop value as text. The 32-bit
            // view is searched before the 64-bit view, and null comes back when neither has a
            // match. An exception inside a view, such as a missing root key or a missing pprop
            // value on the matching entry, is logged and ends the search in that view only.
            try
            {
                // Each subkey name is one product entry, and its properties live two levels
                // further down at <name>\InstallInfo\Properties.
                foreach (string name in key.GetSubKeyNames())
                {
                    using RegistryKey subkey = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Properties");
                    // An entry without an InstallInfo\Properties key is skipped, not treated as an
                    // error.
                    if (subkey != null)
                    {
                        // CompareTo is ordinal-sensitive to case, so a ProductCode that differs
                        // only in letter case is not a match. An entry without ProductCode is
                        // passed over.
                        if (subkey.GetValue("ProductCode")?.ToString().CompareTo(uuid) == 0)
                        {
                            // The method returns on the first match, so when the same ProductCode
                            // is registered twice, the entry enumerated first in the 32-bit view
                            // wins.
                            return subkey.GetValue(pprop).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(32)] Exception: " + ex);
            }

            // now also search in 64 bit registry
            using RegistryKey key64 = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot);
            // The 64-bit view is reached only when the 32-bit view found no match or threw.
            try
            {
                foreach (string name in key64.GetSubKeyNames())
                {
                    using RegistryKey subkey = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Properties");
                    if (subkey != null)
                    {
                        if (subkey.GetValue("ProductCode")?.ToString().CompareTo(uuid) == 0)
                        {
                            return subkey.GetValue(pprop).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedProperty(64)] Exception: " + ex);
            }

            // null, not an empty string, tells the caller that neither registry view had a
            // matching entry.
            return null;
        }
        #endregion unversioned registry value reading

        // ##########  REGISTRY VERSION DEPENDENT ##############################################################

        #region versioned registry value reading
        private string GetDirectoryByUuid(string uuid, string pprop)
        {
            // Searches one level deeper than the unversioned readers. Each subkey of
            // m_RegQuadatoRoot holds further subkeys, and the product is matched by ProductCode in
            // <first>\<second>\InstallInfo\Properties. The value is then read from the sibling
            // InstallInfo\Directories key, so pprop names a directory entry, not a property. Every
            // call is logged with its arguments before the search starts.
            m_LogSettings.LogFileWriteLine("GetDirectoryByUuid(" + uuid + ", " + pprop + ")");
            // first search in 32 bit registry
            RegistryKey key32Quadato = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot);
            // Only the 32-bit branch checks for a missing root, and if the root is absent that
            // view is skipped without a log entry.
            if (key32Quadato != null)
            {
                try
                {
                    foreach (string firstName in key32Quadato.GetSubKeyNames())
                    {
                        RegistryKey firstSubKeyQuadato = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName);
                        foreach (string secondName in firstSubKeyQuadato.GetSubKeyNames())
                        {
                            RegistryKey secondSubKeyQuadato = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName + "\\" + secondName + "\\InstallInfo\\Properties");
                            if (secondSubKeyQuadato != null)
                            {
                                // ProductCode is read here without a null check, so an entry that
                                // lacks it throws. The catch below logs the exception, and the
                                // remaining entries of this view are not visited.
                                if (secondSubKeyQuadato.GetValue("ProductCode").ToString().CompareTo(uuid) == 0)
                                {
                                    // The Properties variable is reused to open Directories. If
                                    // Directories is missing, the loops go on to the next entry
                                    // instead of returning.
                                    secondSubKeyQuadato = m_RegistryLMKey32.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName + "\\" + secondName + "\\InstallInfo\\Directories");
                                    if (secondSubKeyQuadato != null)
                                    {
                                        return secondSubKeyQuadato.GetValue(pprop).ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_LogSettings.LogFileWriteLine("[GetDirectoryByUuid(32)] Exception: " + ex);
                }
            }

            // now also search in 64 bit registry
            RegistryKey key64Quadato = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot);
            // In this branch a missing root throws on GetSubKeyNames, and the exception is caught
            // and logged, which ends in the same null result.
            try
            {
                foreach (string firstName in key64Quadato.GetSubKeyNames())
                {
                    RegistryKey firstSubKeyQuadato = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName);
                    foreach (string secondName in firstSubKeyQuadato.GetSubKeyNames())
                    {
                        RegistryKey secondSubKeyQuadato = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName + "\\" + secondName + "\\InstallInfo\\Properties");
                        if (secondSubKeyQuadato != null)
                        {
                            if (secondSubKeyQuadato.GetValue("ProductCode").ToString().CompareTo(uuid) == 0)
                            {
                                secondSubKeyQuadato = m_RegistryLMKey64.OpenSubKey(m_RegQuadatoRoot + "\\" + firstName + "\\" + secondName + "\\InstallInfo\\Directories");
                                if (secondSubKeyQuadato != null)
                                {
                                    return secondSubKeyQuadato.GetValue(pprop).ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetDirectoryByUuid(64)] Exception: " + ex);
            }
            // Reached when no entry in either view matched, or when every match had no Directories
            // key.
            return null;
        }

        /// <summary>
        /// Uses the same flat layout under m_RegLicenseRoot as GetUnversionedPropertyByUuid. Once
        /// the ProductCode matches, it reads pprop from the entry's InstallInfo\Directories key
        /// instead. If that key is missing, the search continues with the next entry, and the
        /// method returns null when nothing is found in either view.
        /// </summary>
        private string GetUnversionedDirectoryByUuid(string uuid, string pprop)
        {
            // first search in 32 bit registry
            RegistryKey key = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot);
            try
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    RegistryKey subkey = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Properties");
                    if (subkey != null)
                    {
                        if (subkey.GetValue("ProductCode")?.ToString().CompareTo(uuid) == 0)
                        {
                            subkey = m_RegistryLMKey32.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Directories");
                            if (subkey != null)
                            {
                                return subkey.GetValue(pprop).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedDirectoryByUuid(32)] Exception: " + ex);
            }

            // now also search in 64 bit registry
            key = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot);
            // The same key variable now points at the 64-bit root. A missing root throws on
            // GetSubKeyNames and is only logged.
            try
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    RegistryKey subkey = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Properties");
                    if (subkey != null)
                    {
                        if (subkey.GetValue("ProductCode")?.ToString().CompareTo(uuid) == 0)
                        {
                            subkey = m_RegistryLMKey64.OpenSubKey(m_RegLicenseRoot + "\\" + name + "\\InstallInfo\\Directories");
                            if (subkey != null)
                            {
                                return subkey.GetValue(pprop).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetUnversionedDirectoryByUuid(64)] Exception: " + ex);
            }
            return null;
        }
        #endregion versioned registry value reading


        #region AdvanceCheck
        /// <summary>
        /// Turns a null lookup of the product's ApplicationId property into an empty string, so
        /// callers can compare the result without a null check. For example, a product with no
        /// ApplicationId yields "".
        /// </summary>
        private string GetInternalIdByUuid(string uuid)
        {
            string id = null;

            if ((id = GetPropertyByUuid(uuid, "ApplicationId")) != null) {
                return id; // found by gui version
            } else { 
                return ""; // not found at all
            }
        }

        /// <summary>
        /// Collects the ProductCodesUsed values of every Application-type product registered under
        /// the given version, leaving out the product whose ProductCode equals uuid. Each value is
        /// appended as it stands, so a value that is itself a ';' list stays intact inside the
        /// result. For two other products with values "A;B" and "C", the result is "A;B;C".
        /// </summary>
        private string GetUsedUuids(string version, string uuid)
        {
            string codes = "";

            try
            {
                RegistryKey quadatoKey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);

                foreach (string quadatoFirstSubKeyName in quadatoKey.GetSubKeyNames())
                {
                    RegistryKey productKey = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot + "\\" + quadatoFirstSubKeyName + "\\" + version + "\\InstallInfo\\Properties");
                    if (productKey != null)
                    {
                        // A per-entry exception is logged, and only that entry is skipped. Causes
                        // include a missing or non-numeric ApplicationType and a missing
                        // ProductCode or ProductCodesUsed.
                        try
                        {
                            // QUADATO Frameworks plattform has ID 10
                            string value = productKey.GetValue("ApplicationType").ToString();
                            if (Convert.ToInt32(value) == (int)ProductType.Application)
                            {
                                // check if product id is different from current one:
                                if (productKey.GetValue("ProductCode").ToString().CompareTo(uuid) != 0)
                                {
                                    string used = productKey.GetValue("ProductCodesUsed").ToString();
                                    // The ';' goes only between values, so the result never starts
                                    // or ends with a separator.
                                    if (codes.Length > 0)
                                    {
                                        codes += ";";
                                    }
                                    codes += used;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetUsedUuids] Exception(a): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers a missing root key or a failing enumeration, and the
                // codes gathered up to that point are still returned.
                m_LogSettings.LogFileWriteLine("[GetUsedUuids] Exception(b): " + ex);
                m_LogSettings.LogFileFlush();
            }
            return codes;
        }

        #endregion AdvanceCheck


        /// <summary>
        /// Returns a copy of the selectable language list with flags set for the language dialog.
        /// Every entry is enabled, and an entry is checked only if its Id appears among pi's
        /// installed Gui language ids. The single UI language of app's version is disabled. When no
        /// UI language is found for that version, the copy is returned without these flag changes.
        /// </summary>
        private LanguageInfoList GetLanguageInfoByUuid(ProductInfo app, ProductInfo pi, string lt)
        {
            string uuid = pi.ProductCode;
            string version = pi.InstalledProductVersion;
            // The keys of this dictionary are compared with each language Id in text form, so they
            // must use the same formatting, e.g. "1031".
            Dictionary<string, string> ids = InstalledLanguageIds(pi, "Gui");

            // Create a copy
            LanguageInfoList list = new LanguageInfoList(null);
            list.Copy(m_LIL_AllSelectableLanguages);

            string uiLangId = "";
            // if ProductCode is set then there might be an installed backend version (= versions) but this product is planned to be installed
            if (String.IsNullOrEmpty(app.ProductVersion))
                // backend product is installed, find gui language
                uiLangId = GetUILanguageForVersion(app.InstalledProductVersion);
            else
                // gui product is planned to be installed, find backend language
                uiLangId = GetUILanguageForVersion(app.ProductVersion);

            if (uiLangId != null && uiLangId.Length > 0)
            {
                // We have got a string with at least one language
                // Let us split it into its single parts
                string[] uiLangIds = uiLangId.Split(';');
                // Only the first id counts, so for "1031;1033" the value 1031 becomes the locked
                // UI language.
                uiLangId = uiLangIds[0];

                // the GUI has got at least one language id where is should only have one language id
                // assume the first one to be the installed one
                if (uiLangId != null)
                {
                    foreach (LanguageInfo li in list)
                    {
                        li.Enabled = true;
                        li.Checked = false;
                        foreach (KeyValuePair<string, string> kvp in ids)
                        {
                            // Checked becomes true when any installed id matches. The loop does
                            // not stop at the first hit, which does not change the result.
                            if (li.Id.ToString().Equals(kvp.Key))
                                li.Checked = true;
                        }
                        // Disabling does not depend on Checked, so the UI language can be both
                        // checked and locked.
                        if (li.Id.ToString().Equals(uiLangId))
                            li.Enabled = false;
                    }
                }
            }
            return list;
        }

        // Datalanguages are stored with gui products only.
        // We do not have to detect the database version.
        private string GetDataTypesByUuid(string uuid)
        {
            // Enumerates the product's Windows Installer features by index until MsiEnumFeatures
            // returns a non-zero code. It keeps the names of features that start with "Data_" and
            // whose state is installed locally. Names are returned without the prefix,
            // ';'-separated. For Data_A (local), Data_B (absent) and Data_C (local) the result is
            // "A;C", and it is "" when none qualify.
            string dataTypes = "";
            // MsiEnumFeatures refills both 256-character buffers on every call, so the same
            // buffers serve each iteration.
            StringBuilder strbFeatName = new StringBuilder(256);
            StringBuilder strbParentFeat = new StringBuilder(256);
            int iIndex = 0;

            while (MSIInterop.MSIdll.MsiEnumFeatures(uuid, iIndex, strbFeatName, strbParentFeat) == 0)
            {
                if (strbFeatName.ToString().StartsWith("Data_"))
                {
                    if (MSIInterop.MSIdll.MsiQueryFeatureState(uuid, strbFeatName.ToString()) == MSIInterop.MSIdll.INSTALLSTATE.LOCAL)
                    {
                        // Replace removes every occurrence of "Data_" in the name, not only the
                        // leading one.
                        string substr = strbFeatName.ToString().Replace("Data_", "");
                        if (dataTypes.Length > 0)
                            dataTypes += ";";
                        dataTypes += substr;
                    }
                }
                // The index must grow by one per call, because MsiEnumFeatures addresses features
                // by position.
                ++iIndex;
            }
            return dataTypes;
        }

        /// <summary>
        /// Builds a ';'-separated list of the product codes registered under the given version
        /// below each subkey of m_RegQuadatoRoot in root. Returns "" when nothing matches, and also
        /// returns what was collected so far when the root key cannot be read.
        /// </summary>
        private string GetVersionUuids(RegistryKey root, string version)
        {
            // Three passes over the same subkeys fix the order of the result. The first pass takes
            // every product that is neither Shared nor SharedData, the second takes Shared
            // products and the third takes SharedData products. For X (Application), Y (Shared)
            // and Z (SharedData) under the version, the result is "X;Y;Z" whatever order the
            // subkeys are enumerated in.
            string codes = "";
            try
            {
                // A missing root makes GetSubKeyNames throw, and the outer catch logs it, leaving
                // the result empty.
                RegistryKey quadatoKey = root.OpenSubKey(m_RegQuadatoRoot);
                // now this key should have only one subkey: the version number
                foreach (string quadatoFirstSubKeyName in quadatoKey.GetSubKeyNames())
                {
                    string exPath = m_RegQuadatoRoot + "\\" + quadatoFirstSubKeyName + "\\" + version + "\\InstallInfo\\Properties";
                    RegistryKey productKey = root.OpenSubKey(exPath);
                    if (productKey != null)
                    {
                        bool isQUADATO = true;
                        try
                        {
                            // If ApplicationType is missing or not a number, the exception is
                            // logged and isQUADATO stays true, so the code is still taken in the
                            // first pass.
                            if (Convert.ToInt32(productKey.GetValue("ApplicationType").ToString()) == (int)ProductType.Shared)
                                isQUADATO = false; // Do not allow GUI on it's own
                            if (Convert.ToInt32(productKey.GetValue("ApplicationType").ToString()) == (int)ProductType.SharedData)
                                isQUADATO = false; // Do not allow database on it's own
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(a): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                        // A missing ProductCode is logged under (b), and that product is left out
                        // while the other products are still collected.
                        if (isQUADATO)
                        {
                            try
                            {
                                string code = productKey.GetValue("ProductCode").ToString();
                                if (codes.Length > 0)
                                {
                                    codes += ";";
                                }
                                codes += code;
                            }
                            catch (Exception ex)
                            {
                                m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(b): " + ex);
                                m_LogSettings.LogFileFlush();
                            }
                        }
                    }
                }
                //  IMPORTANT: Sort order is important!

                // QUADATO GUI has ID 11
                foreach (string quadatoFirstSubKeyName in quadatoKey.GetSubKeyNames())
                {
                    // This pass reopens each Properties key, so an entry whose ApplicationType
                    // cannot be read throws again and is logged under (d).
                    RegistryKey productKey = root.OpenSubKey(m_RegQuadatoRoot + "\\" + quadatoFirstSubKeyName + "\\" + version + "\\InstallInfo\\Properties");
                    if (productKey != null)
                    {
                        try
                        {
                            string value = productKey.GetValue("ApplicationType").ToString();
                            if (Convert.ToInt32(value) == (int)ProductType.Shared)
                            {
                                try
                                {
                                    string code = productKey.GetValue("ProductCode").ToString();
                                    if (codes.Length > 0)
                                    {
                                        codes += ";";
                                    }
                                    codes += code;
                                }
                                catch (Exception ex)
                                {
                                    m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(c): " + ex);
                                    m_LogSettings.LogFileFlush();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(d): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }

                // QUADATO AppRuntime has ID 12
                foreach (string quadatoFirstSubKeyName in quadatoKey.GetSubKeyNames())
                {
                    // The third pass has the same shape as the second and appends SharedData
                    // products last.
                    RegistryKey productKey = root.OpenSubKey(m_RegQuadatoRoot + "\\" + quadatoFirstSubKeyName + "\\" + version + "\\InstallInfo\\Properties");
                    if (productKey != null)
                    {
                        try
                        {
                            string value = productKey.GetValue("ApplicationType").ToString();
                            if (Convert.ToInt32(value) == (int)ProductType.SharedData)
                            {
                                try
                                {
                                    string code = productKey.GetValue("ProductCode").ToString();
                                    if (codes.Length > 0)
                                    {
                                        codes += ";";
                                    }
                                    codes += code;
                                }
                                catch (Exception ex)
                                {
                                    m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(e): " + ex);
                                    m_LogSettings.LogFileFlush();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(f): " + ex);
                            m_LogSettings.LogFileFlush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetVersionUuids] Exception(g): " + ex);
                m_LogSettings.LogFileFlush();
            }

            return codes;
        }

        private string GetInstallApplicationComponentsErrorString()
        {
            // The resource is used as a composite format, with {0} replaced by the selected
            // product's name. A placeholder above {0} in the resource would make String.Format
            // throw.
            string res = GetStringResource("ID_ErrorInstall_1");
            res = String.Format(res, m_SelectedProductInfo.ProductName);
            return res;
        }

        private string GetRemoveApplicationComponentsErrorString()
        {
            string appName = "";
            string errAppName = "";
            String res = "";
            int i = 0;
            // The first entry of m_ProductInfoList is treated as the main application. The list
            // must hold at least one entry, or the indexer throws.
            appName = m_ProductInfoList[0].ProductName;

            if (m_ProductInfoList[0].Checked)
            {
                // Walks from the last entry down to index 1, so the names come out in reverse list
                // order. For example, entries B then C give "C;B".
                for (i = m_ProductInfoList.Count - 1; i >= 1; --i)
                {
                    // Entries whose StatusInt is 20 are never reported.
                    if ((m_ProductInfoList[i].StatusInt != 20))
                    {
                        // A product is reported when it is installed but left unchecked while the
                        // entry at index 0 is checked.
                        if (IsApplicationInstalled(m_ProductInfoList[i].ProductCode))
                        {
                            if (!m_ProductInfoList[i].Checked)
                            {
                                if (errAppName.Length > 0)
                                    errAppName += ";";
                                errAppName += m_ProductInfoList[i].ProductName;
                            }
                        }
                    }
                }
                if (errAppName.Length > 0)
                {
                    res = GetStringResource("ID_ErrorRemove_1");
                    res = String.Format(res, appName, errAppName);
                }
            }

            // An empty string means nothing blocks the removal. Otherwise the string holds
            // ID_ErrorRemove_1 with the application name as {0} and the ';' list as {1}.
            return res;
        }

        /// <summary>
        /// Timed Event.
        /// - calculates the progress information ProgressInfoInstall.
        /// - stops, if current progress range exceeds.
        /// - uses three braking distances, declining progress steps.
        /// </summary>
        /// <param name="sender">Is not used.</param>
        /// <param name="e">Event arguments, not used</param>
        private void ProgressEvent(object sender, EventArgs e)
        {
            // Value is truncated to an int, so the thresholds compare whole units while the bar
            // itself moves by fractional steps.
            int iprogIs = (int)m_ProgressInfoInstall.Value;
            // Each package owns a band of m_ProgressStepsPerPackage units. With, say, 30 steps per
            // package, the band for index 1 ends at 60.
            int iprogLimit = (m_ProgressPackageIndex + 1) * m_ProgressStepsPerPackage;  // Upper limit of this package installation.
            double step = m_ProgressBaseStep;

            // This uses integer division, so with 30 steps the threshold is 60 - 10 = 50, and
            // above 50 the step is halved.
            if (iprogIs > iprogLimit - m_ProgressStepsPerPackage / 3)
            {   // at 66% full then half step;
                step = m_ProgressBaseStep / 2.0;
            }

            // With 30 steps this threshold is 60 - 6 = 54, and above it the quarter step replaces
            // the half step.
            if (iprogIs > iprogLimit - m_ProgressStepsPerPackage / 5)    // At 80% full then half step once again.
            {
                step = m_ProgressBaseStep / 4.0;
            }

            // At or above limit - 5 (55 in the example), the bar moves back by twice the current
            // step. It therefore swings just below the limit and stays out of the next package's
            // band while m_ProgressPackageIndex is unchanged.
            if (m_ProgressInfoInstall.Value < iprogLimit - 5)
            {
                m_ProgressInfoInstall.Value += step;
            }
            else
            {
                m_ProgressInfoInstall.Value -= step * 2.0;
            }
        }

        /// <summary>
        /// Decides whether the current selection may be installed. n is the index of the entry the
        /// others rely on: 1 when the selected product has the Application type, 0 otherwise. If
        /// that entry is neither checked nor installed, any later entry that is checked and whose
        /// StatusInt is not 1 makes the answer false. Errors while reading the list, such as an
        /// index past its end, are logged and leave the answer true.
        /// </summary>
        private bool IsInstallApplicationComponentsAllowed()
        {
            bool allowed = true;
            int i = 0;
            int n = 0;

            if (m_SelectedProductInfo.Type == (int)ProductType.Application) // QUADATO Framework Platform
                n = 1;
            try
            {
                if (!m_ProductInfoList[n].Checked && !IsApplicationInstalled(m_ProductInfoList[n].ProductCode))
                {
                    for (i = m_ProductInfoList.Count - 1; i >= n + 1; --i)
                    {
                        if ((m_ProductInfoList[i].StatusInt != 1) && (m_ProductInfoList[i].Checked))
                        {
                            allowed = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[InstallAllowed] Error: Accessing product list failed. " + ex);
                m_LogSettings.LogFileFlush();
            }
            return allowed;
        }

        /// <summary>
        /// Counts running processes whose lower-cased name is msiexec and returns false once there
        /// are two or more. A single msiexec process therefore still allows the installation to go
        /// ahead.
        /// </summary>
        private bool IsNoOtherInstallationActive()
        {
            bool retVal = true;                     // Default is: Installation is good. (Not done before process scanning is not successful).

            int iNoOfActivations = 0;               // Start with value zero.

            System.Diagnostics.Process[] processes
                    = System.Diagnostics.Process.GetProcesses();

            foreach (System.Diagnostics.Process process in processes)
            {
                if ("msiexec".Equals(process.ProcessName.ToLowerInvariant()))
                {
                    ++iNoOfActivations;
                }
            }

            if (iNoOfActivations < 2)   // When installation is running, there should be precisely 2 instances
            {
                retVal = true;  // Continuation of installation.
            }
            else
            {
                retVal = false; // Installation not allowed at this moment.
            }

            return retVal;
        }

        /// <summary>
        /// Counts the msiexec runs that the checked products need. A new install counts one run,
        /// and an installed product counts two because it is removed before it is installed again.
        /// For three checked products, one of them installed, the result is 4.
        /// </summary>
        private int GetInstallPackageCount()
        {
            int n = 0;

            foreach (ProductInfo o in m_ProductInfoList)
            {
                if (o.Checked)
                {
                    if (IsApplicationInstalled(o.ProductCode))
                    {
                        n += 2; // remove installed package + add to be installed package
                    }
                    else
                    {
                        n += 1;
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// Appends to m_CommandLines without clearing it. Each product gets an optional uninstall
        /// line and an install line, and an empty line is added at the end when the list is not
        /// empty. m_ExecInstall stays false while the list is built and becomes true only after the
        /// loop, so an exception while building leaves it false. Unchecked products still get their
        /// lines, each starting with the ': ' prefix.
        /// </summary>
        private void AddCommandsToProductInfo()
        {
            m_ExecInstall = false;
            // we have to use different commands if app is already installed (we have to remove it):
            string dataTypes = GetFeatureStringFromList(m_DIL_DataTypes, "");
            string dataFormats = GetFeatureStringFromList(m_DIL_DataFormats, "neutral");
            string uiLangIds = GetLanguageStringFromList(m_LIL_AllSelectableLanguages, false);
            // One language list yields both the UI and the data language ids, told apart by the
            // boolean argument.
            string dataLangIds = GetLanguageStringFromList(m_LIL_AllSelectableLanguages, true);

            // An empty data-type or UI-language selection falls back to the values stored for the
            // selected product's version.
            if (dataTypes.Length == 0) dataTypes = GetDataTypesForVersion(m_SelectedProductInfo.ProductVersion);
            if (uiLangIds.Length == 0) uiLangIds = GetUILanguageForVersion(m_SelectedProductInfo.ProductVersion);

            foreach (ProductInfo pi in m_ProductInfoList)
            {
                // First of all, empty current commands in product info:
                m_CommandInstallPrefix = string.Empty;
                // The prefixes are shared fields and are reset for every product, so one product's
                // checked state never carries over to the next.
                m_CommandRemovePrefix = string.Empty;

                if (!pi.Checked)
                {
                    // no install and no remove commands for unchecked applications
                    m_CommandInstallPrefix = ": ";
                    m_CommandRemovePrefix = ": ";
                }

                switch (pi.Type)
                { // depending on type, different commandlines
                    // For the license package, ESS_LIC4VIEW depends on the selected product's
                    // InternalId: "20" gives View, "51" gives CPM, and any other id gives NO.
                    case (int)ProductType.License: // NovaPath comes with a MSI
                    {
                        string licverview = "NO";	// This is valid for Plan and Mangement (non-View) installations (NovaPath has no UI at all).
                        if (m_SelectedProductInfo.InternalId.CompareTo("20") == 0)  // View
                        {
                            licverview = "View";
                        }
                        if (m_SelectedProductInfo.InternalId.CompareTo("51") == 0) // CPM
                        {
                            licverview = "CPM";
                        }
                        pi.MsiFilePath = m_setupRootPath + @"\" + pi.Subdir + @"\" + pi.PackageName;
                        // MsiParams is rebuilt only when the package file exists. Otherwise it
                        // keeps its earlier value, and the install line still names the missing
                        // path.
                        if (File.Exists(pi.MsiFilePath))
                        {
                        pi.MsiParams = "";
                        // The three root directory properties are passed only while
                        // m_LicensePackageSelected is set, each as NAME="value" separated by
                        // spaces.
                        if (m_LicensePackageSelected)
                        {
                            pi.MsiParams = m_SelectedProductProperties.SystemRoot.PropertyName
                                    + "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\" "
                                    + m_SelectedProductProperties.DataRoot.PropertyName
                                    + "=\"" + m_SelectedProductProperties.DataRoot.CurrentValue + "\" "
                                    + m_SelectedProductProperties.DataRootWrk.PropertyName
                                    + "=\"" + m_SelectedProductProperties.DataRootWrk.CurrentValue + "\"";
                        }

                        pi.MsiParams = pi.MsiParams + " ESS_LIC4VIEW=\"" + licverview + "\"";
                        pi.MsiParams = pi.MsiParams + " ESS_PARENT_PROCESS=\"setup.exe\"";

                        } //File.Exists

                        // For this package, removal depends on StatusInt being 1, not on the
                        // installed-product check used for the other types.
                        if (pi.StatusInt == 1)
                        {
                            m_CommandLines.Add(m_CommandRemovePrefix + "msiexec /X " + pi.ProductCode + " /qb /norestart");
                        }
                        m_CommandLines.Add(m_CommandInstallPrefix + "msiexec /I \"" + pi.MsiFilePath + "\" " + pi.MsiParams + " /qb /norestart");

                        break;
                    }

                    case (int)ProductType.Application:    // backend product
                    case (int)ProductType.Shared:    // frontend product
                    case (int)ProductType.SharedData:    // AppRuntime product
                    case (int)ProductType.ApplicationData:    // HELP product Yet
                    case (int)ProductType.Addon:    // NovaPath product
                    case (int)ProductType.Update:    // AutostartAccess
                    {
                        // The directory properties come from the selected product properties. The
                        // UX flag is added only when the dialog offers participation and the user
                        // accepts it.
                        string systemData = GetPropertyStringFromSelectedProductProperties(pi);
                        string expUX = "";
                        if (m_AddDialogUserExperience && m_ParticipateUserExperience)
                        {
                            expUX = " UX=\"true\"";
                        }
                        // The feature string merges UI languages, data types, data formats and
                        // data languages into one argument string.
                        string moduleList = GetFeatureString(uiLangIds, dataTypes, dataFormats, dataLangIds);

                        pi.MsiFilePath = m_setupRootPath + @"\" + pi.Subdir + @"\" + pi.PackageName;
                        if (File.Exists(pi.MsiFilePath))
                        {
                            // check for language/country-specific transform file
                            string transform = m_setupRootPath + @"\" + pi.Subdir + @"\" + m_SystemLanguageId + ".mst";
                            // A transform named <system language id>.mst in the package folder is
                            // applied first when it exists. The remaining parameters follow it.
                            if (File.Exists(transform))
                            {
                                pi.MsiParams = "TRANSFORMS=\"" + transform + "\" ";
                            }
                            else
                            {
                                pi.MsiParams = "";
                            }

                            pi.MsiParams += systemData + expUX + " " + moduleList;
                        }

                        // An installed product is uninstalled by ProductCode before the new
                        // package is installed, so the two lines appear in that order.
                        if (IsApplicationInstalled(pi.ProductCode))
                        {   // Uninstall first.
                            m_CommandLines.Add(m_CommandRemovePrefix + "msiexec /X " + pi.ProductCode + " /qb /norestart");

                            // For the Shared type, the GUI packages are also removed right after
                            // the main uninstall line.
                            if (pi.Type == (int)ProductType.Shared)  // GUI to be installed?
                            {
                                RemoveGuiPackages(pi, null);
                            }
                        }
                        m_CommandLines.Add(m_CommandInstallPrefix + "msiexec /I \"" + pi.MsiFilePath + "\" " + pi.MsiParams + " /qb /norestart");

                        // These two calls run for each product in this group, after its install
                        // line.
                        ARInstallerPackage(null);
                        ARDownloaderPackage(null);

                        // The GUI packages are installed after the Shared product's own install
                        // line.
                        if (pi.Type == (int)ProductType.Shared)  // GUI to be installed?
                        {
                            InstallGuiPackages(null);
                        }
                    }
                    break;

                    // External products get a directory property only when it is visible in the
                    // dialog, with the product's ExternalName appended. A SystemRoot of C:\Sys
                    // with ExternalName Tool gives <name>="C:\Sys\Tool".
                    case (int)ProductType.ExternLockAll: // ES Update Service
                    case (int)ProductType.ExternLockSysRoot: // ES Configuration tool software update
                    case (int)ProductType.Extern: // PC Configuration software update
                    {
                        string property = "";
                        if (m_SelectedProductProperties.SystemRoot.IsVisible)
                            property = m_SelectedProductProperties.SystemRoot.PropertyName + "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\\" + pi.ExternalName + "\"";
                        if (m_SelectedProductProperties.DataRoot.IsVisible)
                        {
                            if (property.Length > 0)
                                property += " ";
                            property += m_SelectedProductProperties.DataRoot.PropertyName + "=\"" + m_SelectedProductProperties.DataRoot.CurrentValue + "\\" + pi.ExternalName + "\"";
                        }
                        if (m_SelectedProductProperties.DataRootWrk.IsVisible)
                        {
                            if (property.Length > 0)
                                property += " ";
                            property += m_SelectedProductProperties.DataRootWrk.PropertyName + "=\"" + m_SelectedProductProperties.DataRootWrk.CurrentValue + "\\" + pi.ExternalName + "\"";
                        }
                        // The customer code is passed as it stands, without a path suffix.
                        if (m_SelectedProductProperties.CustomerCode.IsVisible)
                        {
                            if (property.Length > 0)
                                property += " ";
                            property += m_SelectedProductProperties.CustomerCode.PropertyName + "=\"" + m_SelectedProductProperties.CustomerCode.CurrentValue + "\"";
                        }

                        pi.MsiFilePath = m_setupRootPath + @"\" + pi.Subdir + @"\" + pi.PackageName;
                        if (File.Exists(pi.MsiFilePath))
                        {
                            pi.MsiParams = property;
                        }

                        if (IsApplicationInstalled(pi.ProductCode))
                        {   // Uninstall first.
                            m_CommandLines.Add(m_CommandRemovePrefix + "msiexec /X " + pi.ProductCode + " /qb /norestart");
                        }

                        m_CommandLines.Add(m_CommandInstallPrefix + "msiexec /I \"" + pi.MsiFilePath + "\" " + pi.MsiParams + " /qb /norestart");
                    }
                    break;
                }
            }
            // The trailing empty line is added only when at least one command exists.
            if (m_CommandLines.Count > 0)
                m_CommandLines.Add("");
            m_ExecInstall = true;
        }

        /// <summary>
        /// Rewrites lines of an installed install.xml with a fixed table of string replacements
        /// when zh-TW is detected, but only on a fresh setup. The file must exist, and the working
        /// data folder and the station settings folder must each be absent or empty. Detection
        /// accepts the system language id 1028, the system language name zh-TW in any letter case,
        /// or a selected data language whose name equals that of the list entry with Id 1028.
        /// Nothing happens until the language combo data and the selectable language list exist.
        /// </summary>
        private void CheckAndCorrectInstallXML4zhTW(ProductInfo pi)
        {
            // Language field not yet initialized
            if (m_CBD_SelectedLanguages == null || m_CBD_SelectedLanguages.IsEmpty) return;

            // The All Selectable Languages has not been created yet.
            if (m_LIL_AllSelectableLanguages == null || m_LIL_AllSelectableLanguages.Count == 0) return;

            string strDataLanguageName = "";
            // The data language is the name at the combo's selected index.
            if (m_CBD_SelectedLanguages != null && m_CBD_SelectedLanguages.ValueList.Count > 0)
                strDataLanguageName = m_CBD_SelectedLanguages.ValueList[m_CBD_SelectedLanguages.Selected];

            LanguageInfo lid = m_LIL_AllSelectableLanguages
                                .Where(x => x.Id == 1028) // zh-TW
                                .FirstOrDefault();

            string strDataLanguageNameTW = "";
            // Without an entry for 1028, the name to compare against stays empty.
            if (lid != null)
                strDataLanguageNameTW = lid.Name;

            if (m_SystemLanguageId == "1028" 
                || m_SystemLanguageName.Equals("zh-TW", StringComparison.InvariantCultureIgnoreCase) 
                || strDataLanguageName == strDataLanguageNameTW)
            {
            // OK, detected language is zh-TW (Chinese Traditional script).

                m_LogSettings.LogFileWriteLine("CheckAndCorrectInstallXML4zhTW: Detected language is zh-TW.");
                System.Version productVersion = new System.Version(m_SelectedProductInfo.ProductVersion);
                string productSubFolder = productVersion.Major.ToString()
                    + "." + productVersion.Minor.ToString()
                    + "." +  productVersion.Build.ToString();

                // The file is expected at
                // <SystemRoot>\<ExternalName>\<major.minor.build>\Cfg\install.xml.
                string installXMLPath = Path.Combine(m_SelectedProductProperties.SystemRoot.CurrentValue,
                    m_SelectedProductInfo.ExternalName, 
                    productSubFolder, 
                    "Cfg",
                    "install.xml");

                if (File.Exists(installXMLPath))
                {
                    m_LogSettings.LogFileWriteLine("CheckAndCorrectInstallXML4zhTW: File install.xml found.");

                    // No Data and settings folders shall exist
                    if (!Directory.Exists(m_SelectedProductProperties.DataRootWrk.CurrentValue)
                        || Directory.EnumerateFileSystemEntries(m_SelectedProductProperties.DataRootWrk.CurrentValue).Count() == 0)
                    { 
                        m_LogSettings.LogFileWriteLine("CheckAndCorrectInstallXML4zhTW: System masterdata folder is empty.");
                        // A settings folder that exists and holds any file or subfolder stops the
                        // rewrite, just as the data folder does.
                        if (!Directory.Exists(m_SelectedProductProperties.StationSettings.CurrentValue)
                        || Directory.EnumerateFileSystemEntries(m_SelectedProductProperties.StationSettings.CurrentValue).Count() == 0)
                        {
                            m_LogSettings.LogFileWriteLine("CheckAndCorrectInstallXML4zhTW: Settings folder is empty.");
                            // UTF8Encoding(true) makes WriteAllLines write a byte order mark, so
                            // the rewritten file starts with one.
                            System.Text.Encoding encoding = new UTF8Encoding(true);

                            string[] originalLines = System.IO.File.ReadAllLines(installXMLPath,encoding);
                            string newLine = "";
                            for (int i=0;i < originalLines.Length; i++)
                            {
                                if (originalLines[i] != null)
                                {
                                    newLine = originalLines[i];
                                    // Only lines that contain the data folder placeholder are
                                    // touched, and every other line is written back unchanged.
                                    if (newLine.Contains("$(QUADATO_DATA)"))
                                    { // If path is pointing into Data folder then all strings shall be corrected.
                                        // The replacements run in sequence, each on the result of
                                        // the previous one, so an earlier pair can alter text that
                                        // a later pair would otherwise match.
                                        newLine = newLine.Replace("项目","專案");
                                        newLine = newLine.Replace("表格","表格");
                                        newLine = newLine.Replace("模板","模板");
                                        newLine = newLine.Replace("符号","符號");
                                        newLine = newLine.Replace("管理","管理");
                                        newLine = newLine.Replace("宏","巨集");
                                        newLine = newLine.Replace("修订","修訂");
                                        newLine = newLine.Replace("图框","圖框");
                                        newLine = newLine.Replace("功能定义","功能定義");
                                        newLine = newLine.Replace("翻译","翻譯");
                                        newLine = newLine.Replace("图片","圖像");
                                        newLine = newLine.Replace("部件","零件");
                                        newLine = newLine.Replace("文档","文件");
                                        newLine = newLine.Replace("脚本","腳本");
                                        newLine = newLine.Replace("配置","配置");
                                        newLine = newLine.Replace("符号宏","符號巨集");
                                        newLine = newLine.Replace("机械模型","機械模型");
                                        newLine = newLine.Replace("轮廓线","輪廓");

                                        // Only lines that actually changed are logged.
                                        if (originalLines[i] != newLine)
                                        {
                                            m_LogSettings.LogFileWriteLine("CheckAndCorrectInstallXML4zhTW: Line in install.xml changed to '" + newLine + "'.");
                                        }
                                        originalLines[i] = newLine;
                                    }
                                }
                            }
                            // The whole file is rewritten even when no line changed.
                            File.WriteAllLines(installXMLPath,originalLines,encoding);
                        }
                    }
                }
            }
        }
    }
}
