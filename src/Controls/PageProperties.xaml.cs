/*
 * Drives a setup page that switches which path and settings fields are visible and editable
 * according to the setup mode, and colors labels and inputs according to the GUI color scheme. The
 * brush fields are filled by SetLabelColors and then read by every method that paints controls, so
 * they must be set before any painting runs. ResetControlColorAttributes first applies the
 * setup-mode layout and then repaints, so its foreground choices win over those of
 * SetControlSetupMode. The system-root lock flag is only read, never applied when assigned; it
 * takes effect on the next LockProperties, ResetControlColorAttributes or SetControlSetupMode
 * call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Quadato.SetupManager;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaction logic for PageProperties.xaml
    /// </summary>
    public partial class PageProperties : UserControl
    {
        /// <summary>
        /// When true, the program-root field and its button are kept read-only or disabled and
        /// painted with the locked brush; assigning it through SystemRootLocked repaints nothing by
        /// itself.
        /// </summary>
        private bool                  m_SystemRootIsLocked   = false;
        /// <summary>
        /// These brushes stay null until SetLabelColors runs; the constructor calls it before any
        /// method that assigns them to controls.
        /// </summary>
        private System.Windows.Media.Brush m_LabelForeground     = null;
        private System.Windows.Media.Brush m_EditForeground      = null;
        private System.Windows.Media.Brush m_LockedForeground    = null;
        private System.Windows.Media.Brush m_EditBackground      = null;
        private System.Windows.Media.Brush m_LockedBackground    = null;
        /// <summary>
        /// Stored as an int and compared only with GuiColorScheme.Dark, so any other value selects
        /// the light palette.
        /// </summary>
        private int                   m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;
        /// <summary>
        /// Chooses the field layout in SetControlSetupMode; Standard is the starting value.
        /// </summary>
        private SetupMode             m_SetupMode             = SetupMode.Standard;

        public PageProperties()
        {
            InitializeComponent();
            // The brushes must exist before the next call paints controls, otherwise the controls
            // would receive null brushes.
            SetLabelColors();
            ResetControlColorAttributes();
            // Runs the layout again after the repaint, so in Standard mode the program-root and
            // work-folder fields end with the locked foreground that the repaint had replaced with
            // the edit foreground.
            SetControlSetupMode();
        }

        public bool SystemRootLocked
        {
            get
            {
                return m_SystemRootIsLocked;
            }
            set
            {
                // Only stores the flag; the controls change on the next call of LockProperties,
                // ResetControlColorAttributes or SetControlSetupMode.
                m_SystemRootIsLocked = value;
            }
        }

        public int CurrentGuiColorScheme
        {
            get
            {
                return m_CurrentGuiColorScheme;
            }
            set
            {
                m_CurrentGuiColorScheme = value;
                // The palette is rebuilt before repainting so the repaint uses the new brushes;
                // unlike the constructor, no second layout pass follows, so here the repaint's
                // foregrounds stay.
                SetLabelColors();
                ResetControlColorAttributes();
            }
        }

        public SetupMode SetupMode
        {
            get
            {
                return m_SetupMode;
            }
            set
            {
                m_SetupMode = value;
                // Only reapplies the layout; foregrounds that SetControlSetupMode does not assign
                // itself keep their old brushes.
                SetControlSetupMode();
            }
        }

        /// <summary>
        /// Sets the colors of the labels, depending on the Gui color scheme.
        /// </summary>
        private void SetLabelColors()
        {
            // Both palettes share the locked brushes and the black edit foreground; they differ in
            // label foreground (white on dark, black on light) and edit background (light gray
            // versus white).
            if (m_CurrentGuiColorScheme == (int)GuiColorScheme.Dark)
            {
                m_LabelForeground  = System.Windows.Media.Brushes.White;
                m_EditForeground   = System.Windows.Media.Brushes.Black;
                m_LockedForeground = System.Windows.Media.Brushes.DarkGray;
                m_EditBackground   = System.Windows.Media.Brushes.LightGray;
                m_LockedBackground = System.Windows.Media.Brushes.DarkGray;
            }
            else
            {
                m_LabelForeground  = System.Windows.Media.Brushes.Black;
                m_EditForeground   = System.Windows.Media.Brushes.Black;
                m_LockedForeground = System.Windows.Media.Brushes.DarkGray;
                m_EditBackground   = System.Windows.Media.Brushes.White;
                m_LockedBackground = System.Windows.Media.Brushes.DarkGray;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public void LockProperties()
        {
            // The program-root field and its button are first made editable with the edit
            // foreground, so an earlier lock is undone whenever the flag is now false.
            PropertiesProgramRoot.IsReadOnly           = false;
            PropertiesProgramRoot.IsEnabled            = true;
            PropertiesProgramRootButton.IsEnabled      = true;
            PropertiesProgramRoot.Foreground           = m_EditForeground;

            // A locked system root overrides the values just set: read-only, disabled and the
            // locked foreground.
            if (m_SystemRootIsLocked == true)
            {
                PropertiesProgramRoot.IsReadOnly        = true;
                PropertiesProgramRoot.IsEnabled         = false;
                PropertiesProgramRootButton.IsEnabled   = false;
                PropertiesProgramRoot.Foreground        = m_LockedForeground;
            }

            // The customer code and both unit radio buttons are enabled regardless of the lock
            // flag.
            PropertiesCustomerCode.IsReadOnly           = false;
            PropertiesCustomerCode.IsEnabled            = true;

            PropertiesMmRadioButton.IsEnabled        = true;
            PropertiesInchRadioButton.IsEnabled      = true;
        }

        public void ResetControlColorAttributes()
        {
            // The layout runs first so the foregrounds below replace any that SetControlSetupMode
            // set; in Standard mode, for example, the work-folder field ends with the edit
            // foreground, not the locked one.
            SetControlSetupMode();

            PropertiesProgramRootDescription.Foreground = m_LabelForeground;
            // The program root alone follows the lock flag; every other input painted here gets
            // the edit foreground.
            if (m_SystemRootIsLocked == true)
            {
                PropertiesProgramRoot.Foreground = m_LockedForeground;
            }
            else
            {
                PropertiesProgramRoot.Foreground = m_EditForeground;

            }
            PropertiesDataRootDescription.Foreground = m_LabelForeground;
            PropertiesDataRoot.Foreground            = m_EditForeground;
            PropertiesDataRootWorkDescription.Foreground = m_LabelForeground;
            PropertiesDataRootWork.Foreground        = m_EditForeground;

            PropertiesUserSettingsDescription.Foreground = m_LabelForeground;
            PropertiesUserSettings.Foreground            = m_EditForeground;
            PropertiesStationSettingsDescription.Foreground = m_LabelForeground;
            PropertiesStationSettings.Foreground            = m_EditForeground;
            PropertiesCompanySettingsDescription.Foreground = m_LabelForeground;
            PropertiesCompanySettings.Foreground            = m_EditForeground;

            PropertiesCustomerCodeDescription.Foreground = m_LabelForeground;
            PropertiesCustomerCode.Foreground            = m_EditForeground;

            // Every repaint clears and collapses the error text, so a color-scheme change also
            // dismisses a shown error.
            PropertiesError.Text                         = "";
            PropertiesError.Visibility                   = Visibility.Collapsed;
        }

        public void LanguagesIsVisible(bool isVisible)
        {
            // The cast throws if the combo box's DataContext holds a type other than ComboBoxData;
            // a null DataContext falls into the hidden branch.
            ComboBoxData model = (ComboBoxData)InstallUiLanguage.DataContext;
            // With nothing to choose, the label and the combo are collapsed whatever isVisible
            // says.
            if ((model == null) || (model.IsEmpty == true))
            {
                PropertiesUILanguageDescription.Visibility = Visibility.Collapsed;
                InstallUiLanguage.Visibility               = Visibility.Collapsed;
            }
            else
            {
                // Both branches keep the label and the combo visible; the flag only switches
                // between enabled with edit brushes and disabled with locked brushes.
                if (isVisible == true)
                {
                    PropertiesUILanguageDescription.Visibility = Visibility.Visible;
                    InstallUiLanguage.Visibility               = Visibility.Visible;
                    InstallUiLanguage.IsEnabled                = true;
                    InstallUiLanguage.Foreground               = m_EditForeground;
                    InstallUiLanguage.Background               = m_EditBackground;
                }
                else
                {
                    PropertiesUILanguageDescription.Visibility = Visibility.Visible;
                    InstallUiLanguage.Visibility               = Visibility.Visible;
                    InstallUiLanguage.IsEnabled                = false;
                    InstallUiLanguage.Foreground               = m_LockedForeground;
                    InstallUiLanguage.Background               = m_LockedBackground;
                }
            }
        }

        public void LanguageSelectionComboIsEnabled(bool isEnabled)
        {
            // Works like LanguagesIsVisible but without the null-or-empty check, so the row is
            // shown even when the combo has no entries.
            if (isEnabled == true)
            {
                PropertiesUILanguageDescription.Visibility = Visibility.Visible;
                InstallUiLanguage.Visibility               = Visibility.Visible;
                InstallUiLanguage.IsEnabled                = true;
                InstallUiLanguage.Foreground               = m_EditForeground;
                InstallUiLanguage.Background               = m_EditBackground;
            }
            else
            {
                PropertiesUILanguageDescription.Visibility = Visibility.Visible;
                InstallUiLanguage.Visibility               = Visibility.Visible;
                InstallUiLanguage.IsEnabled                = false;
                InstallUiLanguage.Foreground               = m_LockedForeground;
                InstallUiLanguage.Background               = m_LockedBackground;
            }
        }

        public void SetControlSetupMode()
        {
            // Standard shows the program root and the work folder, both disabled with the locked
            // foreground, plus the Install button, and shows the language row disabled if it has
            // entries; a mode other than Standard or UserDefined changes nothing.
            if (m_SetupMode == SetupMode.Standard)
            {
                LanguagesIsVisible(false);

                ButtonInstall.Visibility = Visibility.Visible;
                ButtonNext.Visibility    = Visibility.Collapsed;
    
                PropertiesProgramRootDescription.Visibility = Visibility.Visible;
                PropertiesProgramRootDescription.IsEnabled  = false;
                PropertiesProgramRoot.Visibility            = Visibility.Visible;
                PropertiesProgramRoot.IsEnabled             = false;
                PropertiesProgramRoot.Foreground            = m_LockedForeground;
                PropertiesProgramRootButton.Visibility      = Visibility.Visible;
                PropertiesProgramRootButton.IsEnabled       = false;

                // The add-on root row is collapsed in both handled modes.
                PropertiesAddonRootDescription.Visibility   = Visibility.Collapsed;
                PropertiesAddonRoot.Visibility              = Visibility.Collapsed;
                PropertiesAddonRootButton.Visibility        = Visibility.Collapsed;

                PropertiesDataRootDescription.Visibility    = Visibility.Collapsed;
                PropertiesDataRoot.Visibility               = Visibility.Collapsed;
                PropertiesDataRootButton.Visibility         = Visibility.Collapsed;

                PropertiesDataRootWorkDescription.Visibility = Visibility.Visible;
                PropertiesDataRootWorkDescription.IsEnabled  = false; 
                PropertiesDataRootWork.Visibility            = Visibility.Visible;
                PropertiesDataRootWork.IsEnabled             = false;
                PropertiesDataRootWork.Foreground            = m_LockedForeground;
                PropertiesDataRootWorkButton.Visibility      = Visibility.Visible;
                PropertiesDataRootWorkButton.IsEnabled       = false;

                PropertiesUserSettingsDescription.Visibility = Visibility.Collapsed;
                PropertiesUserSettings.Visibility            = Visibility.Collapsed;
                PropertiesUserSettingsButton.Visibility      = Visibility.Collapsed;

                PropertiesStationSettingsDescription.Visibility = Visibility.Collapsed;
                PropertiesStationSettings.Visibility            = Visibility.Collapsed;
                PropertiesStationSettingsButton.Visibility      = Visibility.Collapsed;

                PropertiesCompanySettingsDescription.Visibility = Visibility.Collapsed;
                PropertiesCompanySettings.Visibility            = Visibility.Collapsed;
                PropertiesCompanySettingsButton.Visibility      = Visibility.Collapsed;
            }
            else
            if (m_SetupMode == SetupMode.UserDefined)
            {
                // UserDefined shows every row except the add-on root, swaps Install for Next and
                // enables the language combo when it has entries.
                LanguagesIsVisible(true);
                
                ButtonInstall.Visibility = Visibility.Collapsed;
                ButtonNext.Visibility    = Visibility.Visible;

                PropertiesProgramRootDescription.Visibility = Visibility.Visible;
                // While the system root is locked, these controls are not touched here, so they
                // keep their earlier enabled state and foreground; after a Standard layout, for
                // example, they stay disabled.
                if (SystemRootLocked == false)
                    PropertiesProgramRootDescription.IsEnabled  = true;
                PropertiesProgramRoot.Visibility            = Visibility.Visible;
                if (SystemRootLocked == false)
                    PropertiesProgramRoot.IsEnabled             = true;
                if (SystemRootLocked == false)
                    PropertiesProgramRoot.Foreground            = m_EditForeground;
                PropertiesProgramRootButton.Visibility      = Visibility.Visible;
                if (SystemRootLocked == false)
                    PropertiesProgramRootButton.IsEnabled       = true;

                PropertiesAddonRootDescription.Visibility   = Visibility.Collapsed;
                PropertiesAddonRoot.Visibility              = Visibility.Collapsed;
                PropertiesAddonRootButton.Visibility        = Visibility.Collapsed;

                // The data root and the three settings rows only get Visibility in this file;
                // their IsEnabled is never set here, so they keep their initial state.
                PropertiesDataRootDescription.Visibility    = Visibility.Visible;
                PropertiesDataRoot.Visibility               = Visibility.Visible;
                PropertiesDataRootButton.Visibility         = Visibility.Visible;

                PropertiesDataRootWorkDescription.Visibility = Visibility.Visible;
                // The work folder is re-enabled explicitly because Standard mode disables it.
                PropertiesDataRootWorkDescription.IsEnabled  = true;
                PropertiesDataRootWork.Visibility       = Visibility.Visible;
                PropertiesDataRootWork.IsEnabled        = true;
                PropertiesDataRootWork.Foreground       = m_EditForeground;          
                PropertiesDataRootWorkButton.Visibility = Visibility.Visible;
                PropertiesDataRootWorkButton.IsEnabled  = true;

                PropertiesUserSettingsDescription.Visibility = Visibility.Visible;
                PropertiesUserSettings.Visibility            = Visibility.Visible;
                PropertiesUserSettingsButton.Visibility      = Visibility.Visible;

                PropertiesStationSettingsDescription.Visibility = Visibility.Visible;
                PropertiesStationSettings.Visibility            = Visibility.Visible;
                PropertiesStationSettingsButton.Visibility      = Visibility.Visible;

                PropertiesCompanySettingsDescription.Visibility = Visibility.Visible;
                PropertiesCompanySettings.Visibility            = Visibility.Visible;
                PropertiesCompanySettingsButton.Visibility      = Visibility.Visible;
            }
        }
    }
}
