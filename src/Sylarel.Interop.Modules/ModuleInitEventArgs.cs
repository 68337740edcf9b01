/*
 * Carries the host's start-up values into a module's OnInit and carries back the ModuleInfo the
 * module sets.
 */
using System;

namespace Sylarel.Interop.Modules
{
    public class ModuleInitEventArgs : EventArgs
    {
        public string UserName { get; set; }
        public string Version { get; set; }
        public string Language { get; set; }
        public string DllPath { get; set; }
        public IntPtr AppHandle { get; set; }
        /// <summary>
        /// Stays null unless OnInit assigns it.
        /// </summary>
        public ModuleInfo ModuleInfo { get; set; }
    }
}
