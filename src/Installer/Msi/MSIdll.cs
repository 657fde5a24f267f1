using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MSIInterop
{
    /// <summary>
    /// Windows Installer (msi.dll) and the kernel32 disk query, as the setup calls them. The
    /// values are the ones msi.h documents.
    /// </summary>
    public static class MSIdll
    {
        /// <summary>
        /// Receives the messages selected by the filter given to MsiSetExternalUI; the return value
        /// answers the message (0 lets Windows Installer handle it, a MessageBoxResult otherwise).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        public delegate int InstallUIHandler(IntPtr context, uint messageType, string message);

        public enum INSTALLSTATE
        {
            ABSENT = 2,
            LOCAL = 3,
            DEFAULT = 5,
        }

        [Flags]
        public enum INSTALLUILEVEL
        {
            INSTALLUILEVEL_NONE = 2,
            INSTALLUILEVEL_SOURCERESONLY = 0x100,
        }

        public enum INSTALLTYPE
        {
            INSTALLTYPE_DEFAULT = 0,
            INSTALLTYPE_SINGLE_INSTANCE = 2,
        }

        /// <summary>
        /// Message filter of MsiSetExternalUI and log mode of MsiEnableLog: one bit per message
        /// kind, the bit number being the kind's InstallMessage value shifted right by 24.
        /// </summary>
        [Flags]
        public enum INSTALLLOGMODE
        {
            FATALEXIT = 1 << 0,
            ERROR = 1 << 1,
            WARNING = 1 << 2,
            USER = 1 << 3,
            INFO = 1 << 4,
            FILESINUSE = 1 << 5,
            RESOLVESOURCE = 1 << 6,
            OUTOFDISKSPACE = 1 << 7,
            ACTIONSTART = 1 << 8,
            ACTIONDATA = 1 << 9,
            PROGRESS = 1 << 10,
            COMMONDATA = 1 << 11,
            INITIALIZE = 1 << 12,
            TERMINATE = 1 << 13,
            SHOWDIALOG = 1 << 14,
            RMFILESINUSE = 1 << 25,
            INSTALLSTART = 1 << 26,
            INSTALLEND = 1 << 27,
            // Log mode only; it shares its bit with INITIALIZE.
            VERBOSE = 1 << 12,
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiEnableLog(int dwLogMode, string szLogFile, int dwLogAttributes);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern InstallUIHandler MsiSetExternalUI(InstallUIHandler puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiConfigureProduct(string szProduct, int iInstallLevel, INSTALLSTATE eInstallState);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiConfigureProductEx(string szProduct, int iInstallLevel, INSTALLSTATE eInstallState, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiEnumFeatures(string szProduct, int iFeatureIndex, StringBuilder lpFeatureBuf, StringBuilder lpParentBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern INSTALLSTATE MsiQueryFeatureState(string szProduct, string szFeature);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern INSTALLSTATE MsiQueryProductState(string szProduct);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiApplyPatch(string szPatchPackage, string szInstallPackage, INSTALLTYPE eInstallType, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiRemovePatches(string szPatchList, string szProductCode, INSTALLTYPE eUninstallType, string szPropertyList);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, ref long lpFreeBytesAvailable, ref long lpTotalNumberOfBytes, ref long lpTotalNumberOfFreeBytes);
    }
}
