/*
 * Holds the helper types behind the setup wizard's pages, product list and logging.
 * PageButtonControl bundles one ControlAttr for the page and one for each wizard button.
 * ComboBoxData keeps a list of strings without duplicates, plus a selected index. ProductInfo and
 * ProductInfoList carry per-product data and raise change notifications for WPF binding.
 * LogSettings reads its flags from the registry, opens a setup log under the shared public folder,
 * and merges the separate MSI log into it after each install or removal. LogFileGetConfig needs
 * Initialize first, LogFileOpen depends on the flags it reads, and LogSetMsiLogging needs the MSI
 * log path that LogFileOpen sets.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Management;


namespace Quadato.SetupManager
{
    /////////////////////////////////////////////////////////////////////////////

    public class PageButtonControl
    {
        /// <summary>
        /// Creates a fresh ControlAttr for the page and for each of the ten buttons, so no two
        /// elements share an object. The page gets ControlAttr(false, true) and every button gets
        /// ControlAttr(true, true), so the page differs from the buttons only in the first
        /// argument. The type value is stored as given, with no range check.
        /// </summary>
        public PageButtonControl(int type, bool dlgVisible = false)
        {
            m_PageType = type;

            // setup
            m_Page = new ControlAttr(false, true);

            // All buttons start with the same attributes; a caller changes them afterwards through
            // the properties below, or replaces them through their setters.
            m_ButtonNext = new ControlAttr(true, true);
            m_ButtonBack = new ControlAttr(true, true);
            m_ButtonCancel = new ControlAttr(true, true);
            m_ButtonRemove = new ControlAttr(true, true);
            m_ButtonFinish = new ControlAttr(true, true);

            m_ButtonLastVersion = new ControlAttr(true, true);
            m_ButtonStandard = new ControlAttr(true, true);
            m_ButtonCommand = new ControlAttr(true, true);
            m_ButtonInstall = new ControlAttr(true, true);
            m_ButtonModify = new ControlAttr(true, true);
        }

        /////////////////////////////////////////////////////////////////////////////
        // {get;set;} methods

        private ControlAttr m_Page = null;
        /// <summary>
        /// These fields are null only until the constructor runs, because it assigns every one of
        /// them. A getter returns null only if a caller has assigned null through a setter.
        /// </summary>
        private ControlAttr m_ButtonNext = null;
        private ControlAttr m_ButtonBack = null;
        private ControlAttr m_ButtonCancel = null;
        private ControlAttr m_ButtonRemove = null;
        private ControlAttr m_ButtonFinish = null;

        private ControlAttr m_ButtonLastVersion = null;
        private ControlAttr m_ButtonStandard = null;
        private ControlAttr m_ButtonCommand = null;
        private ControlAttr m_ButtonInstall = null;
        private ControlAttr m_ButtonModify = null;
        /// <summary>
        /// Set only by the constructor or by the PageType setter; any int is accepted.
        /// </summary>
        private int m_PageType;

        /// <summary>
        /// Each setter replaces the whole ControlAttr reference rather than changing it. Code that
        /// kept the old object keeps seeing the old one, and no setter here raises a notification.
        /// </summary>
        public ControlAttr Page
        {
            get { return m_Page; }
            set { m_Page = value; }
        }
        public ControlAttr ButtonNext
        {
            get { return m_ButtonNext; }
            set { m_ButtonNext = value; }
        }
        public ControlAttr ButtonBack
        {

            get { return m_ButtonBack; }
            set { m_ButtonBack = value; }
        }
        public ControlAttr ButtonCancel
        {

            get { return m_ButtonCancel; }
            set { m_ButtonCancel = value; }
        }
        public ControlAttr ButtonRemove
        {

            get { return m_ButtonRemove; }
            set { m_ButtonRemove = value; }
        }
        public ControlAttr ButtonFinish
        {
            get { return m_ButtonFinish; }
            set { m_ButtonFinish = value; }
        }
        public ControlAttr ButtonLastVersion
        {
            get { return m_ButtonLastVersion; }
            set { m_ButtonLastVersion = value; }
        }
        public ControlAttr ButtonStandard
        {
            get { return m_ButtonStandard; }
            set { m_ButtonStandard = value; }
        }
        public ControlAttr ButtonCommand
        {
            get { return m_ButtonCommand; }
            set { m_ButtonCommand = value; }
        }
        public ControlAttr ButtonInstall
        {
            get { return m_ButtonInstall; }
            set { m_ButtonInstall = value; }
        }
        public ControlAttr ButtonModify
        {
            get { return m_ButtonModify; }
            set { m_ButtonModify = value; }
        }
        public int PageType
        {
            get { return m_PageType; }
            set { m_PageType = value; }
        }

    }   // class

    /////////////////////////////////////////////////////////////////////////////

    public class ComboBoxData : INotifyPropertyChanged
    {
        /// <summary>
        /// ObservableCollection reports Add, Remove and Clear to bound controls by itself. This
        /// setter swaps the whole collection and raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<string> ValueList
        {
            get { return m_ValueList; }
            set { m_ValueList = value; }
        }

        /// <summary>
        /// Meant as an index into ValueList. Nothing keeps it in range when items are removed; only
        /// Clear resets it, to 0.
        /// </summary>
        public int Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        /////////////////////////////////////////////////////////////////////////////

        public bool IsEmpty
        {
            get
            {
                // A new instance starts with an empty collection, so IsEmpty is true until the
                // first Add.
                if (m_ValueList.Count == 0)
                    return true;

                return false;
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        public void Add(string e)
        {
            // Contains uses default string equality, which is ordinal and case-sensitive. Adding
            // "A" twice leaves one entry, but "A" and "a" are both kept.
            if (!m_ValueList.Contains(e))
                m_ValueList.Add(e);
        }

        public void Remove(string e)
        {
            // Removing a value that is not in the list does nothing. Because Add never stores a
            // duplicate, one Remove takes a value out completely.
            if (m_ValueList.Contains(e))
                m_ValueList.Remove(e);
        }

        public void Clear()
        {
            m_ValueList.Clear();
            // After Clear, Selected is 0 although the list is empty, so index 0 points at nothing
            // until an item is added.
            m_Selected = 0;
        }

        /////////////////////////////////////////////////////////////////////////////

        private ObservableCollection<string> m_ValueList = new ObservableCollection<string>();
        private int m_Selected = 0;

        /////////////////////////////////////////////////////////////////////////////

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; the name passed must
        /// match a property name for a binding to react.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }   // class


    /////////////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////////////

    // Settings for LogSettings verbose and user colour scheme

    public class LogSettings : INotifyPropertyChanged
    {
        /////////////////////////////////////////////////////////////////////////////

        // general settings

        private string m_LogPath = "";
        /// <summary>
        /// Set by LogFileOpen to "&lt;folder&gt;\Setup.log", or to
        /// "&lt;folder&gt;\Setup_&lt;yyyy-MM-dd&gt;.log" when LogAppend is true.
        /// </summary>
        private string m_LogFilePath = "";
        /// <summary>
        /// Always "&lt;folder&gt;\msi.log". LogSetMsiLogging points MSI logging here, and
        /// LogAppendMsiLogFile copies this file into the setup log and then deletes it.
        /// </summary>
        private string m_LogMsiFilePath = "";
        /// <summary>
        /// Every write method below checks this for null. Logging calls are therefore harmless
        /// before LogFileOpen, when no flag is set, or after opening failed.
        /// </summary>
        private System.IO.StreamWriter m_LogFile = null;  // null if no logging is enabled

        /////////////////////////////////////////////////////////////////////////////

        // logging flags

        private string m_RegQuadatoRoot = "";       // App RegPath
        /// <summary>
        /// Stored by Initialize and passed unchanged to MsiEnableLog together with m_LogAttr.
        /// </summary>
        private int m_LogMode = 0;                // MSI LogMode
        private int m_LogAttr = 0;                // MSI LogAttributes
        /// <summary>
        /// Its ToString names the per-user registry subkey. LogFileGetConfig and
        /// LogFileSetConfig4CurrentUser call ToString on it, so Initialize must set it first.
        /// </summary>
        private Version m_Version;                // App Version

        /////////////////////////////////////////////////////////////////////////////

        // ui flags

        private bool m_IsVisible;
        /// <summary>
        /// Holds a UI flag that LogFileGetConfig sets; it raises no notification.
        /// </summary>
        public bool IsVisible
        {
            get { return m_IsVisible; }
            set { m_IsVisible = value; }
        }

        private bool m_AddonPath;

        /// <summary>
        /// AddonPath is the only setter in LogSettings that raises PropertyChanged, so it is the
        /// only one that updates a bound control when changed in code.
        /// </summary>
        public bool AddonPath
        {
            get { return m_AddonPath; }
            set
            {
                m_AddonPath = value;
                OnPropertyChanged("AddonPath");
            }
        }

        // config flags
        private bool m_LogAppend;               // Create single logfile or add time postfix
        /// <summary>
        /// When true, LogFileOpen names the log by date, so all runs on the same day write to one
        /// file. When false, Setup.log is deleted and recreated on each LogFileOpen.
        /// </summary>
        public bool LogAppend
        {
            get { return m_LogAppend; }
            set { m_LogAppend = value; }
        }

        private bool m_LogMsi;
        /// <summary>
        /// Turns on MSI logging in LogSetMsiLogging and the merge in LogAppendMsiLogFile. This flag
        /// alone is also enough for LogFileOpen to open the setup log.
        /// </summary>
        public bool LogMsi
        {
            get { return m_LogMsi; }
            set { m_LogMsi = value; }
        }

        private bool m_LogSetup;
        /// <summary>
        /// Gates LogFileWriteLine, LogFileWriteList and LogFileFlush; it defaults to true in
        /// LogFileGetConfig.
        /// </summary>
        public bool LogSetup
        {
            get { return m_LogSetup; }
            set { m_LogSetup = value; }
        }

        private bool m_LogMsiMsg;
        /// <summary>
        /// Gates only LogFileWriteLineMsiMsg and defaults to false. It becomes true only when the
        /// machine registry value is exactly "true".
        /// </summary>
        public bool LogMsiMsg
        {
            get { return m_LogMsiMsg; }
            set { m_LogMsiMsg = value; }
        }

        // config flags
        private bool m_DeactivatePathCheck;
        /// <summary>
        /// Only read and written to the registry here. It defaults to false and becomes true only
        /// when the machine registry value is exactly "true".
        /// </summary>
        public bool DeactivatePathCheck
        {
            get { return m_DeactivatePathCheck; }
            set { m_DeactivatePathCheck = value; }
        }

        /////////////////////////////////////////////////////////////////////////////

        // user config

        private string m_GuiColorScheme;
        /// <summary>
        /// Kept as text. LogFileGetConfig first sets it to the default number written as text
        /// ("1"), then replaces it with the per-user registry value when that value exists.
        /// </summary>
        public string GuiColorScheme
        {
            get { return m_GuiColorScheme; }
            set { m_GuiColorScheme = value; }
        }

        /// <summary>
        /// Read-only, so the default scheme number cannot be changed at run time; it is both the
        /// fallback for loading and for saving.
        /// </summary>
        private readonly int m_GuiColorDefaultScheme = 1;        // default colour scheme
        public int GuiColorDefaultScheme
        {
            get { return m_GuiColorDefaultScheme; }
        }

        /////////////////////////////////////////////////////////////////////////////

        // inotifypropertychanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /////////////////////////////////////////////////////////////////////////////

        public void Initialize(string regroot, int mode, int attr, Version version)
        {
            // Only stores the values. The registry methods build their paths from regroot and
            // version: with root R and version 1.2, machine flags live under HKLM "R\Setup" and
            // the colour scheme under HKCU "R\1.2".
            m_RegQuadatoRoot = regroot;
            m_LogMode = mode;
            m_LogAttr = attr;
            m_Version = version;
        }

        /////////////////////////////////////////////////////////////////////////////

        public void LogFileOpen()
        {
            // PUBLIC names the folder shared by all users; when it is unset, the common
            // application data folder is used. Logs go to "<base>\QUADATO\Setup".
            var envPublic = System.Environment.GetEnvironmentVariable("PUBLIC");   // shared directory
            if (envPublic == null) { envPublic = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }

            // Creates the QUADATO folder and then its Setup subfolder when missing, so the folder
            // exists before any file is opened. These calls run outside the try block below, so an
            // error here reaches the caller instead of the message box.
            string logPath = envPublic + @"\QUADATO";
            if (!System.IO.Directory.Exists(logPath)) {System.IO.Directory.CreateDirectory(logPath);}
            logPath += @"\Setup";
            if (!System.IO.Directory.Exists(logPath)) {System.IO.Directory.CreateDirectory(logPath);}
            m_LogPath = logPath;

            // The yyyy-MM-dd format gives one file per calendar day; the time of day is not part
            // of the name.
            string timePostfix = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
            m_LogFilePath = m_LogPath + @"\Setup" + @".log";
            if (LogAppend) {m_LogFilePath = m_LogPath + @"\Setup_" + timePostfix + @".log";}
            // The MSI log name is fixed, so each MSI run overwrites or extends the same msi.log
            // until LogAppendMsiLogFile deletes it.
            m_LogMsiFilePath = m_LogPath + @"\msi.log";

            // This delete runs before the flags are checked. Even with all logging off, a run
            // without LogAppend still removes the previous Setup.log.
            if (!LogAppend)
            {
                if (System.IO.File.Exists(m_LogFilePath)) { System.IO.File.Delete(m_LogFilePath);}
            }

            try
            {
                // The writer is created only when at least one of the three flags is set;
                // otherwise m_LogFile stays null.
                if (LogSetup || LogMsi || LogMsiMsg)
                {
                    System.IO.FileStream file;
                    // Append keeps the earlier content of an existing file, such as an earlier
                    // same-day log; Create starts a new file.
                    if (System.IO.File.Exists(m_LogFilePath)){
                        file = System.IO.File.Open(m_LogFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                    }else{
                        file = System.IO.File.Open(m_LogFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    }
                    m_LogFile = new System.IO.StreamWriter(file);
                }
            }
            catch(Exception e)
            {
                // An open failure is shown to the user and not rethrown. m_LogFile then stays
                // null, and setup goes on without a log.
                System.Windows.MessageBox.Show(e.ToString(), "Error open file " + m_LogFilePath);
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        public void WriteCommandFile(List<string> cmds, string product, string version)
        {
            // Does nothing until LogFileOpen has set m_LogPath to an existing folder, so commands
            // are never written to a file outside the log folder.
            if((m_LogPath.Length > 0) && (System.IO.Directory.Exists(m_LogPath)))
            {
                // The name is built as "<version>-<product>.cmd": version "17.0" and product "P"
                // give "17.0-P.cmd". An existing file of that name is deleted and fully replaced.
                string cmdFile = m_LogPath + @"\" + version + "-" + product + ".cmd";
                if (System.IO.File.Exists(cmdFile)) { System.IO.File.Delete(cmdFile); }

                string txt;
                // This block has no try, so an I/O error while opening or writing reaches the
                // caller.
                System.IO.FileStream file = System.IO.File.Open(cmdFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                if (file != null)
                {
                    System.IO.StreamWriter wdata = new System.IO.StreamWriter(file);
                    if (wdata != null)
                    {
                        // Each header line starts with ":", which cmd reads as a label, so the
                        // header is not run when the file is executed. A blank line follows, then
                        // one line per command in list order; an empty list gives only the header.
                        txt = ": Date/Time: " + DateTime.Now.ToString();
                        wdata.WriteLine(txt);
                        txt = ": File name: " + version + "-" + product + ".cmd";
                        wdata.WriteLine(txt);
                        txt = ": Location:  " + m_LogPath;
                        wdata.WriteLine(txt);
                        wdata.WriteLine("");
                        foreach (string itm in cmds)
                        {
                            wdata.WriteLine(itm);
                        }

                        wdata.Flush();
                        wdata.Close();

                    }
                    file.Close();
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Writes the message to the log file
        /// </summary>
        public void LogFileWriteLine(string ms)
        {
            // Each line gets the "QUADATO (c) " prefix, which sets setup lines apart from the MSI
            // log text merged into the same file.
            if (m_LogFile != null)
            {
                // Needs both an open writer and LogSetup. Lines stay buffered until LogFileFlush
                // or another flush writes them out.
                if (LogSetup)
                    m_LogFile.WriteLine("QUADATO (c) " + ms);
            }
        }

        /// <summary>
        /// Same gating as LogFileWriteLine: one prefixed line per element in list order. An empty
        /// list writes nothing.
        /// </summary>
        public void LogFileWriteList(List<string> l)
        {
            if (m_LogFile != null)
            {
                if (LogSetup)
                    foreach (string itm in l)
                    {
                        m_LogFile.WriteLine("QUADATO (c) " + itm);
                    }
            }
        }

        /// <summary>
        /// Gated by LogMsiMsg instead of LogSetup, so MSI messages can be logged while ordinary
        /// setup lines are off, and the other way round.
        /// </summary>
        public void LogFileWriteLineMsiMsg(string ms)
        {
            if (m_LogFile != null)
            {
                if (LogMsiMsg)
                    m_LogFile.WriteLine("QUADATO (c) " + ms);
            }
        }

        /// <summary>
        /// Flushes only when LogSetup is set. With LogSetup off, lines from LogFileWriteLineMsiMsg
        /// wait for the flushes inside LogAppendMsiLogFile.
        /// </summary>
        public void LogFileFlush()
        {
            if (m_LogFile != null)
            {
                if (LogSetup)
                    m_LogFile.Flush();
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Reads configuration from the registry into class variables
        /// </summary>

        public void LogFileGetConfig()
        {
            IsVisible = false;
            string environment = System.Environment.GetEnvironmentVariable("EssConfigLog");
            if(environment != null)
            {
                if (environment.CompareTo("true") == 0)
                    IsVisible = true;
            }
            IsVisible = true;   // UI Flag

            // These defaults apply first, and a missing key or value keeps them. The machine
            // values can only move a flag away from its default. LogAppend, LogMsi and LogSetup
            // turn off only on the exact string "false", and the two other flags turn on only on
            // the exact string "true". Any other text, such as "False" or "0", leaves the default,
            // because CompareTo compares case.
            LogAppend = true;
            LogMsi = true;
            LogSetup = true;
            LogMsiMsg = false;
            DeactivatePathCheck = false;
            // Gives "1", the default scheme as text, which stays in place when the per-user value
            // is absent.
            GuiColorScheme = GuiColorDefaultScheme.ToString();

            // maschine - flags

            RegistryKey regLM = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(m_RegQuadatoRoot + @"\Setup");
            // The per-user subkey is named by the app version, so each version keeps its own
            // colour scheme. Both keys open read-only, and OpenSubKey returns null when a key is
            // missing.
            RegistryKey regCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_RegQuadatoRoot + @"\" + m_Version.ToString());

            if (regLM != null)
            {
                if (regLM.GetValue("LogAppend") != null)
                {
                    if (regLM.GetValue("LogAppend").ToString().CompareTo("false") == 0)
                        LogAppend = false;
                }

                if (regLM.GetValue("LogMsi") != null)
                {
                    if (regLM.GetValue("LogMsi").ToString().CompareTo("false") == 0)
                        LogMsi = false;
                }

                if (regLM.GetValue("LogSetup") != null)
                {
                    if (regLM.GetValue("LogSetup").ToString().CompareTo("false") == 0)
                        LogSetup = false;
                }

                if (regLM.GetValue("LogMsiMsg") != null)
                {
                    if (regLM.GetValue("LogMsiMsg").ToString().CompareTo("true") == 0)
                        LogMsiMsg = true;
                }

                if (regLM.GetValue("DeactivatePathCheck") != null)
                {
                    if (regLM.GetValue("DeactivatePathCheck").ToString().CompareTo("true") == 0)
                    {
                        DeactivatePathCheck = true;
                    }
                }
            }

            // user - flags

            if (regCU != null)
            {
                if (regCU.GetValue("GuiColorScheme") != null)
                {
                    // The stored value is taken in its string form: a DWORD 2 becomes "2", and no
                    // range check is made.
                    GuiColorScheme = regCU.GetValue("GuiColorScheme").ToString();
                }
            }

            // Either key may be null when its subkey did not exist, hence the null-conditional
            // close.
            regLM?.Close();
            regCU?.Close();
        }

        /////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Writes configuration to the registry
        /// </summary>
        public void LogFileSetConfig()
        {
            // Writes the machine flags first. Writing under HKLM usually needs administrator
            // rights; if it throws, the per-user settings are not written.
            LogFileSetConfig4LocalMachine();
            LogFileSetConfig4CurrentUser();
        }

        public void LogFileSetConfig4LocalMachine()
        {
            // CreateSubKey opens the key for writing and creates it when missing. Each flag is
            // stored as the string "true" or "false", the exact forms LogFileGetConfig compares
            // against.
            RegistryKey regLM = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(m_RegQuadatoRoot + @"\Setup");
            if(regLM != null)
            {
                if(LogAppend)
                    regLM.SetValue("LogAppend", "true");
                else
                    regLM.SetValue("LogAppend", "false");

                if (LogMsi)
                    regLM.SetValue("LogMsi", "true");
                else
                    regLM.SetValue("LogMsi", "false");

                if(LogSetup)
                    regLM.SetValue("LogSetup", "true");
                else
                    regLM.SetValue("LogSetup", "false");

                if (LogMsiMsg)
                    regLM.SetValue("LogMsiMsg", "true");
                else
                    regLM.SetValue("LogMsiMsg", "false");

                if (DeactivatePathCheck)
                    regLM.SetValue("DeactivatePathCheck", "true");
                else
                    regLM.SetValue("DeactivatePathCheck", "false");

                regLM.Close();
            }
        }

        public void LogFileSetConfig4CurrentUser()
        {
            // The per-user subkey uses the same version-based name that LogFileGetConfig reads.
            RegistryKey regCU = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(m_RegQuadatoRoot + @"\" + m_Version.ToString());
            if(regCU != null)
            {
                // An empty scheme string falls back to the default number 1.
                if (GuiColorScheme == string.Empty)
                    regCU.SetValue("GuiColorScheme", GuiColorDefaultScheme, RegistryValueKind.DWord);
                else
                    regCU.SetValue("GuiColorScheme", GuiColorScheme, RegistryValueKind.DWord);

                regCU.Close();
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        public void LogAppendMsiLogFile()
        {
            // Needs an open writer, LogMsi, and an existing msi.log; otherwise nothing is written.
            // The whole MSI log is placed between a start marker line and an end marker line. The
            // file is then deleted, so the next install or removal does not merge the same text
            // twice.
            if (m_LogFile != null)
            {
                if (LogMsi)
                {
                    if (System.IO.File.Exists(m_LogMsiFilePath))
                    {
                        m_LogFile.WriteLine("QUADATO (c) [Start copy MSI logfile] Filename: " + m_LogMsiFilePath);
                        try
                        {
                            // A read failure, for example while msi.log is still locked, is
                            // written into the log as an exception line instead of being thrown.
                            // The end marker is still written, and msi.log stays in place when the
                            // failure comes before the delete.
                            System.IO.FileStream fileread = System.IO.File.Open(m_LogMsiFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                            System.IO.StreamReader fileread1 = new System.IO.StreamReader(fileread);
                            // ReadToEnd loads the whole MSI log into memory before it is written
                            // out.
                            m_LogFile.Write(fileread1.ReadToEnd());
                            m_LogFile.Flush();
                            fileread1.Close();
                            fileread.Close();
                            System.IO.File.Delete(m_LogMsiFilePath);
                        }
                        catch (Exception e)
                        {
                            m_LogFile.WriteLine("QUADATO (c) " + "Exception: " + e.Message);
                        }
                        m_LogFile.WriteLine("QUADATO (c) [End copy MSI logfile] Filename: " + m_LogMsiFilePath);
                        m_LogFile.Flush();
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        public void LogSetMsiLogging()
        {
            // Passes the mode, the msi.log path and the attributes to MsiEnableLog. It must run
            // after LogFileOpen, which sets the path, and before the installer calls whose output
            // should be logged.
            if (LogMsi)
                MSIInterop.MSIdll.MsiEnableLog(m_LogMode, m_LogMsiFilePath, m_LogAttr);
        }

        /// <summary>
        /// Flushes right away so that the start line is on disk before the removal runs.
        /// </summary>
        public void RemoveBegin(string pcode)
        {
            LogFileWriteLine("[Install] Removing ProductCode: " + pcode);
            LogFileFlush();
        }

        /// <summary>
        /// Flushes pending setup lines first, so they stay ahead of the copied MSI text. It then
        /// merges msi.log and writes the completion line.
        /// </summary>
        public void RemoveEnd(string pcode)
        {
            LogFileFlush();
            LogAppendMsiLogFile();
            LogFileWriteLine("[Install] Removing ProductCode: " + pcode + " completed");
            LogFileFlush();
        }

        /// <summary>
        /// Writes two lines, the package and then the full command line (the package path, a space,
        /// and the parameters), then flushes before the install starts.
        /// </summary>
        public void InstallBegin(string file, string p)
        {
            LogFileWriteLine("[Install] Installing MsiPackage: " + file);
            LogFileWriteLine("[Install] CmdLine: " + file + " " + p);
            LogFileFlush();
        }

        /// <summary>
        /// Works in the same order as RemoveEnd: flush, merge msi.log, then the completion line
        /// with a final flush.
        /// </summary>
        public void InstallEnd(string file)
        {
            LogFileFlush();
            LogAppendMsiLogFile();
            LogFileWriteLine("[Install] Installing MsiPackage: " + file + " completed");
            LogFileFlush();
        }

    }   // class

    /// <summary>
    /// Holds the data of one product in the setup list. Only Checked, Enabled, StatusInt, Status,
    /// InstalledProductVersion, InstalledTargetSystem and IsTrial raise PropertyChanged, so only
    /// these update bound controls when changed in code.
    /// </summary>
    public class ProductInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProductInfo()
        {
            // localized status texts
            Status_1 = (string)Application.Current.FindResource("ID_InstallStatus_1");
            // Each text is looked up with FindResource, which needs a running Application.Current
            // and throws when a key is missing. The cast assumes every resource is a string. These
            // texts are what the Status getter returns and what its setter matches against.
            Status_2 = (string)Application.Current.FindResource("ID_InstallStatus_2");
            Status_4 = (string)Application.Current.FindResource("ID_InstallStatus_4");
            Status_10 = (string)Application.Current.FindResource("ID_InstallStatus_10");
            Status_11 = (string)Application.Current.FindResource("ID_InstallStatus_11");
            Status_12 = (string)Application.Current.FindResource("ID_InstallStatus_12");
            Status_20 = (string)Application.Current.FindResource("ID_InstallStatus_20");
            Status_30 = (string)Application.Current.FindResource("ID_InstallStatus_30");
        }

        /// <summary>
        /// Copies all values from another instance
        /// </summary>
        public void Copy(ProductInfo p)
        {
            // A null argument leaves this instance unchanged. Fields are assigned directly and
            // bypass the setters, so only IsTrial raises PropertyChanged here; bound controls do
            // not hear about other copied values such as Checked or Status.
            if (p != null)
            {
                // status
                this.m_Checked = p.Checked;
                this.m_Enabled = p.Enabled;
                this.m_Status = p.StatusInt;
                this.m_Type = p.Type;
                this.m_InstalledProductVersion = p.InstalledProductVersion;
                this.m_InstalledTargetSystem = p.m_InstalledTargetSystem;
                // instance
                this.m_IName = p.InternalName;
                this.m_Description = p.Description;
                this.m_Id = p.InternalId;
                this.m_EName = p.ExternalName;
                this.m_RegPath = p.RegistryPath;
                this.m_Company = p.Company;
                this.m_CompanyLogo = p.m_CompanyLogo;
                this.m_CompanyLogoBack = p.m_CompanyLogoBack;
                this.m_Subdir = p.Subdir;
                // product
                this.m_PName = p.ProductName;
                this.m_MsiName = p.PackageName;
                this.m_PCode = p.ProductCode;
                this.m_PCodeBase = p.ProductCodeBase;
                this.m_PVer = p.ProductVersion;
                this.m_BaseVer = p.BaseVersion;
                this.m_PLogo = p.ProductLogo;
                this.m_MsiFilePath = p.MsiFilePath;
                this.m_MsiParams = p.MsiParams;
                // trial
                this.m_IsTrial = p.IsTrial;
                OnPropertyChanged("IsTrial");
                this.m_RegisterUrl = p.RegisterUrl;
                this.m_RegisterKey = p.RegisterKey;
                // misc
                this.m_PackageSize = p.m_PackageSize;
                this.m_PackageProgSize = p.PackageProgSize;
                this.m_PackageDataSize = p.PackageDataSize;
                // status
                this.m_Status_1 = p.Status_1;
                this.m_Status_2 = p.Status_2;
                this.m_Status_4 = p.Status_4;
                this.m_Status_10 = p.Status_10;
                this.m_Status_11 = p.Status_11;
                this.m_Status_12 = p.Status_12;
                this.m_Status_20 = p.Status_20;
                this.m_Status_30 = p.Status_30;
                this.m_TargetSystem = p.TargetSystem;
                // patch
                this.m_IsPatch = p.IsPatch;
                this.m_PatchCode = p.m_PatchCode;
                this.m_UninstallString = p.UninstallString;
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        private bool m_Checked;
        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                m_Checked = value;
                OnPropertyChanged("Checked");
            }
        }

        private bool m_Enabled;
        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Raises both names because Status is derived from m_Status, so a binding on either one
        /// sees the change.
        /// </summary>
        public int StatusInt
        {
            get { return m_Status; }
            set
            {
                m_Status = value;
                OnPropertyChanged("StatusInt");
                OnPropertyChanged("Status");
            }
        }

        private int m_Status;
        private int m_Type; // product type/msi package attribute
        private string m_InstalledProductVersion;
        private string m_InstalledTargetSystem;

        public int Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>
        /// Maps the numeric code to its localized text. Codes 1, 2, 4, 10, 11, 12, 20 and 30 give
        /// the matching resource text; 0 and any code without a case, such as 3 or 5, give an empty
        /// string.
        /// </summary>
        public string Status
        {
            get
            {
                switch (m_Status)
                {
                    case 0:
                        return "";

                    case 1:
                        return m_Status_1;

                    case 2:
                        return m_Status_2;

                    case 4:
                        return m_Status_4;

                    // actions
                    case 10:
                        return m_Status_10;

                    case 11:
                        return m_Status_11;

                    case 12:
                        return m_Status_12;

                    case 20:
                        return m_Status_20;

                    case 30:
                        return m_Status_30;
                }

                return "";
            }

            set
            {
                // reverse mapping action + status
                string txt = value;

                // Each text is checked in turn with no else, so when two resource texts are equal
                // the later code wins: matching both Status_1 and Status_10 gives 10. Text that
                // matches none leaves m_Status unchanged but still raises both notifications.
                if (txt.CompareTo("") == 0)
                {
                    m_Status = 0;
                }
                if (txt.CompareTo(m_Status_1) == 0)
                {
                    m_Status = 1;
                }
                if (txt.CompareTo(m_Status_2) == 0)
                {
                    m_Status = 2;
                }
                if (txt.CompareTo(m_Status_4) == 0)
                {
                    m_Status = 4;
                }

                // actions
                if (txt.CompareTo(m_Status_10) == 0)
                {
                    m_Status = 10;
                }
                if (txt.CompareTo(m_Status_11) == 0)
                {
                    m_Status = 11;
                }
                if (txt.CompareTo(m_Status_12) == 0)
                {
                    m_Status = 12;
                }
                if (txt.CompareTo(m_Status_20) == 0)
                {
                    m_Status = 20;
                }
                if (txt.CompareTo(m_Status_30) == 0)
                {
                    m_Status = 30;
                }

                OnPropertyChanged("StatusInt");
                OnPropertyChanged("Status");
            }
        }

        public string InstalledProductVersion
        {
            get { return m_InstalledProductVersion; }
            set
            {
                m_InstalledProductVersion = value;
                OnPropertyChanged("InstalledProductVersion");
            }
        }

        public string InstalledTargetSystem
        {
            get { return m_InstalledTargetSystem; }
            set
            {
                m_InstalledTargetSystem = value;
                OnPropertyChanged("InstalledTargetSystem");
            }
        }

        /////////////////////////////////////////////////////////////////////////////

        // instance settings

        private string m_IName;
        private string m_Description;
        private string m_Id;                // internal product-id

        private string m_EName;             // external name, source if list visible to customer
        private string m_RegPath;           // may be String.Empty

        private string m_Company;           // company name/deploy
        private string m_CompanyLogo;
        private string m_CompanyLogoBack;
        private string m_Subdir;            // install directory containing bin, runtime... optional

        /// <summary>
        /// The property names differ from their fields: InternalId reads m_Id, InternalName reads
        /// m_IName, and ExternalName reads m_EName.
        /// </summary>
        public string InternalId
        {
            get { return m_Id; }
            set { m_Id = value; }
        }
        public string InternalName
        {
            get { return m_IName; }
            set { m_IName = value; }
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public string ExternalName
        {
            get { return m_EName; }
            set { m_EName = value; }
        }
        public string RegistryPath
        {
            get { return m_RegPath; }
            set { m_RegPath = value; }
        }
        public string Company
        {
            get { return m_Company; }
            set { m_Company = value; }
        }
        public string CompanyLogo
        {
            get { return m_CompanyLogo; }
            set { m_CompanyLogo = value; }
        }
        public string CompanyLogoBack
        {
            get { return m_CompanyLogoBack; }
            set { m_CompanyLogoBack = value; }
        }
        public string Subdir
        {
            get { return m_Subdir; }
            set { m_Subdir = value; }
        }
        /////////////////////////////////////////////////////////////////////////////

        // product settings

        private string m_PName;             // product name
        private string m_MsiName;           // *.msi file
        private string m_PCode;             // product code
        private string m_PCodeBase;         // product code base
        private string m_PVer;              // product version
        private string m_BaseVer;           // base version is "17.0" for version "17.0.x.x"
        private string m_PLogo;
        private string m_MsiFilePath;       // file path to msi package
        private string m_MsiParams;         // transform

        public string ProductName
        {
            get { return m_PName; }
            set { m_PName = value; }
        }
        public string PackageName
        {
            get { return m_MsiName; }
            set { m_MsiName = value; }
        }
        public string ProductCode
        {
            get { return m_PCode; }
            set { m_PCode = value; }
        }
        public string ProductCodeBase
        {
            get { return m_PCodeBase; }
            set { m_PCodeBase = value; }
        }
        public string ProductVersion
        {
            get { return m_PVer; }
            set { m_PVer = value; }
        }
        public string BaseVersion
        {
            get { return m_BaseVer; }
            set { m_BaseVer = value; }
        }
        public string ProductLogo
        {
            get { return m_PLogo; }
            set { m_PLogo = value; }
        }
        public string MsiFilePath
        {
            get { return m_MsiFilePath; }
            set { m_MsiFilePath = value; }
        }
        public string MsiParams
        {
            get { return m_MsiParams; }
            set { m_MsiParams = value; }
        }

        /////////////////////////////////////////////////////////////////////////////

        // special

        private bool m_IsTrial;
        private string m_PackageSize;           // human-readable string
        private long m_PackageProgSize;         // space used by the package itself
        private long m_PackageDataSize;         // space used after deployment (excluding other product-specific data)
        private string m_RegisterUrl;           // pattern generating the url
        private string m_RegisterKey;
        private string m_TargetSystem;
        /////////////////////////////////////////////////////////////////////////////
        public bool IsTrial
        {
            get { return m_IsTrial; }
            set
            {
                m_IsTrial = value;
                OnPropertyChanged("IsTrial");
            }
        }
        public string PackageSize
        {
            get { return m_PackageSize; }
            set { m_PackageSize = value; }
        }
        public long PackageProgSize
        {
            get { return m_PackageProgSize; }
            set { m_PackageProgSize = value; }
        }
        public long PackageDataSize
        {
            get { return m_PackageDataSize; }
            set { m_PackageDataSize = value; }
        }
        public string RegisterUrl
        {
            get { return m_RegisterUrl; }
            set { m_RegisterUrl = value; }
        }
        public string RegisterKey
        {
            get { return m_RegisterKey; }
            set { m_RegisterKey = value; }
        }
        public string TargetSystem
        {
            get { return m_TargetSystem; }
            set { m_TargetSystem = value; }
        }
        /////////////////////////////////////////////////////////////////////////////

        // localized status texts

        private string m_Status_1;
        private string m_Status_2;
        private string m_Status_4;

        private string m_Status_10;
        private string m_Status_11;
        private string m_Status_12;
        private string m_Status_20;
        private string m_Status_30;

        /// <summary>
        /// Public setters let a caller replace a text after construction. The Status getter and
        /// setter use the current value, so changing a text changes which string maps to that code.
        /// </summary>
        public string Status_1
        {
            get { return m_Status_1; }
            set { m_Status_1 = value; }
        }
        public string Status_2
        {
            get { return m_Status_2; }
            set { m_Status_2 = value; }
        }
        public string Status_4
        {
            get { return m_Status_4; }
            set { m_Status_4 = value; }
        }
        public string Status_10
        {
            get { return m_Status_10; }
            set { m_Status_10 = value; }
        }
        public string Status_11
        {
            get { return m_Status_11; }
            set { m_Status_11 = value; }
        }
        public string Status_12
        {
            get { return m_Status_12; }
            set { m_Status_12 = value; }
        }
        public string Status_20
        {
            get { return m_Status_20; }
            set { m_Status_20 = value; }
        }
        public string Status_30
        {
            get { return m_Status_30; }
            set { m_Status_30 = value; }
        }
        /////////////////////////////////////////////////////////////////////////////

        // patch
        private bool m_IsPatch;
        private string m_PatchCode;
        private string m_UninstallString;
        public bool IsPatch
        {
            get { return m_IsPatch; }
            set { m_IsPatch = value; }
        }
        public string PatchCode
        {
            get { return m_PatchCode; }
            set { m_PatchCode = value; }
        }
        public string UninstallString
        {
            get { return m_UninstallString; }
            set { m_UninstallString = value; }
        }
        /////////////////////////////////////////////////////////////////////////////

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The names are passed as literal
        /// strings and must match the property names for bindings to react.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }   // class

    /////////////////////////////////////////////////////////////////////////////////////

    // list of ProductInfo derivates
    public class ProductInfoList : ObservableCollection<ProductInfo>
    {
        /// <summary>
        /// Default constructor 
        /// </summary>	
        public ProductInfoList(ProductInfo pi = null)
        {
            // The optional argument lets a list start with one product, and null gives an empty
            // list. As an ObservableCollection it reports adds and removes to bound controls;
            // changes inside an item reach them only through that item's own PropertyChanged.
            if (pi != null)
                this.Add(pi);
        }

    }   // class	

    /////////////////////////////////////////////////////////////////////////////////////
}
