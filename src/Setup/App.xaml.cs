/*
 * Entry point that runs the WPF application only if the first-instance check on the shared
 * identifier succeeds. Otherwise it brings the existing window, looked up by title, to the front.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Shell;
using System;
using Quadato.Installer.SetupManager;

namespace Setup
{
    public partial class App : Application, ISingleInstanceApp
    {
        private const string sUnique = "QUADATO_WPF_Setup";
        private const string sMainWindowTitle = "QUADATO Setup Manager";

        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(sUnique))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
                // Reached only after Run returns, so it pairs with the successful first-instance
                // initialization above.
                SingleInstance<App>.Cleanup();
            } 
            else
            {
                // This second launch ends here without creating its own App.
                WindowBringToFront.ActivateWindow(sMainWindowTitle);
            }
        }

        #region ISingleInstanceApp Members

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // Ignores the arguments it is given and always returns true.
            return true;
        }
        #endregion
    }
}
