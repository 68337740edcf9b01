// Test data: a module that asks for a dependency's type by its assembly-qualified name, as Type.GetType does.
using System;
using Sylarel.Interop.Modules;

[assembly: SylarelModule(typeof(ByNameModule))]

public class ByNameModule : SylarelModule
{
    protected override bool OnInit(ModuleInitEventArgs e)
    {
        // With true, a name that cannot be resolved throws rather than giving null; success prints
        // ITest.
        e.ModuleInfo = new ModuleInfo { Name = Type.GetType("Xunit.Abstractions.ITest, xunit.abstractions", true).Name };
        return true;
    }
}
