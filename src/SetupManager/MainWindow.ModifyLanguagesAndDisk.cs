/*
 * Changes which language and data features of already installed MSI products are present, reads
 * the installed products and patches back from the registry and MSI, and checks free disk space
 * for a selection. ModifyApplicationComponents walks m_ProductInfoList and builds an
 * ADDLOCAL/REMOVE command line for each checked package from the language and data selections. It
 * passes that line to MsiConfigureProductEx while a dispatcher timer drives the progress bar. The
 * two SetProductInfoList overloads fill m_ProductInfoList, and through SetPatchInfoList also
 * m_PatchInfoList, from registry and MSI data. The language methods turn setup XML or stored
 * product properties into LanguageInfoList selections in which languages that must stay are
 * disabled. CheckDiskSpace totals the required bytes per drive root from GetTotalSize and
 * SizeOfCheckedGuiPackages and returns a warning text when a drive falls short.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Quadato.Installer.Configurations; 
using Quadato.Installer.XmlData;
using MSIInterop;
using Microsoft.Win32;

namespace Quadato.SetupManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //----------------------------------------------------------------------
        #region // Modify comonents
        //----------------------------------------------------------------------
        bool ModifyApplicationComponents()
        {
            // These four strings are computed once and reused for every package, and langUiId is
            // later stored as the InstallLanguages property of the shared package.
            string dataTypeList = GetFeatureStringFromList(m_DIL_DataTypes, "");
            string dataFormatList = GetFeatureStringFromList(m_DIL_DataFormats, "neutral");
            string langInstId = GetLanguageStringFromList(m_LIL_AllAvailableLanguages, false);
            string langUiId = GetLanguageStringFromList(m_LIL_AllAvailableLanguages, true);
            // data components
            string dataTypesAdd = GetDataFeaturesToAdd(m_DIL_DataTypes, m_DataInfoModify);
            // dataTypesAdd holds Data_ features that are checked now but absent from
            // m_DataInfoModify, and dataTypesRemove holds those unchecked but present; both are
            // comma-separated and are later cut down for each package to the features it really
            // has.
            string dataTypesRemove = GetDataFeaturesToRemove(m_DIL_DataTypes, m_DataInfoModify);
            // update package number
            int packageCount = GetModifyPackageCount();
            // Each package gets 15 * 32 = 480 progress steps, so with packageCount 3 the bar runs
            // from 0 to 1440; the package index and base step are reset for the new run.
            m_ProgressInfoInstall.Value = 0;
            m_ProgressStepsPerPackage = 15 * 32;
            m_ProgressInfoInstall.Maximum = packageCount * m_ProgressStepsPerPackage;
            m_ProgressPackageIndex = 0;
            m_ProgressBaseStep = 4;
            // timer for progress
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            // Every 250 ms the dispatcher timer calls ProgressEvent; each return path of this
            // method stops the timer again.
            timer.Tick += new EventHandler(ProgressEvent);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Start();
            // handles
            IntPtr InternalHandle = System.IntPtr.Zero;
            MSIdll.InstallUIHandler externalUI = new MSIdll.InstallUIHandler(_OnExternalUI);
            m_LogSettings.LogSetMsiLogging();
            // MSI's own dialog is switched off except for source resolution, and messages matching
            // m_MessageFilter go to _OnExternalUI instead; the handler is registered again right
            // before each configure call.
            MSIdll.MsiSetInternalUI(MSIdll.INSTALLUILEVEL.INSTALLUILEVEL_NONE | MSIdll.INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref InternalHandle);
            MSIdll.MsiSetExternalUI(externalUI, m_MessageFilter, IntPtr.Zero);
            // These working strings are reassigned for every package that is processed, so nothing
            // from a previous package carries over into the next command line.
            string availableFeatures = "";
            string addFeatures = "";
            string remFeatures = "";
            string cmdLine = "";
            string targetFeatures = "";
            // Unchecked products, and products whose type has no case in the switch, are passed
            // over; packages are modified one after another in list order.
            foreach (ProductInfo pd in m_ProductInfoList)
            {
                if (pd.Checked)
                {
                    switch (pd.Type)
                    {
                        case (int)ProductType.Shared:
                            {
                                // For the shared package the language features come from
                                // m_LIL_AllSelectableLanguages: every checked language is added
                                // and every unchecked one removed, whatever is installed now.
                                availableFeatures = GetMsiFeaturesByUuid(pd.ProductCode);
                                addFeatures = GetLanguageFeaturesToAdd();
                                remFeatures = GetLanguageFeaturesToRemove();
                                // The command line starts with the properties stored for this
                                // product, then appends the target feature string, ADDLOCAL and
                                // REMOVE, each separated by a single space; for example "A=1" with
                                // an empty targetFeatures and the add list "AVLng_de,AVLng_fr"
                                // becomes A=1 ADDLOCAL="AVLng_de,AVLng_fr".
                                cmdLine = GetPropertyStringFromRegistry(pd);
                                targetFeatures = GetFeatureString(langInstId, dataTypeList, dataFormatList, langUiId);
                                if (targetFeatures.Length > 0)
                                {
                                    if (cmdLine.Length > 0) cmdLine += " ";
                                    cmdLine += targetFeatures;
                                }
                                if (addFeatures.Length > 0)
                                {
                                    if (cmdLine.Length > 0) cmdLine += " ";
                                    cmdLine += "ADDLOCAL=\"" + addFeatures + "\"";
                                }
                                if (remFeatures.Length > 0)
                                {
                                    if (cmdLine.Length > 0) cmdLine += " ";
                                    cmdLine += "REMOVE=\"" + remFeatures + "\"";
                                }
                                // This spins with no sleep until IsQuadatoRunning(0) returns 0, so
                                // it blocks the UI thread and keeps one core busy for the whole
                                // wait.
                                while (IsQuadatoRunning(0) != 0)
                                {
                                }
                                // Progress info is reset, and the command line is logged and
                                // flushed before the call, so the log already holds it while MSI
                                // works.
                                m_ProgressInfo.Reset();
                                // StatusInt 12 marks the package while it is being changed, and 2
                                // marks it when the call has succeeded.
                                pd.StatusInt = 12;
                                m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pd.ProductCode);
                                m_LogSettings.LogFileWriteLine("[Modify] CmdLine: " + cmdLine);
                                m_LogSettings.LogFileFlush();
                                MSIdll.MsiSetExternalUI(externalUI, m_MessageFilter, IntPtr.Zero);
                                // A failed or cancelled call stops the run before the property is
                                // stored.
                                if (ModifyFailed(pd, MSIdll.MsiConfigureProductEx(pd.ProductCode, 999, MSIdll.INSTALLSTATE.DEFAULT, cmdLine)))
                                {
                                    timer.Stop();
                                    return false;
                                }
                                // The UI-language list is written back only after success, under
                                // the same property name that GetAvailableLanguageInfoReg reads.
                                SetPropertyByUuid(pd.ProductCode, "InstallLanguages", langUiId);
                                pd.StatusInt = 2;
                                m_LogSettings.LogFileFlush();
                                // The MSI log of this call is appended after the flush, so the
                                // package's MSI output sits between its start line and its
                                // completed line.
                                m_LogSettings.LogAppendMsiLogFile();
                                m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pd.ProductCode + " completed");
                                m_LogSettings.LogFileFlush();
                                // A true result from Exec_gridProgressButtonCancel stops the run
                                // with false; it is consulted only between packages, so a package
                                // already handed to MSI finishes first.
                                if (Exec_gridProgressButtonCancel())
                                {
                                    timer.Stop();
                                    return false;
                                }
                            }
                            break;
                        // Four product types share this branch, which differs from the shared one
                        // in how the feature lists are made and which property is stored
                        // afterwards.
                        case (int)ProductType.SharedData:
                        case (int)ProductType.ApplicationData:
                        case (int)ProductType.Addon:
                        case (int)ProductType.Update:
                            {
                                // Packages here are touched only when installed, and their add and
                                // remove lists keep only the names FindInList finds in the
                                // package's own feature list; for example dataTypesAdd
                                // "Data_A,Data_B" with only Data_B present gives
                                // ADDLOCAL="Data_B".
                                if (IsApplicationInstalled(pd.ProductCode))
                                {
                                    availableFeatures = GetMsiFeaturesByUuid(pd.ProductCode);
                                    addFeatures = GetAvailableFeatures(availableFeatures, dataTypesAdd);
                                    remFeatures = GetAvailableFeatures(availableFeatures, dataTypesRemove);
                                    cmdLine = GetPropertyStringFromRegistry(pd);
                                    targetFeatures = GetFeatureString(langInstId, dataTypeList, dataFormatList, langUiId);
                                    if (targetFeatures.Length > 0)
                                    {
                                        if (cmdLine.Length > 0) cmdLine += " ";
                                        cmdLine += targetFeatures;
                                    }
                                    if (addFeatures.Length > 0)
                                    {
                                        if (cmdLine.Length > 0) cmdLine += " ";
                                        cmdLine += "ADDLOCAL=\"" + addFeatures + "\"";
                                    }
                                    if (remFeatures.Length > 0)
                                    {
                                        if (cmdLine.Length > 0) cmdLine += " ";
                                        cmdLine += "REMOVE=\"" + remFeatures + "\"";
                                    }
                                    while (IsQuadatoRunning(0) != 0)
                                    {
                                    }
                                    m_ProgressInfo.Reset();
                                    pd.StatusInt = 12;
                                    m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pd.ProductCode);
                                    m_LogSettings.LogFileWriteLine("[Modify] CmdLine: " + cmdLine);
                                    m_LogSettings.LogFileFlush();
                                    MSIdll.MsiSetExternalUI(externalUI, m_MessageFilter, IntPtr.Zero);
                                    // A failed or cancelled call stops the run before the property is
                                    // stored.
                                    if (ModifyFailed(pd, MSIdll.MsiConfigureProductEx(pd.ProductCode, 999, MSIdll.INSTALLSTATE.DEFAULT, cmdLine)))
                                    {
                                        timer.Stop();
                                        return false;
                                    }
                                    // Data-like packages record the full checked data type list as
                                    // DataTypes rather than a language property.
                                    SetPropertyByUuid(pd.ProductCode, "DataTypes", dataTypeList);
                                    pd.StatusInt = 2;
                                    m_LogSettings.LogFileFlush();
                                    m_LogSettings.LogAppendMsiLogFile();
                                    m_LogSettings.LogFileWriteLine("[Modify] Modifying MsiPackage: " + pd.ProductCode + " completed");
                                    m_LogSettings.LogFileFlush();
                                    if (Exec_gridProgressButtonCancel())
                                    {
                                        timer.Stop();
                                        return false;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            // update progress bar
            m_ProgressInfoInstall.Value = packageCount * m_ProgressStepsPerPackage;
            timer.Stop();
            return true;
        }
        /// <summary>
        /// A configure result other than 0, or 3010 for a restart, is logged and shown, and the
        /// package stays as it was; it then returns true.
        /// </summary>
        bool ModifyFailed(ProductInfo pd, int configureResult)
        {
            if (configureResult == 0 || configureResult == 3010)
                return false;
            // Only the log gets the numeric result; the install page shows the generic
            // ID_ErrorInstallationIncomplete text.
            m_LogSettings.LogFileWriteLine("[Modify] " + Convert.ToString(configureResult) + "=MsiConfigureProductEx()");
            m_LogSettings.LogFileFlush();
            // Status 1 is the same value SetProductInfoList gives to a freshly read product.
            pd.StatusInt = 1;
            PageInstall.SetMessage(GetStringResource("ID_ErrorInstallationIncomplete"));
            return true;
        }
        //----------------------------------------------------------------------
        /// <summary>
        /// This keeps the comma-separated names in tocheck that FindInList finds in available, in
        /// their original order. An empty tocheck splits into one empty entry, and that entry is
        /// kept only if FindInList matches an empty name.
        /// </summary>
        string GetAvailableFeatures(string available, string tocheck)
        {
            string featureList = "";
            string[] checkStrings = tocheck.Split(new char[] { ',' });
            // Example: tocheck "Data_A,Data_B" with only Data_B found gives "Data_B"; when nothing
            // is found the result is empty, and the caller then leaves that part out of the
            // command line.
            foreach (string cs in checkStrings){
                if (FindInList(available, cs)){
                    if (featureList.Length > 0) featureList += ",";
                    featureList += cs;
                }
            }
            return featureList;
        }
        //----------------------------------------------------------------------
        string GetMsiFeaturesByUuid(string code)
        {
            // Feature names are joined with ';', for example "Main;Data_A"; a product with no
            // features yields an empty string because the first enumeration call already fails.
            string features = "";
            // Each name is read into a 256-character buffer, and parentBuffer receives the parent
            // feature, which is not used.
            StringBuilder featureBuffer = new StringBuilder(256);
            StringBuilder parentBuffer = new StringBuilder(256);
            int featureIndex = 0;
            // Indexes are requested from 0 upward, and the loop ends on the first non-zero result,
            // so features come back in MSI enumeration order.
            while(MSIdll.MsiEnumFeatures(code, featureIndex, featureBuffer, parentBuffer) == 0)
            {
                if (features.Length > 0) features += ";";
                features += featureBuffer.ToString();
                featureIndex++;
            }
            return features;
        }
        //----------------------------------------------------------------------
        string GetDataFeaturesToAdd(DataInfoList dataList, string dataStringList)
        {
            // Checked data types that dataStringList does not contain are listed with the Data_
            // prefix; for example checked A and B with dataStringList holding A gives "Data_B".
            string sDataString = "";
            foreach (DataInfo dataInfo in dataList)
            {
                if (dataInfo.Checked)
                {
                    if (!FindInList(dataStringList, dataInfo.Feature))
                    {
                        if (sDataString.Length > 0) sDataString += ",";
                        sDataString += "Data_" + dataInfo.Feature;
                    }
                }
            }
            return sDataString;
        }
        //----------------------------------------------------------------------
        string GetDataFeaturesToRemove(DataInfoList dataList, string dataStringList)
        {
            // Unchecked types that dataStringList still holds are listed for removal, so no type
            // appears in both this result and that of GetDataFeaturesToAdd.
            string sDataString = "";
            foreach (DataInfo dataInfo in dataList)
            {
                if (!dataInfo.Checked)
                {
                    if (FindInList(dataStringList, dataInfo.Feature))
                    {
                        if (sDataString.Length > 0) sDataString += ",";
                        sDataString += "Data_" + dataInfo.Feature;
                    }
                }
            }
            return sDataString;
        }
        //----------------------------------------------------------------------
        string GetLanguageFeaturesToAdd()
        {
            // Every checked selectable language is listed as AVLng_ plus its code, for example
            // codes de and fr give "AVLng_de,AVLng_fr", regardless of what is installed already.
            string sLanguageString = "";
            foreach (LanguageInfo langInfo in m_LIL_AllSelectableLanguages)
            {
                if (langInfo.Checked)
                {
                    if (sLanguageString.Length > 0) sLanguageString += ",";
                    sLanguageString += "AVLng_" + langInfo.Code;
                }
            }
            return sLanguageString;
        }
        //----------------------------------------------------------------------
        string GetLanguageFeaturesToRemove()
        {
            // Every unchecked selectable language is listed, so the add list and the remove list
            // together cover each entry exactly once.
            string sLanguageString = "";
            foreach (LanguageInfo langInfo in m_LIL_AllSelectableLanguages)
            {
                if (!langInfo.Checked)
                {
                    if (sLanguageString.Length > 0) sLanguageString += ",";
                    sLanguageString += "AVLng_" + langInfo.Code;
                }
            }
            return sLanguageString;
        }
        //----------------------------------------------------------------------
        bool SetProductInfoList(string regAppName, bool checkInUse)
        {
            try
            {
                // Both lists are cleared first, so a false result can leave them empty or holding
                // only the products read before the failure.
                m_ProductInfoList.Clear();
                m_PatchInfoList.Clear();
                // ProductCodes is a ';'-separated list whose outer ';' are trimmed off, so
                // ";{A};{B};" gives two codes.
                string key = Constants.reg_UninstallKey + @"\" + regAppName;
                using RegistryKey regKey = GetRegistryBaseLM().OpenSubKey(key);
                if(regKey != null)
                {
                    // A missing registry value makes GetValue return null and ToString throw,
                    // which the catch below turns into a logged false.
                    string ucodes = regKey.GetValue("ProductCodes").ToString();
                    string appCode = regKey.GetValue("ProductCode").ToString();
                    ucodes = ucodes.Trim(new char[]{';'});
                    string[] uCodeArray = ucodes.Split(new char[]{';'});
                    string vers = regKey.GetValue("RegpathVersion").ToString();
                    string prodLogo = regKey.GetValue("ProductLogo").ToString();
                    string compLogo = regKey.GetValue("CompanyLogo").ToString();
                    string compLogoBack = regKey.GetValue("CompanyLogoBack").ToString();
                    string usedUuids = GetUsedUuids(vers, appCode);
                    foreach (string uuid in uCodeArray)
                    {
                        // Codes that MSI does not report as installed are skipped, so the list
                        // holds only installed products.
                        if (IsApplicationInstalled(uuid))
                        {
                            ProductInfo pdata = new ProductInfo();
                            // bufLen is passed by reference to MsiGetProductInfo together with the
                            // 512-character buffer that receives the product name.
                            UInt32 bufLen = 512;
                            pdata.Type = 0;
                            string sValue = GetPropertyByUuid(uuid, "ApplicationType");
                            // Type stays 0 when the ApplicationType property is absent.
                            if (sValue != null)
                                pdata.Type = Convert.ToInt32(sValue);
                            StringBuilder buffer = new StringBuilder((int)bufLen);
                            MSIdll.MsiGetProductInfo(uuid, "ProductName", buffer, ref bufLen);
                            pdata.ProductName = buffer.ToString();
                            pdata.ExternalName = GetPropertyByUuid(uuid, "ApplicationName");
                            pdata.InstalledProductVersion = GetVersionOfInstalledApplication(uuid);
                            pdata.InstalledTargetSystem = GetTargetSystemOfInstalledApplication(uuid);
                            pdata.ProductCode = uuid;
                            pdata.InternalId = GetPropertyByUuid(uuid, "ApplicationId");
                            pdata.Description = GetStringResource("ID_Description_" + pdata.InternalId);
                            pdata.Checked = true;
                            pdata.Enabled = true;
                            pdata.StatusInt = 1;
                            // The application package also supplies the logos and is copied into
                            // m_SelectedProductInfo; if several codes have that type, the last one
                            // read wins.
                            if (pdata.Type == (int)ProductType.Application)
                            {
                                // set logos for page main and gui
                                pdata.CompanyLogo = compLogo;
                                pdata.CompanyLogoBack = compLogoBack;
                                pdata.ProductLogo = prodLogo;
                                m_SelectedProductInfo.Copy(pdata);
                                SetApplicationLogos();
                            }
                            if (checkInUse)
                            {
                                // Only when checkInUse is set does a code found in usedUuids make
                                // the product unchecked with status 20 instead of 1.
                                if (FindInList(usedUuids, uuid))
                                {
                                    pdata.Checked = false;
                                    pdata.StatusInt = 20;
                                }
                            }
                            m_ProductInfoList.Add(pdata);
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[SetProductInfoList] Exception(b): " + e);
                m_LogSettings.LogFileFlush();
                return false;
            }
            return true;
        }
        //----------------------------------------------------------------------
        bool SetProductInfoList(string codeList, string vers)
        {
            try
            {
                m_ProductInfoList.Clear();
                m_PatchInfoList.Clear();
                // This overload takes the codes from codeList instead of the registry, does not
                // set Type, and resets the patch fields; vers is only passed on to
                // SetPatchInfoList.
                string ucodes = codeList.Trim(new char[]{';'});
                string[] uCodeArray = ucodes.Split(new char[]{';'});
                foreach (string uuid in uCodeArray)
                {
                    if (IsApplicationInstalled(uuid))
                    {
                        ProductInfo pdata = new ProductInfo();
                        UInt32 bufLen = 512;
                        StringBuilder buffer = new StringBuilder((int)bufLen);
                        MSIdll.MsiGetProductInfo(uuid, "ProductName", buffer, ref bufLen);
                        pdata.ExternalName = GetPropertyByUuid(uuid, "ApplicationName");
                        pdata.InstalledProductVersion = GetVersionOfInstalledApplication(uuid);
                        pdata.InstalledTargetSystem = GetTargetSystemOfInstalledApplication(uuid);
                        pdata.ProductName = buffer.ToString();
                        pdata.ProductCode = uuid;
                        pdata.InternalId = GetInternalIdByUuid(uuid);
                        pdata.Description = GetStringResource("ID_Description_" + pdata.InternalId);
                        pdata.Checked = true;
                        pdata.Enabled = true;
                        pdata.StatusInt = 1;
                        pdata.IsPatch = false;
                        pdata.PatchCode = "";
                        pdata.UninstallString = "";
                        m_ProductInfoList.Add(pdata);
                        // Only products whose InternalId is "3" get a patch lookup, and because
                        // SetPatchInfoList clears m_PatchInfoList, the patch list reflects the
                        // last such product.
                        if (pdata.InternalId == "3")
                        {
                            SetPatchInfoList(pdata, vers);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[SetProductInfoList] Exception(c): " + e);
                m_LogSettings.LogFileFlush();
                return false;
            }
            return true;
        }
        //----------------------------------------------------------------------
        bool SetPatchInfoList(ProductInfo product, string vers)
        {
            try
            {
                m_PatchInfoList.Clear();
                ProductInfo patch = new ProductInfo();
                Version ver = new Version(product.InstalledProductVersion);
                string subkey = product.ProductCode + "+" + ver.Revision.ToString();
                using RegistryKey root = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                using RegistryKey unkey = root.OpenSubKey(Constants.reg_UninstallKey);
                foreach (string appString in unkey.GetSubKeyNames())
                {
                    // Only the first subkey whose name matches exactly is used; the loop breaks
                    // after adding it.
                    if (appString.Equals(subkey))
                    {
                        using RegistryKey appkey = root.OpenSubKey(Constants.reg_UninstallKey + @"\" + appString);
                        patch.ExternalName = appkey.GetValue("DisplayName").ToString();
                        patch.InstalledProductVersion = appkey.GetValue("DisplayVersion").ToString();
                        patch.InstalledTargetSystem = product.InstalledTargetSystem;
                        patch.ProductName = patch.ExternalName;
                        patch.ProductCode = product.ProductCode;
                        patch.InternalId = product.InternalId;
                        patch.Description = product.Description;
                        // Patches start unchecked, unlike products, and take the product's code,
                        // id, description and target system.
                        patch.Checked = false;
                        patch.Enabled = true;
                        patch.StatusInt = 1;
                        patch.IsPatch = true;
                        patch.PatchCode = "";
                        patch.UninstallString = appkey.GetValue("UninstallString").ToString();
                        if ((patch.UninstallString != null) && (patch.UninstallString != ""))
                        {
                            // The patch code is the text after MSIPATCHREMOVE= from the first '{'
                            // to the next '}', braces included, for example "...
                            // MSIPATCHREMOVE={P1} /qb" yields "{P1}"; if the marker or either
                            // brace is missing, PatchCode stays empty.
                            int startPos = patch.UninstallString.IndexOf("MSIPATCHREMOVE=");

                            if (startPos > -1)
                            {
                                int startPos2 = patch.UninstallString.IndexOf("{", startPos);
                                if (startPos2 > -1)
                                {
                                    int stopPos = patch.UninstallString.IndexOf("}", startPos2);

                                    if (stopPos > -1)
                                    {
                                        patch.PatchCode = patch.UninstallString.Substring(startPos2, stopPos - startPos2 + 1);
                                    }
                                }
                            }
                        }
                        m_PatchInfoList.Add(patch);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                m_LogSettings.LogFileWriteLine("[SetPatchInfoList] Exception(c): " + e);
                m_LogSettings.LogFileFlush();
                return false;
            }
            // The remove page shows the patch grid only when a patch was found.
            if (m_PatchInfoList.Count == 0)
            {
                PageRemove.RemovePatchExpanderDataGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                PageRemove.RemovePatchExpanderDataGrid.Visibility = Visibility.Visible;
            }
            return true;
        }
        #endregion
        //----------------------------------------------------------------------
        #region // Languages
        LanguageInfoList GetLanguageInfoXml(LanguageInfoList currentList, PackageXmlData pdata)
        {
            // The result starts as a copy of currentList, and new ids from the package's
            // LanguageUids are appended after it; ids already present are not added again.
            LanguageInfoList languages = new LanguageInfoList();
            languages.Copy(currentList);
            // LanguageUids is a ';'-separated list of numeric language ids, each of which also
            // names its ID_LangCode_ and ID_LangName_ resources.
            string uiLanguages = pdata.GetData("LanguageUids");
            if ((uiLanguages != null) && (uiLanguages.Length > 0))
            {
                string[] uiLangArray = uiLanguages.Split(new char[] { ';' });
                bool systemLanguageFound = false;
                foreach (string uiLang in uiLangArray)
                {
                    LanguageInfo language = new LanguageInfo();
                    language.Id = Convert.ToInt32(uiLang);
                    string resourceId = "ID_LangCode_" + uiLang;
                    language.Code = GetStringResource(resourceId);
                    resourceId = "ID_LangName_" + uiLang;
                    language.Name = GetStringResource(resourceId);
                    language.Checked = false;
                    language.Enabled = true;
                    // if current/system ui-lang exists, use it as preference
                    if (m_SystemLanguageId.CompareTo(language.Id.ToString()) == 0)
                    {
                        systemLanguageFound = true;
                        language.Checked = true;
                        language.Enabled = false;
                    }
                    if (!FindInLanguageInfo(languages, language.Id)) // check if already exists (data-loss fix)
                        languages.Add(language);
                }
                if(systemLanguageFound == false)
                {
                    // if current/system ui-lang does not exist in list, use english as default
                    // .. in case the list contains it as available value
                    // .. so, check ALWAYS at least checked on english!
                    int n = 0;
                    systemLanguageFound = false;
                    // The search runs over the merged list, so 1033 can also come from
                    // currentList; n is kept after the loop to address the match.
                    for (n = 0; n < languages.Count; n++)
                    {
                        if (languages[n].Id.ToString().CompareTo("1033") == 0)
                        {
                            systemLanguageFound = true;
                            break;
                        }
                    }
                    if (systemLanguageFound)
                    {
                        languages[n].Checked = true;
                        languages[n].Enabled = false;
                    }
                }
                // When neither the system language nor 1033 is present, the first entry is locked;
                // for example, with an empty currentList, the ids 1031 and 1036 on a system with
                // id 1040 lock 1031. The list cannot be empty here, because at least one id was
                // read.
                if (systemLanguageFound == false)
                {
                    // if not even "english is available" take the first on the list
                    languages[0].Checked = true;
                    languages[0].Enabled = false;
                }
            }
            else
            {
                // Without LanguageUids the copy is returned unchanged and no entry gets locked.
                m_LogSettings.LogFileWriteLine("[GetLanguageInfoXml] UiLanguageInfo not found in setup.xml");
                m_LogSettings.LogFileFlush();
            }
            return languages;
        }
        //----------------------------------------------------------------------
        LanguageInfoList GetAvailableLanguageInfoReg(string ver, string lt)
        {
            LanguageInfoList languages = new LanguageInfoList();
            string availableUiLanguages = GetPropertyForVersion("AvailableUILanguage", ver, (int)ProductType.Shared);
            string installedLanguages = GetPropertyForVersion("InstallLanguages", ver, (int)ProductType.Shared);
            string fixedUiLanguages = GetPropertyForVersion("UILanguage", ver, (int)ProductType.Shared);
            // Without AvailableUILanguage the list comes back empty.
            if (availableUiLanguages != null)
            {
                availableUiLanguages = availableUiLanguages.Trim(new char[] { ';' });
                string[] uiLangArray = availableUiLanguages.Split(new char[] { ';' });
                foreach (string uiLang in uiLangArray)
                {
                    LanguageInfo language = new LanguageInfo();
                    language.Id = Convert.ToInt32(uiLang);
                    string resourceId = "ID_LangCode_" + uiLang;
                    language.Code = GetStringResource(resourceId);
                    resourceId = "ID_LangName_" + uiLang;
                    language.Name = GetStringResource(resourceId);
                    // An entry is checked when its id text appears in InstallLanguages, and an
                    // entry whose id appears in UILanguage is disabled so it cannot be changed.
                    if (installedLanguages.Contains(uiLang))
                        language.Checked = true;
                    else
                        language.Checked = false;
                    if (fixedUiLanguages.Contains(uiLang))
                        language.Enabled = false;
                    else
                        language.Enabled = true;
                    if (!FindInLanguageInfo(languages, language.Id)) // check if already exists (data-loss fix)
                        languages.Add(language);
                }
            }
            return languages;
        }
        //----------------------------------------------------------------------
        void SetLanguageData(LanguageInfoList lil, ref ComboBoxData cd)
        {
            // The combo box is rebuilt from the list, and Selected is set only for disabled
            // entries; for example, English then German with German disabled gives Selected 1, and
            // with several disabled entries the last one wins.
            cd.Clear();
            foreach (LanguageInfo entry in lil)
            {
                cd.Add(entry.Name);
                if (!entry.Enabled)
                    cd.Selected = cd.ValueList.IndexOf(entry.Name);
            }
        }
        //----------------------------------------------------------------------
        LanguageInfoList UpdateLanguageInfoForVersion(LanguageInfoList lilin, string lt, string version)
        {
            LanguageInfoList lilout = new LanguageInfoList();
            lilout.Copy(lilin);
            // Only the language type "UiLanguageInfo" reads a version's UI languages; any other lt
            // returns an unchanged copy.
            string uiLanguages = null;
            if (lt.CompareTo("UiLanguageInfo") == 0)
                uiLanguages = GetUILanguageForVersion(version);
            if (uiLanguages != null)
            {
                m_LogSettings.LogFileWriteLine("[UpdateLanguageInfo] LanguageType: " + lt + " LanguageString: " + uiLanguages);
                m_LogSettings.LogFileFlush();
                uiLanguages = uiLanguages.Trim(new char[] { ';' });
                string[] languageStringList = uiLanguages.Split(new char[] { ';' });
                // allFound ends true only if every numeric id in the version's list is already in
                // the copy; entries that do not parse are ignored.
                bool allFound = true;
                foreach (string languageString in languageStringList)
                {
                    languageString.Trim();
                    int langId = 0;
                    if (Int32.TryParse(languageString, out langId))
                    {
                        if (!FindInLanguageInfo(lilout, langId))
                            allFound = false;
                    }
                }
                // Every entry of lilin is first reset to enabled and unchecked, so only the rules
                // below decide what is locked.
                foreach (LanguageInfo langInfo in lilin)
                {
                    langInfo.Enabled = true;
                    langInfo.Checked = false;
                }
                if (allFound)
                {
                    // all are available, preselect first and disable checkbox
                    foreach (string languageString in languageStringList)
                    {
                        languageString.Trim();
                        int langId = 0;
                        if (Int32.TryParse(languageString, out langId))
                        {
                            // Each entry whose id equals the first listed id is locked and
                            // checked; for example "1031;1033" with both present locks 1031 only.
                            foreach (LanguageInfo langInfo in lilin)
                            {
                                if (langInfo.Id == Convert.ToInt32(languageStringList[0].Trim()))
                                {
                                    langInfo.Enabled = false;
                                    langInfo.Checked = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When some listed id is missing, the entry with the first listed id is
                    // disabled but left unchecked; if that id is absent too, 1033 is disabled as
                    // the fallback.
                    bool langFound = false;
                    foreach (string languageString in languageStringList)
                    {
                        languageString.Trim();
                        int langId = 0;
                        if (Int32.TryParse(languageString, out langId))
                        {
                            foreach (LanguageInfo langInfo in lilin)
                            {
                                if (langInfo.Id == Convert.ToInt32(languageStringList[0].Trim()))
                                {
                                    langInfo.Enabled = false;
                                    langFound = true;
                                }
                            }
                        }
                    }
                    if(!langFound)
                    {
                        foreach (LanguageInfo langInfo in lilin)
                        {
                            if (langInfo.Id == 1033)
                                langInfo.Enabled = false;
                        }
                    }
                }
            }
            return lilout;
        }
        #endregion
        //----------------------------------------------------------------------
        #region // Disk
        //----------------------------------------------------------------------
        string CheckDiskSpace()
        {
            // Requirements are collected in bytes, keyed by the upper-cased drive root, so paths
            // on the same drive add up; an empty result means every drive has room.
            m_LogSettings.LogFileWriteLine("[CheckDiskSpace] Size computed for features selected by user:");
            string sMessage = "";
            try
            {
                long [] packageDataSize = GetTotalSize();
                Dictionary <string, long> diskSizeList = new Dictionary<string, long>();
                // Program bytes of new packages and GUI packages go to the system root and their
                // data bytes go to the data root, while the working data root gets the package
                // data bytes once more.
                long[] guiPackagesSize = SizeOfCheckedGuiPackages();
                if (m_SelectedProductProperties.SystemRoot.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.SystemRoot.CurrentValue).ToUpper(), guiPackagesSize[0] + packageDataSize[0]);

                if (m_SelectedProductProperties.DataRoot.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.DataRoot.CurrentValue).ToUpper(), guiPackagesSize[1] + packageDataSize[1]);

                if (m_SelectedProductProperties.DataRootWrk.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.DataRootWrk.CurrentValue).ToUpper(), packageDataSize[1]);

                // Settings folders add fixed amounts: 12,000,000 bytes for user, 14,000,000 for
                // station and 1,400,000 for company settings; for example, system root and user
                // settings both on C:\ with 100,000,000 program bytes make C:\ need 112,000,000.
                if (m_SelectedProductProperties.UserSettings.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.UserSettings.CurrentValue).ToUpper(), 12000000); // 12MB

                if (m_SelectedProductProperties.StationSettings.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.StationSettings.CurrentValue).ToUpper(), 14000000); // 14MB

                if (m_SelectedProductProperties.CompanySettings.CurrentValue.Length > 0)
                    AddToDict(ref diskSizeList, Directory.GetDirectoryRoot(m_SelectedProductProperties.CompanySettings.CurrentValue).ToUpper(), 1400000);

                string sReport = "[CheckDiskSpace] Drive: {0} required / available disk space: {1} KB / {2} KB";

                string key, value;
                foreach (KeyValuePair<string, long> kvp in diskSizeList)
                {
                    // System.IO.DriveInfo cannot handle UNC paths, so use the API GetDiskFreeSpaceEx for network drives
                    long lAvailableMemory = 0;
                    key = kvp.Key;
                    // A UNC root such as \\server\share gets a trailing backslash before
                    // GetDiskFreeSpaceEx, and only the bytes free to the calling user are counted.
                    if (key.StartsWith(@"\\"))
                    {
                        string root = key;
                        if(!root.EndsWith(@"\"))
                            root += @"\";

                        long FreeBytesAvailableToCaller = 0;
                        long TotalNumberOfBytes = 0;
                        long TotalNumberOfFreeBytes = 0;

                        if (MSIdll.GetDiskFreeSpaceEx(root, 
                                                      ref FreeBytesAvailableToCaller, 
                                                      ref TotalNumberOfBytes, 
                                                      ref TotalNumberOfFreeBytes) == true)
                        {
                            lAvailableMemory = FreeBytesAvailableToCaller;
                        }
                    }
                    else
                    {
                        // For local roots only fixed, network and removable drives report free
                        // space; other drive types stay at 0.
                        DriveInfo info = new DriveInfo(kvp.Key);
                        if (info.DriveType == DriveType.Fixed || info.DriveType == DriveType.Network || info.DriveType == DriveType.Removable)
                        {
                            lAvailableMemory = info.AvailableFreeSpace;
                        }
                    }
                    // A free size of 0, from an unsupported drive type or a failed query, skips
                    // the comparison, so no warning is produced for that drive.
                    if (lAvailableMemory > 0)
                    {
                        if (lAvailableMemory < kvp.Value)
                        {
                            string sTmp = (string)Application.Current.FindResource("ID_ErrorDiskSpaceKb");
                            // Both sizes are shown in KB by dividing bytes by 1024, for example
                            // 162,000,000 bytes shows as about 158203 KB; warnings for several
                            // drives are joined with spaces into one message.
                            string sMsg = String.Format(sTmp, kvp.Key, Convert.ToDouble(kvp.Value) / 1024, Convert.ToDouble(lAvailableMemory) / 1024);
                            if (sMessage.Length > 0)
                                sMessage += " ";
                            // set warning message only
                            sMessage += sMsg;
                        }
                    }
                    // Every drive is logged with its requirement and its free space, including
                    // drives that pass or report 0.
                    value = String.Format(sReport, kvp.Key, Convert.ToDouble(kvp.Value) / 1024, Convert.ToDouble(lAvailableMemory) / 1024);
                    m_LogSettings.LogFileWriteLine("[CheckDiskSpace] " + value);
                }
            }
            catch (Exception e)
            {
                // An exception, such as an invalid path in one of the roots, is only logged, and
                // any warnings built before it are still returned.
                m_LogSettings.LogFileWriteLine("[CheckDiskSpace] Exception: " + e);
            }
            m_LogSettings.LogFileFlush();
            //----------------------------------------------------------------------
            return sMessage;
        }
        //----------------------------------------------------------------------
        long[] GetTotalSize()
        {
            // Only checked, non-license products that MSI does not yet report as installed are
            // counted.
            long[] packageDataSize = new long[2]; // 0=programm,1=data
            foreach (ProductInfo pi in m_ProductInfoList)
            {
                if (pi.Checked)
                {
                    if (pi.Type != (int)ProductType.License)
                    {
                        if (!IsApplicationInstalled(pi.ProductCode))
                        {
                            m_LogSettings.LogFileWriteLine(". " + pi.InternalId + ": " + pi.PackageProgSize + " / " + pi.PackageDataSize);
                            packageDataSize[0] += pi.PackageProgSize;
                            packageDataSize[1] += pi.PackageDataSize;
                        }
                    }
                }
            }
            return packageDataSize;
        }
        //----------------------------------------------------------------------
        long[] SizeOfCheckedGuiPackages()
        {
            // Like GetTotalSize: 0=program, 1=data, for the GUI packages whose language is checked.
            long[] packageDataSize = new long[2];
            foreach (PackageInfo package in m_PIL_AvailableGuiLanguages)
            {
                foreach (LanguageInfo language in m_LIL_AvailableGuiLanguages)
                {
                    // The language id is compared as text with the package's LanguageId, and a
                    // package counts once for each checked language with that id.
                    if (language.Checked && language.Id.ToString() == package.LanguageId)
                    {
                        packageDataSize[0] += package.ProgramSize;
                        packageDataSize[1] += package.DataSize;
                    }
                }
            }
            return packageDataSize;
        }
        //----------------------------------------------------------------------
        void AddToDict(ref Dictionary <string, long> dic, string key, long val)
        {
            // Repeated keys accumulate: adding C:\ with 5 and then with 7 leaves C:\ mapped to 12.
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, val);
            }
            else
            {
                long myval = 0;
                dic.TryGetValue(key, out myval);
                dic.Remove(key);
                dic.Add(key, (val + myval));
            }

        }
        #endregion
    }
}
