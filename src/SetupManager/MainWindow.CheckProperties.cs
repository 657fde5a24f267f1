/*
 * Checks the entries on the installer's property page before setup goes on, and queries Windows
 * Installer about already installed products. CheckApplicationProperties trims trailing spaces
 * from each field and runs every visible path through CheckValidPath, which expands a leading
 * %NAME%, checks the drive and the syntax, tests write access and hands the normalised path back
 * through its ref parameter. It runs the customer code through CheckCustomerCode. It marks failing
 * fields red and joins one resource message per distinct error code. Only when every field passes
 * does it call CheckMaxPathLength, which builds the longest data path from m_DIL_DataTypes using
 * m_SelectedProductProperties rather than the pp argument. The last three methods report install
 * state, the installed version and a target-system property for a product code.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;
using System.Windows.Media;

//**************************************************************
namespace Quadato.SetupManager
{
    public partial class MainWindow : Window
    {
        //**************************************************************
        private bool CheckApplicationProperties(ProductProperties pp)
        {
            // iError holds the code from the latest check (negative on failure, 0 on success).
            // iErrorList keeps each distinct code once, so two fields failing the same way produce
            // a single message line.
            int iError = 0;
            List<int> iErrorList = new List<int>();

            iErrorList.Clear();
            // Hides the previous run's error text and resets the field colours first, so only this
            // run's failures stay marked.
            PageProperties.PropertiesError.Visibility = Visibility.Collapsed;
            PageProperties.ResetControlColorAttributes();

            //-------------------------
            // Check SystemRoot
            //-------------------------
            //
            pp.SystemRoot.CurrentValue = pp.SystemRoot.CurrentValue.TrimEnd(' ');
            // A copy is passed because CheckValidPath takes it by ref and may replace it with the
            // expanded, slash-stripped form.
            string strPath = pp.SystemRoot.CurrentValue;
            if (0 > (iError = CheckValidPath(PageProperties.PropertiesProgramRoot.Visibility, ref strPath)))
            {
                if (false == iErrorList.Contains(iError))
                {
                    iErrorList.Add(iError);
                }
                m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.SystemRoot.CurrentValue);
                PageProperties.PropertiesProgramRootDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesProgramRoot.Foreground = Brushes.Red;
            }
            // The path is written back whether or not the check passed. Depending on where
            // CheckValidPath stopped, this is the trimmed input or its expanded form.
            pp.SystemRoot.CurrentValue = strPath;

            //-------------------------
            // Check CustomerCode
            //-------------------------
            //
            pp.CustomerCode.CurrentValue = pp.CustomerCode.CurrentValue.TrimEnd(' ');
            // The customer code is passed by value, so only the trimmed text is stored back. It is
            // later used as a folder name in CheckMaxPathLength mode 2.
            if (0 > (iError = CheckCustomerCode(PageProperties.PropertiesCustomerCode.Visibility, pp.CustomerCode.CurrentValue)))
            {
                if (false == iErrorList.Contains(iError))
                {
                    iErrorList.Add(iError);
                }
                m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid directory (CustomerCode): " + pp.CustomerCode.CurrentValue);
                PageProperties.PropertiesCustomerCodeDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesCustomerCode.Foreground = Brushes.Red;
            }

            //-------------------------
            // Check for Feature
            //-------------------------
            //
            if (!m_LogSettings.AddonPath)
            {
                //-------------------------
                // Check DataRoot
                //-------------------------
                //
                pp.DataRoot.CurrentValue = pp.DataRoot.CurrentValue.TrimEnd(' ');
                // The data, work, user, station and company paths are checked only when AddonPath
                // is false. Otherwise they are neither validated nor normalised here.
                strPath = pp.DataRoot.CurrentValue;
                if (0 > (iError = CheckValidPath(PageProperties.PropertiesDataRoot.Visibility, ref strPath)))
                {
                    if (false == iErrorList.Contains(iError))
                    {
                        iErrorList.Add(iError);
                    }
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.DataRoot.CurrentValue);
                    PageProperties.PropertiesDataRootDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesDataRoot.Foreground = Brushes.Red;
                }
                pp.DataRoot.CurrentValue = strPath;

                //-------------------------
                // Check DataRootWrk
                //-------------------------
                //
                pp.DataRootWrk.CurrentValue = pp.DataRootWrk.CurrentValue.TrimEnd(' ');
                strPath = pp.DataRootWrk.CurrentValue;
                if (0 > (iError = CheckValidPath(PageProperties.PropertiesDataRootWork.Visibility, ref strPath)))
                {
                    if (false == iErrorList.Contains(iError))
                    {
                        iErrorList.Add(iError);
                    }
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.DataRootWrk.CurrentValue);
                    PageProperties.PropertiesDataRootWorkDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesDataRootWork.Foreground = Brushes.Red;
                }
                pp.DataRootWrk.CurrentValue = strPath;

                //-------------------------
                // Check UserSettings
                //-------------------------
                //
                pp.UserSettings.CurrentValue = pp.UserSettings.CurrentValue.TrimEnd(' ');
                strPath = pp.UserSettings.CurrentValue;
                if (0 > (iError = CheckValidPath(PageProperties.PropertiesUserSettings.Visibility, ref strPath)))
                {
                    if (false == iErrorList.Contains(iError))
                    {
                        iErrorList.Add(iError);
                    }
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.UserSettings.CurrentValue);
                    PageProperties.PropertiesUserSettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesUserSettings.Foreground = Brushes.Red;
                }
                pp.UserSettings.CurrentValue = strPath;

                //-------------------------
                // Check StationSettings
                //-------------------------
                //
                pp.StationSettings.CurrentValue = pp.StationSettings.CurrentValue.TrimEnd(' ');
                strPath = pp.StationSettings.CurrentValue;
                if (0 > (iError = CheckValidPath(PageProperties.PropertiesStationSettings.Visibility, ref strPath)))
                {
                    if (false == iErrorList.Contains(iError))
                    {
                        iErrorList.Add(iError);
                    }
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.StationSettings.CurrentValue);
                    PageProperties.PropertiesStationSettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesStationSettings.Foreground = Brushes.Red;
                }
                pp.StationSettings.CurrentValue = strPath;

                //-------------------------
                // Check CompanySettings
                //-------------------------
                //
                pp.CompanySettings.CurrentValue = pp.CompanySettings.CurrentValue.TrimEnd(' ');
                strPath = pp.CompanySettings.CurrentValue;
                if (0 > (iError = CheckValidPath(PageProperties.PropertiesCompanySettings.Visibility, ref strPath)))
                {
                    if (false == iErrorList.Contains(iError))
                    {
                        iErrorList.Add(iError);
                    }
                    m_LogSettings.LogFileWriteLine("[CheckProperties] Invalid path: " + pp.CompanySettings.CurrentValue);
                    PageProperties.PropertiesCompanySettingsDescription.Foreground = Brushes.Red;
                    PageProperties.PropertiesCompanySettings.Foreground = Brushes.Red;
                }
                pp.CompanySettings.CurrentValue = strPath;
            }

            string strMessage;
            // Codes are reported in the order they were first seen. For example, an empty data
            // root (-1) followed by an unmounted drive on user settings (-5) yields the header,
            // then the empty-path text, then the drive text.
            if (iErrorList.Count > 0)
            {
                strMessage = GetStringResource("ID_ErrorPathHeader");
                foreach (int errorCode in iErrorList)
                {
                    switch (errorCode)
                    {
                        // Each code maps to one resource string. A code not listed here adds
                        // nothing, so the header would appear alone.
                        case -1:
                            strMessage += GetStringResource("ID_ErrorPathEmpty");
                            break;
                        case -2:
                            strMessage += GetStringResource("ID_ErrorPathSyntax");
                            break;
                        case -3:
                            strMessage += GetStringResource("ID_ErrorCustomerCode");
                            break;
                        case -4:
                            strMessage += GetStringResource("ID_ErrorPathEnvironment");
                            break;
                        case -5:
                            strMessage += GetStringResource("ID_ErrorDriveNotFound");
                            break;
                        case -6:
                            strMessage += GetStringResource("ID_ErrorDriveNotLocalOrNetwork");
                            break;
                        case -7:
                            strMessage += GetStringResource("ID_ErrorDriveIsCDRom");
                            break;
                        case -8:
                            strMessage += GetStringResource("ID_ErrorDriveIsUnknown");
                            break;
                        case -9:
                            strMessage += GetStringResource("ID_ErrorPathNotWritable");
                            break;
                    }
                }
                PageProperties.PropertiesError.Text = strMessage;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                // The log is flushed on every return path, so the lines written during this check
                // reach the log file.
                m_LogSettings.LogFileFlush();
                return false;
            }

            // The length checks run only after all field checks pass. Mode 1 measures the longest
            // path under the data root, so only the data root field is marked.
            string strMaxPath = CheckMaxPathLength(1);
            if(strMaxPath.Length > 0)
            {
                m_LogSettings.LogFileWriteLine("[CheckMaxDataPath] DataPath to long: " + strMaxPath);
                PageProperties.PropertiesDataRootDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRoot.Foreground = Brushes.Red;
                strMessage = GetStringResource("ID_ErrorLengthOfPathName") + " (" + strMaxPath + ")";
                PageProperties.PropertiesError.Text = strMessage;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                m_LogSettings.LogFileFlush();
                return false;
            }

            // Mode 2 paths contain both the work root and the customer code, so both fields are
            // marked, because shortening either one shortens the path.
            strMaxPath = CheckMaxPathLength(2);
            if (strMaxPath.Length > 0)
            {
                m_LogSettings.LogFileWriteLine("[CheckMaxDataPath] WorkPath to long: " + strMaxPath);
                PageProperties.PropertiesCustomerCodeDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesCustomerCode.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRootWorkDescription.Foreground = Brushes.Red;
                PageProperties.PropertiesDataRootWork.Foreground = Brushes.Red;
                strMessage = GetStringResource("ID_ErrorLengthOfPathName") + " (" + strMaxPath + ")";
                PageProperties.PropertiesError.Text = strMessage;
                PageProperties.PropertiesError.Visibility = Visibility.Visible;
                m_LogSettings.LogFileFlush();
                return false;
            }

            m_LogSettings.LogFileFlush();
            return true;
        }
        /// <summary>
        /// Returns 0 when the field is hidden or DeactivatePathCheck is set. Otherwise it returns 0
        /// if all checks pass, or the first failing code: -1 empty, -2 syntax, -4 unknown variable,
        /// -5 to -8 drive problems, -9 not writable. From the slash-stripping step on, p receives
        /// the rewritten path even if a later check fails.
        /// </summary>
        private int CheckValidPath(Visibility v, ref string p)
        {
            if (v == Visibility.Visible)
            {
                if (false == m_LogSettings.DeactivatePathCheck)
                {
                    string path = p;
                    if (path == null || path.Length == 0) return -1;
                    // A lone "-" is treated as a syntax error rather than a path.
                    if (path.Length == 1) if (path.CompareTo("-") == 0) return -2;
                    // Only a %NAME% at the very start is expanded. For example, "%TEMP%\Data" with
                    // TEMP set to "C:\Temp" becomes "C:\Temp\Data"; Replace also substitutes any
                    // later "%TEMP%" in the string.
                    int l = path.IndexOf("%");
                    if (l == 0)
                    {
                        int r = path.IndexOf("%", l + 1);
                        if (r > 0)
                        {
                            string env = path.Substring(l + 1, r - l - 1);
                            string envRoot = System.Environment.GetEnvironmentVariable(env);
                            // A variable that is not set gives -4, so the path is not checked
                            // further.
                            if (envRoot == null) return -4;
                            path = path.Replace("%" + env + "%", envRoot);
                        }
                        else
                        {
                            // A leading % without a closing % is a syntax error.
                            return -2;
                        }
                    }
                    // Paths starting with a backslash (UNC or root-relative) skip the drive
                    // checks. Every other path must begin with a drive letter that is currently
                    // mounted; any other first character is a syntax error.
                    if (path.Substring(0, 1).CompareTo(@"\") != 0)
                    {
                        Boolean bExists = false;
                        DriveInfo d;
                        // The DriveInfo constructor throws ArgumentException when the first
                        // character is not a drive letter; that case is reported as a syntax
                        // error.
                        try { d = new DriveInfo(path.Substring(0, 1)); } catch (ArgumentException) { return -2; }
                        DriveInfo[] drives = DriveInfo.GetDrives();
                        foreach (DriveInfo drive in drives)
                        {
                            // Drive names have the form "C:\". The chosen letter is uppercased so
                            // that "c:\..." matches the mounted drive "C:\".
                            if (drive.Name.CompareTo(d.Name.ToUpper()) == 0)
                            {
                                bExists = true;
                                // The type is checked in order: CD-ROM gives -7, unknown gives -8,
                                // and any type other than fixed, network or removable (for example
                                // a RAM disk) gives -6.
                                if (d.DriveType == DriveType.CDRom) return -7;
                                if (d.DriveType == DriveType.Unknown) return -8;
                                if (d.DriveType != DriveType.Fixed && d.DriveType != DriveType.Network && d.DriveType != DriveType.Removable) return -6;
                            }
                        }
                        // A drive letter that is not among the mounted drives gives -5.
                        if (false == bExists) return -5;
                    }
                    // Every forward slash is removed before the syntax check, and this stripped
                    // form is what the caller stores.
                    path = Regex.Replace(path, "[/]", "");
                    p = path;
                    // The path must be a drive letter with a colon, or start with a backslash,
                    // followed by either a single backslash or one or more "\name" segments and an
                    // optional closing backslash. Empty segments ("\\") and the characters
                    // / : * ? < > " | inside a segment are rejected.
                    Regex pathRegex = new Regex(@"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\/:*?<>""|]([^\\/:*?<>""|]*))+\\?)$");
                    if (!pathRegex.IsMatch(path))
                    {
                        return -2;
                    }
                    try
                    {
                        string dir = path;
                        // Walks up to the nearest existing ancestor by cutting off the last
                        // "\segment". For example, "D:\Apps\New\Sub" with only "D:\Apps" present
                        // tests "D:\Apps". Any exception in this block, including running out of
                        // backslashes, ends in -9.
                        while (!Directory.Exists(dir))
                        {
                            int length = dir.LastIndexOf('\\');
                            dir = dir.Substring(0, length);
                        }
                        // A probe file is created and then deleted. Because CreateNew throws when
                        // access.chk already exists, a leftover probe file also makes the folder
                        // count as not writable.
                        string tfName = dir + @"\access.chk"; 
                        FileStream fs = File.Open(tfName, FileMode.CreateNew, FileAccess.Write);
                        fs.Close();
                        if (File.Exists(tfName)) File.Delete(tfName);
                    }
                    catch
                    {
                        return -9;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 for a hidden field. Otherwise it returns -1 for empty, -2 for characters that
        /// are invalid in a folder name, and -3 for the reserved name "QUADATO" in any letter case.
        /// </summary>
        private int CheckCustomerCode(Visibility v, string c)
        {
            if (v == Visibility.Visible)
            {
                if (c == null || c.Length == 0) return -1;
                // Matches any one of the characters \ : / * ? " < > | anywhere in the code.
                Regex objRegex = new Regex(@"[\\:/*?""<>|]");
                if (objRegex.IsMatch(c)) return -2;
                // The comparison is made on the uppercased code, so "Quadato" is rejected too.
                // This is the same folder name that mode 1 of CheckMaxPathLength places under each
                // feature folder.
                if (c.ToUpper().CompareTo("QUADATO") == 0) return -3;
            }
            return 0;
        }
        /// <summary>
        /// Returns the longest candidate path if it exceeds 243 characters, otherwise "". Mode 1
        /// builds DataRoot\ExternalName\ProductVersion\&lt;feature&gt;\QUADATO\&lt;MaxPath&gt;;
        /// mode 2 builds DataRootWrk\&lt;feature&gt;\&lt;CustomerCode&gt;\&lt;MaxPath&gt;. For any
        /// other mode the root and prefix stay empty, so only the MaxPath values are compared.
        /// </summary>
        private string CheckMaxPathLength(int mode)
        {
            string maxPath = "";
            string root = "";
            if (mode == 1) root = m_SelectedProductProperties.DataRoot.CurrentValue + @"\" + m_SelectedProductInfo.ExternalName + @"\" + m_SelectedProductInfo.ProductVersion;
            else if (mode == 2) root = m_SelectedProductProperties.DataRootWrk.CurrentValue;
            foreach (DataInfo dataInfo in m_DIL_DataTypes)
            {
                string dataPropertyPath = "";
                // The feature folder name comes from the string resource "ID_Data_" plus the
                // feature, not from the feature value itself.
                string variableFeature = GetStringResource("ID_Data_" + dataInfo.Feature);
                if(mode == 1) dataPropertyPath = root + @"\" + variableFeature + @"\QUADATO\";
                else if (mode == 2) dataPropertyPath = root + @"\" + variableFeature + @"\" + m_SelectedProductProperties.CustomerCode.CurrentValue + @"\";
                string maxDataInfoPath = dataPropertyPath + dataInfo.MaxPath;
                // Only a strictly longer path replaces the current maximum, so the first of
                // several equal-length paths is kept. An empty m_DIL_DataTypes returns "".
                if (maxDataInfoPath.Length > maxPath.Length) maxPath = maxDataInfoPath;
            }
            // Example: a 250-character candidate is returned and shown in the error text, while
            // one of exactly 243 characters passes.
            if (maxPath.Length > 243) return maxPath;
            else return "";
        }
        private bool IsApplicationInstalled(string pCode)
        {
            // Only the DEFAULT install state counts as installed. Every other state returned by
            // MsiQueryProductState gives false.
            if (MSIInterop.MSIdll.MsiQueryProductState(pCode) == MSIInterop.MSIdll.INSTALLSTATE.DEFAULT)
            {
                return true;
            }
            return false;
        }
        private string GetVersionOfInstalledApplication(string productcode)
        {
            // u carries the buffer capacity into MsiGetProductInfo by ref. The 33-character
            // StringBuilder is what receives the version string.
            uint u = 33;
            var buffer = new System.Text.StringBuilder((int)u);

            try
            {
                // Only exceptions are caught and logged. Whatever the buffer holds afterwards is
                // returned, which is "" if nothing was written.
                MSIInterop.MSIdll.MsiGetProductInfo(productcode, "VersionString", buffer, ref u);
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetVersionOfInstalledApplication] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }
            return buffer.ToString();
        }
        private string GetTargetSystemOfInstalledApplication(string productcode)
        {
            string v = "";
            try
            {
                // The unversioned lookup is tried first and the versioned one only when it returns
                // null. "" is returned when both return null or when either throws.
                v = GetUnversionedPropertyByUuid(productcode, "ApplicationTargetSystem");
                if (v == null)
                {
                    v = GetPropertyByUuid(productcode, "ApplicationTargetSystem");
                }
                if (v != null) return v;
            }
            catch (Exception ex)
            {
                m_LogSettings.LogFileWriteLine("[GetTargetSystemOfInstalledApplication] Exception: " + ex);
                m_LogSettings.LogFileFlush();
            }
            return "";
        }

    }
}
