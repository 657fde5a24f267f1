using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Quadato.SetupManager
{
    /// <summary>
    /// The pages' buttons, choices and check boxes. Their events rise to the page area of
    /// MainWindow.xaml, where the name of the control that raised them says what to do.
    /// </summary>
    public partial class MainWindow : Window
    {
        // Whether the package chosen on the package page loaded.
        private bool m_PackageLoaded = false;

        private void Page_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = (FrameworkElement)e.OriginalSource;
            switch (source.Name)
            {
                case "ButtonNext":
                    NextPage();
                    break;
                case "ButtonBack":
                    ShowPage(m_DlgPageCurrentIdx - 1);
                    break;
                case "ButtonCancel":
                case "InstallButtonCancel":
                case "RemoveButtonCancel":
                case "InstallButtonFinish":
                case "RemoveButtonFinish":
                    Close();
                    break;
                case "ButtonStandard":
                    SetStandardPropertiesToCurrent();
                    break;
                case "ButtonLastVersion":
                    SetLastVersionPropertiesToCurrent();
                    break;
                case "ButtonInstall":
                    // In Standard mode the properties page installs directly.
                    if (source == PageProperties.ButtonInstall)
                    {
                        if (!LeavePage((int)PageIndex.Properties))
                            break;
                        ShowPage(m_DlgPageIdxList.IndexOf((int)PageIndex.Install));
                    }
                    Install();
                    break;
                case "ButtonModify":
                    RunOnInstallPage(ModifyApplicationComponents, m_ProductInfoList[0].ProductName, "Modifying", "ModifyReady", "OutOfDiskSpaceM");
                    break;
                case "ButtonCommand":
                    // The msiexec lines of the install go to a command file instead of being run.
                    m_CommandLines.Clear();
                    AddCommandsToProductInfo();
                    m_LogSettings.WriteCommandFile(m_CommandLines, m_SelectedProductInfo.ExternalName, m_SelectedProductInfo.ProductVersion);
                    break;
                case "ButtonRemove":
                    Remove();
                    break;
                case "ButtonRebootYes":
                    Process.Start("shutdown.exe", "/r /t 0");
                    Close();
                    break;
                case "ButtonRebootNo":
                    PageRemove.RebootIsVisible(false);
                    PageInstall.InstallReboot.Visibility = Visibility.Collapsed;
                    break;
                case "ButtonEdu":
                    // RegisterUrl is a pattern that takes the RegisterKey.
                    Process.Start(string.Format(m_SelectedProductInfo.RegisterUrl, m_SelectedProductInfo.RegisterKey));
                    break;
                default:
                    // A "..." button of the properties page carries its property.
                    Property property = source.Tag as Property;
                    if (property != null)
                        property.CurrentValue = SelectFolder(property.CurrentValue, "ID_SelectFolder");
                    break;
            }
        }

        private void Page_Checked(object sender, RoutedEventArgs e)
        {
            switch (((FrameworkElement)e.OriginalSource).Name)
            {
                case "SelectSetupModeStandart":
                    m_SetupMode = SetupMode.Standard;
                    PageProperties.SetupMode = m_SetupMode;
                    break;
                case "SelectSetupModeUserdefined":
                    m_SetupMode = SetupMode.UserDefined;
                    PageProperties.SetupMode = m_SetupMode;
                    break;
            }
        }

        private void Page_Unchecked(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)e.OriginalSource).Name == "SelectPackageAddonPath")
                UnselectAddonPath();
        }

        private void Page_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            switch (((FrameworkElement)e.OriginalSource).Name)
            {
                case "SelectPackageTarget":
                    // Only the interactive install offers packages; its start fills the list itself.
                    if (m_TargetSystems.Selected >= 0 && m_InstallMode == (int)InstallModeType.i_InstallQuadato)
                        SetApplicationSelectionComboBox();
                    break;
                case "SelectPackagePackage":
                    // The chosen package is loaded at once, so that its details, logos and trial
                    // panel show while it is chosen; Next goes on only when it loaded.
                    m_PackageLoaded = false;
                    if (PageSelectPackage.SelectPackagePackage.SelectedItem != null)
                    {
                        m_selectedApplicationSubDir = (string)PageSelectPackage.SelectPackagePackage.SelectedItem;
                        m_PackageLoaded = CreateProductInfoList();
                        if (!m_PackageLoaded)
                            PageSelectPackage.SetMessages(File.Exists(m_selectedApplicationInfoXml) ? "FileCorrupt" : "FileNotFound", m_selectedApplicationInfoXml);
                    }
                    break;
                case "SelectPackageGuiColorScheme":
                    GetGuiColorSchemeComboBox();
                    m_LogSettings.LogFileSetConfig4CurrentUser();
                    break;
                case "SelectVersionVersion":
                    if (m_Versions.Selected >= 0)
                        NewVersion();
                    break;
            }
        }

        /// <summary>
        /// Cancel and closing the window end the setup before a run; during one the window stays
        /// open and the run is asked to stop after the current package.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!m_isAllowedToCloseOnCancel_Install || !m_isAllowedToCloseOnCancel_Remove)
            {
                e.Cancel = true;
                m_gridProgressButtonCancel_Do = true;
                PageInstall.SetInfo("CancelPrepare");
            }
        }

        /// <summary>
        /// Hides the page left and shows the page at position dlgPageIdx of the page list.
        /// </summary>
        private void ShowPage(int dlgPageIdx)
        {
            m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = false;
            m_DlgPageCurrentIdx = dlgPageIdx;
            m_PageButtonControl[m_DlgPageIdxList[m_DlgPageCurrentIdx]].Page.IsVisible = true;
            if (m_DlgPageIdxList[m_DlgPageCurrentIdx] == (int)PageIndex.Install && m_InstallMode == (int)InstallModeType.i_InstallQuadato)
                PageInstall.SetInfo("Install");
        }

        private void NextPage()
        {
            if (LeavePage(m_DlgPageIdxList[m_DlgPageCurrentIdx]))
                ShowPage(m_DlgPageCurrentIdx + 1);
        }

        /// <summary>
        /// What a page does before it is left forward; false keeps it shown.
        /// </summary>
        private bool LeavePage(int page)
        {
            if (page == (int)PageIndex.SelectPackage)
            {
                // The system root lock that the chosen package may set and the setup mode are
                // applied to the properties page.
                if (!m_PackageLoaded)
                    return false;
                PageProperties.LockProperties();
                PageProperties.SetupMode = m_SetupMode;
            }
            else if (page == (int)PageIndex.Properties)
            {
                if (!CheckApplicationProperties(m_SelectedProductProperties))
                    return false;
                string diskSpace = CheckDiskSpace();
                if (diskSpace.Length > 0)
                {
                    PageProperties.PropertiesError.Text = diskSpace;
                    PageProperties.PropertiesError.Visibility = Visibility.Visible;
                    return false;
                }
            }
            else if (page == (int)PageIndex.SelectVersion)
            {
                NewVersion();
            }
            return true;
        }

        /// <summary>
        /// Runs an install or a modify on the install page, with its texts and progress, and then
        /// offers Finish. A cancelled run shows the cancel text that it set itself.
        /// </summary>
        private void RunOnInstallPage(Func<bool> run, string name, string running, string ready, string outOfDiskSpace)
        {
            BeginRun(m_PageButtonControl[(int)PageIndex.Install]);
            m_isAllowedToCloseOnCancel_Install = false;
            PageInstall.SetMessage();
            PageInstall.SetInfo(running, name);
            PageInstall.ProgressIsVisible(true);
            bool completed = run();
            m_isAllowedToCloseOnCancel_Install = true;
            if (completed)
                PageInstall.SetInfo(m_OutOfDiskSpace ? outOfDiskSpace : ready, name);
            EndRun(m_PageButtonControl[(int)PageIndex.Install]);
        }

        private void Install()
        {
            if (!IsNoOtherInstallationActive())
                PageInstall.SetMessage(GetStringResource("ID_ErrorOtherInstallationActive"));
            else if (!IsInstallApplicationComponentsAllowed())
                PageInstall.SetMessage(GetInstallApplicationComponentsErrorString());
            else
                RunOnInstallPage(InstallApplicationComponents, m_SelectedProductInfo.ProductName, "Installing", "InstallReady", "OutOfDiskSpace");
        }

        /// <summary>
        /// Removes the checked products and, when its removal is allowed, the checked patch.
        /// </summary>
        private void Remove()
        {
            bool products = IsRemoveApplicationComponentsAllowed();
            bool patch = IsRemovePatchAllowed();
            if (!products && !patch)
            {
                if (m_ProductInfoList.Count > 0)
                    PageRemove.SetMessage(GetRemoveApplicationComponentsErrorString());
                return;
            }
            BeginRun(m_PageButtonControl[(int)PageIndex.Remove]);
            m_isAllowedToCloseOnCancel_Remove = false;
            PageRemove.SetMessage();
            PageRemove.SetInfo("Removing");
            bool completed = !products || RemoveApplicationComponents(m_ProductInfoList);
            if (completed && patch)
                completed = RemoveApplicationComponents(m_PatchInfoList);
            m_isAllowedToCloseOnCancel_Remove = true;
            if (completed)
                PageRemove.SetInfo("RemoveReady");
            EndRun(m_PageButtonControl[(int)PageIndex.Remove]);
        }

        /// <summary>
        /// While a run goes on only Cancel is offered, and the package choice is locked.
        /// </summary>
        private void BeginRun(PageButtonControl buttons)
        {
            m_gridProgressButtonCancel_Do = false;
            buttons.ButtonBack.IsVisible = false;
            buttons.ButtonInstall.IsVisible = false;
            buttons.ButtonModify.IsVisible = false;
            buttons.ButtonCommand.IsVisible = false;
            buttons.ButtonRemove.IsVisible = false;
            EnablePackageListCheckbox(false);
        }

        private void EndRun(PageButtonControl buttons)
        {
            buttons.ButtonCancel.IsVisible = false;
            buttons.ButtonFinish.IsVisible = true;
        }
    }
}
