/*
 * Holds bindable data for a feature list: DataInfo describes one feature, DataInfoList is an
 * observable collection of them, and FeatureSelection carries one shared flag. Only Checked,
 * Enabled and AllSelected raise PropertyChanged, so bound views refresh for those; a later change
 * to Feature, Name or MaxPath sends no notification and bound views keep the old value.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Collections.ObjectModel;

namespace Quadato.SetupManager
{
    /// <summary>
    /// A class to hold the information of a feature.
    /// </summary>
    public class DataInfo : INotifyPropertyChanged
    {
        private bool m_Checked;
        private bool m_Enabled;
        private string m_Feature;
        private string m_Name;
        private string m_MaxPath;

        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                m_Checked = value;
                // The event fires on every set, even when the value is unchanged.
                this.OnPropertyChanged("Checked");
            }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        public string Feature
        {
            get { return m_Feature; }
            set { m_Feature = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string MaxPath
        {
            get { return m_MaxPath; }
            set { m_MaxPath = value; }
        }

        #region INotifyPropertyChanged Members

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raises only when at least one handler is attached; otherwise the change is silent.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// A class to hold the dependant status of feature's selection to others.
    /// </summary>
    public class FeatureSelection : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true; the constructor sets it again through the property, which raises
        /// PropertyChanged before anyone can have subscribed.
        /// </summary>
        private bool m_AllSelected = true;
        public FeatureSelection()
        {
            AllSelected = true;
        }

        public bool AllSelected
        {
            get { return m_AllSelected; }
            set
            {
                m_AllSelected = value;
                this.OnPropertyChanged("AllSelected");
            }
        }

        #region INotifyPropertyChanged Members

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// Adding or removing items raises collection-change notifications, so a bound list view
    /// updates without extra code.
    /// </summary>
    public class DataInfoList : ObservableCollection<DataInfo>
    {
    public DataInfoList()
        {
        }
    }
}
