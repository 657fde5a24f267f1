/*
 * Builds the setup wizard's product state from package files and the registry. It reads each
 * package's setup.xml into ProductInfo entries, collects UI languages and data feature choices,
 * and fills the selected product's properties from package XML and from values an earlier
 * installation left in the registry. CreateProductInfoList() clears all shared lists and then
 * parses one or more setup.xml files. The first application-like product parsed becomes
 * m_SelectedProductInfo and drives the version lookup, the property defaults and the info box.
 * SetApplicationDataReg instead rebuilds languages and data types from registry properties of the
 * products already listed. GetPropertyByUuid and SetPropertyByUuid search the 32-bit and then the
 * 64-bit registry view for the Properties key whose ProductCode matches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Quadato.Installer.XmlData;
using System.IO;
using Microsoft.Win32;
using Quadato.Installer.RegistryData;
using System.Windows.Media;

namespace Quadato.SetupManager
{
    public partial class MainWindow
    {
        /// <summary>
        /// Parses one setup.xml and appends its products to m_ProductInfoList, updating the
        /// selection, languages, data types and properties along the way. componentCount is added
        /// to and never reset, so when the caller loops over several files it ends as the running
        /// total of ProductSubdir components. updateLanguageList is only read here. Returns true
        /// only when this file added at least one product.
        /// </summary>
        private bool CreateProductInfoList(string xmlfile,
                                           ref int    componentCount,
                                           ref bool   updateLanguageList) {
            bool retval = false;

            if (File.Exists (xmlfile)) {
                m_LogSettings.LogFileWriteLine ("[DataCollection] Application source: PathName=" + xmlfile);
                XDocument xdoc = XDocument.Load (xmlfile);
                int listCount  = 0;
                try {
                    string version = "";
                    // The query is deferred and enumerated twice below. If Settings or
                    // ProductComponents is missing, Element returns null and building the query
                    // throws at once, so the outer catch logs it as Exception(a). Descendants also
                    // finds Component elements nested at any depth.
                    var components = from Component in xdoc.Element ("Settings").Element ("ProductComponents").Descendants ("Component")
                                     select Component;

                    try
                    {
                        foreach (XElement Component in components) {
                            XAttribute NAME = Component.Attribute ("Name");
                            if (NAME != null) {
									if (NAME.Value.CompareTo ("ProductSubdir") == 0) {
										componentCount++;
									}
							}
                        }
                     } catch (Exception e) {
                        // A failing count is logged, and parsing still goes on with whatever count
                        // had been reached.
                        m_LogSettings.LogFileWriteLine ("[DataCollection] Exception: " + e?.ToString ( ));
                        m_LogSettings.LogFileFlush ( );
                    }

                    // Cleared once the first application-like product has been handled, so only
                    // that product sets the registry and XML properties and the version lookup.
                    bool firstApp = true;
                    foreach (XElement Component in components) {
                        XAttribute NAME = Component.Attribute ("Name");
                        XAttribute TYPE = Component.Attribute ("Type");
                        if (NAME != null && TYPE != null) {
                            if (NAME.Value.CompareTo ("ProductSubdir") == 0) {
                                // Component.Value is a subdirectory under m_setupRootPath whose
                                // own setup.xml describes the package.
                                string compdir = Path.Combine(m_setupRootPath, Component.Value);
                                PackageXmlData compdata = new PackageXmlData (compdir, "setup.xml", null);
                                // When Initialize returns false, the component is skipped and
                                // logged as not found.
                                if (compdata.Initialize ( )) {
                                    ProductInfo pInfo = new ProductInfo ( );
                                    pInfo.Copy (GetProductInfoXml (Component.Value, TYPE.Value, compdata));
                                    if (pInfo.Type == (int)ProductType.Update) {
                                        pInfo.ProductCodeBase = pInfo.ProductCode;
                                        pInfo.ProductCode     = "{E1000000-0000-0000-0000-000000000000}";
                                    }
                                    // A product whose code is already listed is skipped entirely,
                                    // and listCount is not incremented for it.
                                    bool exists = ExistsProductCodeInProductInfoList (pInfo.ProductCode);
                                    if (!exists) {
                                        if (pInfo.Type == (int)ProductType.License) {   // license package, reset also selected license per default
                                            // A Win32 license with no installed version is skipped
                                            // before it is added or counted.
                                            if (pInfo.TargetSystem.Equals ("Win32") && string.IsNullOrEmpty (pInfo.InstalledProductVersion)) continue;

											m_LicenseProductInfo.Copy (pInfo);
											// Only when the run so far has exactly one
											// ProductSubdir component, that is a lone license
											// package, does the license become the selected
											// product and set m_LicensePackageSelected.
											if (componentCount == 1) {
												m_LicensePackageSelected = true;
												m_SelectedProductInfo.Copy (pInfo);
											}
                                        }
                                        if (pInfo.Type == (int)ProductType.Update) {
                                            bool known = true;
                                            foreach(ProductInfo pi in m_ProductInfoList) {
                                                if (pi.InternalId == "3" && pi.ProductCode == pInfo.ProductCodeBase) {
                                                    if (pi.ProductVersion != pInfo.BaseVersion) {
                                                        known = false;
                                                    }
                                                }
                                            }
                                            if (!known) continue;
                                        }
                                        m_ProductInfoList.Add (pInfo);
                                        if (pInfo.Type == (int)ProductType.Application || pInfo.Type == (int)ProductType.Addon || pInfo.Type == (int)ProductType.Update || pInfo.Type == (int)ProductType.ExternLockAll || pInfo.Type == (int)ProductType.ExternLockSysRoot || pInfo.Type == (int)ProductType.Extern ) {
                                            if (firstApp) {
                                                m_SelectedProductInfo.Copy (pInfo);
                                            }
                                        }
                                        if (pInfo.Type == (int)ProductType.Shared || pInfo.Type == (int)ProductType.Addon || pInfo.Type == (int)ProductType.Update || pInfo.Type == (int)ProductType.Application ) {
                                            // Merges this package's language info into the
                                            // available list and adjusts it for the selected
                                            // product's version. It then copies the result to the
                                            // selectable list and rebuilds the combo box data.
                                            // Setting DataContext to null first makes the binding
                                            // refresh even though the same m_CBD_SelectedLanguages
                                            // object is assigned again.
                                            if (updateLanguageList) {
                                                m_LIL_AllAvailableLanguages.Copy (GetLanguageInfoXml (m_LIL_AllAvailableLanguages, compdata));
                                                m_LIL_AllAvailableLanguages.Copy (UpdateLanguageInfoForVersion (m_LIL_AllAvailableLanguages, "UiLanguageInfo", m_SelectedProductInfo.ProductVersion));
                                                m_LIL_AllSelectableLanguages.Copy (m_LIL_AllAvailableLanguages);
                                                SetLanguageData (m_LIL_AllSelectableLanguages, ref m_CBD_SelectedLanguages);
                                                PageProperties.InstallUiLanguage.DataContext = null;
                                                PageProperties.InstallUiLanguage.DataContext = m_CBD_SelectedLanguages;
                                            }
                                        }
                                        if (pInfo.Type == (int)ProductType.SharedData || pInfo.Type == (int)ProductType.ApplicationData || pInfo.Type == (int)ProductType.Addon || pInfo.Type == (int)ProductType.Update || pInfo.Type == (int)ProductType.Application) {
                                            // Übernehme im ersten Schritt alle mitzuinstallierenden Produktdaten (Installationsvoraussetzung)
                                            try {
                                                // The DataTypes property for this product code lists
                                                // the data features to preselect, separated by ';'.
                                                // An empty string leaves dataTypes empty, which
                                                // below means every feature without its own text is
                                                // preselected.
                                                string prdata = GetPropertyForProductCode (pInfo.ProductCode, "DataTypes" );
                                                List<string> dataTypes = new List<string> ( );
                                                if (prdata.Length > 0) {
                                                    foreach (var item in prdata.Split (';')) {
                                                        dataTypes.Add (item);
                                                    }
                                                }

                                                // Each feature named in DataFeatures is added once
                                                // to m_DIL_DataTypes. A new feature with its own
                                                // text in setup.xml takes that text as its name and
                                                // is checked only when it is T0. Without text, its
                                                // name comes from the string resource
                                                // ID_Data_<feat>, it is checked when dataTypes is
                                                // empty or contains it, and MaxPath comes from the
                                                // feature's attribute. Example: DataFeatures
                                                // "T0;T2", T0 with text, T2 without, DataTypes "T2":
                                                // both end checked.
                                                string datafeat = compdata.GetData ("DataFeatures");
                                                if (datafeat != null && datafeat.Length > 0) {
                                                    var datafeatures = datafeat.Split (';');
                                                    foreach (var feat in datafeatures) {
                                                        DataInfo fdata = GetDataInfo (m_DIL_DataTypes, feat);
                                                        if (fdata == null) {
                                                            DataInfo dinfo = new DataInfo ( );
                                                            dinfo.Feature = feat;
                                                            string data = compdata.GetData (feat);
                                                            if (data != null && data.Length > 0) {
                                                                dinfo.Name = data;
                                                                if (dinfo.Feature.CompareTo ("T0") == 0) {
                                                                    dinfo.Checked = true;
                                                                } else {
                                                                    dinfo.Checked = false;
                                                                }
                                                            } else {
                                                                dinfo.Name = GetStringResource ("ID_Data_" + feat);
                                                                dinfo.Checked = false;
                                                                if (dataTypes.Count == 0 || dataTypes.Contains (feat) ) dinfo.Checked = true;
                                                                dinfo.MaxPath = compdata.GetData (dinfo.Feature, "MaxPath");
                                                            }
                                                            dinfo.Enabled = true;
                                                            m_DIL_DataTypes.Add (dinfo);
                                                        } else {
                                                            // A feature already listed by an earlier package can
                                                            // only become checked here, never unchecked. Its
                                                            // MaxPath is merged with this package's value
                                                            // through GetLongestOf.
                                                            if (!fdata.Checked) {
                                                                if (dataTypes.Count == 0 || dataTypes.Contains (feat) ) fdata.Checked = true;
                                                            }
                                                            fdata.MaxPath = GetLongestOf (fdata.MaxPath, compdata.GetData (fdata.Feature, "MaxPath"));
                                                        }
                                                    }
                                                }
                                            } catch (Exception e) {
                                                m_LogSettings.LogFileWriteLine ("[DataCollection] Exception(c): " + e?.ToString ( ));
                                                m_LogSettings.LogFileFlush ( );
                                            }
                                        }
                                        // From the moment the flag is set, every product added,
                                        // the license itself included, writes the system root
                                        // property from its own setup.xml.
                                        if (m_LicensePackageSelected) {
                                            SetLicensePropertiesXml (compdata, pInfo);
                                        }

                                        if (pInfo.Type == (int)ProductType.Application || pInfo.Type == (int)ProductType.Addon || pInfo.Type == (int)ProductType.Update || pInfo.Type == (int)ProductType.ExternLockAll || pInfo.Type == (int)ProductType.ExternLockSysRoot || pInfo.Type == (int)ProductType.Extern ) {
                                            if (firstApp) {
                                                firstApp = false;
                                                // version starts as this package's ProductVersion
                                                // and is passed by ref to GetLastVersion, which may
                                                // change it. When that call returns true, version is
                                                // compared with the short form of the package
                                                // version: equality locks the system root, and
                                                // version selects the installation that
                                                // SetApplicationPropertiesReg reads.
                                                version = pInfo.ProductVersion;
                                                var shortVers = GetShortVersion (pInfo.ProductVersion);
												var instlist = new InstalledProductList ( );
												instlist.InitVersionList (true);
												// The version list's log lines are written only when
												// there are more than two of them.
												if (instlist.Logging.Count > 2)
												{
													m_LogSettings.LogFileWriteList (instlist.Logging);
												}
												// The condition assigns GetLastVersion's result to
												// IsLastVersionSelectable and branches on that same
												// value.
												if(m_SelectedProductProperties.IsLastVersionSelectable = instlist.GetLastVersion ( ref version))
                                                {
                                                    if (shortVers.Equals (version)) {
                                                        m_LogSettings.LogFileWriteLine ("[DataCollection] Locking system root. Type: " +pInfo.Type.ToString ( ) + " Id: " + pInfo.InternalId);
                                                        PageProperties.SystemRootLocked = true;
                                                    }
                                                    SetApplicationPropertiesReg(version, pInfo);

                                                 }
                                                 SetApplicationPropertiesXml(compdata, pInfo);

                                                 FinalCheckApplicationProperties ( );
                                            }
                                        }
                                        // Counts only products actually added from this file; it
                                        // decides the return value and whether current values and
                                        // the info box are set.
                                        listCount++;
                                    }
                                } else {
                                    m_LogSettings.LogFileWriteLine ("[DataCollection] File not found: PathName=" + compdir + "\\setup.xml" );
                                }
                            }
                        }
                    }
                    // Installer package information is loaded for the selected product's target
                    // system, even when this file added nothing.
                    GetInstallerPackageInfos (m_SelectedProductInfo.TargetSystem);

                } catch (Exception e) {
                    m_LogSettings.LogFileWriteLine ("[DataCollection] Exception(a): " + e?.ToString());
                    m_LogSettings.LogFileFlush ( );
                }
                // Without any added product, current property values and the info box are left as
                // they were and false is returned.
                if (listCount > 0) {
                    if (m_SelectedProductProperties.IsLastVersionSelectable) SetLastVersionPropertiesToCurrent ( );
                    else SetStandardPropertiesToCurrent ( );
                    SetInfoBox4SelectedApplication ( );
                    retval = true;
                }
            } else {
			    m_LogSettings.LogFileWriteLine ("[DataCollection] File not found: PathName=" + m_selectedApplicationInfoXml);
			}

            // The flush runs on both paths, so the log holds this file's lines even when nothing
            // was added.
            m_LogSettings.LogFileFlush ( );
            return retval;
        }

        /// <summary>
        /// Resets all product, patch, language, data type and property state, then parses the
        /// selected package's setup.xml, or, in AutoRun mode, the setup.xml of each configured
        /// subdirectory. The local listCount is passed as componentCount to each call, so the
        /// ProductSubdir count accumulates across files.
        /// </summary>
        private bool CreateProductInfoList() {
            bool updateLanguageList = true;
            m_SelectedProductProperties.IsLastVersionSelectable = false;
            bool retval = false;

            m_ProductInfoList.Clear();
            m_PatchInfoList.Clear();
            m_SelectedProductProperties.Clear();

            m_LIL_AllAvailableLanguages.Clear();
            m_LIL_AllSelectableLanguages.Clear();
            m_CBD_SelectedLanguages.Clear();
            m_DIL_DataTypes.Clear ( );

            int listCount = 0;
            // Before the window is initialized, nothing is parsed and false is returned, with the
            // lists already cleared.
            if (this.IsInitialized) {
                // Info Box Application leeren
                PageSelectPackage.SelectPackageVersion.Content      = "";
                PageSelectPackage.SelectPackageUid.Content          = "";
                PageSelectPackage.SelectPackagePackagename.Content  = "";
                PageSelectPackage.SelectPackageProduct.Content      = "";
                if (m_UserXmlData.AutoRun) {
                    foreach(string subdir in m_UserXmlData.SubDirectories) {
                        m_selectedApplicationInfoXml = m_setupRootPath +  "\\" + subdir + "\\setup.xml";
                        // Each call overwrites retval, so only the last file decides the result. A
                        // file that adds products followed by one that adds none returns false.
                        retval = CreateProductInfoList(m_selectedApplicationInfoXml, ref listCount, ref updateLanguageList);
                    }
                } else {
                    m_selectedApplicationInfoXml = m_setupRootPath +  "\\" + m_selectedApplicationSubDir + "\\setup.xml";
                    retval = CreateProductInfoList(m_selectedApplicationInfoXml, ref listCount, ref updateLanguageList);
                }
            }
            return retval;
        }

        /// <summary>
        /// Rebuilds the product list through SetProductInfoList, then refills languages and data
        /// types from registry properties of the listed products rather than from setup.xml. When
        /// SetProductInfoList fails, languages and data types are left untouched and false is
        /// returned.
        /// </summary>
        private bool SetApplicationDataReg ( ) {
            bool retval = SetProductInfoList (m_ApplicationToModify, false);

            if (retval) {
                string langVersion = "";
                foreach (ProductInfo pinfo in m_ProductInfoList) {
                    int appltype = 0;
                    // ApplicationType is read from the registry, not from pinfo.Type. A missing
                    // value leaves appltype at 0.
                    string appltypestr = GetPropertyByUuid (pinfo.ProductCode, "ApplicationType");
                    if (appltypestr != null) appltype = Convert.ToInt32 (appltypestr);

                    if (appltype == (int)ProductType.Shared) {
                        if (string.IsNullOrEmpty (pinfo.ProductVersion)) langVersion = pinfo.InstalledProductVersion;
                        else langVersion = pinfo.ProductVersion;
                        // The registry's full language list seeds the selectable list only while
                        // that list is still empty, before the first Shared product's own language
                        // info is copied in.
                        if (m_LIL_AllSelectableLanguages.Count == 0) {
                            m_LIL_AllSelectableLanguages.Copy (GetAvailableLanguageInfoReg (langVersion, ""));
                        }
                        m_LIL_AllSelectableLanguages.Copy (GetLanguageInfoByUuid (pinfo, pinfo, "UiLanguageInfo"));
                    }
                }
                // The available list falls back to the registry's full list for langVersion when
                // it is still empty.
                if (m_LIL_AllAvailableLanguages.Count == 0) {
                    m_LIL_AllAvailableLanguages.Copy (GetAvailableLanguageInfoReg (langVersion, ""));
                }
                // The available list only fills in when no type 11 product gave languages.
                if (m_LIL_AllSelectableLanguages.Count == 0) m_LIL_AllSelectableLanguages.Copy (m_LIL_AllAvailableLanguages);
                // The combo box data is cleared and rebuilt from the selectable list. DataContext
                // is set to null first so the binding picks up the rebuilt data.
                m_CBD_SelectedLanguages.Clear ( );
                PageProperties.InstallUiLanguage.DataContext = null;
                SetLanguageData (m_LIL_AllSelectableLanguages, ref m_CBD_SelectedLanguages);
                PageProperties.InstallUiLanguage.DataContext = m_CBD_SelectedLanguages;

                // Data types are rebuilt from scratch. A feature offered by several products is
                // added once and becomes checked when FindInListStarting finds it in the stored
                // data types of any of them. Once checked, it is never unchecked here. Empty
                // entries, such as the one after a trailing ';', are skipped.
                m_DIL_DataTypes.Clear ( );
                foreach (ProductInfo pinfo in m_ProductInfoList) {
                    int appltype = 0;
                    string appltypestr = GetPropertyByUuid (pinfo.ProductCode, "ApplicationType");
                    if (appltypestr != null) appltype = Convert.ToInt32 (appltypestr);

                    if (appltype == (int)ProductType.SharedData || appltype == (int)ProductType.ApplicationData || appltype == (int)ProductType.Addon || appltype == (int)ProductType.Update) {
                        string datafeat = GetPropertyByUuid (pinfo.ProductCode, "AvailableDataTypes");
                        if (datafeat != null) {
                            string tdata = GetDataTypesByUuid (pinfo.ProductCode);
                            var datafeatures = datafeat.Split (';');
                            foreach (var feat in datafeatures) {
                                if (feat.Length > 0) {
                                    if (!FindInDataInfo(m_DIL_DataTypes, feat) ) {
                                        DataInfo dinfo  = new DataInfo();
                                        dinfo.Feature   = feat;
                                        string matext = "ID_Data_" + feat;
                                        dinfo.Name      = GetStringResource(matext);
                                        if (FindInListStarting(tdata,feat)) dinfo.Checked=true;
                                        dinfo.Enabled   = true;
                                        m_DIL_DataTypes.Add(dinfo);
                                    } else {
                                        foreach (DataInfo dinfo in m_DIL_DataTypes) {
                                            if (dinfo.Feature.CompareTo(feat) == 0 ) {
                                                if (FindInListStarting(tdata,feat)) dinfo.Checked=true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // True whenever SetProductInfoList succeeded, whatever the language and data steps
                // found.
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Builds a ProductInfo from one package's setup.xml data plus the install state of its
        /// ProductCode. type is the Component's Type attribute and must be an integer string, since
        /// Convert.ToInt32 parses it.
        /// </summary>
        private ProductInfo GetProductInfoXml(string subdir,
                                              string type,
                                              PackageXmlData dd) {
            ProductInfo ret = new ProductInfo ( );

            string isex = dd.GetData ("IsTrial");
            ret.IsTrial = false;
            // Only the exact, case-sensitive string "true" marks a trial.
            if (isex.Equals ("true")) ret.IsTrial = true;
            
            ret.Type = Convert.ToInt32 (type);
            ret.Subdir = subdir;
            ret.RegisterUrl = dd.GetData ("RegisterUrl");
            ret.RegisterKey = dd.GetData ("RegisterKey");
            ret.InternalName = dd.GetData ("InternalName");
            ret.InternalId = dd.GetData ("InternalId");
            ret.ExternalName = dd.GetData ("ExternalName");
            ret.RegistryPath = dd.GetData ("RegistryPath");
            ret.Company = dd.GetData ("Company");
            ret.CompanyLogo = dd.GetData ("CompanyLogo");
            ret.CompanyLogoBack = dd.GetData ("CompanyLogoBack");
            ret.ProductName = dd.GetData ("ProductName");
            ret.PackageName = dd.GetData ("PackageName");
            ret.ProductCode = dd.GetData ("ProductCode");
            ret.ProductVersion = dd.GetData ("ProductVersion");
            ret.BaseVersion = dd.GetData ("BaseVersion");
            ret.ProductLogo = dd.GetData ("ProductLogo");
            isex = dd.GetData ("PackageSize");
            ret.PackageProgSize = 0;
            ret.PackageDataSize = 0;
            // PackageSize holds program and data sizes in bytes, separated by ';'. Example:
            // "1048576;2097152;" trims to "1048576;2097152", giving 1048576 + 2097152 = 3145728
            // bytes, and 3145728 / 1048576 = 3.00, so PackageSize is "3.00". With only one value,
            // sizes[1] throws after PackageProgSize is already set, so the data size stays 0.
            string szex = isex.Trim (new char[] { ';' });
            string[] sizes = szex.Split (new char[] { ';' });
            try {
                ret.PackageProgSize = Convert.ToInt64 (sizes[0]);
                ret.PackageDataSize = Convert.ToInt64 (sizes[1]);
            } catch (Exception e) {
                m_LogSettings.LogFileWriteLine ("[GetProductInfoXml] Exception: " +e?.ToString ( ));
                m_LogSettings.LogFileFlush ( );
            }
            double dboltSize = (Convert.ToDouble(ret.PackageProgSize) + Convert.ToDouble(ret.PackageDataSize)) / (1024.0 * 1024.0);
            // The format uses the current culture, so the decimal separator can be a comma.
            ret.PackageSize = String.Format("{0:0.00}", dboltSize);
            ret.TargetSystem = dd.GetData ("TargetSystem");
            try {
                // A missing description resource, signalled by an exception, gives "---".
                ret.Description = GetStringResource ("ID_Description_" + ret.InternalId);
            } catch {
                m_LogSettings.LogFileWriteLine ("[GetProductData] String Id: ID_Description_" + ret.InternalId + " not found");
                ret.Description = "---";
            }

            bool isInstalled = IsApplicationInstalled (ret.ProductCode);
            ret.Enabled = true;
            // Products that are not installed start checked and installed ones start unchecked;
            // licenses are adjusted below.
            ret.Checked = !isInstalled;
            if (isInstalled ) {
                ret.StatusInt = 1;
                ret.InstalledProductVersion = GetVersionOfInstalledApplication (ret.ProductCode);
                ret.InstalledTargetSystem = GetTargetSystemOfInstalledApplication (ret.ProductCode);
                if (ret.Type == (int)ProductType.License) {
                    // jeweils neuere Lizenzen auswählen, bereits installierte Lizenzen deselektieren
                    System.Version vx = new System.Version (ret.InstalledProductVersion);
                    System.Version vz = new System.Version (ret.ProductVersion);
                    if (vz.CompareTo (vx) > 0) {
                        ret.Checked = true;
                        ret.Enabled = false;
                    } else {
                        ret.Checked = false;
                    }
                }
            } else {
                ret.StatusInt = 0;
                if (ret.Type == (int)ProductType.License) {
                    ret.Enabled = false;
                }
            }
            ret.IsPatch = false;
            ret.PatchCode = "";
            ret.UninstallString = "";
            return ret;
        }


        /// <summary>
        /// Rechecks the six installable types against what is installed. A product stays checked
        /// unless its package version string equals the installed one or the installed version is
        /// higher. Always returns true.
        /// </summary>
        private bool UpdateListViewForInstalledApplication() {
            foreach(ProductInfo pinfo in m_ProductInfoList ) {
                if (pinfo.Type == (int)ProductType.SharedData || pinfo.Type == (int)ProductType.Shared || pinfo.Type == (int)ProductType.Application || pinfo.Type == (int)ProductType.Addon || pinfo.Type == (int)ProductType.Update || pinfo.Type == (int)ProductType.ApplicationData) {
                    pinfo.Checked = true;
                    if (pinfo.ProductVersion.CompareTo(pinfo.InstalledProductVersion) == 0) {
                        pinfo.Checked = false;
                    }

                    System.Version i = new System.Version (0, 0, 0, 0);
                    if (pinfo.InstalledProductVersion != null) i = new System.Version (pinfo.InstalledProductVersion);
                    System.Version v = new System.Version (pinfo.ProductVersion);

                    if (i > v) {
                        pinfo.Checked = false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each of the three logos is looked up in the application resources under its lower-case
        /// file name without extension; for example, "Images\ProductLogo.png" gives the key
        /// "productlogo". A null path or a missing resource falls back to a fixed default key.
        /// </summary>
        private void SetApplicationLogos() {
            if (m_SelectedProductInfo.ProductLogo != null) {
                string logo = Path.GetFileNameWithoutExtension (m_SelectedProductInfo.ProductLogo).ToLower();

                imageApplicationLogo.Source = (ImageSource)Application.Current.Resources [logo];
                if(imageApplicationLogo.Source == null) {
                    imageApplicationLogo.Source = (ImageSource)Application.Current.Resources ["quadato-dachmarke"];
                }
            } else {
                imageApplicationLogo.Source = (ImageSource)Application.Current.Resources ["quadato-dachmarke"];
            }

            if (m_SelectedProductInfo.CompanyLogo != null) {
                string clogo = Path.GetFileNameWithoutExtension(m_SelectedProductInfo.CompanyLogo).ToLower();

                dlgQUADATOLogo.Source = (ImageSource)Application.Current.Resources [clogo];
                if(dlgQUADATOLogo.Source == null) {
                    dlgQUADATOLogo.Source = (ImageSource)Application.Current.Resources ["quadato-logo"];
                }
            } else {
                dlgQUADATOLogo.Source = (ImageSource)Application.Current.Resources ["quadato-logo"];
            }

            if (m_SelectedProductInfo.CompanyLogoBack != null) {
                string clogob = Path.GetFileNameWithoutExtension(m_SelectedProductInfo.CompanyLogoBack).ToLower();
                imageApplicationLogoBack.Source = (ImageSource)Application.Current.Resources [clogob];
                if(imageApplicationLogoBack.Source == null) {
                    imageApplicationLogoBack.Source = (ImageSource)Application.Current.Resources ["logo-background"];
                }
            } else {
                imageApplicationLogoBack.Source = (ImageSource)Application.Current.Resources ["logo-background"];
            }
        }

        /// <summary>
        /// Updates the logos first, then fills the four info-box labels with localized captions
        /// followed by the selected product's values. Always returns true.
        /// </summary>
        private bool SetInfoBox4SelectedApplication() {
            SetApplicationLogos();

            PageSelectPackage.SelectPackageVersion.Content      = GetStringResource ("ID_ProductVersion") + " " + m_SelectedProductInfo.ProductVersion;
            PageSelectPackage.SelectPackageUid.Content          = GetStringResource ("ID_ProductCode") + " " + m_SelectedProductInfo.ProductCode;
            PageSelectPackage.SelectPackagePackagename.Content  = GetStringResource ("ID_PackageName") + " " + m_SelectedProductInfo.PackageName;
            PageSelectPackage.SelectPackageProduct.Content      = GetStringResource ("ID_ProductName") + " " + m_SelectedProductInfo.ProductName;

            return true;
        }

        /// <summary>
        /// Reads the values stored by an earlier installation, identified by version and product
        /// code, into LastValue. It covers the same thirteen properties that
        /// SelectedProductPropertyList returns and FinalCheckApplicationProperties checks.
        /// </summary>
        private void SetApplicationPropertiesReg(string version,
                                                 ProductInfo pinfo) {
            InstalledProductData compdata = new InstalledProductData (version, pinfo.ProductCode);

            m_SelectedProductProperties.SystemRoot.LastValue = compdata.GetData ("ESS_CMDSYSTEMROOT");

            m_SelectedProductProperties.DataRoot.LastValue = compdata.GetData ("ESS_CMDDATAROOT");

            m_SelectedProductProperties.DataRootWrk.LastValue = compdata.GetData ("ESS_CMDDATAROOTWRK");

            m_SelectedProductProperties.CompanySettings.LastValue = compdata.GetData ("ESS_CMDCOMPANYSETTINGS");

            m_SelectedProductProperties.StationSettings.LastValue = compdata.GetData ("ESS_CMDSTATIONSETTINGS");

            m_SelectedProductProperties.UserSettings.LastValue = compdata.GetData ("ESS_CMDUSERSETTINGS");

            m_SelectedProductProperties.CustomerCode.LastValue = compdata.GetData ("ESS_CMDCOMPANYCODE");

            m_SelectedProductProperties.Measurement.LastValue = compdata.GetData ("ESS_CMDMEASUREMENT");

            m_SelectedProductProperties.OnlineHelp.LastValue = compdata.GetData ("ESS_CMDONLINEHELP");

            m_SelectedProductProperties.GUIColorScheme.LastValue = compdata.GetData ("ESS_GUICOLORSCHEME");

            m_SelectedProductProperties.DataFormats.LastValue = compdata.GetData ("ESS_CMDDATAFORMATS");

            m_SelectedProductProperties.InstallLanguages.LastValue = compdata.GetData ("ESS_CMDINSTALLLANGUAGES");

            m_SelectedProductProperties.AddonRoot.LastValue = compdata.GetData ("ESS_CMDDATACFGROOT");
        }

        private void SetLicensePropertiesReg(string regpath) {
        }

        private void SetStandardPropertiesToCurrent() {
            foreach (Property p in SelectedProductPropertyList ( )) p.CurrentValue = p.StandardValue;
        }

        /// <summary>
        /// A property that the earlier installation did not store keeps its standard value.
        /// </summary>
        private void SetLastVersionPropertiesToCurrent() {
            foreach (Property p in SelectedProductPropertyList ( )) p.CurrentValue = p.LastValue ?? p.StandardValue;
        }

        /// <summary>
        /// The single list of properties into which both Set...ToCurrent methods copy values. A
        /// property left out of it keeps its previous CurrentValue.
        /// </summary>
        private Property[] SelectedProductPropertyList() {
            ProductProperties pp = m_SelectedProductProperties;
            return new Property[] { pp.SystemRoot, pp.AddonRoot, pp.DataRoot, pp.DataRootWrk, pp.CustomerCode, pp.CompanySettings, pp.StationSettings,
                                    pp.UserSettings, pp.Measurement, pp.OnlineHelp, pp.GUIColorScheme, pp.DataFormats, pp.InstallLanguages };
        }

        /// <summary>
        /// Without the add-on path the data paths are checked again before an install.
        /// </summary>
        private void UnselectAddonPath() {
            m_LogSettings.AddonPath = false;
        }

        /// <summary>
        /// Applies every key the package exports as a property of the selected product. A non-empty
        /// value for the same key in the user XML replaces the package value. Convert.ToBoolean
        /// gives false for a null Visibility string and accepts "true" or "false" in any letter
        /// case.
        /// </summary>
        private void SetApplicationPropertiesXml(PackageXmlData compdata,
                                                 ProductInfo pinfo) {
            List<string> keys = compdata.GetExportedKeys();

            bool changeCfgDir = true;
            foreach (string exkey in keys) {
                string data = compdata.GetData(exkey);
                string sdat = string.Empty;
                if (m_UserXmlData.Initialized) {
                    sdat = m_UserXmlData.Value4Key(exkey);
                    if (sdat.Length > 0) data = sdat;
                }

                bool visi = Convert.ToBoolean(compdata.GetData(exkey, "Visibility"));
                m_SelectedProductProperties.SetProperty(exkey, string.Empty, data, m_SelectedProductInfo.ExternalName, 0, visi);

                if (exkey.Equals("ESS_CMDDATACFGROOT")) changeCfgDir = false;
            }
            // When the package does not export ESS_CMDDATACFGROOT, it is still set, empty and
            // hidden.
            if (changeCfgDir) {
                m_SelectedProductProperties.SetProperty("ESS_CMDDATACFGROOT", string.Empty, "", m_SelectedProductInfo.ExternalName, 0, false);
            }
        }

        /// <summary>
        /// If any visible property has no value from the earlier installation,
        /// IsLastVersionSelectable is cleared, so all properties take standard values rather than a
        /// mix. Example: a visible DataRoot whose registry value came back null switches the whole
        /// set to standard values. Hidden properties without a last value do not count.
        /// </summary>
        private void FinalCheckApplicationProperties() {

            bool newDefaults = false;

            if (m_SelectedProductProperties.SystemRoot.IsVisible && m_SelectedProductProperties.SystemRoot.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.DataRoot.IsVisible && m_SelectedProductProperties.DataRoot.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.DataRootWrk.IsVisible && m_SelectedProductProperties.DataRootWrk.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.CompanySettings.IsVisible && m_SelectedProductProperties.CompanySettings.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.StationSettings.IsVisible && m_SelectedProductProperties.StationSettings.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.UserSettings.IsVisible && m_SelectedProductProperties.UserSettings.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.CustomerCode.IsVisible && m_SelectedProductProperties.CustomerCode.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.Measurement.IsVisible && m_SelectedProductProperties.Measurement.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.OnlineHelp.IsVisible && m_SelectedProductProperties.OnlineHelp.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.GUIColorScheme.IsVisible && m_SelectedProductProperties.GUIColorScheme.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.DataFormats.IsVisible && m_SelectedProductProperties.DataFormats.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.InstallLanguages.IsVisible && m_SelectedProductProperties.InstallLanguages.LastValue == null) newDefaults = true;

            if (m_SelectedProductProperties.AddonRoot.IsVisible && m_SelectedProductProperties.AddonRoot.LastValue == null) newDefaults = true;

            if (newDefaults) {
                m_SelectedProductProperties.IsLastVersionSelectable = false;
            }

        }

        /// <summary>
        /// A license package contributes only the system root from its setup.xml, with its own
        /// Visibility, under the selected product's ExternalName.
        /// </summary>
        private void SetLicensePropertiesXml(PackageXmlData compdata,
                                             ProductInfo pinfo ) {
            string data = compdata.GetData ("ESS_CMDSYSTEMROOT");
            bool visi = Convert.ToBoolean(compdata.GetData("ESS_CMDSYSTEMROOT", "Visibility"));
            m_SelectedProductProperties.SetProperty("ESS_CMDSYSTEMROOT", string.Empty, data, m_SelectedProductInfo.ExternalName, 0, visi);
        }

        /// <summary>
        /// Searches the 32-bit registry view first, then the 64-bit view, under
        /// root\product\version\InstallInfo\Properties, and returns the first match. Any exception
        /// inside a view, such as a missing ProductCode or property value or a missing root in the
        /// 64-bit view, ends the search in that view. When no match is found, it returns null.
        /// </summary>
        private string GetPropertyByUuid(string uuid,string pprop) {
            m_LogSettings.LogFileWriteLine ("GetPropertyByUuid(" + uuid+", " + pprop +")");
            using RegistryKey quadato32 = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot);
            if (quadato32 != null) {
                try {
                    foreach (string product in quadato32.GetSubKeyNames ( )) {
                        using RegistryKey productKey = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot + "\\" + product);
                        foreach (string version in productKey.GetSubKeyNames ( )) {
                            using RegistryKey propertiesKey = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot + "\\" + product+"\\" + version + "\\InstallInfo\\Properties");
                            if (propertiesKey != null) {
                                if (propertiesKey.GetValue ("ProductCode").ToString ( ).CompareTo (uuid) == 0) {
                                    return propertiesKey.GetValue (pprop).ToString ( );
                                }
                            }
                        }
                    }
                } catch {
                    m_LogSettings.LogFileWriteLine ("[GetPropertyByUuid] Property " + pprop + " for uid " + uuid + " not found in RegView 32");
                }
            }

            using RegistryKey quadato64 = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot);
            try {
                foreach (string product in quadato64.GetSubKeyNames ( )) {
                    using RegistryKey productKey = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot + "\\" + product);
                    foreach (string version in productKey.GetSubKeyNames ( )) {
                        using RegistryKey propertiesKey = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot + "\\" + product+"\\" + version + "\\InstallInfo\\Properties");
                        if (propertiesKey != null) {
                            if (propertiesKey.GetValue ("ProductCode").ToString ( ).CompareTo (uuid) == 0) {
                                return propertiesKey.GetValue (pprop).ToString ( );
                            }
                        }
                    }
                }
            } catch {
                m_LogSettings.LogFileWriteLine ("[GetPropertyByUuid] Property " + pprop + " for uid " + uuid + " not found in RegView 64");
            }
            return null;
        }

        /// <summary>
        /// Writes pval into an existing property value of the product whose ProductCode equals
        /// uuid. Like GetPropertyByUuid, it searches the 32-bit view before the 64-bit view, but it
        /// opens the Properties keys writable. A value that does not exist yet is never created;
        /// the search simply goes on. Returns true after the first write and false when no view had
        /// the value.
        /// </summary>
        private bool SetPropertyByUuid(string uuid,string pprop, string pval) {
            using RegistryKey quadato32 = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot);
            if (quadato32 != null) {
                try {
                    foreach (string product in quadato32.GetSubKeyNames ( )) {
                        using RegistryKey productKey = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot + "\\" + product);
                        foreach (string version in productKey.GetSubKeyNames ( )) {
                            using RegistryKey propertiesKey = m_RegistryLMKey32.OpenSubKey (m_RegQuadatoRoot + "\\" + product+"\\" + version + "\\InstallInfo\\Properties",true );
                            if (propertiesKey != null) {
                                if (propertiesKey.GetValue ("ProductCode").ToString ( ).CompareTo (uuid) == 0) {
                                    if (propertiesKey.GetValue (pprop) != null) {
                                        propertiesKey.SetValue (pprop, pval);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                } catch (Exception e) {
                    m_LogSettings.LogFileWriteLine ("[SetProperty(32)] Exception: " + e?.ToString ( ));
                }
            }

            using RegistryKey quadato64 = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot);
            // A missing 64-bit root or any other exception here lands in the catch below, so false
            // is returned.
            try {
                foreach (string product in quadato64.GetSubKeyNames ( )) {
                    using RegistryKey productKey = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot + "\\" + product);
                    foreach (string version in productKey.GetSubKeyNames ( )) {
                        using RegistryKey propertiesKey = m_RegistryLMKey64.OpenSubKey (m_RegQuadatoRoot + "\\" + product+"\\" + version + "\\InstallInfo\\Properties",true );
                        if (propertiesKey != null) {
                            if (propertiesKey.GetValue ("ProductCode").ToString ( ).CompareTo (uuid) == 0) {
                                if (propertiesKey.GetValue (pprop) != null) {
                                    propertiesKey.SetValue (pprop, pval);
                                    return true;
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                m_LogSettings.LogFileWriteLine ("[SetProperty(64)] Exception: " + e?.ToString ( ));
            }
            return false;
        }
    }
}
