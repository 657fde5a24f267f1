/*
 * Runs the setup manager's install and removal passes over product lists using Windows Installer
 * calls, external executables and patches, while updating a progress bar and each product's
 * StatusInt, Checked and InstalledProductVersion. InstallApplicationComponents walks
 * m_ProductInfoList in list order and, depending on product type, removes an older copy, installs,
 * repairs, applies a hotfix or starts an external setup, then mostly takes the new status from a
 * fresh installed check. RemoveApplicationComponents walks its list from the end and removes
 * patches or products, then removes the two installer packages when no other product remains. Both
 * passes first silence the internal MSI UI and register _OnExternalUI with m_MessageFilter, then
 * run a 250 ms DispatcherTimer that calls ProgressEvent while they change the shared fields
 * m_ProgressPackageIndex, m_ProgressStepsPerPackage and m_ProgressBaseStep. The remaining methods
 * are checks and counts that gate removal or size the progress bar.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Quadato.Installer.Configurations;
using Quadato.Installer.RegistryData;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using MSIInterop;
using static MSIInterop.MSIdll;

namespace Quadato.SetupManager
{
	/// <summary>
	/// Main SetupManager dialog
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Installs every checked product in list order and returns false only when the user
		/// cancels between packages; failed installs, missing files and an out-of-disk-space stop
		/// all still return true. Failed Shared, Application, SharedData, ApplicationData and Addon
		/// installs set bGUIActive, which leads to the incomplete-installation message at the end.
		/// </summary>
		private bool InstallApplicationComponents()
		{
			//ProductCodeBase-------------------------------
			//再インストール対策 2016/09/05
			AddCommandsToProductInfo();
			//----------------------------------------------
			bool bGUIActive = false;
			Version productVer = new Version();


			//Step10: データベース登録、各コンポーネントインストール
			var packageCnt = GetInstallPackageCount();
			// Value is kept in whole-package units: each package start sets it to
			// m_ProgressPackageIndex times m_ProgressStepsPerPackage, and every exit sets it to
			// the full Maximum.
			m_ProgressInfoInstall.Value = 0;
			m_ProgressStepsPerPackage = 480;
			// Example: with 3 packages Maximum is 3 × 480 = 1440, and the third package (index 2)
			// starts the bar at 960.
			m_ProgressInfoInstall.Maximum = packageCnt * m_ProgressStepsPerPackage;
			m_ProgressPackageIndex = 0;
			m_ProgressBaseStep = 4;
			//--------------------------------------------
			var timer = new DispatcherTimer();
			timer.Tick += new EventHandler(ProgressEvent);
			timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			timer.Start();
			//--------------------------------------------
			IntPtr res = IntPtr.Zero;

			//MSIExternalEvent
			var installUIHandler = new InstallUIHandler(_OnExternalUI);

			// Logging is configured once for the whole pass, before the internal UI is silenced
			// and the external handler is registered.
			m_LogSettings.LogSetMsiLogging();             //[Install] Log path XOR Microsoft logging settings

			// With the internal UI level set to none, installer messages are routed to
			// installUIHandler. The handler and filter are set again before every single MSI call
			// below.
			MsiSetInternalUI(INSTALLUILEVEL.INSTALLUILEVEL_NONE | INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref res);
			MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);

			// Unchecked products do no install work; only unchecked license client or identity
			// client entries trigger the configurator run in the else branch.
			foreach (ProductInfo product in m_ProductInfoList)
			{
				if (product.Checked)				//Installation required
				{
					//Shutdown when out ouf disk space
					//--------------------------------
					if (m_OutOfDiskSpace)
					{
						// m_OutOfDiskSpace is tested before and after each product; once it is
						// set, the loop ends and the method finishes with the final progress
						// update and still returns true.
						break;
					}
					//--------------------------------------------
					m_CurrentPackageName = product.ExternalName; //Current package name for the progress dialog
					//--------------------------------------------
					switch (product.Type)
					{
						//----------------------------------------
						//MSI packages for uninstall and install gui (removed from setup.xml!!! 03.06.2020)
						//----------------------------------------
						case (int)ProductType.License:
							// Only the four listed license ids are handled, matched by comparing
							// InternalId with the enum value converted to text. Any other license
							// id falls through with no work, no progress increment and no cancel
							// check.
							if (product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.LicensClient)) == 0 ||
								product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.LicenseServer)) == 0 ||
								product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.LicenseTools)) == 0 ||
								product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.IdentityClient)) == 0)
							{
								// An already installed license package (StatusInt 1) is removed
								// first and then installed again from MsiFilePath, so one product
								// can advance m_ProgressPackageIndex twice.
								m_ProgressBaseStep = 6;
								//-------------------------------------------
								if (product.StatusInt == 1)         //Remove version GUI
								{
									m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
									m_ProgressInfo.Reset();
									product.StatusInt = 10;     //uninstalling
									m_LogSettings.RemoveBegin(product.ProductCode);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									// The removal result is not inspected; StatusInt becomes 0 and
									// the version is cleared whatever the call returned.
									MsiConfigureProduct(product.ProductCode, 999, INSTALLSTATE.ABSENT);
									m_LogSettings.RemoveEnd(product.ProductCode);
									product.StatusInt = 0;      //not installed
									product.Checked = true;
									//--------------------------------------------
									product.InstalledProductVersion = ""; //required for version control
																		  //--------------------------------------------
									++m_ProgressPackageIndex;
								}
								//-------------------------------------------
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								// A missing package file is only logged and flushed; the removal
								// above has already happened, and the product keeps whatever
								// status that step set.
								if (File.Exists(product.MsiFilePath))
								{
									m_ProgressInfo.Reset();
									product.StatusInt = 11;     //installing
									m_LogSettings.InstallBegin(product.MsiFilePath, product.MsiParams);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									// The install result is not inspected here: the product is
									// marked installed and unchecked as soon as the call returns.
									MsiInstallProduct(product.MsiFilePath, product.MsiParams);
									m_LogSettings.InstallEnd(product.MsiFilePath);
									product.StatusInt = 1;      //installed
									product.Checked = false;
									//--------------------------------------------
									product.InstalledProductVersion = product.ProductVersion; //required for version control
																							  //--------------------------------------------
								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								// Cancel is polled only between packages. A true result fills the
								// bar, stops the timer and returns false, and products that were
								// already processed keep their new state.
								++m_ProgressPackageIndex;
								//Allow user to cancel the install process
								//----------------------------------------
								if (Exec_gridProgressButtonCancel())
								{
									m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
									timer.Stop();
									return false;
								}
								//----------------------------------------
							}
							break;

						//----------------------------------------
						//QUADATO
						//----------------------------------------
						case (int)ProductType.Shared:
							//----------------------------------------
							//QUADATO old version uninstall
							//----------------------------------------
							m_ProgressBaseStep = 2;
							// A Shared product that is installed in an older version than the
							// selected one is removed here and reinstalled by the block that
							// follows. If the installed version is the same or newer, it is
							// repaired in place with language features added or removed. If it is
							// not installed at all, it is installed fresh.
							if (IsApplicationInstalled(product.ProductCode))
							{
								// new Version throws on an empty or malformed string, so both
								// InstalledProductVersion and ProductVersion must parse here.
								// Example: installed 2.5.1 with selected 2.6.0 gives CompareTo 1
								// and the upgrade path; selected 2.5.1 gives 0 and the repair
								// path.
								Version modInfoInstalled = new Version(product.InstalledProductVersion);
								Version modInfoSelected = new Version(product.ProductVersion);
								if (modInfoSelected.CompareTo(modInfoInstalled) > 0)        //Version update
								{
									while (IsQuadatoRunning(0) != 0) ;                        //wait for QUADATO

									// The wait loop above spins without a pause until
									// IsQuadatoRunning(0) returns 0, so this point is reached only
									// after that.
									string myVersion = GetVersionForProductCode(product.ProductCode);   //Determine the old version
									// The removed version is kept in productVer for comparison
									// with 2.6.0; one that does not parse, such as "3..1", is not.
									Version.TryParse(myVersion, out productVer);                         //Version to numeric for comparison with version 2.6.0
									m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
									m_ProgressInfo.Reset();
									product.StatusInt = 10;     //uninstalling
									m_LogSettings.RemoveBegin(product.ProductCode);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									// Only the result 1618 is written to the log. Other return
									// values pass silently, and the product is treated as removed
									// regardless.
									int res1 = MsiConfigureProduct(product.ProductCode, 999, INSTALLSTATE.ABSENT);
									if (res1 == 1618)
									{
										m_LogSettings.LogFileWriteLine("[Install] " + Convert.ToString(res1) + "=MsiConfigureProduct()");
									}
									m_LogSettings.RemoveEnd(product.ProductCode);

									// The GUI packages are removed after the main product and
									// before its status is reset, using the same handler.
									RemoveGuiPackages(product, installUIHandler);             //QUADATO 2.6.0 remove consolidated software packages 

									product.StatusInt = 0;      //not installed
									product.Checked = true;
									//--------------------------------------------
									product.InstalledProductVersion = "";        //required for version control
																				 //--------------------------------------------
									++m_ProgressPackageIndex;
								}
								else										//Do not update with selection of an older version
								{
									m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
									// The flag is reset before this install, so the check after
									// the switch sees only a value set from here on.
									m_OutOfDiskSpace = false;
									if (File.Exists(product.MsiFilePath))
									{
										while (IsQuadatoRunning(0) != 0) ;            //wait for QUADATO

										m_ProgressInfo.Reset();
										product.StatusInt = 11;     //installing
																	//Repair QUADATO if is not fully installed--------------------------------
										string myParams = product.MsiParams;
										string myLanguageFeaturesToInstall = GetLanguageFeaturesToAdd();
										string myLanguageFeaturesToRemove = GetLanguageFeaturesToRemove();
										// Example: with MsiParams ALLUSERS=1, features to add
										// F1,F2 and none to remove, myParams becomes ALLUSERS=1
										// ADDLOCAL="F1,F2". An empty MsiParams gets no leading
										// space, and REMOVE is appended after ADDLOCAL in the same
										// way.
										if (myLanguageFeaturesToInstall.Length > 0)
										{
											if (myParams.Length > 0)
												myParams += " ";
											myParams = myParams + "ADDLOCAL=\"" + myLanguageFeaturesToInstall + "\"";
										}
										if (myLanguageFeaturesToRemove.Length > 0)
										{
											if (myParams.Length > 0)
												myParams += " ";
											myParams = myParams + "REMOVE=\"" + myLanguageFeaturesToRemove + "\"";
										}
										m_LogSettings.InstallBegin(product.MsiFilePath, myParams);
										MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
										MsiInstallProduct(product.MsiFilePath, myParams);
										m_LogSettings.InstallEnd(product.MsiFilePath);

										// GUI packages are installed right after the main MSI
										// call, whether or not that call succeeded.
										InstallGuiPackages(installUIHandler);			//QUADATO 2.6.0 install consolidated software packages 

										//Repair QUADATO if is not fully installed--------------------------------
									}
									else
									{
										m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
										m_LogSettings.LogFileFlush();
									}
									// Status comes from a fresh installed check, not from the
									// MsiInstallProduct result. A repair whose MSI file is missing
									// therefore still ends as installed, because the product was
									// installed before.
									if (IsApplicationInstalled(product.ProductCode))
									{
										product.StatusInt = 1;      //installed
										product.Checked = false;
										//--------------------------------------------
										product.InstalledProductVersion = product.ProductVersion;		//required for version control
																										//--------------------------------------------
									}
									else
									{
										if (m_OutOfDiskSpace)
											product.StatusInt = 0;      //not installed correctly
										else
											product.StatusInt = 0;      //not installed correctly

										product.Checked = true;
										//--------------------------------------------
										product.InstalledProductVersion = "";           //required for version control
																						//--------------------------------------------
										bGUIActive = true;
										// This break leaves the switch, not the foreach. The
										// product skips ARInstallerPackage, ARDownloaderPackage,
										// the zh-TW check, the index increment and the cancel
										// check, and the loop moves on to the next product.
										break;
									}
								}
							}
							// After an upgrade removal this test is true, so the new version is
							// installed in the same pass; after a successful repair it is false
							// and the block is skipped.
							if (!IsApplicationInstalled(product.ProductCode))
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								m_OutOfDiskSpace = false;
								if (File.Exists(product.MsiFilePath))
								{
									while (IsQuadatoRunning(0) != 0) ;					//wait for QUADATO

									m_ProgressInfo.Reset();
									product.StatusInt = 11;     //installing
									m_LogSettings.InstallBegin(product.MsiFilePath, product.MsiParams);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									MsiInstallProduct(product.MsiFilePath, product.MsiParams);
									m_LogSettings.InstallEnd(product.MsiFilePath);

									InstallGuiPackages(installUIHandler);			//QUADATO 2.6.0 install consolidated software packages 

								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								if (IsApplicationInstalled(product.ProductCode))
								{
									product.StatusInt = 1;      //installed
									product.Checked = false;
									//--------------------------------------------
									product.InstalledProductVersion = product.ProductVersion;			//required for version control
																										//--------------------------------------------
								}
								else
								{
									if (m_OutOfDiskSpace)
										product.StatusInt = 0;      //not installed correctly
									else
										product.StatusInt = 0;      //not installed correctly

									product.Checked = true;
									//--------------------------------------------
									product.InstalledProductVersion = "";               //required for version control
																						//--------------------------------------------
									bGUIActive = true;
									break;
								}
							}
							// These three steps run for every Shared product that gets this far,
							// whatever its own install result was.
							ARInstallerPackage(installUIHandler);
							ARDownloaderPackage(installUIHandler);
							CheckAndCorrectInstallXML4zhTW(product);
							//----------------------------------------
							++m_ProgressPackageIndex;
							//Allow user to cancel the install process
							//----------------------------------------
							if (Exec_gridProgressButtonCancel())
							{
								m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
								timer.Stop();
								return false;
							}
							//----------------------------------------
							break;
						//----------------------------------------
						//Documentation	Animation	quadaToAPI	GuiConfig	Sensor	Pipe	Fluid	Cloud	DataPortal
						//----------------------------------------
						case (int)ProductType.Application:
						case (int)ProductType.SharedData:
						case (int)ProductType.ApplicationData:
						case (int)ProductType.Addon:


							// Installed Application, SharedData, ApplicationData and Addon
							// products are removed whenever they are installed, without any
							// version comparison, and then installed again. A reinstall therefore
							// advances the index twice.
							m_ProgressBaseStep = 4;
							if (IsApplicationInstalled(product.ProductCode))
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								m_ProgressInfo.Reset();
								product.StatusInt = 10;     //uninstalling
								m_LogSettings.RemoveBegin(product.ProductCode);
								MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
								int res1 = MsiConfigureProduct(product.ProductCode, 999, INSTALLSTATE.ABSENT);
								if (res1 == 1618)
								{
									m_LogSettings.LogFileWriteLine("[Install] " + Convert.ToString(res1) + "=MsiConfigureProduct()");
								}
								m_LogSettings.RemoveEnd(product.ProductCode);
								product.StatusInt = 0;      //not installed
								product.Checked = true;
								//--------------------------------------------
								product.InstalledProductVersion = ""; //required for version control
																	  //--------------------------------------------
								++m_ProgressPackageIndex;
							}
							// If the removal left the product installed, this block is skipped and
							// the product stays at StatusInt 0 from the removal step.
							if (!IsApplicationInstalled(product.ProductCode))
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								m_OutOfDiskSpace = false;
								if (File.Exists(product.MsiFilePath))
								{
									m_ProgressInfo.Reset();
									product.StatusInt = 11;     //installing
									m_LogSettings.InstallBegin(product.MsiFilePath, product.MsiParams);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									MsiInstallProduct(product.MsiFilePath, product.MsiParams);
									m_LogSettings.InstallEnd(product.MsiFilePath);
								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								if (IsApplicationInstalled(product.ProductCode))
								{
									product.StatusInt = 1;      //installed
									product.Checked = false;
									//--------------------------------------------
									product.InstalledProductVersion = product.ProductVersion;			//required for version control
																										//--------------------------------------------
								}
								else
								{
									if (m_OutOfDiskSpace)
										product.StatusInt = 0;      //not installed correctly
									else
										product.StatusInt = 0;      //not installed correctly

									product.Checked = true;
									//--------------------------------------------
									product.InstalledProductVersion = "";               //required for version control
																						//--------------------------------------------
									bGUIActive = true;
									// As in the Shared case, this break leaves the switch and
									// skips the AR steps, the index increment and the cancel check
									// for this product.
									break;
								}
							}
							ARInstallerPackage(installUIHandler);
							ARDownloaderPackage(installUIHandler);
							CheckAndCorrectInstallXML4zhTW(product);
							//----------------------------------------
							++m_ProgressPackageIndex;
							//Allow user to cancel the install process
							//----------------------------------------
							if (Exec_gridProgressButtonCancel())
							{
								m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
								timer.Stop();
								return false;
							}
							//----------------------------------------
							break;

						//----------------------------------------
						//QUADATO Hotfix
						//----------------------------------------
						case (int)ProductType.Update:
							m_ProgressBaseStep = 4;
							if (product.InstalledProductVersion == null)
							{
								product.InstalledProductVersion = GetVersionOfInstalledApplication(product.ProductCodeBase);
							}
							Version instVersion;
							if (!Version.TryParse(product.InstalledProductVersion, out instVersion))
							{
								instVersion = new Version("0.0.0.0");
							}
							Version newVersion;
							if (!Version.TryParse(product.ProductVersion, out newVersion))
							{
								newVersion = new Version("0.0.0.0");
							}
							
							if (IsApplicationInstalled(product.ProductCodeBase) && newVersion.CompareTo(instVersion) > 0)     
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								m_OutOfDiskSpace = false;
								uint patchResult = 2;	// the Windows error code for a missing file
								// patchResult keeps 2 when the file is missing, so that case also
								// reaches the not-applied branch and its code is logged.
								if (File.Exists(product.MsiFilePath))
								{
									m_ProgressInfo.Reset();
									product.StatusInt = 11;     //installing
									m_LogSettings.InstallBegin(product.MsiFilePath, product.MsiParams);
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									patchResult = MsiApplyPatch(product.MsiFilePath, "", INSTALLTYPE.INSTALLTYPE_DEFAULT, "");
									m_LogSettings.InstallEnd(product.MsiFilePath);
								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								// Marked installed only when the patch was applied: 0, or 3010
								// when a restart is needed to finish it.
								if (patchResult == 0 || patchResult == 3010)
								{
									product.StatusInt = 1;      //installed
									product.Checked = false;
									//--------------------------------------------
									product.InstalledProductVersion = product.ProductVersion;			//required for version control
																										//--------------------------------------------
								}
								else
								{
									// A failed patch sets StatusInt to 0 but leaves Checked and
									// InstalledProductVersion as they were, and it does not set
									// bGUIActive.
									m_LogSettings.LogFileWriteLine("[Install] Hotfix not applied: " + Convert.ToString(patchResult));
									m_LogSettings.LogFileFlush();
									product.StatusInt = 0;      //not installed correctly
								}
							}

							ARInstallerPackage(installUIHandler);
							ARDownloaderPackage(installUIHandler);
							CheckAndCorrectInstallXML4zhTW(product);
							++m_ProgressPackageIndex;
							//Allow user to cancel the install process
							//----------------------------------------
							if (Exec_gridProgressButtonCancel())
							{
								m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
								timer.Stop();
								return false;
							}
							//----------------------------------------
							break;

						//----------------------------------------
						//Executable setup user package for MSI or EXE setup
						//----------------------------------------
						case (int)ProductType.ExternLockAll:
						case (int)ProductType.ExternLockSysRoot:
						case (int)ProductType.Extern:
							// External packages pick their install and removal route from the file
							// suffix, and, unlike the other types, the index increment here comes
							// before the AR steps.
							m_ProgressBaseStep = 4;
							if (IsApplicationInstalled(product.ProductCode))
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								m_OutOfDiskSpace = false;
								m_ProgressInfo.Reset();
								product.StatusInt = 10;     //uninstalling

								// The .msi suffix test is case-sensitive, so a path ending in
								// ".MSI" takes the executable route.
								m_LogSettings.RemoveBegin(product.ProductCode);
								// Packages not ending in ".msi" are treated as executables. For
								// removal the same executable is started with no arguments, and
								// the code waits for it to exit. A missing executable is only logged.
								if (product.MsiFilePath.EndsWith(".msi"))
								{
									MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
									MsiConfigureProduct(product.ProductCode, 999, INSTALLSTATE.ABSENT);
								}
								else if (File.Exists(product.MsiFilePath))
								{
									var process = new Process(); //Process --> System.Diagnostics
									process.StartInfo.FileName = product.MsiFilePath;
									process.StartInfo.Arguments = "";
									// The working directory is the package's own folder. With
									// UseShellExecute false the file is started directly, so it
									// has to be an executable file rather than a document.
									process.StartInfo.WorkingDirectory = Directory.GetParent(product.MsiFilePath).FullName;

									process.StartInfo.UseShellExecute = false;
									process.Start();
									process.WaitForExit(); //Wait for end of process

									process.Close();
								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								m_LogSettings.RemoveEnd(product.ProductCode);
								// Status is reset to 0 without a fresh check, whether or not the
								// removal or the executable actually took the product away.
								product.StatusInt = 0;      //not installed
								product.Checked = true;
								//--------------------------------------------
								product.InstalledProductVersion = ""; //required for version control
																	  //--------------------------------------------
								++m_ProgressPackageIndex;
							}
							// After a removal, or when nothing was installed, the package is
							// installed. Executables get no arguments, so MsiParams reaches only
							// .msi installs and the log line.
							if (!IsApplicationInstalled(product.ProductCode))
							{
								m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
								if (File.Exists(product.MsiFilePath))
								{
									m_ProgressInfo.Reset();
									product.StatusInt = 11;     //installing

									m_LogSettings.InstallBegin(product.MsiFilePath, product.MsiParams);
									if (product.MsiFilePath.EndsWith(".msi"))
									{
										MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
										MsiInstallProduct(product.MsiFilePath, product.MsiParams);
									}
									else
									{
										var process = new Process(); //Process --> System.Diagnostics
										process.StartInfo.FileName = product.MsiFilePath;
										process.StartInfo.Arguments = "";
										process.StartInfo.WorkingDirectory = Directory.GetParent(product.MsiFilePath).FullName;

										process.StartInfo.UseShellExecute = false;
										process.Start();
										process.WaitForExit(); //Wait for end of process

										process.Close();
									}
									m_LogSettings.InstallEnd(product.MsiFilePath);
								}
								else
								{
									m_LogSettings.LogFileWriteLine("[Install] File not found: Pathname=" + product.MsiFilePath);
									m_LogSettings.LogFileFlush();
								}
								if (IsApplicationInstalled(product.ProductCode))
								{
									product.StatusInt = 1;      //installed
									product.Checked = false;
									//--------------------------------------------
									product.InstalledProductVersion = product.ProductVersion; //required for version control
																							  //--------------------------------------------
								}
								else
								{
									// A failed external install resets the status but, unlike the
									// MSI types, neither sets bGUIActive nor leaves the switch, so
									// the AR steps and the cancel check still run.
									if (m_OutOfDiskSpace)
										product.StatusInt = 0;      //not installed correctly
									else
										product.StatusInt = 0;      //not installed correctly

									product.Checked = true;
									//--------------------------------------------
									product.InstalledProductVersion = "";               //required for version control
																						//--------------------------------------------
								}
							}
							//----------------------------------------
							++m_ProgressPackageIndex;
							//----------------------------------------
							if (!m_ExcludeManagerInstallProductIds.Contains(product.InternalId))
							{
								// Ids listed in m_ExcludeManagerInstallProductIds skip the
								// installer and downloader package steps; the zh-TW check still
								// runs for every external product.
								ARInstallerPackage(installUIHandler);
								ARDownloaderPackage(installUIHandler);
							}
							CheckAndCorrectInstallXML4zhTW(product);
							//Allow user to cancel the install process
							//----------------------------------------
							if (Exec_gridProgressButtonCancel())
							{
								m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
								timer.Stop();
								return false;
							}
							//----------------------------------------
							break;
						//----------------------------------------
					}
				}
				else
				{
					// For an unchecked license client or identity client package, Configurator.exe
					// from the product's Subdir is run when the selected product id is "20" (View)
					// or "51" (CPM). Any other selection leaves the name at "NO", and nothing is
					// started.
					if (product.Type == (int)ProductType.License)
					{
						//LCGUIConfigurator execution is needed to update the QUADATO runtime for Manager-Installation of Lifecycle Center
						if (product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.LicensClient)) == 0 ||
							product.InternalId.CompareTo(Convert.ToString((int)LicensePackageId.IdentityClient)) == 0)
						{
							//----------------------------
							String quadatoProductName = "NO";
							if (m_SelectedProductInfo.InternalId.CompareTo("20") == 0)
								quadatoProductName = "View";
							if (m_SelectedProductInfo.InternalId.CompareTo("51") == 0)
								quadatoProductName = "CPM";
							//Needed for QUADATO update checker
							//----------------------------
							if (quadatoProductName.CompareTo("NO") != 0)
							{
								String configurationExePath = Path.Combine(m_setupRootPath, product.Subdir, "Configurator.exe");
								try
								{
									if (System.IO.File.Exists(configurationExePath))
									{
										String platformRootDir = GetUnversionedDirectoryByUuid(product.ProductCode, "DataRoot");
										
										var process = new Process(); //Process --> System.Diagnostics
										process.StartInfo.FileName = configurationExePath;
										// Example: with DataRoot D:\Data\Platform and View
										// selected, the arguments are /auto /View
										// "/licappdir:D:\Data\Platform\" because the escaped
										// backslash adds a separator before the closing quote.
										process.StartInfo.Arguments = "/auto /" + quadatoProductName + " \"/licappdir:" + platformRootDir + "\\\"";
										process.Start();
										process.WaitForExit(); //Wait for end of process
										process.Close();
									}
								} catch (Exception ex)
								{
									// Any exception from finding or running the configurator is
									// logged with its full text and flushed, and the loop goes on
									// with the next product.
									m_LogSettings.LogFileWriteLine("[Install] Configurator: Exception: " + ex);
									m_LogSettings.LogFileFlush();
								}

							}
						}
					}
				}
				//Shutdown when out ouf disk space
				//--------------------------------
				if (m_OutOfDiskSpace)
				{
					break;
				}
				//--------------------------------------------
			}

			// Reached after the last product or after an out-of-disk-space break; fills the bar
			// and stops the timer before the final message check.
			m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
			timer.Stop();
			if (m_ExecInstall)
			{
				if (bGUIActive)
				{
					// The message appears only when an MSI-type install failed, m_ExecInstall is
					// set and no final message id was chosen; the method returns true in every
					// case.
					if (m_FinalMessageId == 0)
					{
						string strTitle = this.Title;               //"QUADATO Setup Manager"
						string strMsg = GetStringResource("ID_ErrorInstallationIncomplete");
						MessageBox.Show(strMsg, strTitle, MessageBoxButton.OK);
					}
				}
			}
			//----------------------------------------
			return true;
		}
		/// <summary>
		/// Exact string comparison against "51" and "351"; every other id returns false.
		/// </summary>
		private bool CurrentProductIsTypeCPM()
		{
			if (m_SelectedProductInfo.InternalId == "51" || m_SelectedProductInfo.InternalId == "351")  //Lifecycle master 2.6.x 2.8 LC 3.3.x
				return true;
			else
				return false;
		}
		//---------------------------------------------------------------------
		private bool IsRemoveApplicationComponentsAllowed()
		{
			// Removal is allowed only when the first entry is checked and every other entry that
			// is installed and not at StatusInt 20 is checked too. If the first entry is
			// unchecked, bAllow stays true and the other entries are never examined; an empty list
			// returns false.
			bool bAllow = true;

			//Only allow uninstall if the main one is selected to uninstall

			int i = 0;
			if (m_ProductInfoList.Count > 0)
			{
				if (m_ProductInfoList[0].Checked)							//IsCurrentProduct[0]
				{
					i = m_ProductInfoList.Count - 1;
					// Walks from the last entry down to index 1. Example: the main product
					// checked, add-on A installed and checked, and add-on B installed but
					// unchecked gives false because of B.
					while (i >= 1)										//ignore i=0 remove only add-ons
					{
						// Entries at StatusInt 20 are left out of the rule even when they are
						// installed and unchecked.
						if (m_ProductInfoList[i].StatusInt != 20)		//could not delete update
						{
							if (IsApplicationInstalled(m_ProductInfoList[i].ProductCode))
							{
								if (m_ProductInfoList[i].Checked == false)			//IsCurrentProduct[i]
								{
									bAllow = false;
								}
							}
						}
						--i;
					}
				}
			}
			else
			{
				bAllow = false;
			}
			return bAllow;
		}
		/// <summary>
		/// True only when the first patch entry is checked and has a non-empty PatchCode; later
		/// entries are never looked at.
		/// </summary>
		private bool IsRemovePatchAllowed()
		{
			bool bAllow = false;
			if (m_PatchInfoList.Count > 0)
			{
				if (m_PatchInfoList.First().Checked)
				{
					string patchCode = m_PatchInfoList.First().PatchCode;                       //Also allow remove the patch if a single package is selected to uninstall
					if (!string.IsNullOrEmpty(patchCode))
					{
						bAllow = true;
					}
				}
			}
			return bAllow;
		}
		private bool HasPatchGuiPackages()
		{
			bool bAllow = false;
			if (m_PatchInfoList.Count > 0)
			{
				if (m_PatchInfoList.First().Checked)
				{
					// new Version throws on an empty or malformed string. Example: 2024.3 has
					// major 2024 and gives true; 2025.0 gives false. The result also requires the
					// first entry to be checked.
					Version majorVer = new Version(m_PatchInfoList.First().InstalledProductVersion);
					if (majorVer.Major < 2025)                                                  //Quadato 2.9 GUI packages were removed  //Quadato 2026 Will use othe mechanism so that installation does not work now
					{
						bAllow = true;
					}
				}
			}
			return bAllow;
		}
		/// <summary>
		/// Counts entries that are both checked and installed; the removal loop advances its index
		/// under the same two conditions, so the index stays within Maximum unless the installed
		/// state changes during the pass.
		/// </summary>
		private int GetRemovePackageCount(ProductInfoList productInfoList)
		{
			int nPackageCnt = 0;
			foreach (ProductInfo product in productInfoList)
			{
				if (product.Checked)
				{
					if (IsApplicationInstalled(product.ProductCode))
					{
						++nPackageCnt;
					}
				}
			}
			return nPackageCnt;
		}

		/// <summary>
		/// Removes checked, installed entries from the end of the list towards the start and
		/// returns false only when cancelled in i_RemoveQuadato mode.
		/// </summary>
		private bool RemoveApplicationComponents(ProductInfoList productInfoList)
		{
			IntPtr res = IntPtr.Zero;

			//MSIExternalEvent
			var installUIHandler = new InstallUIHandler(_OnExternalUI);

			m_LogSettings.LogSetMsiLogging();        //[Remove] Log path XOR Microsoft logging settings
			MsiSetInternalUI(INSTALLUILEVEL.INSTALLUILEVEL_NONE | INSTALLUILEVEL.INSTALLUILEVEL_SOURCERESONLY, ref res);
			MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);

			int i = 0;
			int packageCnt = GetRemovePackageCount(productInfoList);
			m_ProgressInfoInstall.Value = 0;
			m_ProgressStepsPerPackage = 480;
			m_ProgressInfoInstall.Maximum = packageCnt * m_ProgressStepsPerPackage;
			m_ProgressPackageIndex = 0;
			m_ProgressBaseStep = 4;
			//--------------------------------------------
			var timer = new DispatcherTimer();
			timer.Tick += new EventHandler(ProgressEvent);
			timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			timer.Start();
			//--------------------------------------------
			i = productInfoList.Count - 1;						//first uninstall updates
			while (i >= 0)
			{
				if (productInfoList[i].Checked)
				{
					m_CurrentPackageName = productInfoList[i].ExternalName;         //Current package name for the progress dialog
																					//--------------------------------------------
					m_ProgressBaseStep = 4;
					// The base step is reset to 4 for every checked entry and lowered to 2 for
					// Shared entries only.
					if (productInfoList[i].Type == (int)ProductType.Shared)		//QUADATO Platform remove
						m_ProgressBaseStep = 2;
					//Uninstall after
					if (IsApplicationInstalled(productInfoList[i].ProductCode))      //Check the installation again !!!
					{
						// Checked entries that are no longer installed skip this block, keep their
						// status and Checked flag, and do not advance the index.
						m_ProgressInfoInstall.Value = m_ProgressPackageIndex * m_ProgressStepsPerPackage;
						if (productInfoList[i].Type == (int)ProductType.Shared)		//QUADATO Platform remove
						{
							while (IsQuadatoRunning(0) != 0) ;        // wait for QUADATO
						}
						//--------------------------------------------
						m_ProgressInfo.Reset();
						productInfoList[i].StatusInt = 10; //uninstalling
																							   //Remove Patch Item 2.0-------------------------Start
						if (productInfoList[i].IsPatch)                     //Remove patches 
						{
							m_LogSettings.LogFileWriteLine("[Remove] Removing PatchCode: " + productInfoList[i].PatchCode + " for ProductCode: " + productInfoList[i].ProductCode);
							m_LogSettings.LogFileFlush();
							MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);

							// After each removal call the log is flushed and the MSI log is
							// appended to it, so the "completed" line follows the installer's own
							// output.
							MsiRemovePatches(productInfoList[i].PatchCode, productInfoList[i].ProductCode, INSTALLTYPE.INSTALLTYPE_SINGLE_INSTANCE, "");

							m_LogSettings.LogFileFlush();
							m_LogSettings.LogAppendMsiLogFile();
							m_LogSettings.LogFileWriteLine("[Remove] Removing PatchCode: " + productInfoList[i].PatchCode + " for ProductCode: " + productInfoList[i].ProductCode + " completed");
							m_LogSettings.LogFileFlush();
						}
						else
						{
							//QUADATO GUI Packages
							if (m_InstallMode == (int)InstallModeType.i_RemoveQuadato && productInfoList[i].Type == (int)ProductType.Shared)
							{
								// Here the GUI packages go before the main product, whereas the
								// install pass removes them after it; which entries qualify
								// depends on m_InstallMode and, in repeat mode, on InternalId "3".
								RemoveGuiPackages(productInfoList[i], installUIHandler);          //QUADATO 2.6.0 remove consolidated software packages 
							}
							//Lifecycle GUI Packages
							if (m_InstallMode == (int)InstallModeType.i_RepeatRemoveQuadato && productInfoList[i].InternalId.CompareTo("3") == 0)
							{
								RemoveGuiPackages(productInfoList[i], installUIHandler);          //QUADATO 2.6.0 remove consolidated software packages 
							}
							//Remove Normal Item----------------------
							m_LogSettings.LogFileWriteLine("[Remove] Removing ProductCode: " + productInfoList[i].ProductCode);
							m_LogSettings.LogFileFlush();
							MsiSetExternalUI(installUIHandler, m_MessageFilter, IntPtr.Zero);
							MsiConfigureProduct(productInfoList[i].ProductCode, 999, INSTALLSTATE.ABSENT);

							m_LogSettings.LogFileFlush();
							m_LogSettings.LogAppendMsiLogFile();
							m_LogSettings.LogFileWriteLine("[Remove] Removing ProductCode: " + productInfoList[i].ProductCode + " completed");
							m_LogSettings.LogFileFlush();
						}
						// StatusInt 4 and Checked false are set whatever the removal calls
						// returned.
						productInfoList[i].StatusInt = 4; //not installed
						productInfoList[i].Checked = false;
						//--------------------------------------------
						++m_ProgressPackageIndex;
						//Allow user to cancel the remove process
						//----------------------------------------
						if (m_InstallMode == (int)InstallModeType.i_RemoveQuadato)
						{
							// Cancel is offered only in i_RemoveQuadato mode; in every other mode
							// the pass runs to the start of the list.
							if (Exec_gridProgressButtonCancel())
							{
								m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
								timer.Stop();
								return false;
							}
						}
						//----------------------------------------
					}
				}
				--i;
			}
			//for QUADATO program data v2.6.x
			InstalledProductList p = new InstalledProductList();
			// The installed product list is rebuilt after the loop, and its log is written only
			// when it holds more than two lines.
			p.InitVersionList(true);
			if (p.Logging.Count > 2)
			{
				m_LogSettings.LogFileWriteList(p.Logging);
			}
			p.InitVersionData(Platform.sVersion);
			List<String> exceptUid = new List<string>();
			exceptUid.Add(Quadato.Installer.Configurations.SetupManager.sUid);
			exceptUid.Add(Quadato.Installer.Configurations.DownloadManager.sUid);
			// Example: if only the setup manager and the download manager remain, the count is 0
			// and both are removed, download manager first; any other remaining product keeps
			// both.
			uint nProductCount = p.CountExcept(exceptUid);
			if (nProductCount == 0)
			{
				RemovePackage(installUIHandler, Quadato.Installer.Configurations.DownloadManager.sUid);		//Remove consolidated software packages	Installer download
				RemovePackage(installUIHandler, Quadato.Installer.Configurations.SetupManager.sUid);          //Remove consolidated software packages	Installer setup manager
			}
			
			//----------------------------------------
			m_ProgressInfoInstall.Value = packageCnt * m_ProgressStepsPerPackage;
			// Progress is filled and the timer stopped only after the cleanup, so the
			// installer-package removal still runs with the timer going.
			timer.Stop();
			return true;
		}
		/// <summary>
		/// Counts checked products of types Shared, SharedData and ApplicationData only. Checked
		/// Application, Addon, Update, License and external products are not counted; for example,
		/// checked Shared, Addon and SharedData entries give 2.
		/// </summary>
		private int GetModifyPackageCount()
		{
			int nPackageCnt = 0;
			foreach (ProductInfo product in m_ProductInfoList)
			{
				if (product.Checked)								//Installation required
				{
					//----------------------------------------
					//QUADATO platform packages
					//----------------------------------------
					if (product.Type == (int)ProductType.Shared ||
						product.Type == (int)ProductType.SharedData ||
						product.Type == (int)ProductType.ApplicationData)
					//----------------------------------------
					{
						++nPackageCnt;
					}
				}
			}
			return nPackageCnt;
		}
	}
}
