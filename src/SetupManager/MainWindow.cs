/*
 * Builds the setup wizard window and its start state. The constructor first reads the command line
 * into a dictionary and sets the UI thread culture. It then loads resources and the XAML tree,
 * opens the log and finds which target systems have package folders. It opens the registry base
 * keys for each view, writes start-up facts to the log and binds every page to shared state
 * objects. Last, it picks a start mode from the arguments, which fills the ordered page list the
 * wizard walks through. The helpers below pick folders, find branding files, toggle package
 * checkboxes, handle cancel and react when WebView2 has finished starting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Quadato.Controls;
using Quadato.Installer.Configurations;
using Quadato.Installer.XmlData;




namespace Quadato.SetupManager
{
   // -----------------------------------------------------------------------------

   public partial class MainWindow : Window
   {

      //=============================================================================

      private static System.Version m_SetupManagerVersion = new System.Version(Quadato.Installer.Configurations.SetupManager.sVersion);

      //-----------------------------------------------------------------------------

      private string[] m_CA_Exclude =
    {
        "WindowsFolder_",
        "System64Folder.",
        "System64Folder_",
        "SystemFolder.",
        "SystemFolder_",
        "CA_WindowsFolder_",
        "CA_System64Folder_",
        "CA_SystemFolder_"
    };

      //-----------------------------------------------------------------------------

      private PackageXmlList m_SelectableProducts = null;
      /// <summary>
      /// Holds one entry per wizard page. The constructor adds them in a fixed order, and code
      /// later reads them by PageIndex value, so the add order must stay in line with the PageIndex
      /// numbering.
      /// </summary>
      private List<PageButtonControl> m_PageButtonControl = new List<PageButtonControl>();
      private LogSettings m_LogSettings = new LogSettings();
      public ComboBoxData m_TargetSystems = new ComboBoxData();
      public ComboBoxData m_Packages = new ComboBoxData();
      public SetupMode m_SetupMode = SetupMode.Standard;
      public ComboBoxData m_Versions = new ComboBoxData();
      public ComboBoxData m_GuiColorSchemeValues = new ComboBoxData();
      public GuiColorScheme m_CurrentGuiColorScheme = GuiColorScheme.Dark;
      private LanguageInfoList m_LIL_AllAvailableLanguages = new LanguageInfoList();
      private LanguageInfoList m_LIL_AvailableHelpLanguages = new LanguageInfoList();
      private List<PackageInfo> m_PIL_AvailableHelpLanguages = new List<PackageInfo>();
      private LanguageInfoList m_LIL_AvailableGuiLanguages = new LanguageInfoList();
      private List<PackageInfo> m_PIL_AvailableGuiLanguages = new List<PackageInfo>();
      private LanguageInfoList m_LIL_AllSelectableLanguages = new LanguageInfoList();
      public ComboBoxData m_CBD_SelectedLanguages = new ComboBoxData();
      private FeatureSelection m_FeatureSelection = new FeatureSelection();
      private DataInfoList m_DIL_DataTypes = new DataInfoList();
      private FeatureSelection m_FormatSelection = new FeatureSelection();
      private DataInfoList m_DIL_DataFormats = new DataInfoList();
      private PackageInfo m_PI_SetupManager = new PackageInfo();
      private PackageInfo m_PI_DownloadManager = new PackageInfo();
      private ProgressInfo m_ProgressInfo = new ProgressInfo();
      private string m_CompanyRepresentationFile = null;
      private DispatcherTimer m_ProgressTimer = new DispatcherTimer();
      private ProgressInfo m_ProgressInfoInstall = new ProgressInfo();
      private int m_ProgressBaseStep = 4;
      private int m_ProgressStepsPerPackage = 30;
      private int m_ProgressPackageIndex = 0;
      private int m_InstallMode = 0;
      private bool m_ResetDiskSpaceMessageRequested = false;
      private bool m_OutOfDiskSpace = false;
      private string m_OutOfDiskSpaceDriveList = "";
      private int m_FinalMessageId = 0;
      private string m_OSName = "Unknown";
      private string m_setupRootPath = "";
      private bool m_isAllowedToCloseOnCancel_Remove = true;
      private bool m_isAllowedToCloseOnCancel_Install = true;

      //=============================================================================

      private ProductInfoList m_ProductInfoList = new ProductInfoList();
      private ProductInfoList m_PatchInfoList = new ProductInfoList();
      private ProductInfo m_SelectedProductInfo = null;
      private ProductInfo m_LicenseProductInfo = null;
      private ProductProperties m_SelectedProductProperties = new ProductProperties();
      /// <summary>
      /// Holds the ordered PageIndex values of the pages this run shows. The command-line handlers
      /// fill it; if it is still empty after them, the constructor falls back to the package
      /// selection page alone.
      /// </summary>
      private List<int> m_DlgPageIdxList = new List<int>();
      private string m_ApplicationToRemove = "";
      private string m_ApplicationToModify = "";
      private string m_ApplicationTarget = "";
      /// <summary>
      /// Maps each argument after the program path to its value. Keys are lower-cased with every
      /// slash removed, and values are the text after the first colon, so "/LANG:de" becomes key
      /// "lang" with value "de". Dictionary.Add throws on a repeated key, so passing the same
      /// switch twice makes the constructor throw.
      /// </summary>
      private Dictionary<string, string> m_commandlineDict = new Dictionary<string, string>();
      /// <summary>
      /// Starts as the current UI culture. The constructor may replace it with a culture built from
      /// the mapped language name.
      /// </summary>
      private CultureInfo m_cultureInfo = CultureInfo.CurrentUICulture;
      private string m_SystemLanguageId = CultureInfo.CurrentUICulture.LCID.ToString();
      private string m_SystemLanguageName = CultureInfo.CurrentUICulture.Name;
      private bool m_LicensePackageSelected = false;
      /// <summary>
      /// The 64-bit and 32-bit keys are opened only on a 64-bit OS; on a 32-bit OS the *Key64
      /// fields stay null. The *KeyDefault fields follow the bitness of the running process.
      /// </summary>
      private RegistryKey m_RegistryLMKey32;
      private RegistryKey m_RegistryLMKey64;
      private RegistryKey m_RegistryLMKeyDefault;
      private RegistryKey m_RegistryCRKey32;
      private RegistryKey m_RegistryCRKey64;
      private RegistryKey m_RegistryCRKeyDefault;
      private RegistryKey m_RegistryCUKey32;
      private RegistryKey m_RegistryCUKey64;
      private RegistryKey m_RegistryCUKeyDefault;
      private bool m_AddDialogUserExperience = false;
      private bool m_ShowCommandButton = false;
      private List<string> m_CommandLines = new List<string>();
      private bool m_ExecInstall = true;
      private string m_CommandInstallPrefix = string.Empty;
      private string m_CommandRemovePrefix = string.Empty;
      private bool m_ParticipateUserExperience = true;
      private List<string> m_CopiedBitmaps = new List<string>();
      private string m_CurrentPackageName = string.Empty;
      private string m_CurrentLanguagePackageName = string.Empty;
      private List<string> m_ExcludeManagerInstallProductIds = new List<string> { "2100", "2101", "2110", "2111", "2112" };
      private UserXmlData m_UserXmlData = new UserXmlData();
      private bool m_isEventCalled_CoreWebView2InitializationCompleted = false;
      private string[] m_commandlineArgs = null;
      /// <summary>
      /// Passed as the registry root to m_LogSettings.Initialize in the constructor.
      /// </summary>
      private string m_RegQuadatoRoot = Constants.reg_QuadatoKey;
      // Licence products are not versioned: their InstallInfo sits right below their own key.
      private string m_RegLicenseRoot = @"Software\QUADATO";
      // INSTALLLOGMODE_VERBOSE, 4096, which is also the LCID Windows gives a culture it does not know.
      private int m_LogMode = (int)MSIInterop.MSIdll.INSTALLLOGMODE.VERBOSE;
      // Every message kind that _OnExternalUI handles.
      private MSIInterop.MSIdll.INSTALLLOGMODE m_MessageFilter =
         MSIInterop.MSIdll.INSTALLLOGMODE.FATALEXIT | MSIInterop.MSIdll.INSTALLLOGMODE.ERROR | MSIInterop.MSIdll.INSTALLLOGMODE.WARNING |
         MSIInterop.MSIdll.INSTALLLOGMODE.USER | MSIInterop.MSIdll.INSTALLLOGMODE.INFO | MSIInterop.MSIdll.INSTALLLOGMODE.FILESINUSE |
         MSIInterop.MSIdll.INSTALLLOGMODE.RESOLVESOURCE | MSIInterop.MSIdll.INSTALLLOGMODE.OUTOFDISKSPACE | MSIInterop.MSIdll.INSTALLLOGMODE.ACTIONSTART |
         MSIInterop.MSIdll.INSTALLLOGMODE.ACTIONDATA | MSIInterop.MSIdll.INSTALLLOGMODE.PROGRESS | MSIInterop.MSIdll.INSTALLLOGMODE.COMMONDATA |
         MSIInterop.MSIdll.INSTALLLOGMODE.INITIALIZE | MSIInterop.MSIdll.INSTALLLOGMODE.TERMINATE | MSIInterop.MSIdll.INSTALLLOGMODE.SHOWDIALOG |
         MSIInterop.MSIdll.INSTALLLOGMODE.RMFILESINUSE | MSIInterop.MSIdll.INSTALLLOGMODE.INSTALLSTART | MSIInterop.MSIdll.INSTALLLOGMODE.INSTALLEND;
      /// <summary>
      /// Holds a position inside m_DlgPageIdxList, not a PageIndex value itself.
      /// </summary>
      private int m_DlgPageCurrentIdx = 0;
      private string m_DataInfoModify = "";
      private string m_selectedApplicationInfoXml = "";
      private string m_selectedApplicationSubDir = "";
      /// <summary>
      /// Stays null until a view is assigned, so the WebView2 completion handler checks it for null
      /// before use.
      /// </summary>
      private WebView2 webView = null;

      //=============================================================================
      //=============================================================================

      public MainWindow()
      {
         // The platform version, handed to the log settings as the version they record under.
         Version thisVersion = new Version(Quadato.Installer.Configurations.Platform.sVersion);
         m_commandlineArgs = Environment.GetCommandLineArgs();
         // Element 0 of GetCommandLineArgs is the program path, so parsing starts at index 1.
         if (m_commandlineArgs.Length > 0)
         {
            string param = "";
            string value = "";
            for (int i = 1; i < m_commandlineArgs.Length; i++)
            {
               if (m_commandlineArgs[i].Contains(":"))
               {
                  // Only the parts before the first and second colon are kept, so "a:b:c" yields
                  // key "a" and value "b".
                  param = m_commandlineArgs[i].Split(':')[0];
                  value = m_commandlineArgs[i].Split(':')[1];
               }
               else
               {
                  param = m_commandlineArgs[i];
                  value = "";
               }

               param = param.ToLower();
               // Replace removes every slash, not only a leading one.
               param = param.Replace("/", "");

               m_commandlineDict.Add(param, value);
            }
         }

         // Takes the sixth raw entry, counting the program path at index 0, whatever its form, as
         // the target application.
         if (m_commandlineArgs.Length >= 6)
         {
            m_ApplicationTarget = m_commandlineArgs[5];
         }

         // Errors while applying the lang switch are swallowed, so start-up goes on with the
         // culture already in place.
         try
         {
            if (m_commandlineDict.ContainsKey("lang"))
            {
               ProcessCommandlineParameter_Lang();
            }
         }
         catch { }

         // The LCID is mapped to a Quadato language id and then to a culture name; the culture is
         // only rebuilt when that name differs.
         m_SystemLanguageId = LanguageTables.sQuadatoLanguage(m_cultureInfo.LCID.ToString());
         m_SystemLanguageName = LanguageTables.sLanguageName(m_SystemLanguageId, true);
         // System name
         if (m_SystemLanguageName != m_cultureInfo.Name) m_cultureInfo = new System.Globalization.CultureInfo(m_SystemLanguageName);
         // Both thread cultures are set before ReloadApplicationResources and InitializeComponent,
         // so resources and XAML strings load in the chosen language.
         Thread.CurrentThread.CurrentCulture = m_cultureInfo;
         Thread.CurrentThread.CurrentUICulture = m_cultureInfo;

         ReloadApplicationResources();
         InitializeComponent();

         m_SelectedProductInfo = new ProductInfo();
         m_LicenseProductInfo = new ProductInfo();

         // Must run before LogFileGetConfig and LogFileOpen below. Mode is verbose, and the root
         // and version come from the fields above.
         m_LogSettings.Initialize(m_RegQuadatoRoot, m_LogMode, 1, thisVersion);

         m_SelectableProducts = new PackageXmlList();
         m_SelectableProducts.Initialize();
         m_setupRootPath = m_SelectableProducts.PackagesRootPath;

         // Win32 is offered only if its package subfolder exists. On a 64-bit OS x64 is added and
         // preselected when its folder exists; otherwise Win32 is preselected.
         if (ExistsSubdir4TargetSystem("Win32")) m_TargetSystems.Add("Win32");
         if (System.Environment.Is64BitOperatingSystem) // 64-bit OS
         {
            if (ExistsSubdir4TargetSystem("x64"))
            {
               m_TargetSystems.Add("x64");
               m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("x64");
            }
            else
            {
               m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("Win32");
            }
            // Both views are opened so that 32-bit and 64-bit registrations can be read apart,
            // whatever the bitness of this process.
            m_RegistryLMKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); // Win32 Node
            m_RegistryLMKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64); // true Win64 Node
            m_RegistryCRKey32 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32); // Win32
            m_RegistryCRKey64 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64); // true Win64
            m_RegistryCUKey32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32); // Win32 node user
            m_RegistryCUKey64 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64); // true Win64 node user
         }
         else // 32 Bit OS
         {
            m_TargetSystems.Selected = m_TargetSystems.ValueList.IndexOf("Win32");
            m_RegistryCRKey32 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
            // On a 32-bit OS the LocalMachine key uses the Default view, which there is the only
            // view.
            m_RegistryLMKey32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            m_RegistryCUKey32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
         }
         m_RegistryLMKeyDefault = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
         m_RegistryCRKeyDefault = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);
         m_RegistryCUKeyDefault = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

         m_LogSettings.LogFileGetConfig();

         m_OSName = GetOSName();
         string[] logmsgOsInfo = GetOsInfo();
         string LogPre = "[Initialize] ";

         // sysLangId keeps the id from before this second mapping pass; it is the one logged as
         // "Detected language-id".
         string sysLangId = m_SystemLanguageId;
         m_SystemLanguageId = LanguageTables.sQuadatoLanguage(m_SystemLanguageId);
         m_SystemLanguageName = LanguageTables.sLanguageName(m_SystemLanguageId, true);

         SetApplicationLogos();

         // The log is opened here, so the start-up lines below follow the configuration read by
         // LogFileGetConfig.
         m_LogSettings.LogFileOpen();
         m_LogSettings.LogFileWriteLine("[++++++++++]");
         m_LogSettings.LogFileWriteLine(LogPre + "Time: " + DateTime.Now.ToString());
         m_LogSettings.LogFileWriteLine(LogPre + "Operating system: " + m_OSName);
         foreach (string msg in logmsgOsInfo)
         {
            m_LogSettings.LogFileWriteLine(LogPre + "MMO Os Property: " + msg);
         }
         m_LogSettings.LogFileWriteLine(LogPre + "Detected language-id: " + sysLangId);
         m_LogSettings.LogFileFlush();

         m_SelectedProductInfo.IsTrial = false;
         // Pages are added in PageIndex order. Indexing by PageIndex.Install on the next lines
         // only works because that entry already exists.
         m_PageButtonControl.Add(new PageButtonControl((int)PageType.SelectPackage, false)); // PageSelectPackage
         m_PageButtonControl.Add(new PageButtonControl((int)PageType.Properties, false)); // PageProperties         
         m_PageButtonControl.Add(new PageButtonControl((int)PageType.Install, false)); // PageInstall
         // m_ShowCommandButton is still false at this point, because the F1 binding is set up only
         // at the end of the constructor. This line therefore always hides the Command button at
         // start.
         if (!m_ShowCommandButton) m_PageButtonControl[(int)PageIndex.Install].ButtonCommand.IsVisible = false;

         m_PageButtonControl.Add(new PageButtonControl((int)PageType.Remove, false)); // PageRemove
         m_PageButtonControl.Add(new PageButtonControl((int)PageType.SelectVersion, false)); // PageSelectVersion
         m_PageButtonControl.Add(new PageButtonControl((int)PageType.UserExperience, false)); // PageUserExperience

         // select
         PageSelectPackage.SelectPackageLogging.DataContext = m_LogSettings;
         // The controls bind to these very instances, so the lists and objects have to be changed
         // in place later. Replacing a field would leave the UI showing the old object.
         PageSelectPackage.SelectPackageTarget.DataContext = m_TargetSystems;
         PageSelectPackage.SelectPackagePackage.DataContext = m_Packages;
         PageSelectPackage.SelectPackageTrialEdu.DataContext = m_SelectedProductInfo;

         // version
         PageSelectVersion.SelectVersionVersion.DataContext = m_Versions;

         SetGuiColorSchemeComboBox();

         PageSelectPackage.SelectPackageGuiColorScheme.DataContext = m_GuiColorSchemeValues;

         SetSetupModeRadioButtons();

         // options, arguments
         PageProperties.PropertiesData.DataContext = m_SelectedProductProperties;

         // install
         PageInstall.InstallExpanderFeaturesData.DataContext = m_SelectedProductProperties;
         // The same product list feeds both the install and the remove list views, so a change
         // shows on both pages.
         PageInstall.InstallExpanderDataListView.ItemsSource = m_ProductInfoList;
         PageInstall.InstallExpanderFeaturesUiLanguagesListView.ItemsSource = m_LIL_AllSelectableLanguages;
         PageInstall.InstallExpanderFeaturesUiLanguagesListView.DataContext = m_CBD_SelectedLanguages;
         PageInstall.InstallExpanderFeaturesDataTypesListView.ItemsSource = m_DIL_DataTypes;
         PageInstall.InstallExpanderFeaturesDataTypesListView.DataContext = m_FeatureSelection;
         // Fills the data formats list before it is bound just below.
         SetDataForDataFormatsListView();
         PageInstall.InstallExpanderDataFormatsListView.ItemsSource = m_DIL_DataFormats;
         PageInstall.InstallExpanderDataFormatsListView.DataContext = m_FormatSelection;
         PageInstall.InstallProgress.DataContext = m_ProgressInfoInstall;

         // remove
         PageRemove.RemoveExpanderDataListView.ItemsSource = m_ProductInfoList;
         PageRemove.RemovePatchExpanderDataListView.ItemsSource = m_PatchInfoList;
         PageRemove.RemoveProgressBar.DataContext = m_ProgressInfoInstall;

         // linking SelectPackgeGrid members Visibility 
         PageSelectPackage.SelectPackageGrid.DataContext = m_PageButtonControl[(int)PageIndex.SelectPackage];
         PageProperties.PropertiesGrid.DataContext = m_PageButtonControl[(int)PageIndex.Properties];
         PageInstall.InstallGrid.DataContext = m_PageButtonControl[(int)PageIndex.Install];
         PageRemove.RemoveGrid.DataContext = m_PageButtonControl[(int)PageIndex.Remove];
         PageSelectVersion.SelectVersionGrid.DataContext = m_PageButtonControl[(int)PageIndex.SelectVersion];
         PageUserExperience.UserExperienceGrid.DataContext = m_PageButtonControl[(int)PageIndex.UserExperience];
         PageProperties.ButtonLastVersion.DataContext = m_SelectedProductProperties;
         PageProperties.InstallUiLanguage.DataContext = m_CBD_SelectedLanguages;
         PageProperties.SetupMode = m_SetupMode;

         m_LogSettings.AddonPath = false;
         UnselectAddonPath();

         string cmdln = "";

         // Logs every raw argument, the program path included, each followed by a space.
         foreach (string cl in m_commandlineArgs)
         {
            cmdln += cl;
            cmdln += " ";
         }

         m_LogSettings.LogFileWriteLine($"{LogPre}Arguments: {cmdln}");

         //LogSettings
         m_LogSettings.LogFileWriteLine($"{LogPre}QUADATO language-id: {m_SystemLanguageId}");
         m_LogSettings.LogFileWriteLine($"{LogPre}QUADATO language-name: {m_SystemLanguageName}");
         m_LogSettings.LogFileFlush();

         // This is the interactive start. The arguments may be none, one that is the lang switch,
         // or two with one of them the prop switch. For example, "/lang:de /prop:x" gives length 3
         // with prop present, so Prop runs before NoParameterOrProp. Any other set is checked for
         // rv, then remove, then modify, in that order of precedence.
         if ((m_commandlineArgs.Length == 1) ||
             ((m_commandlineArgs.Length == 2) && m_commandlineDict.ContainsKey("lang")) ||
             ((m_commandlineArgs.Length == 3) && (m_commandlineDict.ContainsKey("prop"))))
         {
            if ((m_commandlineArgs.Length == 3) && (m_commandlineDict.ContainsKey("prop")))
            {
               ProcessCommandlineParameter_Prop();
            }
            ProcessCommandlineParameter_NoParameterOrProp();
         }
         else if (m_commandlineDict.ContainsKey("rv"))
         {
            ProcessCommandlineParameter_RV();
         }
         else if (m_commandlineDict.ContainsKey("remove"))
         {
            ProcessCommandlineParameter_Remove();
         }
         else if (m_commandlineDict.ContainsKey("modify"))
         {
            ProcessCommandlineParameter_Modify();
         }

         // Covers argument sets that match no branch, or handlers that added no page.
         if (m_DlgPageIdxList.Count <= 0)
         {
            m_DlgPageIdxList.Add((int)PageIndex.SelectPackage);
            m_DlgPageCurrentIdx = 0;
         }

         // Shows the current page, then hides Back on the first listed page and Next on the last
         // one. With a single page, both buttons are hidden on the same entry.
         m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = true;
         m_PageButtonControl[m_DlgPageIdxList[0]].ButtonBack.IsVisible = false;
         m_PageButtonControl[m_DlgPageIdxList[m_DlgPageIdxList.Count - 1]].ButtonNext.IsVisible = false;

         m_ProgressInfo.Reset();
         m_ProgressInfoInstall.Reset();

         Init_F1();
         Init_Save();
      }

      //-----------------------------------------------------------------------------

      /// <summary>
      /// F1, pressed or clicked on a page, shows or hides the install page's Command button, which
      /// writes the msiexec lines of an install to a command file instead of running them. A
      /// modify run has no such lines, so there the button stays hidden.
      /// </summary>
      private void Init_F1()
      {
         CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Help, (sender, e) =>
         {
            m_ShowCommandButton = !m_ShowCommandButton;
            m_PageButtonControl[(int)PageIndex.Install].ButtonCommand.IsVisible = m_ShowCommandButton && m_InstallMode != (int)InstallModeType.i_ModifyQuadato;
         }));
      }

      //-----------------------------------------------------------------------------

      /// <summary>
      /// Ctrl+S saves the log settings for the machine and the colour scheme for the user.
      /// </summary>
      private void Init_Save()
      {
         CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Save, (sender, e) => m_LogSettings.LogFileSetConfig()));
      }

      //-----------------------------------------------------------------------------

      private string SelectFolder(string start, string id)
      {
         // The result falls back to the caller's start path if the dialog is cancelled or throws.
         // A backslash is appended only to the path preselected in the dialog, not to this
         // fallback.
         string folder = start;
         try
         {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = GetStringResource(id);
            if (!start.EndsWith("\\")) { start += "\\"; }
            dlg.SelectedPath = start;
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) folder = dlg.SelectedPath;
         }
         catch (Exception ex)
         {
            m_LogSettings.LogFileWriteLine("[selectFolder] Exception(c): " + ex);
            m_LogSettings.LogFileFlush();
         }
         return (folder);
      }

      //-----------------------------------------------------------------------------

      private string GetCompanyRepresentation(string ext)
      {
         // Tries six paths in order and keeps the first that exists. For company X, product Y, ext
         // ".png" and language "de-DE", the order is: de-DE\X_Y.png, de-DE\X.png,
         // de-DE\default.png, Pictures\X_Y.png, Pictures\X.png, Pictures\default.png. The last is
         // returned even if it does not exist. Null comes back only when an exception interrupts
         // the search.
         string retFilename = null;
         try
         {
            retFilename = AppDomain.CurrentDomain.BaseDirectory + m_SystemLanguageName + "\\" + m_SelectedProductInfo.Company + "_" + m_SelectedProductInfo.ExternalName + ext;
            if (!File.Exists(retFilename))
            {
               retFilename = AppDomain.CurrentDomain.BaseDirectory + m_SystemLanguageName + "\\" + m_SelectedProductInfo.Company + ext;
               if (!File.Exists(retFilename))
               {
                  retFilename = AppDomain.CurrentDomain.BaseDirectory + m_SystemLanguageName + "\\default" + ext;
                  if (!File.Exists(retFilename))
                  {
                     retFilename = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\" + m_SelectedProductInfo.Company + "_" + m_SelectedProductInfo.ExternalName + ext;
                     if (!File.Exists(retFilename))
                     {
                        retFilename = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\" + m_SelectedProductInfo.Company + ext;
                        if (!File.Exists(retFilename))
                        {
                           retFilename = AppDomain.CurrentDomain.BaseDirectory + "Pictures\\default" + ext;
                        }
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            m_LogSettings.LogFileWriteLine("[GetCompanyRepresentation] Exception: " + ex);
         }
         return retFilename;
      }

      //-----------------------------------------------------------------------------

      private bool EnablePackageListCheckbox(bool ena)
      {
         try
         {
            // Walks the list from the end and sets Enabled on every product. Any exception stops
            // the loop silently, and the method returns true in every case.
            int lidx = m_ProductInfoList.Count - 1;
            for (; lidx >= 0; lidx--)
            {
               m_ProductInfoList[lidx].Enabled = ena;
            }
         }
         catch
         {
         }
         return true;
      }

      //-----------------------------------------------------------------------------

      private bool m_gridProgressButtonCancel_Do = false;

      /// <summary>
      /// When the cancel flag is set, the install page shows its CancelReady state, closing is
      /// allowed again, and the method returns true. Otherwise nothing changes and it returns
      /// false.
      /// </summary>
      private bool Exec_gridProgressButtonCancel()
      {
         if (m_gridProgressButtonCancel_Do)
         {
            PageInstall.SetInfo("CancelReady", null);
            m_isAllowedToCloseOnCancel_Install = true;
            return true;
         }
         return false;
      }

      //-----------------------------------------------------------------------------

      private void webView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
      {
         // Records that the event fired at all, whether or not it succeeded.
         m_isEventCalled_CoreWebView2InitializationCompleted = true;

         // Stays 0 when the view or its core is missing. That forces the failure branch even if
         // the event reports success.
         uint cwv2_BrowserProcessId = 0;
         if (webView != null)
         {
            if (webView.CoreWebView2 != null)
            {
               cwv2_BrowserProcessId = webView.CoreWebView2.BrowserProcessId;
            }
         }
         // webView.CoreWebView2InitializationCompleted is subscribed to always
         // therefor we check the event and the core
         if (e.IsSuccess && (cwv2_BrowserProcessId != 0))
         {
            string logmsg = $"[Initialize] WebView2Check: EnsureCoreWebView2Async completed successfully!";
            m_LogSettings.LogFileWriteLine(logmsg);
            m_LogSettings.LogFileFlush();

            // The prerequisite check runs only after a successful start; a failure is only logged.
            CheckPrerequisites(false);
         }
         else
         {
            string logmsg = $"[Initialize] WebView2Check: EnsureCoreWebView2Async failed!";
            m_LogSettings.LogFileWriteLine(logmsg);
            m_LogSettings.LogFileFlush();
         }
      }

      //-----------------------------------------------------------------------------

   } // class
} // namespace
