/*
 * Exposes the entry a host calls to attach this loader. It records the host's COM pointer, loads
 * the companion module assembly stored beside this one and, if a module instance was created,
 * returns a function pointer to OnInit. The host later calls that pointer with ANSI strings, a
 * window handle and a buffer. OnInit copies the strings into the module's init arguments and runs
 * the module's initializer with the host object. A failure in either step is logged and reported
 * to the host as false.
 */
using System;
using System.Runtime.InteropServices;

namespace Sylarel.Interop
{
    public static class Main
    {
        static IntPtr SylarelPtr;
        static SylarelModule Module;
        static ModuleInitializeHandler InitHandler;     // kept alive for the host's calls to the init entry

        /// <summary>
        /// Set from this assembly's file name; Log.Write puts it at the start of every error entry.
        /// </summary>
        public static string ModuleName;
        
        [DllExport(EntryPoint = "EXTPROCS34")]
        public static bool EXTPROCS34(ref IntPtr init, ref IntPtr close, IntPtr sylarelPtr)
                                        
        {
            try
            {
                SylarelPtr = sylarelPtr;

                string moduleFile = typeof(Main).Assembly.Location;
                ModuleName = System.IO.Path.GetFileNameWithoutExtension(moduleFile);
                
                // For a loader named TELBEVEX3.dll the module file is TELBEVEX3.NETMODUL.DLL in
                // the same folder, since ChangeExtension replaces only the last extension.
                Module = SylarelModule.Load(System.IO.Path.ChangeExtension(moduleFile, ".NETMODUL.DLL"));

                if (Module.IsAvailable)
                {
                    init = Marshal.GetFunctionPointerForDelegate(InitHandler = new ModuleInitializeHandler(OnInit));
                    // No close callback is provided, so the host gets a null pointer.
                    close = IntPtr.Zero;
                    return true;
                }
                // Reached when Load logged an error and left no instance; the exception thrown
                // here is caught below and logged as well.
                Log.NotifyError("Geçersiz modül '" + moduleFile + "'");
            }
            catch (Exception e) { Log.Write(e); }

            return false;
        }

        private static bool OnInit(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo,
                                    IntPtr dllPath, IntPtr appHandle)
            
        {
            try
            {
                Module.SetUserName(Marshal.PtrToStringAnsi(userName));
                Module.SetVersion(Marshal.PtrToStringAnsi(version));
                Module.SetLanguage(Marshal.PtrToStringAnsi(language));
                Module.SetDllPath(Marshal.PtrToStringAnsi(dllPath));
                Module.SetAppHandle(appHandle);
                
                // The host pointer saved at export time is wrapped as a managed object only now;
                // on success moduleInfo receives the module's info structure.
                return Module.Initialize(Marshal.GetObjectForIUnknown(SylarelPtr), moduleInfo);
            }
            catch (Exception e) { Log.Write(e); }

            return false;
        }

        private delegate Boolean ModuleInitializeHandler(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo,
                                                            IntPtr dllPath, IntPtr appHandle);
        private delegate bool ModuleCloseHandler(IntPtr p1, IntPtr p2, IntPtr p3);
    }
}
