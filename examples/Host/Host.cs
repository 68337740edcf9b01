// Stands in for the Sylarel host program, which cannot run here: it does the host's part of the
// plug-in's start, calling EXTPROCS34 directly in place of the native export, then the init entry.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Sylarel;

public class Application : ISylarel
{
    /// <summary>
    /// Matches the init entry: every string goes as a pointer to an ANSI copy, and moduleInfo is
    /// the buffer the module's result lands in.
    /// </summary>
    private delegate bool ModuleInitializeHandler(IntPtr userName, IntPtr version, IntPtr language, IntPtr moduleInfo,
                                                    IntPtr dllPath, IntPtr appHandle);

    static int Main(string[] args)
    {
        IntPtr init = IntPtr.Zero, close = IntPtr.Zero;

        // The host object goes in as its IUnknown; on success init and close hold function
        // pointers.
        if (!Sylarel.Interop.Main.EXTPROCS34(ref init, ref close, Marshal.GetIUnknownForObject(new Application())))
        {
            Console.WriteLine("EXTPROCS34 failed.");
            return 1;
        }

        // 64 bytes, as ModuleInfo.Name's SizeConst, zeroed so an unset name prints empty.
        IntPtr moduleInfo = Marshal.AllocHGlobal(64);
        Marshal.Copy(new byte[64], 0, moduleInfo, 64);

        var onInit = Marshal.GetDelegateForFunctionPointer(init, typeof(ModuleInitializeHandler));
        // Needs three arguments: user name, version and language.
        if (!(bool)onInit.DynamicInvoke(Marshal.StringToHGlobalAnsi(args[0]), Marshal.StringToHGlobalAnsi(args[1]),
                                        Marshal.StringToHGlobalAnsi(args[2]), moduleInfo,
                                        Marshal.StringToHGlobalAnsi(typeof(Sylarel.Interop.Main).Assembly.Location),
                                        Process.GetCurrentProcess().Handle))
        {
            Console.WriteLine("Init failed.");
            return 1;
        }

        Console.WriteLine(Marshal.PtrToStringAnsi(moduleInfo));
        return 0;
    }
}
