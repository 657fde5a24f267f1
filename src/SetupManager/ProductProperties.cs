/*
 * Holds one Property object per known installer setting, and callers fill them by setting name
 * through SetProperty. Each slot is an instance created with this object, so SetProperty and Clear
 * change it in place and listeners learn of the change through that Property's own events. The
 * slot setters replace the instance without raising any event here. IsLastVersionSelectable is the
 * only member that raises PropertyChanged on this object.
 */
using System;
using System.ComponentModel;

namespace Quadato.SetupManager {
    public class ProductProperties : INotifyPropertyChanged {

        public ProductProperties() { }

        /// <summary>
        /// Copies name, value, standard value, type and visibility into the slot whose setting name
        /// equals name exactly. Any other name is ignored and leaves every slot unchanged. The
        /// names are split across two if/else chains, but no name appears in both, so one call
        /// fills at most one slot.
        /// </summary>
        public void SetProperty(string name, string value, string std, string product, int typ, bool isVisible) {
            if (name.CompareTo("ESS_CMDSYSTEMROOT") == 0) {
                // Each assignment raises that Property's own change event, except StandardValue,
                // which has no notification.
                m_SystemRoot.PropertyName = name;
                m_SystemRoot.PropertyValue = value;
                m_SystemRoot.Type = typ;
                m_SystemRoot.StandardValue = std;
                m_SystemRoot.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDDATACFGROOT") == 0) {
                m_AddonRoot.PropertyName = name;
                m_AddonRoot.PropertyValue = value;
                m_AddonRoot.Type = typ;
                m_AddonRoot.StandardValue = std;
                // AddonRoot is always hidden, whatever isVisible says.
                m_AddonRoot.IsVisible = false;
            }
            else if (name.CompareTo("ESS_CMDDATAROOT") == 0) {
                m_DataRoot.PropertyName = name;
                m_DataRoot.PropertyValue = value;
                m_DataRoot.Type = typ;
                m_DataRoot.StandardValue = std;
                m_DataRoot.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDDATAROOTWRK") == 0) {
                m_DataRootWrk.PropertyName = name;
                m_DataRootWrk.PropertyValue = value;
                m_DataRootWrk.Type = typ;
                m_DataRootWrk.StandardValue = std;
                m_DataRootWrk.IsVisible = isVisible;
            }
            if (name.CompareTo("ESS_CMDCOMPANYCODE") == 0) {
                m_CustomerCode.PropertyName = name;
                m_CustomerCode.PropertyValue = value;
                m_CustomerCode.Type = typ;
                m_CustomerCode.StandardValue = std;
                m_CustomerCode.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDCOMPANYSETTINGS") == 0) {
                m_CompanySettings.PropertyName = name;
                m_CompanySettings.PropertyValue = value;
                m_CompanySettings.Type = typ;
                m_CompanySettings.StandardValue = std;
                m_CompanySettings.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDSTATIONSETTINGS") == 0) {
                m_StationSettings.PropertyName = name;
                m_StationSettings.PropertyValue = value;
                m_StationSettings.Type = typ;
                m_StationSettings.StandardValue = std;
                m_StationSettings.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDUSERSETTINGS") == 0) {
                m_UserSettings.PropertyName = name;
                m_UserSettings.PropertyValue = value;
                m_UserSettings.Type = typ;
                m_UserSettings.StandardValue = std;
                m_UserSettings.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDMEASUREMENT") == 0) {
                m_Measurement.PropertyName = name;
                m_Measurement.PropertyValue = value;
                m_Measurement.Type = typ;
                m_Measurement.StandardValue = std;
                m_Measurement.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDONLINEHELP") == 0) {
                m_OnlineHelp.PropertyName = name;
                m_OnlineHelp.PropertyValue = value;
                m_OnlineHelp.Type = typ;
                m_OnlineHelp.StandardValue = std;
                m_OnlineHelp.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_GUICOLORSCHEME") == 0) {
                m_GUIColorScheme.PropertyName = name;
                m_GUIColorScheme.PropertyValue = value;
                m_GUIColorScheme.Type = typ;
                m_GUIColorScheme.StandardValue = std;
                m_GUIColorScheme.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDDATAFORMATS") == 0) {
                m_DataFormats.PropertyName = name;
                m_DataFormats.PropertyValue = value;
                m_DataFormats.Type = typ;
                m_DataFormats.StandardValue = std;
                m_DataFormats.IsVisible = isVisible;
            }
            else if (name.CompareTo("ESS_CMDINSTALLLANGUAGES") == 0) {
                m_InstallLanguages.PropertyName = name;
                m_InstallLanguages.PropertyValue = value;
                m_InstallLanguages.Type = typ;
                m_InstallLanguages.StandardValue = std;
                m_InstallLanguages.IsVisible = isVisible;
            }
        }
        /// <summary>
        /// Replacing a slot raises nothing here. Listeners attached to the old instance stay on it
        /// and don't see changes to the new one.
        /// </summary>
        public Property SystemRoot {
            get { return m_SystemRoot; }
            set { m_SystemRoot = value; }
        }
        public Property AddonRoot {
            get { return m_AddonRoot; }
            set { m_AddonRoot = value; }
        }
        public Property DataRoot {
            get { return m_DataRoot; }
            set { m_DataRoot = value; }
        }
        public Property DataRootWrk {
            get { return m_DataRootWrk; }
            set { m_DataRootWrk = value; }
        }
        public Property CustomerCode {
            get { return m_CustomerCode; }
            set { m_CustomerCode = value; }
        }
        public Property CompanySettings {
            get { return m_CompanySettings; }
            set { m_CompanySettings = value; }
        }
        public Property StationSettings {
            get { return m_StationSettings; }
            set { m_StationSettings = value; }
        }
        public Property UserSettings {
            get { return m_UserSettings; }
            set { m_UserSettings = value; }
        }
        public Property Measurement {
            get { return m_Measurement; }
            set { m_Measurement = value; }
        }
        public Property OnlineHelp {
            get { return m_OnlineHelp; }
            set { m_OnlineHelp = value; }
        }
        public Property GUIColorScheme {
            get { return m_GUIColorScheme; }
            set { m_GUIColorScheme = value; }
        }
        public Property DataFormats {
            get { return m_DataFormats; }
            set { m_DataFormats = value; }
        }
        public Property InstallLanguages {
            get { return m_InstallLanguages; }
            set { m_InstallLanguages = value; }
        }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsLastVersionSelectable {
            get { return m_LastVersionSelectable; }
            set { m_LastVersionSelectable = value;  OnPropertyChanged("IsLastVersionSelectable"); }
        }
        /// <summary>
        /// Clears each slot in place rather than replacing it, so listeners on the existing
        /// instances see every field reset. The flag is set through its property so the reset is
        /// announced.
        /// </summary>
        public void Clear() {
            m_SystemRoot.Clear();
            m_AddonRoot.Clear();
            m_DataRoot.Clear();
            m_DataRootWrk.Clear();
            m_CustomerCode.Clear();
            m_CompanySettings.Clear();
            m_StationSettings.Clear();
            m_UserSettings.Clear();
            m_Measurement.Clear();
            m_OnlineHelp.Clear();
            m_GUIColorScheme.Clear();
            m_DataFormats.Clear();
            m_InstallLanguages.Clear();
            IsLastVersionSelectable = false;
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created once with this object; SetProperty and Clear only change their fields.
        /// </summary>
        private Property m_SystemRoot = new Property();
        private Property m_AddonRoot = new Property();
        private Property m_DataRoot = new Property();
        private Property m_DataRootWrk = new Property();
        private Property m_CustomerCode = new Property();
        private Property m_CompanySettings = new Property();
        private Property m_StationSettings = new Property();
        private Property m_UserSettings = new Property();
        private Property m_Measurement = new Property();
        private Property m_OnlineHelp = new Property();
        private Property m_GUIColorScheme = new Property();
        private Property m_DataFormats = new Property();
        private Property m_InstallLanguages = new Property();
        private bool m_LastVersionSelectable = false;
    }
}
