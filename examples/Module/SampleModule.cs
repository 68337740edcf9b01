/*
 * Sample module that refuses to start on an empty user name and otherwise reports user, version
 * and language.
 */
using Sylarel.Interop.Modules;

[assembly: SylarelModule(typeof(SampleModule))]

public class SampleModule : SylarelModule
{
    protected override bool OnInit(ModuleInitEventArgs e)
    {
        if (string.IsNullOrEmpty(e.UserName))
            return false;

        // For arguments Ali, 1.0 and TR the name becomes "Ali 1.0 TR".
        e.ModuleInfo = new ModuleInfo { Name = e.UserName + " " + e.Version + " " + e.Language };
        return true;
    }
}
