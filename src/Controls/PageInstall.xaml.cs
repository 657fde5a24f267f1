/*
 * Code-behind for a WPF install page that shows one of ten info text blocks at a time and toggles
 * the progress, feature and data areas. SetInfo treats each block's XAML text as a format
 * template: it saves that template in m_LastInfoText and m_LastInfoControl before writing
 * formatted text over it. On the next call it writes the template back to the previous block
 * before showing a new one. Because of this, placeholders such as {0} are still present for later
 * formatting, and the two fields must stay paired across calls. The other public methods each
 * switch visibility, expansion or height on named elements and keep no state of their own.
 */
using System.Windows;
using System.Windows.Controls;
using Quadato.SetupManager;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaction logic for PageInstall.xaml
    /// </summary>
    public partial class PageInstall : System.Windows.Controls.UserControl
    {
        public PageInstall()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unformatted text of the block SetInfo last showed, saved before any formatting so it can
        /// be written back; null until a recognized block name has been passed.
        /// </summary>
        string m_LastInfoText = null;
        /// <summary>
        /// Name of the block whose template is held in m_LastInfoText; while null, SetInfo has
        /// nothing to restore.
        /// </summary>
        string m_LastInfoControl = null;
        /// <summary>
        /// Starts as Dark and is only stored and returned through the property; no method shown
        /// here reads it.
        /// </summary>
        int m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;
        public int CurrentGuiColorScheme { get { return m_CurrentGuiColorScheme; } set { m_CurrentGuiColorScheme = value; } }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Works in three steps: hide all ten blocks, write the saved template back to the
        /// previously shown block, then show and optionally format the requested one. A null or
        /// unknown control name leaves every block hidden and keeps the saved pair unchanged.
        /// Example: if a block's template is "{0} ready", passing text "App" displays "App ready",
        /// and the next call restores "{0} ready" to that block.
        /// </summary>
        public void SetInfo(string control = null, string text = null)
        {
            // Default
            InstallInfoInstall.Visibility = Visibility.Hidden;
            InstallInfoInstalling.Visibility = Visibility.Hidden;
            InstallInfoInstallReady.Visibility = Visibility.Hidden;
            InstallInfoOutOfDiskSpace.Visibility = Visibility.Hidden;
            InstallInfoOutOfDiskSpaceM.Visibility = Visibility.Hidden;
            InstallInfoModify.Visibility = Visibility.Hidden;
            InstallInfoModifying.Visibility = Visibility.Hidden;
            InstallInfoModifyReady.Visibility = Visibility.Hidden;
            InstallInfoCancelPrepare.Visibility = Visibility.Hidden;
            InstallInfoCancelReady.Visibility = Visibility.Hidden;

            // Restore text
            if (m_LastInfoControl != null)
            {
                // CompareTo returns 0 only for an equal string under the current culture's rules,
                // and it is case-sensitive, so "install" matches no block.
                if (m_LastInfoControl.CompareTo("Install") == 0)
                    InstallInfoInstall.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("Installing") == 0)
                    InstallInfoInstalling.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("InstallReady") == 0)
                    InstallInfoInstallReady.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("OutOfDiskSpace") == 0)
                    InstallInfoOutOfDiskSpace.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("OutOfDiskSpaceM") == 0)
                    InstallInfoOutOfDiskSpaceM.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("Modify") == 0)
                    InstallInfoModify.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("Modifying") == 0)
                    InstallInfoModifying.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("ModifyReady") == 0)
                    InstallInfoModifyReady.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("CancelPrepare") == 0)
                    InstallInfoCancelPrepare.Text = m_LastInfoText;
                else if (m_LastInfoControl.CompareTo("CancelReady") == 0)
                    InstallInfoCancelReady.Text = m_LastInfoText;
            }

            // Process requests
            if (control != null)
            {
                if (control.CompareTo("Install") == 0)
                {
                    m_LastInfoControl = control;
                    // Install is shown with its text unchanged; any text argument is ignored for
                    // this block.
                    m_LastInfoText = InstallInfoInstall.Text;
                    InstallInfoInstall.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("Installing") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoInstalling.Text;
                    // The template is formatted even when text is null, where {0} becomes empty.
                    // That result is written only when text is not null, so a null text leaves the
                    // raw template visible.
                    string showText = string.Format(m_LastInfoText, text);
                    if (text != null)
                        InstallInfoInstalling.Text = showText;
                    InstallInfoInstalling.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("InstallReady") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoInstallReady.Text;
                    // For this block and the five that follow, formatting happens only when text
                    // is given. With null text, the template itself is assigned back, and the
                    // visible text is the same.
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoInstallReady.Text = showText;
                    InstallInfoInstallReady.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("OutOfDiskSpace") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoOutOfDiskSpace.Text;
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoOutOfDiskSpace.Text = showText;
                    InstallInfoOutOfDiskSpace.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("OutOfDiskSpaceM") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoOutOfDiskSpaceM.Text;
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoOutOfDiskSpaceM.Text = showText;
                    InstallInfoOutOfDiskSpaceM.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("Modify") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoModify.Text;
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoModify.Text = showText;
                    InstallInfoModify.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("Modifying") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoModifying.Text;
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoModifying.Text = showText;
                    InstallInfoModifying.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("ModifyReady") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoModifyReady.Text;
                    string showText = m_LastInfoText;
                    if (text != null)
                        showText = string.Format(showText, text);
                    InstallInfoModifyReady.Text = showText;
                    InstallInfoModifyReady.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("CancelPrepare") == 0)
                {
                    // Like Install, the two cancel blocks are shown without formatting, and the
                    // text argument is ignored.
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoCancelPrepare.Text;
                    InstallInfoCancelPrepare.Visibility = Visibility.Visible;
                }
                else if (control.CompareTo("CancelReady") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText = InstallInfoCancelReady.Text;
                    InstallInfoCancelReady.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Null clears the message to an empty string instead of leaving the previous message in
        /// place.
        /// </summary>
        public void SetMessage(string msg = null)
        {
            if (msg != null)
            {
                InstallMessage.Text = msg;
            }
            else
            {
                InstallMessage.Text = "";
            }
        }

        /// <summary>
        /// Height is derived from MaxHeight set in XAML: with MaxHeight 400, large gives 400 and
        /// otherwise 200.
        /// </summary>
        public void ResizeInstallExpanderDataListView(bool large)
        {
            if (large)
            {
                InstallExpanderDataListView.Height = InstallExpanderDataListView.MaxHeight;
            }
            else
            {
                InstallExpanderDataListView.Height = InstallExpanderDataListView.MaxHeight / 2;
            }
        }

        /// <summary>
        /// Switches the master data info and both feature list views together, so they always share
        /// one visibility.
        /// </summary>
        public void FeaturesIsVisible(bool isVisible)
        {
            if (isVisible)
            {
                InstallExpanderMasterDataInfo.Visibility = Visibility.Visible;
                InstallExpanderDataFormatsListView.Visibility = Visibility.Visible;
                InstallExpanderFeaturesDataTypesListView.Visibility = Visibility.Visible;
            }
            else
            {
                InstallExpanderMasterDataInfo.Visibility = Visibility.Hidden;
                InstallExpanderDataFormatsListView.Visibility = Visibility.Hidden;
                InstallExpanderFeaturesDataTypesListView.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Always hides the progress bar, whatever the argument, and toggles only the progress
        /// text. Use ProgressIsVisible to show the bar.
        /// </summary>
        public void ProgressTextIsVisible(bool isVisible)
        {
            InstallProgressBar.Visibility = Visibility.Hidden;
            if (isVisible)
            {
                InstallProgress.Visibility = Visibility.Visible;
            }
            else
            {
                InstallProgress.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows or hides the progress text and progress bar together.
        /// </summary>
        public void ProgressIsVisible(bool isVisible)
        {
            if (isVisible)
            {
                InstallProgress.Visibility = Visibility.Visible;
                InstallProgressBar.Visibility = Visibility.Visible;
            }
            else
            {
                InstallProgress.Visibility = Visibility.Hidden;
                InstallProgressBar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only sets whether the data expander is open; its visibility is not changed.
        /// </summary>
        public void ActivateExpanderData(bool activate)
        {
            if (activate)
            {
                InstallExpanderButton.IsExpanded = true;
            }
            else
            {
                InstallExpanderButton.IsExpanded = false;
            }
        }

        /// <summary>
        /// The features expander ends collapsed in both branches. Only its container's visibility
        /// follows the argument, so call ExpandExpanderFeatures afterwards to open it.
        /// </summary>
        public void ActivateExpanderFeatures(bool activate)
        {
            if (activate)
            {
                InstallExpanderFeaturesControl.Visibility = Visibility.Visible;
                InstallExpanderFeaturesButton.IsExpanded = false;
            }
            else
            {
                InstallExpanderFeaturesControl.Visibility = Visibility.Hidden;
                InstallExpanderFeaturesButton.IsExpanded = false;
            }
        }

        /// <summary>
        /// Opens or closes the features expander without changing the visibility of its container,
        /// which ActivateExpanderFeatures controls.
        /// </summary>
        public void ExpandExpanderFeatures(bool expand )
        {
            if (expand)
                InstallExpanderFeaturesButton.IsExpanded = true;
            else
                InstallExpanderFeaturesButton.IsExpanded = false;
        }

        public void FeatureSelectionSelectAll(bool b)
        {
        }

        private void InstallExpanderFeaturesUiLanguagesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

    }
}
