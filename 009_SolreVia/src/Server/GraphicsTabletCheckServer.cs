/*
 * Loads a native tablet SDK library from a folder chosen by an installed version and relays its
 * numeric callback messages. The static constructor reads DisplayVersion from an uninstall
 * registry key and builds CurrentDirectory\TabletDriverSDK\<version>\OEM07sdk.dll. It loads that
 * library and records the outcome in Constant.dllLoadSuccess. CallbackResult_Fun forwards selected
 * message values to M_Action_Progress.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class GraphicsTabletCheckServer
    {
        public /* delegate */ Action<uint> M_Action_Progress;

        /// <summary>
        /// Any exception is swallowed. Without the registry key the path stays empty, File.Exists
        /// fails and Constant.dllLoadSuccess is left unchanged.
        /// </summary>
        static GraphicsTabletCheckServer()
        {
            try
            {
                string dllPath = string.Empty;
                var regKey = RegistryHelpers.GetRegistryKey((@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{39089688-F09E-4DAD-8C80-647D3DF68630}_is1"));
                if (regKey != null)
                {
                    string versions = regKey.GetValue("DisplayVersion", "Nothing").ToString();
                    Constant.sdkVersionStr = versions;

                    dllPath = Path.Combine(Environment.CurrentDirectory, "TabletDriverSDK");
                    dllPath = Path.Combine(dllPath, versions);
                    dllPath = Path.Combine(dllPath, "OEM07sdk.dll");
                }
                if (File.Exists(dllPath))
                {
                    // Loading the versioned copy first lets the DllImport entries, which name only
                    // the file, bind to this already loaded module.
                    IntPtr handle = WinAPILoadLibrary(dllPath);
                    Constant.dllLoadSuccess = handle != IntPtr.Zero;
                }
            }
            catch
            {
            }
        }

        [DllImport("OEM07sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int oem07_registerCallback(CallBackDelegate callback);

        [DllImport("OEM07sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern void oem07_unregisterCallback();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallBackDelegate(uint message);
        /// <summary>
        /// A delegate handed to native code must stay referenced for as long as the library may
        /// call it; a field like this keeps it reachable.
        /// </summary>
        public CallBackDelegate callback;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        static extern IntPtr WinAPILoadLibrary([MarshalAs(UnmanagedType.LPStr)] string dllname);

        /// <summary>
        /// Forwards 0, 1 and 4 through 9 unchanged; 2, 3 and any other value are dropped.
        /// </summary>
        public void CallbackResult_Fun(uint message)
        {
            switch (message)
            {
                case 0: M_Action_Progress(0); break;
                case 1: M_Action_Progress(1); break;
                case 4: M_Action_Progress(4); break;
                case 5: M_Action_Progress(5); break;
                case 6: M_Action_Progress(6); break;
                case 7: M_Action_Progress(7); break;
                case 8: M_Action_Progress(8); break;
                case 9: M_Action_Progress(9); break;
            }
        }

    }
}
