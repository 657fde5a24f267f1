/*
 * Holds one installer setting: its name, numeric type, value, current, standard and last values,
 * and whether it is shown. PropertyName, Type, PropertyValue, CurrentValue and IsVisible raise
 * PropertyChanged on every assignment, even when the value is the same. StandardValue and
 * LastValue are stored without notification.
 */
using System.ComponentModel;

namespace Quadato.SetupManager {
    public class Property : INotifyPropertyChanged {
        private string m_XmlName;
        private int m_XmlType;
        private string m_XmlValue;
        private string m_StandardValue;
        private string m_LastValue;
        private string m_CurrentValue;
        private bool m_isVisible;
        public string PropertyName {
            get {
                return m_XmlName;
            }
            set {
                m_XmlName = value;
                OnPropertyChanged("PropertyName");
            }
        }
        public int Type {
            get {
                return m_XmlType;
            }
            set {
                m_XmlType = value;
                OnPropertyChanged("Type");
            }
        }
        public string PropertyValue {
            get {
                return m_XmlValue;
            }
            set {
                m_XmlValue = value;
                OnPropertyChanged("PropertyValue");
            }
        }
        public string CurrentValue {
            get {
                return m_CurrentValue;
            }
            set {
                m_CurrentValue = value;
                OnPropertyChanged("CurrentValue");
            }
        }
        public string StandardValue {
            get {
                return m_StandardValue;
            }
            set {
                m_StandardValue = value;
            }
        }
        public string LastValue {
            get {
                return m_LastValue;
            }
            set {
                m_LastValue = value;
            }
        }
        public bool IsVisible {
            get {
                return m_isVisible;
            }
            set {
                m_isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }
        /// <summary>
        /// Resets every field through its property, so a listener gets one event for each notifying
        /// field. Type becomes -1, and the strings become empty rather than null.
        /// </summary>
        public void Clear() {
            PropertyName = "";
            PropertyValue = "";
            Type = -1;
            CurrentValue = "";
            StandardValue = "";
            LastValue = "";
            IsVisible = false;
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
    }
}
