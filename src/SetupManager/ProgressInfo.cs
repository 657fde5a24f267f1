/*
 * Holds the state of a progress display. Value and Maximum announce their changes for binding,
 * while the flags and step size are plain fields that callers read and write without notification.
 * Reset returns it to a start state of 0 out of 100 with step 10.
 */
using System.ComponentModel;

namespace Quadato.SetupManager {
    public class ProgressInfo : INotifyPropertyChanged {
        private double m_Value = 0;
        /// <summary>
        /// Stays 0, and m_Up stays false, until Reset or a setter runs.
        /// </summary>
        private double m_Maximum = 0;
        private double m_Step;
        private bool m_ScriptInProgress = false;
        private bool m_EnableActionData = false;
        private bool m_Up;

        /// <summary>
        /// Fields are set directly, so only Value is announced. A listener on Maximum isn't told of
        /// the reset to 100.
        /// </summary>
        public void Reset() {
            m_Value = 0;
            m_ScriptInProgress = false;
            m_Up = true;
            m_Maximum = 100; 
            m_Step = 10;
            OnPropertyChanged("Value");
        }
        public double Value {
            get { return m_Value; }
            set { 
                    m_Value = value; 
                    OnPropertyChanged("Value"); 
                }
        }
        public bool ScriptInProgress {
            get { return m_ScriptInProgress; }
            set { m_ScriptInProgress = value; }
        }
        public bool EnableActionData {
            get { return m_EnableActionData; }
            set { m_EnableActionData = value; }
        }
        public bool Up {
            get { return m_Up; }
            set { m_Up = value; }
        }
        public double Maximum {
            get { return m_Maximum; }
            set { m_Maximum = value; OnPropertyChanged("Maximum"); }
        }
        public double Step {
            get { return m_Step; }
            set { m_Step = value; }
        }
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
