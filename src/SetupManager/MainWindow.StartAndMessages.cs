/*
 * Runs the setup window's start-up and its handling of Windows Installer messages, as part of the
 * MainWindow partial class. The command-line handlers pick an install mode (install, modify,
 * remove, or remove by version). They fill m_DlgPageIdxList with the pages to show and clear the
 * DataContext of controls the chosen flow does not use. During an installer run, _OnExternalUI
 * receives the installer's UI messages and updates the shared m_ProgressInfo from Progress
 * messages. It also writes the current action to the install or remove page and pumps the
 * dispatcher so the window keeps responding. Helpers read the registry, parse message strings, run
 * a configurator tool for a host id, and fill the selection lists for packages, versions and
 * options.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Resources;
using System.Security;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Linq;
using System.Globalization;
using Quadato.Installer.Msi;
using Quadato.Installer.XmlData;
using Quadato.Installer.RegistryData;
using Quadato.Controls;
using Microsoft.Web.WebView2.Core;
using System.Windows.Media.Animation;
using System.Timers;

namespace Quadato.SetupManager
{
   /// <summary>
   /// Stored as an int in m_InstallMode, starting at 1; the remove page gets action messages only
   /// for i_RemoveQuadato and i_RepeatRemoveQuadato.
   /// </summary>
   public enum InstallModeType { i_InstallQuadato = 1, i_ModifyQuadato, i_RemoveQuadato, i_RepeatModifyQuadato, i_RepeatRemoveQuadato, i_NoneQuadato };
   /// <summary>
   /// Stored as an int in m_FinalMessageId, where 0 means no final message; the out-of-disk-space
   /// handler sets f_OutOfDiskSpace.
   /// </summary>
   public enum FinalMessageType { f_NoFinalMessage=0, f_OutOfDiskSpace, f_AuthenticationError, f_AuthenticationRedirection, f_AuthenticationNoLicense, 
																  f_AuthenticationNoLicenseClient, f_AuthenticationRetry, f_AuthenticationNoAccessLicense, 
																  f_AuthenticationNoAccessClient, f_AuthenticationFileCorrupt, f_AuthenticationServerNotification,
																  f_AuthenticationMissingNames, f_NotAdmin, f_MissingParameter, f_ErrorProductNotFound, 
																  f_ErrorApplicationNameNotFound, f_ErrorModifyNotPossible, f_ApplicationInUse, f_NotAuthentic,
																  f_ErrorOS,f_ErrorSP};
	public partial class MainWindow : Window
	{
	#region CustomAction Funktionen ... ........ ... ............. .......... ... .... ... ... ................. .. . . .. .
		/// <summary>
		/// Joins ProductName with CSDVersion when that is non-empty, then appends the bitness. For
		/// example "Windows X" and "Service Pack 1" on a 64-bit system give "Windows X Service Pack
		/// 1 64 Bit". A missing ProductName comes back as null or "", leaving " 64 Bit" or " 32
		/// Bit" alone.
		/// </summary>
		private string GetOSName()
		{
			string currentVersion = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion","ProductName"); // "ProductName" "CSDVersion"
			string str = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion","CSDVersion");
			if ((str != null) && (str.Length > 0))
				currentVersion = currentVersion+" "+str;
			if (Environment.Is64BitOperatingSystem)
				currentVersion+=" 64 Bit";
			else
				currentVersion+=" 32 Bit";
			return currentVersion;
		}	
		/// <summary>
		/// Returns "" when the key cannot be opened or anything throws, including a non-string
		/// value failing the cast. Returns null when the key exists but the value does not, so
		/// callers must handle both.
		/// </summary>
		public string HKLM_GetString(string path, string key)
		{
			try
			{
				using RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
				if (rk == null)
				return "";
				return (string)rk.GetValue(key);
			}
			catch { return ""; }
		}	
		private string GetShortVersion(string ver)
		{
			Version v = new Version(ver);
			return v.Major.ToString()+"."+v.Minor.ToString()+"."+v.Build.ToString();
		}

		/// <summary>
		/// Picks one of the two HKLM base keys held in fields by an exact, case-sensitive match on
		/// "x64" or "Win32". Any other target, including "", yields null.
		/// </summary>
		private RegistryKey GetRegistryBaseLM()
		{
			if (GetApplicationTargetSystem().CompareTo("x64") == 0)
				return m_RegistryLMKey64;
			else
			if (GetApplicationTargetSystem().CompareTo("Win32") == 0)
				return m_RegistryLMKey32;
			else
				return null;
		}
		/// <summary>
		/// The selected product's target system wins over the command-line target, and "" is
		/// returned when neither is set.
		/// </summary>
		private string GetApplicationTargetSystem()
		{
			if (m_SelectedProductInfo.TargetSystem != null)
				return m_SelectedProductInfo.TargetSystem;
			else
			if (m_ApplicationTarget != null)
				return 	m_ApplicationTarget;
			else
				return "";
		}
		/// <summary>
		/// Example: "=C:?C:\Prog\App\" splits into "", "C:" and "C:\Prog\App\", and trimming gives
		/// "C:\Prog\App". That value is returned for a working directory; otherwise the last
		/// segment is dropped, giving "C:\Prog".
		/// </summary>
		private string GetPathFromRegistryEntry(string s, Boolean iswrkdir)
		{
			try
			{
				// Takes the folder after the '?' of "=C:?C:\path\"; without both characters the
				// index fails, is logged and the input is returned unchanged.
				string[] strgs = s.Split(new char[]{'=', '?'});
				string path = strgs[2].TrimEnd(new char[]{'\\'});
				if (iswrkdir == false)
				{
					// With no backslash, or only one at index 0, the trimmed path is returned
					// whole.
					int i = path.LastIndexOf("\\");
					if (i > 0) return path.Substring(0, i);
				}
				return path;
			}
			catch (Exception e) 
			{ 
				m_LogSettings.LogFileWriteLine("[GetPathFromRegistryEntry] Exception: "+e);		
				m_LogSettings.LogFileFlush();										
				return s;
			}
		}		
		/// <summary>
		/// Runs Configurator.exe from root\subdir with "/exit:" and a file in TEMP, and blocks
		/// until the tool exits. It then reads the file as the host id, strips trailing NUL and
		/// newline characters, and deletes the file. The result is "" when the tool is missing,
		/// does not start, writes no file, or any step throws.
		/// </summary>
		private string GetLicenseHostId(string root, string subdir)
		{
			string lhid="";
			try
			{
				string licmanagerExe = Path.Combine(root, subdir, "Configurator.exe");
				
				// An unset TEMP makes Path.Combine throw, which the catch turns into "".
				string tempPath = Environment.GetEnvironmentVariable("TEMP");
				string tempFile = Path.Combine(tempPath, "host.log");
				
				if (File.Exists(licmanagerExe))
				{
					ProcessStartInfo si = new ProcessStartInfo(licmanagerExe, "/exit:"+tempFile);
					Process pr = Process.Start(si);
					if (pr != null)
					{
						pr.WaitForExit();
						pr.Close();
						if (File.Exists(tempFile))
						{
							lhid = File.ReadAllText(tempFile);
							lhid = lhid.TrimEnd(new char[]{'\0', '\n'});
							File.Delete(tempFile);
						}
					}
				}
			}
			catch { lhid="";}
			return lhid;
		}
		/// <summary>
		/// Takes the text after the colon of each "digit:word+whitespace" token: "1:1033 2:1252 "
		/// gives "1033", "1252" and a null third slot.
		/// </summary>
		private string[] _ParseCommonData(string s)
		{
			string[] strgs = new string[3];

			Regex rex = new Regex(@"\d:\w+\s");
			int i=0;
			foreach (Match m in rex.Matches(s))
			{
				if (i > 3) return null;
				strgs[i++]=m.Value.Substring( m.Value.IndexOf(":")+1 ).Trim();
			}

			return strgs;
		}
		/// <summary>
		/// A message such as "1: 0 2: 1500 3: 0 4: 1 " yields "0", "1500", "0", "1". The first
		/// value is the subtype used by the Progress case. A field not followed by whitespace does
		/// not match, and its slot stays null.
		/// </summary>
		private string [] _ParseProgressString (string s)
		{
			string[] strgs = new string [4];

			Regex rex = new Regex (@"\d:\s\d+\s");
			int i=0;
			foreach (Match m in rex.Matches (s))
			{
				if (i > 4) return null;
				strgs[i++]=m.Value.Substring ( m.Value.IndexOf(":")+2 ).Trim();
			}
			return strgs;
		}
	#endregion CustomAction Funktionen ... ........ ... ............. .......... ... .... ... ... ................. .. . . .. .

	#region OnExternalUI Funktionen   .   . ... ......     ...... ...   . . . .. . .... .. .. . . . . . . . . . . . . 
		/// <summary>
		/// Masking with 0xFF000000 keeps the installer message type held in the top byte and drops
		/// the button and icon flags in the lower bytes. Error, warning and fatal messages return
		/// the message box result (OK converts to 1), and most other cases return 0 or 1 after
		/// pumping the dispatcher.
		/// </summary>
		private int _OnExternalUI(IntPtr context, uint messageType, string message)
		{
			Int64 uMessageIdentifier = 0xFF000000 & messageType;
			// Every message is logged before dispatch, including types with no case below.
			m_LogSettings.LogFileWriteLineMsiMsg("[OnExternalUI] MessageType: "+Convert.ToString(uMessageIdentifier)+" Message: "+message);
			try
			{
				switch (uMessageIdentifier)
				{
					case (Int64)InstallMessage.ActionData:
						// Each ActionData message moves the bar by the step set through a Progress
						// message of type 1, only while that message has enabled it; with a
						// counting-down bar the step is negative.
						if (m_ProgressInfo.EnableActionData) m_ProgressInfo.Value += m_ProgressInfo.Step;
						return DoEventActionData(message);
					case (Int64)InstallMessage.ActionStart:		
						return DoEventActionStart(message);
					case (Int64)InstallMessage.CommonData:
						return DoEvents(message);
					case (Int64)InstallMessage.Error:
						m_LogSettings.LogFileWriteLine("[InstallerMsg] ERROR: "+message+" ("+uMessageIdentifier.ToString()+")"); m_LogSettings.LogFileFlush();
						return (int)MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					case (Int64)InstallMessage.FatalExit:
						m_LogSettings.LogFileWriteLine("[InstallerMsg] FATALEXIT: "+message); m_LogSettings.LogFileFlush();
						return (int)MessageBox.Show(message, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					// Files-in-use lists are answered with 0 without asking the user; the same
					// holds for the restart-manager variant below.
					case (Int64)InstallMessage.FilesInUse:
						m_LogSettings.LogFileWriteLine("[InstallerMsg] FILESINUSE: "+message);	m_LogSettings.LogFileFlush();	
						DoEvents(message);
						return(0);
					case (Int64)InstallMessage.RMFilesInUse:
						m_LogSettings.LogFileWriteLine("[InstallerMsg] RMFILESINUSE: "+message);	m_LogSettings.LogFileFlush();	
						DoEvents(message);
						return(0);
					case (Int64)InstallMessage.InstallStart:
						return DoEvents(message);
					case (Int64)InstallMessage.InstallEnd:
						return DoEvents(message);
					case (Int64)InstallMessage.OutOfDiskSpace:
						return DoEventOutOfDiskSpace(message);
					case (Int64)InstallMessage.Progress:
						// A message that yields no subtype is only pumped, so the bar is left
						// unchanged.
						string [] pstr = _ParseProgressString(message);
						if ((pstr == null) || (pstr[0] == null)) {
							return DoEvents (message);
						}
						switch (pstr[0][0]) {
							// Reset: field 2 is the total tick count, field 3 "0" means a forward
							// bar, and field 4 "1" marks a script in progress. For example "1: 0
							// 2: 1500 3: 0 4: 1 " sets Maximum 1500, Up true, Value 0 and
							// ScriptInProgress true. A backward bar starts full at Maximum
							// instead.
							case '0':
								m_ProgressInfo.Maximum = Convert.ToDouble (pstr[1]);
								if (pstr[2] == "0") m_ProgressInfo.Up = true; else m_ProgressInfo.Up = false;
								m_ProgressInfo.Value = m_ProgressInfo.Up ? 0 : m_ProgressInfo.Maximum;
								m_ProgressInfo.ScriptInProgress = (pstr[3] == "1");
								break;
							// "1: 1 2: 25 3: 1 " sets Step to 25 on a forward bar or -25 on a
							// backward one, and lets each later ActionData add it. A field 3 of
							// "0" stops those additions.
							case '1':
								if (pstr [2] != "0") {
									m_ProgressInfo.Step = m_ProgressInfo.Up ? 
										Convert.ToDouble (pstr [1]) : (-1 * Convert.ToDouble (pstr [1])); 
									m_ProgressInfo.EnableActionData = true;
								} else {
									m_ProgressInfo.EnableActionData = false;
								}
								break;
							case '2':
								// Subtype 2 moves the bar by field 1 ticks, down on a backward bar,
								// but only after a reset has set a non-zero total.
								if (m_ProgressInfo.Maximum != 0) m_ProgressInfo.Value += m_ProgressInfo.Up ?
									Convert.ToDouble (pstr [1]) : (-1 * Convert.ToDouble (pstr [1]));
								break;
						}
						// Pumps after the update so the new bar value can be drawn before the
						// installer continues.
						DoEvents (message);
						return 0;
					case (Int64)InstallMessage.Info:
						return DoEvents(message);
					case (Int64)InstallMessage.ResolveSource:
						DoEvents(message);
						return(0);
					case (Int64)InstallMessage.Initialize:
						return DoEvents(message);
					case (Int64)InstallMessage.Terminate:
						return DoEvents(message);
					case (Int64)InstallMessage.ShowDialog:
						return DoEvents(message);
					// User requests go to DoEventUser, which answers them with No.
					case (Int64)InstallMessage.User:
						return DoEventUser(message);
					case (Int64)InstallMessage.Warning:
						m_LogSettings.LogFileWriteLine("[InstallerMsg] WARNING: "+message); m_LogSettings.LogFileFlush();
						return (int)MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
			catch (Exception ex) {System.Windows.MessageBox.Show(ex.ToString(), "Exeption", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
			// Message types without a case also end here: pumped and answered with 0.
			DoEvents(message);
			return 0;
		}
		/// <summary>
		/// Splits on single quotes, so the drive is the text inside the first pair. The rest is
		/// split on ':', where field 1 holds the needed size and field 2 the available size, each
		/// cut to its first word. For example "... 'C:' ... needed: 500 KB available: 200 KB" gives
		/// drive "C:", needed "500" and available "200".
		/// </summary>
		private int DoEventOutOfDiskSpace(string m)
		{
			m_LogSettings.LogFileWriteLine("[InstallerMsg] OUTOFDISKSPACE: "+m); m_LogSettings.LogFileFlush();
			// The flags are set before parsing, so they stay set even if a malformed message makes
			// an index below throw.
			m_OutOfDiskSpace = true;
			m_FinalMessageId = (int) FinalMessageType.f_OutOfDiskSpace;
			string[] parts = m.Split(new char[]{'\''});
			string drive = parts[1];
			string[] sizeParts = parts[2].Split(new char[]{':'});
			string needed = sizeParts[1];
			needed=needed.TrimStart(new char[]{' '});
			string available = sizeParts[2];
			available = available.TrimStart(new char[]{' '});
			parts=needed.Split(new char[]{' '});
			needed=parts[0];
			parts=available.Split(new char[]{' '});
			available=parts[0];
			string text1=(string)System.Windows.Application.Current.FindResource ("ID_ErrorDiskSpaceKb");
			string text2 = String.Format(text1, drive, needed, available);
			PageInstall.SetMessage(text2);
			// Drives accumulate separated by semicolons, e.g. "C:;D:", and a drive reported twice
			// is added twice.
			if (m_OutOfDiskSpaceDriveList.Length > 0)
				m_OutOfDiskSpaceDriveList+=";";
			m_OutOfDiskSpaceDriveList+=drive;
			return 0;
		}
		/// <summary>
		/// Takes the action text between the last ':' and the last '.'. For example "Action
		/// 12:00:00: InstallFiles. Copying new files" gives "InstallFiles". When no '.' follows the
		/// last ':', indexLength is not positive and the page message is set to "".
		/// </summary>
		private int DoEventActionStart(string m)
		{
			string info = string.Empty;
			
			var indexStart = m.LastIndexOf(":") + 1;
			var indexLength = m.LastIndexOf(".") - indexStart;
			if (indexLength > 0)
			{
				var actionText = m.Substring(indexStart, indexLength).Trim();
				
				// Excluded names match as prefixes; a hit returns 1 without touching the page
				// message.
				foreach (var name in m_CA_Exclude)
				{
					if (actionText.StartsWith(name))
					{
						return 1;
					}
				}
				
				// For "Quadato.Installer.X.Y" the prefix and the next segment are dropped, leaving
				// "Y", which is then looked up as resource "ID_Action_Y".
				if (actionText.StartsWith("Quadato.Installer."))
				{
					actionText = actionText.Replace("Quadato.Installer.", "");
					indexLength = actionText.IndexOf(".");
					actionText = actionText.Substring(indexLength + 1);
				}
				
				// The line reads package name, then "->" and the language package when one is set,
				// then ": " and the action text; e.g. "PkgA->German: Copying files".
				info = m_CurrentPackageName;
				if (CurrentProductIsTypeCPM())
				{
					info = info.Replace("CPM", "LPM");
				}
				if ((m_CurrentLanguagePackageName != null) && m_CurrentLanguagePackageName.Length > 0)
					info += "->"+m_CurrentLanguagePackageName; // lngpkg
				info += ": ";
				try
				{
					info += (string)System.Windows.Application.Current.FindResource ("ID_Action_"+actionText);
				}
				catch
				{
					string text1 = GetStringResource ("ID_Action_Unknown");
					string text2 = String.Format(text1,actionText);
					info += text2;
					m_LogSettings.LogFileWriteLineMsiMsg("[OnExternalUI] Event ActionStart msg: "+info);
				}
			}
			// Remove modes report on the remove page, and every other mode on the install page.
			if ((m_InstallMode == (int) InstallModeType.i_RemoveQuadato) || ( m_InstallMode == (int) InstallModeType.i_RepeatRemoveQuadato))
				PageRemove.SetMessage(info);
			else
				PageInstall.SetMessage(info);
			return 1;
		}
		/// <summary>
		/// ActionData only acknowledges; the progress step for it is applied in _OnExternalUI
		/// before this call.
		/// </summary>
		private int DoEventActionData(string m) { return 1; }
		private int DoEvents(string m)
		{
			// Windows Installer calls back on the window's thread: letting it draw, tick the
			// progress timer and take a Cancel click here keeps the window alive during a run.
			Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
			return 1;
		}
		/// <summary>
		/// Logs the question and answers every user request with No, without showing it.
		/// </summary>
		private int DoEventUser(string m)
		{
			m_LogSettings.LogFileWriteLine("[UserRequest] Question: "+m);
			int r = (int)(MessageBoxResult.No);
			m_LogSettings.LogFileWriteLine("[UserRequest] Answer: "+Convert.ToString(r));	m_LogSettings.LogFileFlush();
			return r;
		}
		#endregion OnExternalUI Funktionen   .   . ... ......     ...... ...   . . . .. . .... .. .. . . . . . . . . . . . . 
 
		// saved default - setting 
		public bool ParticipateUserExperience 
		{
			get { return m_ParticipateUserExperience; }
			set { m_ParticipateUserExperience = value; }
	
		}
		/// <summary>
		/// Acts only when the "lang" argument differs from the current culture name. An
		/// unrecognised culture (English name containing "Unknown") or one whose LCID equals
		/// m_LogMode falls back to the current UI culture. A name CultureInfo rejects throws to the
		/// caller.
		/// </summary>
		private void ProcessCommandlineParameter_Lang()
		{
			// temporary set language from commandline
			if (m_commandlineDict["lang"] != m_cultureInfo.Name)
			{ 
				CultureInfo ci = new System.Globalization.CultureInfo(m_commandlineDict["lang"]); // de, en
				if(ci.LCID == m_LogMode || ci.EnglishName.Contains("Unknown"))
				{
					m_cultureInfo = CultureInfo.CurrentUICulture;
				}
				else
				{
					m_cultureInfo = ci;
				}
			}
		}
		/// <summary>
		/// Argument 2 is the XML file path and argument 1 is only logged, so at least three
		/// arguments are required.
		/// </summary>
		private void ProcessCommandlineParameter_Prop()
		{
			m_LogSettings.LogFileWriteLine("[Initialize] UserXmlData from "+m_commandlineArgs[1]+" "+m_commandlineArgs[2]);
			m_UserXmlData.PathName = m_commandlineArgs[2];
			m_UserXmlData.Initialize();
			m_LogSettings.LogFileWriteList(m_UserXmlData.Logging);
			m_LogSettings.LogFileFlush();
		}
		/// <summary>
		/// SetApplicationSelectionComboBox drives the branch. A return of 0 starts the install
		/// flow, and -2 (no product file) offers removal of installed versions or reports the file
		/// as not found. Any other value reports the file as corrupt, and each failure hides Next.
		/// </summary>
		private void ProcessCommandlineParameter_NoParameterOrProp()
		{
			// Standard setup process
			// selection of product variant not visible -> default Standard
			PageSelectPackage.SelectTargetIsVisible(false);
			// hide modify button
			m_PageButtonControl[(int)PageIndex.Install].ButtonModify.IsVisible = false;
			m_PageButtonControl[(int)PageIndex.Install].ButtonFinish.IsVisible = false;
			// then get all possible to install packages
			int ret = SetApplicationSelectionComboBox();
			if (ret == 0)
			{
				InitializeWebView2();
				// a possible to install packages are found
				// set Target List wide or small
				int l_tslen = m_TargetSystems.ValueList.Count;
				if (l_tslen >1)
				{
					PageSelectPackage.SelectTargetIsVisible(true);
				}
				m_InstallMode = (int) InstallModeType.i_InstallQuadato;
				// in Standard setup process show all dialogs besides Logging
				m_DlgPageIdxList.Add((int) PageIndex.SelectPackage);
				m_DlgPageIdxList.Add((int) PageIndex.Properties);
				if (m_AddDialogUserExperience)
					m_DlgPageIdxList.Add((int) PageIndex.UserExperience);
				m_DlgPageIdxList.Add((int) PageIndex.Install);
				// Deactivate Expanders in Install-View
				PageInstall.ActivateExpanderData(false);
				PageInstall.ActivateExpanderFeatures(false);
				PageInstall.ResizeInstallExpanderDataListView(true);
				m_DlgPageCurrentIdx = (int) PageIndex.SelectPackage;
			}
			else
			{
				if (ret == -2)
				{
					// remove
					if (SetVersionSelectionComboBox())
					{
						// Mode Remove
						// there exists some packages to remove
						m_InstallMode = (int) InstallModeType.i_RepeatRemoveQuadato;
						m_DlgPageIdxList.Add((int) PageIndex.SelectVersion);
						m_DlgPageIdxList.Add((int) PageIndex.Remove);
						// The remove flows start at list position 0, the first page added.
						m_DlgPageCurrentIdx = 0;
						// Install-only controls lose their data binding so they show nothing
						// during removal; the same block recurs in the remove and modify handlers.
						PageProperties.PropertiesData.DataContext = null;
						PageSelectPackage.SelectPackageLogging.DataContext = null;
						PageSelectPackage.SelectPackageTarget.DataContext = null;
						PageSelectPackage.SelectPackagePackage.DataContext = null;
						PageSelectPackage.SelectPackageTrialEdu.DataContext = null;
						m_PageButtonControl[(int)PageIndex.Remove].ButtonFinish.IsVisible = false;
						m_PageButtonControl[(int)PageIndex.Remove].ButtonRemove.IsVisible = true;
						PageRemove.ActivateExpanderData(true);
						PageRemove.ActivateCompanyRepresentation(null, false);
						PageRemove.RebootIsVisible(false);
					}
					else 
					{
						m_PageButtonControl[(int) PageIndex.SelectPackage].ButtonNext.IsVisible = false;
						PageSelectPackage.SetMessages("FileNotFound", m_SelectableProducts.XmlFilePath);
					}
				}
				else
				{
					// Application exit
					PageSelectPackage.SetMessages("FileCorrupt", m_SelectableProducts.XmlFilePath);
					m_PageButtonControl[(int) PageIndex.SelectPackage].ButtonNext.IsVisible = false;
				}
			}
		}
		/// <summary>
		/// The version in argument 2 is added and selected as entry 0. NewVersion then switches to
		/// repeat-remove mode and loads that version's products before the remove page is listed.
		/// </summary>
		private void ProcessCommandlineParameter_RV()
		{
			// Remove-Version
			m_Versions.Add(m_commandlineArgs[2]);
			m_Versions.Selected = 0;
			PageSelectVersion.SelectVersionVersion.DataContext = null;
			NewVersion();	// then only the property of the xml-knot correspondence to the version m_commandlineArgs[2] is cared
			// directly remove
			m_DlgPageIdxList.Add((int) PageIndex.Remove);
			m_DlgPageCurrentIdx = 0;
			PageProperties.PropertiesData.DataContext = null;
			PageSelectPackage.SelectPackageLogging.DataContext = null;
			PageSelectPackage.SelectPackageTarget.DataContext = null;
			PageSelectPackage.SelectPackagePackage.DataContext = null;
			PageSelectPackage.SelectPackageTrialEdu.DataContext = null;
			m_PageButtonControl[(int)PageIndex.Remove].ButtonFinish.IsVisible = false;
			m_PageButtonControl[(int)PageIndex.Remove].ButtonRemove.IsVisible = true;
			PageRemove.ActivateExpanderData(true);
			PageRemove.ActivateCompanyRepresentation(null, false);
			PageRemove.RebootIsVisible(false);
		}
		/// <summary>
		/// Arguments 3 and 5 hold the application and target, so at least six arguments are needed.
		/// When SetProductInfoList fails, only Finish is offered instead of Remove.
		/// </summary>
		private void ProcessCommandlineParameter_Remove()
		{
			m_InstallMode = (int ) InstallModeType.i_RemoveQuadato;
			m_DlgPageIdxList.Add((int) PageIndex.Remove);
			m_DlgPageCurrentIdx = 0;
			// remove without modaldialog
			m_ApplicationToRemove = m_commandlineArgs[3];
			m_ApplicationTarget = m_commandlineArgs[5];
			if (SetProductInfoList(m_ApplicationToRemove, true) == false)
			{
				m_PageButtonControl[(int) PageIndex.Remove].ButtonFinish.IsVisible = true;
				m_PageButtonControl[(int) PageIndex.Remove].ButtonRemove.IsVisible = false;
			}
			else
			{
				PageProperties.PropertiesData.DataContext = null;
				PageSelectPackage.SelectPackageLogging.DataContext = null;
				PageSelectPackage.SelectPackageTarget.DataContext = null;
				PageSelectPackage.SelectPackagePackage.DataContext = null;
				PageSelectPackage.SelectPackageTrialEdu.DataContext = null;
				m_PageButtonControl[(int) PageIndex.Remove].ButtonFinish.IsVisible = false;
				m_PageButtonControl[(int) PageIndex.Remove].ButtonRemove.IsVisible = true;
				PageRemove.ActivateExpanderData(true);
				PageRemove.ActivateCompanyRepresentation(null, false);
				PageRemove.RebootIsVisible(false);
			}
		}
		/// <summary>
		/// Arguments 3 and 5 hold the application and target. If the registry data cannot be set,
		/// the page offers Install instead of Modify; otherwise Modify is shown with both expanders
		/// active.
		/// </summary>
		private void ProcessCommandlineParameter_Modify()
		{
			m_InstallMode = (int ) InstallModeType.i_ModifyQuadato;
			m_DlgPageIdxList.Add((int) PageIndex.Install);
			m_DlgPageCurrentIdx = 0;
			m_ApplicationToModify = m_commandlineArgs[3];
			m_ApplicationTarget = m_commandlineArgs[5];
			if (m_ShowCommandButton)
				m_PageButtonControl[(int) PageIndex.Install].ButtonCommand.IsVisible = false;
			if (SetApplicationDataReg() == false)
			{
				m_PageButtonControl[(int) PageIndex.Install].ButtonInstall.IsVisible = true;
				m_PageButtonControl[(int) PageIndex.Install].ButtonModify.IsVisible = false;
			}
			else
			{
				m_PageButtonControl[(int) PageIndex.Install].ButtonFinish.IsVisible = false;
				m_PageButtonControl[(int) PageIndex.Install].ButtonInstall.IsVisible = false;
				m_PageButtonControl[(int) PageIndex.Install].ButtonModify.IsVisible = true;
				// Clear / Disable Property and Selection, Hide
				PageProperties.PropertiesData.DataContext = null;
				PageSelectPackage.SelectPackageLogging.DataContext = null;
				PageSelectPackage.SelectPackageTarget.DataContext = null;
				PageSelectPackage.SelectPackagePackage.DataContext = null;
				PageSelectPackage.SelectPackageTrialEdu.DataContext = null;
				PageInstall.SetInfo("Modify", m_ProductInfoList[0].ProductName);
				// activate expander 'oldfeature'
				m_DataInfoModify = GetFeatureStringFromList(m_DIL_DataTypes, "");	// save feature status
				PageInstall.ActivateExpanderData(true);
				PageInstall.ActivateExpanderFeatures(true);
				PageInstall.ResizeInstallExpanderDataListView(false);
				PageInstall.ExpandExpanderFeatures(true);
				// Modify of Interfacenames allowed, only related to Modify
				PageProperties.LanguagesIsVisible(true);
			}
		}
		/// <summary>
		/// Records each merged dictionary's source, clears the collection, and loads every
		/// dictionary again from that source in the same order. Later lookups then resolve against
		/// the newly loaded copies.
		/// </summary>
		private void ReloadApplicationResources()
		{
			List<string> source = new List<string>();
			foreach (ResourceDictionary dictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
			{
				source.Add(dictionary.Source.OriginalString);
			}

			System.Windows.Application.Current.Resources.MergedDictionaries.Clear();

			foreach (string s in source)
			{
			    Uri resourceLocater = new Uri(s, UriKind.Relative);
				ResourceDictionary langRd =  System.Windows.Application.LoadComponent(resourceLocater) as ResourceDictionary;
				System.Windows.Application.Current.Resources.MergedDictionaries.Add(langRd);
			}
		}
	#region webView2
		/// <summary>
		/// Creates the WebView2 control only when its panel exists, shows about:blank and hooks the
		/// initialization-completed handler. It starts core initialization only when no core exists
		/// yet, and any exception is ignored.
		/// </summary>
		private void InitializeWebView2()
		{
			try
			{
					Uri url = new Uri("about:blank");
					if (webViewPanel != null)
					{
							webView = new Microsoft.Web.WebView2.Wpf.WebView2();
							webView.Uid = "webView";
							webView.Name = "webView";
							webView.Source = url;
							webView.DefaultBackgroundColor = System.Drawing.Color.Black;
							webView.CoreWebView2InitializationCompleted += webView_CoreWebView2InitializationCompleted;
							// Add the control to the panel
							webViewPanel.Children.Add(webView);
					}
					// Initialize webview
					if (webView != null)
					{
						  webView.Source = url;
						  if (webView.CoreWebView2 == null)
						  {
									InitializeWebView2Async();
						  }
					}
			}
			catch 
			{
			}
		}
		/// <summary>
		/// async void, so the caller does not wait; completion is reported through the
		/// CoreWebView2InitializationCompleted handler. The user temp folder serves as the data
		/// folder when it exists, and otherwise the default environment is used. Errors are
		/// ignored.
		/// </summary>
		private async void InitializeWebView2Async()
		{
			try
			{
				String userTempFolder = Path.GetTempPath();
				if ((userTempFolder != "")&&(System.IO.Directory.Exists(userTempFolder)))
				{
						var webView2Environment = 
							await CoreWebView2Environment.CreateAsync(null, userTempFolder, options: null);
						await webView.EnsureCoreWebView2Async(webView2Environment);
				}
				else 
				{
						await webView.EnsureCoreWebView2Async(null);
				}
			}
			catch 
			{
			}
		}
	#endregion webView2

	#region Modify
		/// <summary>
		/// Returns 0 with the first package selected, -2 when no packages came from the user XML
		/// and the product file is missing, and -1 when the file lists no package for the selected
		/// target. Subdirectories from the user XML take precedence over the product file.
		/// </summary>
		private int SetApplicationSelectionComboBox()
		{
			m_Packages.Clear();
			m_Packages.Selected = -1;
			PageSelectPackage.SelectPackagePackage.DataContext = null;

			if (m_UserXmlData.Initialized)
			{
				foreach(string pk in m_UserXmlData.SubDirectories)
				{
					m_Packages.Add(pk);
				}
			}
			if (m_Packages.IsEmpty)
			{
				if (!m_SelectableProducts.FileExists())
					return (-2);
				// A selected index of -1 means no target, so the list stays empty and -1 is
				// returned.
				if (m_TargetSystems.Selected >= 0) // not n.a.
				{
					List<string> l_pkgs = m_SelectableProducts.GetPackageList(m_TargetSystems.ValueList[m_TargetSystems.Selected]);
					foreach (string pk in l_pkgs) {
						m_Packages.Add(pk);
					}
				}
				if ( m_Packages.ValueList.Count == 0)
				{
					return (-1); 
				}
			}
			m_Packages.Selected = 0;
			PageSelectPackage.SelectPackagePackage.DataContext = m_Packages;
			return 0;
		}
		/// <summary>
		/// Versions are sorted as strings, so "10.0" comes before "9.0". The first entry is
		/// selected and true is returned only when at least one version exists; the install-list
		/// log is written only when it holds more than two lines.
		/// </summary>
		private bool SetVersionSelectionComboBox()
		{
			//version comboboxdata
			bool ret = false;
			InstalledProductList inpro = new InstalledProductList();
			inpro.InitVersionList(true);
			if(inpro.Logging.Count > 2)
			{
				m_LogSettings.LogFileWriteList(inpro.Logging); 
			}
			List<string> version = inpro.VersionList;

			m_Versions.Selected = -1;
			version.Sort();
			m_Versions.Clear();
			foreach(string ver in version)
			{
				m_Versions.Add(ver);
			}
			if ( m_Versions.ValueList.Count > 0)
			{
				m_Versions.Selected = 0;
				ret = true;
			}
			return ret;
		}
		private void NewVersion()
		{
			// Loads the products and patches of the selected version for removal, read from the
			// same registry view as the version list.
			m_InstallMode = (int) InstallModeType.i_RepeatRemoveQuadato;
			string version = m_Versions.ValueList[m_Versions.Selected];
			RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			SetProductInfoList(GetVersionUuids(root, version), version);
		}
	#endregion Modify

	#region SetupOptions
		/// <summary>
		/// Adds the three localized scheme names in order, indices 0 to 2. A stored setting that
		/// parses as an int selects that index, and anything else selects the default scheme.
		/// </summary>
		private void SetGuiColorSchemeComboBox()
		{
			// GuiColorScheme comboxdata
			m_GuiColorSchemeValues.Clear();
			m_GuiColorSchemeValues.Add(GetStringResource("ID_GuiColorSchemeValues_0"));
			m_GuiColorSchemeValues.Add(GetStringResource("ID_GuiColorSchemeValues_1"));
			m_GuiColorSchemeValues.Add(GetStringResource("ID_GuiColorSchemeValues_2"));

			int defaultScheme = m_LogSettings.GuiColorDefaultScheme;

			if(int.TryParse(m_LogSettings.GuiColorScheme, out defaultScheme))
			{
				m_GuiColorSchemeValues.Selected= defaultScheme;
			}
			else
			{
				m_GuiColorSchemeValues.Selected= m_LogSettings.GuiColorDefaultScheme;
			}
		}
		/// <summary>
		/// Resets to Standard: the Standard radio button is checked, the user-defined one
		/// unchecked, and both get localized labels.
		/// </summary>
		private void SetSetupModeRadioButtons()
		{
			//Setup mode 
			m_SetupMode = SetupMode.Standard;
			PageSelectPackage.SelectSetupModeStandart.IsChecked = true;
			PageSelectPackage.SelectSetupModeStandart.Content = GetStringResource("ID_Standard_Empfohlen");

			PageSelectPackage.SelectSetupModeUserdefined.IsChecked = false;
			PageSelectPackage.SelectSetupModeUserdefined.Content = GetStringResource("ID_Benutzerdefiniert");
		}
		/// <summary>
		/// Adds a millimetre entry and an inch entry. A current value "mm" checks only mm, "inch"
		/// checks only inch, and null leaves mm checked.
		/// </summary>
		private void SetDataForDataFormatsListView()
		{
			DataInfo di = new DataInfo();
			di.Name=GetStringResource("ID_MeasurementMm");
			di.Feature="MM";
			di.Checked=true;
			// Millimetres start checked and are unchecked by a current measurement without "mm";
			// inches are checked only when the current measurement contains "inch".
			if (m_SelectedProductProperties.Measurement.CurrentValue != null)
				if (!m_SelectedProductProperties.Measurement.CurrentValue.Contains("mm"))
					di.Checked=false;
			di.Enabled= true;
			di.MaxPath="";
			m_DIL_DataFormats.Add(di);
			di = new DataInfo();
			di.Name=GetStringResource("ID_MeasurementInch");
			di.Feature="INCH";
			di.Checked=false;
			if (m_SelectedProductProperties.Measurement.CurrentValue != null)
				if (m_SelectedProductProperties.Measurement.CurrentValue.Contains("inch"))
					di.Checked=true;
			di.Enabled= true;
			// MaxPath is exchanged between PageProperties.DataFormatsListView and PageInstall.LVPackageView
			di.MaxPath="";
			m_DIL_DataFormats.Add(di);
		}
		/// <summary>
		/// Stores the selected index as a string, the form SetGuiColorSchemeComboBox parses back.
		/// </summary>
		private void GetGuiColorSchemeComboBox()
		{
			m_LogSettings.GuiColorScheme = m_GuiColorSchemeValues.Selected.ToString();
		}
	#endregion SetupOptions
		/// <summary>
		/// True when the product file lists at least one package for the target.
		/// </summary>
		private bool ExistsSubdir4TargetSystem(string target)
		{
			if (m_SelectableProducts.GetPackageList(target).Count>0)
				return true;
			return false;
		}
		/// <summary>
		/// An installed SharedData product copies its UI languages into the selectable list and
		/// makes the result true. An installed Shared product marks the platform in progress and
		/// skips rebinding the language list.
		/// </summary>
		private bool SetDataforInstalledPlatform()
		{
			bool ret = false;
			bool inprogress = false;
			foreach (ProductInfo pi in m_ProductInfoList)
			{
				if(pi.Type == (Int32)ProductType.Shared)
				{
					if(IsApplicationInstalled(pi.ProductCode))
					{
						inprogress = true;	
					}
				}
				if(pi.Type == (Int32)ProductType.SharedData)
				{
					if(IsApplicationInstalled(pi.ProductCode))
					{
						m_LIL_AllSelectableLanguages.Copy(
							GetLanguageInfoByUuid(pi, pi, "UiLanguageInfo"));
						SetLanguageData(m_LIL_AllSelectableLanguages, ref m_CBD_SelectedLanguages);
						ret=true;
					}
				}
			}
			if (inprogress == false)
			{
				// Setting the context to null first forces the binding to refresh when the same
				// list object is assigned again.
				PageProperties.InstallUiLanguage.DataContext=null; // unlock all dialog data
				PageProperties.InstallUiLanguage.DataContext=m_CBD_SelectedLanguages;
			}
			return ret;
		}
		/// <summary>
		/// Exact, case-sensitive comparison against every entry; the loop does not stop at the
		/// first match.
		/// </summary>
		private bool ExistsProductCodeInProductInfoList(string pcode) 
		{ 
			bool ret=false; 
			foreach (ProductInfo pci in m_ProductInfoList) 
			{ 
				if (pci.ProductCode.Equals(pcode))	ret = true; 
			} 
			return ret; 
		}
	}
}
