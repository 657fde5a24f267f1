/*
 * Holds the plain data and UI state the setup window binds to. PackageInfo is a passive record of
 * a package's code, path, name, language, version and sizes. LanguageInfo and ControlAttr raise
 * PropertyChanged only from their Checked/Enabled and IsVisible/IsEnabled setters, so WPF bindings
 * refresh on those alone. Their other setters raise nothing. LanguageInfoList is an observable
 * collection whose Copy and Append add the same LanguageInfo instances to it rather than new ones.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Microsoft.Win32;

using Quadato.Installer.XmlData;




namespace Quadato.SetupManager
{
   // -----------------------------------------------------------------------------

   public class PackageInfo
   {

      //=============================================================================

      private string m_Code;
      private string m_PathName;
      private string m_ApplicationName;
      private string m_LangId;
      private Version m_Version;
      /// <summary>
      /// No unit is applied or checked here; sizes are stored exactly as set.
      /// </summary>
      private long m_ProgSize;
      private long m_DataSize;

      //=============================================================================

      public Version Version
      {
         // None of PackageInfo's setters validate, so null or default values pass through
         // unchanged.
         get { return m_Version; }
         set { m_Version = value; }
      }

      //-----------------------------------------------------------------------------

      public string ProductCode
      {
         get { return m_Code; }
         set { m_Code = value; }
      }

      //-----------------------------------------------------------------------------

      public string PackagePathName
      {
         get { return m_PathName; }
         set { m_PathName = value; }
      }

      //-----------------------------------------------------------------------------

      public string ApplicationName
      {
         get { return m_ApplicationName; }
         set { m_ApplicationName = value; }
      }

      //-----------------------------------------------------------------------------

      public string LanguageId
      {
         get { return m_LangId; }
         set { m_LangId = value; }
      }

      //-----------------------------------------------------------------------------

      public long ProgramSize
      {
         get { return (m_ProgSize); }
         set { m_ProgSize = value; }
      }

      //-----------------------------------------------------------------------------

      public long DataSize
      {
         get { return (m_DataSize); }
         set { m_DataSize = value; }
      }




   } // class PackageInfo






   // -----------------------------------------------------------------------------

   public class LanguageInfo : INotifyPropertyChanged
   {

      //=============================================================================

      private bool m_Checked;
      private bool m_Enabled;
      private int m_Id;
      private string m_Name;
      private string m_Code;

      //=============================================================================

      public LanguageInfo(LanguageInfo li = null)
      {
         // Copies Checked, Id, Name and Code, but not Enabled, so a copy always starts disabled.
         // Handlers on PropertyChanged are not carried over.
         if (li != null)
         {
            m_Checked = li.m_Checked;
            m_Id = li.m_Id;
            m_Name = li.m_Name;
            m_Code = li.m_Code;
         }
      }

      //-----------------------------------------------------------------------------

      public bool Checked
      {
         get { return (m_Checked); }
         // Raises the change even when the value is the same, so bound controls refresh on every
         // assignment.
         set { m_Checked = value; OnPropertyChanged("Checked"); }
      }

      //-----------------------------------------------------------------------------

      public bool Enabled
      {
         get { return (m_Enabled); }
         set { m_Enabled = value; OnPropertyChanged("Enabled"); }
      }

      //-----------------------------------------------------------------------------

      public int Id
      {
         get { return (m_Id); }
         // Id, Name and Code raise no notification, so a bound control keeps showing the old value
         // if they change after binding.
         set { m_Id = value; }
      }

      //-----------------------------------------------------------------------------

      public string Name
      {
         get { return (m_Name); }
         set { m_Name = value; }
      }

      //-----------------------------------------------------------------------------

      public string Code
      {
         get { return (m_Code); }
         set { m_Code = value; }
      }

      //-----------------------------------------------------------------------------

      protected virtual void OnPropertyChanged(string propertyName)
      {
         // Raises nothing while no handler is attached, which is the state before any binding
         // subscribes.
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      //-----------------------------------------------------------------------------

      //=============================================================================

      public event PropertyChangedEventHandler PropertyChanged;

   } // class LanguageInfo






   // -----------------------------------------------------------------------------

   public class LanguageInfoList : ObservableCollection<LanguageInfo>
   {

      //=============================================================================

      public LanguageInfoList(LanguageInfo li = null)
      {
         // An optional first item. Passing null yields an empty list.
         if (li != null) this.Add(li);

      }

      //-----------------------------------------------------------------------------

      public void Copy(LanguageInfoList lil)
      {
         // Clear raises a Reset notification, then the items are added one by one. The items are
         // the same objects as in the source, so changing Checked in one list shows in the other.
         // Copying a list onto itself leaves it empty, because Clear runs before the items are
         // read.
         this.Clear();
         Append(lil);
      }

      //-----------------------------------------------------------------------------

      public void Append(LanguageInfoList lil)
      {
         // A null argument throws here. Each Add raises its own CollectionChanged event.
         if (lil.Count > 0)
         {
            foreach (LanguageInfo li in lil) { this.Add(li); }
         }
      }

      //-----------------------------------------------------------------------------

   } // class LanguageInfoList






   // -----------------------------------------------------------------------------

   public class ControlAttr : INotifyPropertyChanged
   {
      private bool m_IsVisible;

      //-----------------------------------------------------------------------------

      public ControlAttr(bool v = true, bool e = true)
      {
         // With no arguments, a control starts visible and enabled.
         m_IsVisible = v;
         m_IsEnabled = e;
      }

      //=============================================================================

      public bool IsVisible
      {
         get { return (m_IsVisible); }
         set { m_IsVisible = value; OnPropertyChanged("IsVisible"); }
      }

      //-----------------------------------------------------------------------------

      private bool m_IsEnabled;

      //-----------------------------------------------------------------------------

      public bool IsEnabled
      {
         // Setting the property notifies bound controls even when the value does not change.
         get { return (m_IsEnabled); }
         set { m_IsEnabled = value; OnPropertyChanged("IsEnabled"); }
      }

      //-----------------------------------------------------------------------------

      protected virtual void OnPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      //-----------------------------------------------------------------------------

      //=============================================================================

      public event PropertyChangedEventHandler PropertyChanged;

   } // class ControlAttr


} // namespace
