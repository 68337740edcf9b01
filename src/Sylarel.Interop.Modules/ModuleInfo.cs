/*
 * Sequential ANSI layout marshals the name as a fixed 64-byte buffer, the size the host allocates.
 */
using System.Runtime.InteropServices;

namespace Sylarel.Interop.Modules
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class ModuleInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Name;
    }
}
