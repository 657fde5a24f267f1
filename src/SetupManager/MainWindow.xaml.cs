/*
 * Runs the install side of the setup wizard's main window. It reads the Setup Manager and Download
 * Manager package data from their setup.xml files, replaces older installed copies through the
 * Windows Installer API, checks the machine's prerequisites before the package page may go on, and
 * reads installed product data from the registry to build msiexec property strings.
 * GetInstallerPackageInfos fills m_PI_SetupManager and m_PI_DownloadManager, and
 * ARInstallerPackage and ARDownloaderPackage read product code, version and package path from
 * them, so it has to run first. Each install or remove method calls Windows Installer only when
 * m_ExecInstall is set and a UI handler is passed, but it always adds the matching msiexec command
 * to m_CommandLines, skipping exact duplicates. The prerequisite checks each take the message
 * built so far and return it with their own error appended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Forms = System.Windows.Forms;

namespace Quadato.SetupManager
{
    public partial class MainWindow : Window
    {
        #region Quadato.SetupManager.MainWindow

        private void ARInstallerPackage(MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            // Set once a removal has been issued, so that the install still follows even when the
            // removal was only recorded as a command line and the product still shows as
            // installed.
            bool removeandinstall = false;
            // before installing Setup Manager, remove any older version
            if (IsApplicationInstalled(m_PI_SetupManager.ProductCode))
            {
                // An empty string comes back when no registry entry carries this product code or
                // when its lookup throws; the check below then skips the removal.
                string pv = GetVersionForProductCode(m_PI_SetupManager.ProductCode);
                if (pv.Length > 0)
                {
                    // A partial string such as "3..1", which GetVersionForProductCode yields when
                    // VersionInfo values are missing, does not parse and is left like an empty one.
                    Version version;
                    // Only a strictly older installed version triggers the removal, because
                    // CompareTo is greater than zero only when the packaged version is higher.
                    if (Version.TryParse(pv, out version) && m_PI_SetupManager.Version.CompareTo(version) > 0)
                    {
                        removeandinstall = true;
                        RemovePackage(iuihdl, m_PI_SetupManager.ProductCode);
                    }
                }
            }

            // The non-short-circuit "|" evaluates both sides. The install runs when the product is
            // absent, or after a removal that may have run (m_ExecInstall) or only been recorded
            // (no handler).
            if (!IsApplicationInstalled(m_PI_SetupManager.ProductCode) | removeandinstall)
            {
                InstallInstallerPackage(iuihdl);
            }
        }

        /// <summary>
        /// The Download Manager twin of ARInstallerPackage. It reads m_PI_DownloadManager and calls
        /// InstallDownloaderPackage, with the same outcome for older, equal, newer and missing
        /// versions.
        /// </summary>
        private void ARDownloaderPackage(MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            bool removeandinstall = false;
            // before installing Download Manager, remove any older version
            if (IsApplicationInstalled(m_PI_DownloadManager.ProductCode))
            {
                // A partial string such as "3..1" fails to parse below and is treated like an
                // empty one, so no removal happens.
                string pv = GetVersionForProductCode(m_PI_DownloadManager.ProductCode);
                if (pv.Length > 0)
                {
                    Version version;
                    if (Version.TryParse(pv, out version) && m_PI_DownloadManager.Version.CompareTo(version) > 0)
                    {
                        removeandinstall = true;
                        RemovePackage(iuihdl, m_PI_DownloadManager.ProductCode);
                    }
                }
            }

            // removeandinstall forces the install step, so the install command line follows the
            // remove command line even when nothing was really executed.
            if (!IsApplicationInstalled(m_PI_DownloadManager.ProductCode) | removeandinstall)
            {
                InstallDownloaderPackage(iuihdl);

            }

        }

        /// <summary>
        /// Fills the two ProductInfo fields from "Setup Manager\setup.xml" and "Download
        /// Manager\setup.xml" below m_setupRootPath. A subdirectory that does not exist leaves its
        /// field as it was.
        /// </summary>
        private void GetInstallerPackageInfos(string targetsystem)
        {
            string setupManagerDir = m_setupRootPath + "\\" + "Setup Manager";
            string downloadManagerDir = m_setupRootPath + "\\" + "Download Manager";

            // XDocument.Load sits outside the try. Only errors raised while walking the Info
            // elements are swallowed by the empty catch.
            if (System.IO.Directory.Exists(setupManagerDir))
            {
                XDocument xdoc1 = XDocument.Load(System.IO.Path.Combine(setupManagerDir, "setup.xml"));
                try
                {
                    var infos = from Info in xdoc1.Descendants("Settings").Descendants("ProductInfo").Descendants("Info")
                               select Info;

                    foreach (var info in infos)
                    {
                        // An Info element without a Name attribute throws here. The empty catch
                        // then ends the loop, keeping only the fields already set.
                        if (info.Attribute("Name").Value.CompareTo("ProductCode") == 0)
                        {
                            m_PI_SetupManager.ProductCode = info.Value;
                        }
                        else if (info.Attribute("Name").Value.CompareTo("PackageName") == 0)
                        {
                            // The package file name is joined to the subdirectory. PackageName
                            // "pkg.msi" gives "<root>\Setup Manager\pkg.msi".
                            m_PI_SetupManager.PackagePathName = setupManagerDir + "\\" + info.Value;
                        }
                        else if (info.Attribute("Name").Value.CompareTo("ProductVersion") == 0)
                        {
                            // A value that Version cannot parse throws into the empty catch, so
                            // later Info elements are not read.
                            m_PI_SetupManager.Version = new Version(info.Value);
                        }
                    }
                }
                catch { }
            }

            if (System.IO.Directory.Exists(downloadManagerDir))
            {
                // Loaded the same way as the Setup Manager file, with the same rules for missing
                // directories and unreadable Info elements.
                XDocument xdoc2 = XDocument.Load(System.IO.Path.Combine(downloadManagerDir, "setup.xml"));
                try
                {
                    var infos = from Info in xdoc2.Descendants("Settings").Descendants("ProductInfo").Descendants("Info")
                               select Info;

                    foreach (var info in infos)
                    {
                        if (info.Attribute("Name").Value.CompareTo("ProductCode") == 0)
                        {
                            m_PI_DownloadManager.ProductCode = info.Value;
                        }
                        else if (info.Attribute("Name").Value.CompareTo("PackageName") == 0)
                        {
                            // The path is built against the Download Manager subdirectory, so the
                            // two packages keep separate file locations.
                            m_PI_DownloadManager.PackagePathName = downloadManagerDir + "\\" + info.Value;
                        }
                        else if (info.Attribute("Name").Value.CompareTo("ProductVersion") == 0)
                        {
                            m_PI_DownloadManager.Version = new Version(info.Value);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Installs the Setup Manager package when execution is enabled and a handler is given. In
        /// every case it records an msiexec line that does the same install.
        /// </summary>
        private void InstallInstallerPackage(MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            if (m_ExecInstall && iuihdl != null)
            {
                m_LogSettings.LogFileWriteLine("[InstallInstallerPackage] Installing MsiPackage: " + m_PI_SetupManager.PackagePathName);
                m_LogSettings.LogFileFlush();
                // Routes the installer's UI messages that pass m_MessageFilter to the wizard's
                // handler before the install starts.
                MSIInterop.MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
                // An empty command line passes no extra properties, so the package installs with
                // its own defaults.
                uint result = MSIInterop.MSIdll.MsiInstallProduct(m_PI_SetupManager.PackagePathName, "");
                m_LogSettings.LogFileFlush();
                // The msi log is appended only after the flush, so the wizard's own lines stay
                // ahead of the msi output in the log. The last line says completed only for 0,
                // or 3010 when a restart is needed.
                m_LogSettings.LogAppendMsiLogFile();
                m_LogSettings.LogFileWriteLine("[InstallInstallerPackage] Installing MsiPackage: " + m_PI_SetupManager.PackagePathName + (result == 0 || result == 3010 ? " completed" : " failed: " + result));
                m_LogSettings.LogFileFlush();
            }

            // Example: prefix P and path "C:\x\pkg.msi" give P + msiexec /I "C:\x\pkg.msi" /qb
            // /norestart. /qb shows basic UI and /norestart suppresses the reboot.
            string line = m_CommandInstallPrefix + "msiexec /I " + "\"" + m_PI_SetupManager.PackagePathName + "\"" + " /qb /norestart";
            // Repeated calls with the same package add the line only once, because Contains
            // compares whole strings.
            if (!m_CommandLines.Contains(line))
            {
                m_CommandLines.Add(line);
            }
        }

        /// <summary>
        /// Installs the Download Manager package in the same steps as InstallInstallerPackage,
        /// using m_PI_DownloadManager's path.
        /// </summary>
        private void InstallDownloaderPackage(MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            if (m_ExecInstall && iuihdl != null)
            {
                m_LogSettings.LogFileWriteLine("[InstallDownloaderPackage] Installing MsiPackage: " + m_PI_DownloadManager.PackagePathName);
                m_LogSettings.LogFileFlush();
                MSIInterop.MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
                uint result = MSIInterop.MSIdll.MsiInstallProduct(m_PI_DownloadManager.PackagePathName, "");
                m_LogSettings.LogFileFlush();
                // Appended after the flush so that the wizard's own log lines come before the msi
                // output.
                m_LogSettings.LogAppendMsiLogFile();
                // Results 0 and 3010 are logged as completed, and any other code as failed with
                // its number.
                m_LogSettings.LogFileWriteLine("[InstallDownloaderPackage] Installing MsiPackage: " + m_PI_DownloadManager.PackagePathName + (result == 0 || result == 3010 ? " completed" : " failed: " + result));
                m_LogSettings.LogFileFlush();
            }

            string line = m_CommandInstallPrefix + "msiexec /I " + "\"" + m_PI_DownloadManager.PackagePathName + "\"" + " /qb /norestart";
            if (!m_CommandLines.Contains(line))
            {
                m_CommandLines.Add(line);
            }
        }

        /// <summary>
        /// Uninstalls the product with code pcode through MsiConfigureProduct set to the ABSENT
        /// state, and records the matching msiexec /X line.
        /// </summary>
        private void RemovePackage(MSIInterop.MSIdll.InstallUIHandler iuihdl, string pcode)
        {
            if (m_ExecInstall && iuihdl != null)
            {
                m_LogSettings.LogFileWriteLine("[RemovePackage] Removing MsiPackage ProductCode: " + pcode);
                m_LogSettings.LogFileFlush();
                // Sets the external UI handler before the uninstall, so that progress goes to the
                // wizard just as it does for installs.
                MSIInterop.MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
                MSIInterop.MSIdll.MsiConfigureProduct(pcode, 999, MSIInterop.MSIdll.INSTALLSTATE.ABSENT);
                m_LogSettings.LogFileFlush();
                m_LogSettings.LogAppendMsiLogFile();
                m_LogSettings.LogFileWriteLine("[RemovePackage] Removing MsiPackage: " + pcode + " completed");
                m_LogSettings.LogFileFlush();
            }

            // Example: code {ABC} gives prefix + msiexec /X "{ABC}" /qb /norestart, built with
            // m_CommandRemovePrefix rather than the install prefix.
            string line = m_CommandRemovePrefix + "msiexec /X \"" + pcode + "\" /qb /norestart";
            if (!m_CommandLines.Contains(line))
            {
                m_CommandLines.Add(line);
            }
        }

        /// <summary>
        /// Installs the GUI language packages whose language is checked, each like
        /// InstallInstallerPackage; with no handler only their msiexec lines are recorded.
        /// </summary>
        private void InstallGuiPackages(MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            // Each available GUI package is installed only when a checked language in
            // m_LIL_AvailableGuiLanguages matches its LanguageId.
            foreach (PackageInfo package in m_PIL_AvailableGuiLanguages)
            {
                // The match compares strings. Id 1031 matches LanguageId "1031", but not a
                // differently written value such as "01031".
                if (!m_LIL_AvailableGuiLanguages.Any(li => li.Checked && li.Id.ToString() == package.LanguageId))
                    continue;
                if (m_ExecInstall && iuihdl != null)
                {
                    // Shown after the product name in the progress messages.
                    m_CurrentLanguagePackageName = package.ApplicationName;
                    // InstallBegin and InstallEnd of m_LogSettings bracket the install, in place
                    // of the manual flushes used for the manager packages.
                    m_LogSettings.InstallBegin(package.PackagePathName, "");
                    MSIInterop.MSIdll.MsiSetExternalUI(iuihdl, m_MessageFilter, IntPtr.Zero);
                    MSIInterop.MSIdll.MsiInstallProduct(package.PackagePathName, "");
                    m_LogSettings.InstallEnd(package.PackagePathName);
                    // Cleared after each package, so that later progress messages show no stale
                    // language name.
                    m_CurrentLanguagePackageName = string.Empty;
                }

                string line = m_CommandInstallPrefix + "msiexec /I " + "\"" + package.PackagePathName + "\"" + " /qb /norestart";
                if (!m_CommandLines.Contains(line))
                {
                    m_CommandLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Removes the installed GUI language packages along with product pi, each like
        /// RemovePackage.
        /// </summary>
        private void RemoveGuiPackages(ProductInfo pi, MSIInterop.MSIdll.InstallUIHandler iuihdl)
        {
            // The loop tests each available GUI package's own product code, not pi. Every
            // installed one is removed, whichever product pi names.
            m_LogSettings.LogFileWriteLine("[RemoveGuiPackages] GUI packages of ProductCode: " + pi.ProductCode);
            foreach (PackageInfo package in m_PIL_AvailableGuiLanguages)
            {
                if (IsApplicationInstalled(package.ProductCode))
                {
                    RemovePackage(iuihdl, package.ProductCode);
                }
            }
        }

        /// <summary>
        /// Runs the prerequisite checks and shows their messages on the package page. It returns
        /// false, and hides Next, when cores, .NET, MSXML or the OS fail. In i_RepeatRemoveQuadato
        /// mode the checks are skipped and true is returned.
        /// </summary>
        private bool CheckPrerequisites(bool callOnApplicationInit = true)
        {
            bool isOK = true;

            if (m_InstallMode != (int)InstallModeType.i_RepeatRemoveQuadato)
            {
                PageSelectPackage.SelectPackageError.Visibility = Visibility.Collapsed;
                string msg = "";
                PageSelectPackage.SelectPackageError.Text = "";
               
                // The order of these calls sets the order of messages. Each check appends to msg,
                // and the .NET and MSXML checks add the missing-packages heading only when msg is
                // still empty.
                msg = CheckCoreCount(msg);
                msg = CheckDotNetVersion(msg);
                msg = CheckMsxml6(msg);

                // Any text from the core, .NET or MSXML checks blocks the wizard by clearing isOK.
                if (msg.Length > 0)
                {
                    PageSelectPackage.SelectPackageError.Text = msg;
                    isOK = false;
                }

                ////===============================CHECK WEBVIEW2 ENGINE==========================================
                msg = CheckWebView2Engine(msg, callOnApplicationInit);
                if (msg.Length > 0)
                {
                    PageSelectPackage.SelectPackageError.Text = msg;
                }

                if (isOK)
                {
                    // With mode 1 the user is asked repeatedly until QUADATO is closed, because
                    // each OK returns 1 and the loop runs again. Cancel closes the window and
                    // returns 0.
                    while (IsQuadatoRunning(1) != 0)
                    {

                    }
                }

                // On Windows XP the licence message replaces any earlier text, rather than being
                // appended, and blocks the wizard.
                if (m_OSName.Contains("Windows XP"))
                {
                    string strMsg = GetStringResource("ID_ErrorNotLicensedForOS");
                    PageSelectPackage.SelectPackageError.Text = string.Format(strMsg, m_OSName);
                    isOK = false;
                }

                // The error block becomes visible only when some check left text behind.
                if (PageSelectPackage.SelectPackageError.Text.Length > 0)
                {
                    PageSelectPackage.SelectPackageError.Visibility = Visibility.Visible;
                }

                // if something wrong
                if (!isOK)
                {
                    // don´ t display Next button
                    m_PageButtonControl[(int)PageIndex.SelectPackage].ButtonNext.IsVisible = false;
                }
            }
            return isOK;
        }


        /// <summary>
        /// Sums NumberOfCores over all Win32_Processor instances for the log only. The test uses
        /// the logical processor count from Win32_ComputerSystem. Example: one processor with 1
        /// core and 2 threads logs 1 physical and 2 logical cores and passes, while a single
        /// logical processor adds ID_Error_PhysicalCores.
        /// </summary>
        private string CheckCoreCount(string msg)
        {
            int noOfCores = 0;
            using ManagementObjectSearcher processorSearcher = new ManagementObjectSearcher("Select * from Win32_Processor");
            using ManagementObjectCollection processors = processorSearcher.Get();
            foreach (ManagementObject item in processors)
            {
                // Summed across instances, so a machine with two processors of 4 cores each logs
                // 8.
                noOfCores += Int32.Parse(item["NumberOfCores"].ToString());
                item.Dispose();
            }

            m_LogSettings.LogFileWriteLine("[Prerequisites] Physical cores: " + noOfCores.ToString());

            int noOfLogCores = 0;
            using ManagementObjectSearcher systemSearcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
            using ManagementObjectCollection systems = systemSearcher.Get();
            foreach (ManagementObject item2 in systems)
            {
                noOfLogCores += int.Parse(item2["NumberOfLogicalProcessors"].ToString());
                item2.Dispose();
            }

            if (noOfLogCores < 2)
            {
                // A newline separates this message from earlier ones. Unlike the .NET and MSXML
                // checks, no missing-packages heading is added.
                if (msg.Length > 0)
                    msg += Environment.NewLine;

                msg += GetStringResource("ID_Error_PhysicalCores");
            }

            m_LogSettings.LogFileWriteLine("[Prerequisites] Logical cores: " + noOfLogCores.ToString());

            return msg;
        }



        /// <summary>
        /// Check if QUADATO is running
        /// </summary>
        /// <param name="mode">0: Show title and quit, 1: Show title and ask for quit</param>
        private int IsQuadatoRunning(int mode)
        {
            // ProcessName has no ".exe", so the match is against the bare name "QUADATO", compared
            // case-insensitively through ToUpper.
            Process[] processCollection = Process.GetProcesses();

            // Scans all processes for the first one named QUADATO. Modes 0 and 1 can end the scan
            // early with 1, and any other mode value shows no dialog.
            foreach (Process p in processCollection)
            {
                if (p.ProcessName.ToUpper().CompareTo("QUADATO") == 0)
                {
                    string strDescript;
                    // The task text is formatted with {0} set to the process id and {1} set to the
                    // process name; the mode picks the remove, modify or install wording.
                    if (m_InstallMode == (int)InstallModeType.i_RemoveQuadato || m_InstallMode == (int)InstallModeType.i_RepeatRemoveQuadato)
                        strDescript = GetStringResource("ID_ErrorQuadatoRunningTaskRemove");
                    else if (m_InstallMode == (int)InstallModeType.i_ModifyQuadato)
                        strDescript = GetStringResource("ID_ErrorQuadatoRunningTaskModify");
                    else
                        strDescript = GetStringResource("ID_ErrorQuadatoRunningTaskInstall");

                    strDescript = string.Format(strDescript, p.Id, p.ProcessName);

                    string strTitle = Title;
                    // When the process has a window title, the window wording replaces the task
                    // text and takes the title as {0}.
                    if (p.MainWindowTitle != null)
                    {
                        if (p.MainWindowTitle.Length > 0)
                        {
                            if (m_InstallMode == (int)InstallModeType.i_RemoveQuadato || m_InstallMode == (int)InstallModeType.i_RepeatRemoveQuadato)
                                strDescript = GetStringResource("ID_ErrorQuadatoRunningRemove");
                            else if (m_InstallMode == (int)InstallModeType.i_ModifyQuadato)
                                strDescript = GetStringResource("ID_ErrorQuadatoRunningModify");
                            else
                                strDescript = GetStringResource("ID_ErrorQuadatoRunningInstall");
                        }

                        strDescript = string.Format(strDescript, p.MainWindowTitle);
                    }

                    MessageBoxResult res = MessageBoxResult.None;
                    // Mode 0 only informs and returns 1. Mode 1 returns 1 on OK, so the caller
                    // asks again; on Cancel it closes the window.
                    switch (mode)
                    {
                        case 0:
                            MessageBox.Show(strDescript, strTitle, System.Windows.MessageBoxButton.OK);
                            return 1;

                        case 1:
                            res = MessageBox.Show(strDescript, strTitle, System.Windows.MessageBoxButton.OKCancel);
                            if (res == MessageBoxResult.OK)
                                return 1;
                            else
                                Close();
                            // Leaves only the switch, so after Cancel the scan goes on through the
                            // remaining processes.
                            break;
                    }
                }
            }

            // Reached when no QUADATO process is found, when Cancel was chosen on the last match,
            // or for other mode values.
            return 0;

        }

        /// <summary>
        /// Accepts .NET Framework 4 only when the Release value under the v4\Full setup key is at
        /// least VERSION_48.
        /// </summary>
        private string CheckDotNetVersion(string msg)
        {
            const int VERSION_48 = 528049;

            // Registry.GetValue returns null when the key is missing and Int32.MinValue when only
            // the value is missing. Both fail the check, as does a Release of 461808, which is
            // below 528049.
            object oFullframework = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", Int32.MinValue);
            if (oFullframework == null || (int)oFullframework < VERSION_48)
            {
                // The missing-packages heading goes in front only when this is the first message;
                // otherwise just a newline separates the texts.
                if (msg.Length == 0)
                    msg = GetStringResource("ID_ErrorMissingPackages") + Environment.NewLine;
                else
                    msg += Environment.NewLine;

                msg += GetStringResource("ID_ErrorFrameworkFull");
                msg = msg + ". " + GetStringResource("ID_ErrorFrameworkLocation");
                return msg;
            }

            return msg;
        }


        /// <summary>
        /// Treats MSXML 6 as present only when the VersionList key under its CLSID, read from
        /// m_RegistryCRKeyDefault, holds a non-empty "6.0" value.
        /// </summary>
        private string CheckMsxml6(string msg)
        {
            try
            {
                RegistryKey oMsxml60 = m_RegistryCRKeyDefault.OpenSubKey(@"CLSID\{2933BF90-7B36-11D2-B20E-00C04F983E60}\VersionList");
                if (oMsxml60 != null)
                {
                    // A missing or empty "6.0" value falls through to the error, and so does any
                    // exception, which the empty catch swallows.
                    object oMsxml60value = oMsxml60.GetValue("6.0");
                    if (oMsxml60value != null && oMsxml60value.ToString() != String.Empty)
                        return msg;
                }
            }
            catch { }

            // Adds the missing-packages heading only if no earlier check wrote anything, so
            // several package errors share one heading.
            if (msg.Length == 0)
                msg = GetStringResource("ID_ErrorMissingPackages") + Environment.NewLine;
            else
                msg += Environment.NewLine;

            return msg + GetStringResource("ID_ErrorMsXml60");
        }


        private bool IsACEOLErequired(ProductInfoList pil)
        {
            bool ret = true;

            return ret;
        }

        /// <summary>
        /// Returns msg unchanged when the WebView2 control already has a core, or while its
        /// initialization has not yet reported back. Only after the initialization-completed event
        /// has fired with the core still missing does it append ID_ErrorWebView2.
        /// </summary>
        private string CheckWebView2Engine(string msg, bool callOnApplicationInit)
        {
            try
            {
                if (webView != null)
                {
                    // Setting a source on the control starts its environment creation when none
                    // exists yet.
                    Uri uri = new Uri("about:blank");
                    webView.Source = uri;

                    if(webView.CoreWebView2 == null)
                    {
                        // Not awaited, so the check below sees a core only if one already exists
                        // at this moment.
                        InitializeWebView2Async();
                    }

                    // A core that is present proves the engine is installed, and no message is
                    // added.
                    if (webView.CoreWebView2 != null)
                    {
                        return msg;
                    }
                }
            }
            catch { }

            // calling webView2 on application init will not raise event CoreWebView2InitializationCompleted
            // in this case evaluate only by event CoreWebView2InitializationCompleted
            if(!m_isEventCalled_CoreWebView2InitializationCompleted)
                return msg;

            // The missing-packages heading is added only when msg is still empty, as in the other
            // package checks.
            if (msg.Length == 0)
                msg = GetStringResource("ID_ErrorMissingPackages") + Environment.NewLine;
            else
                msg += Environment.NewLine;

            return msg + GetStringResource("ID_ErrorWebView2");
        }

       
        /// <summary>
        /// Get property value string for product code from registry
        /// </summary>
        private string GetPropertyForProductCode(string productcode, string propertyname)
        {
            // Stays empty when no product entry matches or when the search throws.
            string ret = String.Empty;
            try
            {
                // Walks m_RegQuadatoRoot\<product>\<version>\InstallInfo\Properties and reads
                // propertyname from the key whose ProductCode equals productcode.
                RegistryKey key = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                if (key != null)
                {
                    foreach (string m in key.GetSubKeyNames())
                    {
                        RegistryKey productKey = key.OpenSubKey(m);
                        if (productKey != null)
                        {
                            foreach (string v in productKey.GetSubKeyNames())
                            {
                                RegistryKey versionKey = productKey.OpenSubKey(v);
                                if (versionKey != null)
                                {
                                    RegistryKey propertiesKey = versionKey.OpenSubKey("InstallInfo\\Properties");
                                    if (propertiesKey != null)
                                    {
                                        string pc = propertiesKey.GetValue("ProductCode")?.ToString();
                                        if (pc != null)
                                        {
                                            // CompareTo compares case-sensitively, so a code
                                            // stored in different letter case does not match.
                                            if (productcode.CompareTo(pc) == 0)
                                            {
                                                // A matching key without propertyname gives null
                                                // here; ToString then throws, and the catch logs the
                                                // miss and leaves ret empty.
                                                ret = propertiesKey.GetValue(propertyname).ToString();
                                                // break ends only the version loop. The product loop
                                                // goes on, and a later match overwrites ret.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                m_LogSettings.LogFileWriteLine("[GetPropertyForProductCode] No registry entry (property = " + propertyname + ") found for productcode = " + productcode);
            }

            return ret;

        }

        /// <summary>
        /// Uses the same registry walk as GetPropertyForProductCode but reads the VersionInfo
        /// subkey of the matching version key. The result is "Major.Minor.Type.Build" or an empty
        /// string.
        /// </summary>
        private string GetVersionForProductCode(string productcode)
        {
            string ret = String.Empty;
            try
            {
                RegistryKey key = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                if (key != null)
                {
                    foreach (string m in key.GetSubKeyNames())
                    {
                        RegistryKey productKey = key.OpenSubKey(m);
                        if (productKey != null)
                        {
                            foreach (string v in productKey.GetSubKeyNames())
                            {
                                RegistryKey versionKey = productKey.OpenSubKey(v);
                                if (versionKey != null)
                                {
                                    RegistryKey propertiesKey = versionKey.OpenSubKey("InstallInfo\\Properties");
                                    if (propertiesKey != null)
                                    {
                                        string pc = propertiesKey.GetValue("ProductCode")?.ToString();
                                        if (pc != null)
                                        {
                                            if (productcode.CompareTo(pc) == 0)
                                            {
                                                RegistryKey versionInfoKey = versionKey.OpenSubKey("VersionInfo");
                                                // A missing VersionInfo subkey makes versionInfoKey null, and
                                                // the resulting exception is logged by the catch
                                                // with an empty result.
                                                object  major = versionInfoKey.GetValue("Major");
                                                object minor = versionInfoKey.GetValue("Minor");
                                                object type = versionInfoKey.GetValue("Type");
                                                object build = versionInfoKey.GetValue("Build");

                                                ret = major?.ToString() + "." + minor?.ToString() + "." + type?.ToString() + "." + build?.ToString();
                                                // As in GetPropertyForProductCode, the outer loop
                                                // keeps running after a match, so the last matching
                                                // product wins.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                m_LogSettings.LogFileWriteLine("[GetVersionForProductCode] No registry entry (version) found for productcode = " + productcode);
            }

            return ret;
        }

        /// <summary>
        /// Get property value for registry path
        /// </summary>
        private string GetPropertyForVersion(string valuename, string version, int apptyp)
        {
            // Stays null unless a product key with the requested application type holds valuename.
            string ret = null;
            string log = "Get" + valuename;

            try
            {
                // A version string Version cannot parse throws; the catch logs it and null is
                // returned.
                Version v = new Version(version);
                m_LogSettings.LogFileWriteLine("[" + log + "] ProductVersion: " + version);

                string p = v.Major.ToString() + "." + v.Minor.ToString() + "." + v.Build.ToString();
                RegistryKey key = GetRegistryBaseLM().OpenSubKey(m_RegQuadatoRoot);
                if (key != null)
                {

                    foreach (string m in key.GetSubKeyNames())
                    {
                        // The path is built from a fixed literal rather than m_RegQuadatoRoot, so
                        // both must name the same key for the lookup to match.
                        string path = @"Software\QUADATO\QUADATO W3\" + m + "\\" + p + @"\InstallInfo\Properties";
                        RegistryKey propertiesKey = GetRegistryBaseLM().OpenSubKey(path);
                        if (propertiesKey != null)
                        {
                            // Products whose Properties key lacks ApplicationType are logged and
                            // skipped. The first product with a matching type and a set value
                            // returns at once.
                            object oapptyp = propertiesKey.GetValue("ApplicationType");
                            if (oapptyp != null)
                            {
                                // Convert.ToInt32 accepts a numeric string as well as a DWORD, so
                                // either kind of stored value can match apptyp.
                                int inapptyp = Convert.ToInt32(oapptyp);
                                if (inapptyp == apptyp)
                                {

                                    ret = propertiesKey.GetValue(valuename)?.ToString();

                                    if (ret != null)
                                    {
                                        m_LogSettings.LogFileWriteLine("[" + log + "] Source: Regpath=" + path);
                                        m_LogSettings.LogFileWriteLine("[" + log + "] Value: Property=" + ret);
                                        return ret;
                                    }
                                    else
                                        m_LogSettings.LogFileWriteLine("[" + log + "] Property UILanguage not set: RegistryPath=" + path);
                                }
                            }
                            else
                            {
                                m_LogSettings.LogFileWriteLine("[" + log + "] Property ApplicationType not set: RegistryPath=" + path); ;
                            }
                        }
                    }
                }
                else
                {
                    m_LogSettings.LogFileWriteLine("[" + log + "] Registry key not found: Key=Software\\QUADATO\\QUADATO W3");
                }
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[" + log + "] Exception: " + e);
            }

            // Reached only when no value was returned above, so the success path skips this flush.
            m_LogSettings.LogFileFlush();

            return ret;
        }

        /// <summary>
        /// Get GUI language of ET client for version
        /// </summary>
        private string GetUILanguageForVersion(string version)
        {
            // Looks for UILanguage on the product registered with the Shared application type for
            // this version.
            return GetPropertyForVersion("UILanguage", version, (int)ProductType.Shared);
        }


        /// <summary>
        /// Reads DataTypes from the Shared product's properties, with the same version and registry
        /// rules as GetUILanguageForVersion.
        /// </summary>
        private string GetDataTypesForVersion(string version)
        {
            return GetPropertyForVersion("DataTypes", version, (int)ProductType.Shared);
        }

        /// <summary>
        /// Get installed language ids in LM
        /// </summary>
        private Dictionary<string, string> InstalledLanguageIds(ProductInfo pi, string subkey)
        {
            // Maps each value name under the product's Properties\<subkey> to its value as a
            // string. It is empty when the key is missing, and it is partial if an exception stops
            // the loop.
            Dictionary<string, string> languageIds = new Dictionary<string, string>();
            try
            {
                RegistryKey rk;
                // On a 64-bit OS, a product installed for Win32 is read from the 32-bit registry
                // view and anything else from the 64-bit view. A 32-bit OS uses the default view.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (pi.InstalledTargetSystem.CompareTo("Win32") == 0)
                        rk = m_RegistryLMKey32;
                    else
                        rk = m_RegistryLMKey64;
                }
                else
                {
                    rk = m_RegistryLMKeyDefault;
                }

                string sv = GetShortVersion(pi.InstalledProductVersion);
                RegistryKey key = rk.OpenSubKey(@"Software\QUADATO\QUADATO W3" + "\\" + pi.ExternalName + "\\" + sv + @"\InstallInfo\Properties\" + subkey);
                if (key != null)
                {
                    string[] valueNames = key.GetValueNames();
                    foreach (string m in valueNames)
                    {
                        // Value names within one key are unique, so Add never meets a duplicate
                        // key here.
                        languageIds.Add(m, key.GetValue(m).ToString());
                    }

                }
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[InstalledLanguageIds] Exception collecting data. Package: " + pi.ExternalName + ", Subkey: " + subkey + ", Exception: " + e);
            }


            return languageIds;
        }

        /// <summary>
        /// Get locale of resource string
        /// </summary>
        private string GetStringResource(string sid)
        {
            // Fallback text used when the lookup fails. Example: system language 1031 and sid
            // "ID_ErrorWebView2" give "(1031) ID_ErrorWebView2".
            string msg = "(" + m_SystemLanguageId + ") " + sid;
            // get string for language dependend resource definition
            try
            {
                // A missing resource key and a resource that is not a string both throw, and both
                // leave the fallback in msg.
                msg = (string)Application.Current.FindResource(sid);
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[getStringResource] Exception find ressource: " + e);
            }

            return msg;
        }


        /// <summary>
        /// Get feature command line components
        /// </summary>
        private string GetFeatureString(string cmdGuiLine, string cmdDataTypesLine, string cmdDataFormatsLine, string cmdLanguagesLine)
        {
            // feature string
            string cmdFeatures = "ESS_CMDUILANGUAGES=\"" + cmdGuiLine + "\" " +
                                                    "ESS_CMDDATATYPES=\"" + cmdDataTypesLine + "\" " +
                                                    "ESS_CMDDATAFORMATS=\"" + cmdDataFormatsLine + "\" " +
                                                    "ESS_CMDINSTALLLANGUAGES=\"" + cmdLanguagesLine + "\" ";

            // Example: GUI "1031;1033" with the other lists empty gives
            // ESS_CMDUILANGUAGES="1031;1033" ESS_CMDDATATYPES="" ESS_CMDDATAFORMATS=""
            // ESS_CMDINSTALLLANGUAGES="" followed by a trailing space.
            return cmdFeatures;
        }

        /// <summary>
        /// Get the product property values from windows registry
        /// </summary>
        private string GetPropertyStringFromRegistry(ProductInfo pi)
        {
            // property string
            string cmdProperties = "";

            // Each directory or property is looked up by product code, and a null result leaves
            // its entry out of the string.
            string path;

            path = GetDirectoryByUuid(pi.ProductCode, "SystemRoot");
            // SystemRoot, DataRoot and the three configuration roots get the product's
            // ExternalName appended as a last folder; DataRootWork is passed with true and gets no
            // suffix.
            if (path != null)
                cmdProperties = "ESS_CMDSYSTEMROOT=\"" + GetPathFromRegistryEntry(path, false) + "\\" + pi.ExternalName + "\"";

            path = GetDirectoryByUuid(pi.ProductCode, "DataRoot");
            if (path != null)
            {
                // A space goes in only when something precedes, so the result has no leading or
                // trailing blanks.
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDDATAROOT=\"" + GetPathFromRegistryEntry(path, false) + "\\" + pi.ExternalName + "\"";
            }

            path = GetDirectoryByUuid(pi.ProductCode, "DataRootWork");
            if (path != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDDATAROOTWRK=\"" + GetPathFromRegistryEntry(path, true) + "\"";
            }

            string cmdcode = GetPropertyByUuid(pi.ProductCode, "CompanyCode");
            if (cmdcode != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDCOMPANYCODE=\"" + cmdcode + "\"";
            }

            path = GetDirectoryByUuid(pi.ProductCode, "CompanyConfigurationsRoot");
            if (path != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDCOMPANYSETTINGS=\"" + GetPathFromRegistryEntry(path, false) + "\\" + pi.ExternalName + "\"";
            }

            path = GetDirectoryByUuid(pi.ProductCode, "StationConfigurationsRoot");
            if (path != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDSTATIONSETTINGS=\"" + GetPathFromRegistryEntry(path, false) + "\\" + pi.ExternalName + "\"";
            }

            path = GetDirectoryByUuid(pi.ProductCode, "UserConfigurationsRoot");
            if (path != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDUSERSETTINGS=\"" + GetPathFromRegistryEntry(path, false) + "\\" + pi.ExternalName + "\"";
            }

            string cmdMeasurement = GetPropertyByUuid(pi.ProductCode, "Measurement");
            if (cmdMeasurement != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDMEASUREMENT=\"" + cmdMeasurement + "\"";
            }

            string cmdOnlineHelp = GetPropertyByUuid(pi.ProductCode, "OnlineHelp");
            if (cmdOnlineHelp != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDONLINEHELP=\"" + cmdOnlineHelp + "\"";
            }

            string cmdGuiColorScheme = GetPropertyByUuid(pi.ProductCode, "GUIColorScheme");
            if (cmdGuiColorScheme != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                // Named ESS_GUICOLORSCHEME, without the CMD part the other names carry.
                cmdProperties += "ESS_GUICOLORSCHEME=\"" + cmdGuiColorScheme + "\"";
            }

            string dataFormats = GetPropertyByUuid(pi.ProductCode, "DataFormats");
            if (dataFormats != null)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += "ESS_CMDDATAFORMATS=\"" + dataFormats + "\"";
            }


            // Example: only SystemRoot "C:\Q" with ExternalName "App" found gives
            // ESS_CMDSYSTEMROOT="C:\Q\App".
            return cmdProperties;
        }

        /// <summary>
        /// Returns the product property values from properties set by user
        /// </summary>
        private string GetPropertyStringFromSelectedProductProperties(ProductInfo pi)
        {
            // property string
            string cmdProperties = "";

            // An entry with an empty PropertyName is left out. Example: "ESS_CMDSYSTEMROOT", value
            // "C:\Q" and ExternalName "App" give ESS_CMDSYSTEMROOT="C:\Q\App".
            if (m_SelectedProductProperties.SystemRoot.PropertyName.Length > 0)
            {
                cmdProperties += m_SelectedProductProperties.SystemRoot.PropertyName + 
                    "=\"" + m_SelectedProductProperties.SystemRoot.CurrentValue + "\\" + 
                    pi.ExternalName + "\"";
            }

            // The add-on root is passed only for the Shared and Application product types.
            if ((pi.Type == (int)ProductType.Shared) || (pi.Type == (int)ProductType.Application))
            {
                if (m_SelectedProductProperties.AddonRoot.PropertyName.Length > 0)
                {
                    if (cmdProperties.Length > 0) cmdProperties += " ";
                    cmdProperties += m_SelectedProductProperties.AddonRoot.PropertyName + "=\"" + 
                        m_SelectedProductProperties.AddonRoot.CurrentValue + "\"";
                }
            }

            if (m_SelectedProductProperties.DataRoot.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.DataRoot.PropertyName + "=\"" + 
                    m_SelectedProductProperties.DataRoot.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            // The work data root, customer code, measurement, colour scheme and data formats are
            // passed without the ExternalName suffix.
            if (m_SelectedProductProperties.DataRootWrk.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.DataRootWrk.PropertyName + "=\"" + 
                    m_SelectedProductProperties.DataRootWrk.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.CustomerCode.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.CustomerCode.PropertyName + "=\"" + 
                    m_SelectedProductProperties.CustomerCode.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.UserSettings.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.UserSettings.PropertyName + "=\"" + 
                    m_SelectedProductProperties.UserSettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.StationSettings.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.StationSettings.PropertyName + "=\"" + 
                    m_SelectedProductProperties.StationSettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.CompanySettings.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.CompanySettings.PropertyName + "=\"" + 
                    m_SelectedProductProperties.CompanySettings.CurrentValue + "\\" + pi.ExternalName + "\"";
            }

            if (m_SelectedProductProperties.Measurement.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.Measurement.PropertyName + "=\"" + 
                    m_SelectedProductProperties.Measurement.CurrentValue + "\"";
            }

            // OnlineHelp is the only entry that also needs a non-null, non-empty value; an empty
            // help value is left out altogether.
            if (m_SelectedProductProperties.OnlineHelp.CurrentValue != null)
            {

                if (m_SelectedProductProperties.OnlineHelp.CurrentValue.CompareTo("") != 0 && 
                    m_SelectedProductProperties.OnlineHelp.PropertyName.CompareTo("") != 0) 
                {
                    if (cmdProperties.Length > 0) cmdProperties += " ";
                    cmdProperties += m_SelectedProductProperties.OnlineHelp.PropertyName + "=\"" + 
                        m_SelectedProductProperties.OnlineHelp.CurrentValue + "\"";
                }

            }

            if (m_SelectedProductProperties.GUIColorScheme.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.GUIColorScheme.PropertyName + "=\"" + 
                    m_SelectedProductProperties.GUIColorScheme.CurrentValue + "\"";
            }

            if (m_SelectedProductProperties.DataFormats.PropertyName.Length > 0)
            {
                if (cmdProperties.Length > 0) cmdProperties += " ";
                cmdProperties += m_SelectedProductProperties.DataFormats.PropertyName + "=\"" + 
                    m_SelectedProductProperties.DataFormats.CurrentValue + "\"";
            }

            return cmdProperties;
        }

        /// <summary>
        /// Get a featurestring of feature names separated by ";"
        /// Only checked items will be included
        /// </summary>
        private string GetFeatureStringFromList(DataInfoList dil, string additionalElement = "")
        {
            // Only selected items are important !!!
            // The additional element goes last, into the string only: the list stays as it is.
            List<DataInfo> items = new List<DataInfo>(dil);
            // Example: checked features "A" and "B" with additionalElement "xml" give "A;B;XML".
            // The extra item is upper-cased and always counted as checked.
            if (additionalElement.Length > 0)
            {
                DataInfo di = new DataInfo();
                di.Name = additionalElement;
                di.Feature = additionalElement.ToUpper();
                di.Checked = true;
                di.Enabled = true;
                di.MaxPath = "";
                items.Add(di);
            }

            string lstd = "";
            foreach (DataInfo di in items)
            {
                if (di.Checked)
                {
                    // Separators go only between items, so the string has no leading or trailing
                    // ";".
                    if (lstd.Length != 0) lstd += ";";
                    lstd += di.Feature;
                }
            }
            return lstd;
        }



        /// <summary>
        /// Get a languagestring of language ids separated by ";"
        /// </summary>
        private string GetLanguageStringFromList(LanguageInfoList lil, bool ignoreFieldEnabled)
        {
            // Takes checked languages only. With ignoreFieldEnabled false it keeps just those not
            // Enabled. Example: 1031 checked and enabled and 1033 checked and disabled give
            // "1033", or "1031;1033" when ignoreFieldEnabled is true.
            string lst = string.Empty;
            foreach (LanguageInfo li in lil)
            {
                if (li.Checked)
                {
                    if (ignoreFieldEnabled || !li.Enabled)
                    {
                        if (lst.Length != 0)
                            lst += ";";
                        lst += System.Convert.ToString(li.Id);
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Find string in a list ";" format
        /// </summary>
        private bool FindInList(string lst, string val)
        {
            // Outer semicolons are trimmed first, so ";a;b;" is searched as "a" and "b". An empty
            // list splits into one empty item, so it matches an empty val.
            string l = lst.Trim(';');

            // split over ';'
            string[] sList = l.Split(';');

            for (int i = 0; i < sList.Length; i++)
            {
                // Each item must equal val as a whole and in the same letter case, so "1031" does
                // not match "103".
                if (sList[i].CompareTo(val) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if list contains item starting with ...
        /// </summary>
        private bool FindInListStarting(string lst, string val)
        {
            // Same splitting as FindInList, but an item only has to begin with val. "1031;1033"
            // with "103" is true, and an empty val matches any list.
            string l = lst.Trim(';');

            // split over ';'
            string[] sList = l.Split(';');

            for (int i = 0; i < sList.Length; i++)
            {
                if (sList[i].StartsWith(val))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Find a feature item in DataInfoList
        /// </summary>
        private bool FindInDataInfo(DataInfoList dil, string feature)
        {
            // True at the first DataInfo whose Feature equals feature exactly, including letter
            // case.
            foreach (DataInfo di in dil)
            {
                if (di.Feature.CompareTo(feature) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Return found DataInfo element
        /// </summary>
        private DataInfo GetDataInfo(DataInfoList dil, string feature)
        {
            // Returns the first exact Feature match, or null when none exists; callers must check
            // for null.
            foreach (DataInfo di in dil)
            {
                if (di.Feature.CompareTo(feature) == 0)
                    return di;
            }
            return null;
        }

        /// <summary>
        /// Return longest string
        /// </summary>
        private string GetLongestOf(string s1, string s2)
        {
            // On equal lengths s2 is returned. "abc" and "xyz" give "xyz".
            if (s1.Length > s2.Length)
                return s1;
            else
                return s2;
        }

        /// <summary>
        /// Find a language id in LanguageInfoList
        /// </summary>
        private bool FindInLanguageInfo(LanguageInfoList lil, int lid)
        {
            // Compares the numeric Id directly and is true at the first match. An empty list gives
            // false.
            foreach (LanguageInfo li in lil)
            {
                if (li.Id == lid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns each property of every Win32_OperatingSystem instance as "Name = Value"; a null
        /// value gives "Name = " with nothing after it.
        /// </summary>
        private string[] GetOsInfo()
        {
            List<string> ret = new List<string>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                ManagementObjectCollection information = searcher.Get();
                foreach (ManagementObject info in information)
                {
                    PropertyDataCollection properties = info.Properties;
                    foreach (PropertyData data in properties)
                    {
                        ret.Add(data.Name + " = " + (data.Value ?? "").ToString());
                    }
                }
            }
            return ret.ToArray();
        }

        #endregion

    }
}
