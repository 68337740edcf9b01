/*
 * Assembly-level marker naming the type that implements a plug-in's module, allowed once per
 * assembly and read back through ModuleType.
 */
using System;

namespace Sylarel.Interop.Modules
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    public sealed class SylarelModuleAttribute : Attribute
    {
        private readonly Type _ModuleType;

        public SylarelModuleAttribute(Type moduleType)
        {
            _ModuleType = moduleType;
        }

        public Type ModuleType
        {
            get { return _ModuleType; }
        }
    }
}
