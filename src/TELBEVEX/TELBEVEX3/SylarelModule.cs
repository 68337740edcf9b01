/*
 * Loads a module assembly by reflection, without a compile-time reference to it, and drives its
 * initialization. Load looks for an assembly attribute by full type name and reads the module type
 * from it. It checks that this type derives from a base class with a fixed full name, creates an
 * instance, and takes the base-class field whose type is named ModuleInitEventArgs as the
 * init-arguments object. The Set methods fill that object's properties by name. Initialize calls
 * the base class's non-public initializer and copies the resulting ModuleInfo into unmanaged
 * memory. A static AssemblyResolve handler looks for missing dependencies under the application's
 * tools folder.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Sylarel.Interop
{
    class SylarelModule
    {
        Type _ModuleType;
        Type _ModuleBaseType;
        Type _InitArgsType;
        /// <summary>
        /// Properties are set on this object before initialization, and ModuleInfo is read back
        /// from it afterwards.
        /// </summary>
        object _InitArgs;
        object _ModuleInstance;

        public bool IsAvailable
        {
            // True once FindModule has created the module instance.
            get { return _ModuleInstance != null; }
        }
        
        public bool Initialize(object sylarel, IntPtr moduleInfo)
        {
            MethodInfo method = null;

            // The first bool method with a single parameter whose type's simple name is ISylarel
            // is chosen, so no reference to that interface's assembly is needed.
            foreach (var methodInfo in _ModuleBaseType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (methodInfo.ReturnType == typeof(bool))
                {
                    var parameters = methodInfo.GetParameters();

                    if (parameters.Length == 1 && parameters[0].ParameterType.Name.Equals("ISylarel"))
                    {
                        method = methodInfo;
                        break;
                    }
                }
            }

            if (method != null)
            {
                // The module's own method decides whether loading continues; false ends in an
                // error.
                if ((bool)method.Invoke(_ModuleInstance, new[] { sylarel }))
                {
                    var property = _InitArgsType.GetProperty("ModuleInfo");
                    if (property == null)
                        Log.NotifyError("Modüle ait bilgi yapısına erişilemedi.");

                    var value = property.GetValue(_InitArgs, null);

                    if (value != null)
                    {
                        // Passing true makes the marshaler first release the fields of a structure
                        // already in the buffer before the new one is written.
                        System.Runtime.InteropServices.Marshal.StructureToPtr(value, moduleInfo, true);
                        return true;
                    }
                    Log.NotifyError("Modül bilgileri alınamadı.");
                }
                else
                {
                    Log.NotifyError("Yükleme işlemi modül tarafından durduruldu.");
                }
            }
            else
            {
                Log.NotifyError("Modüle ait başlatıcı bulunamadı.");
            }
            
            return false;
        }
        
        public void SetUserName(string value)
        {
            SetInitArgs("UserName", value);
        }
        public void SetVersion(string value)
        {
            SetInitArgs("Version", value);
        }
        public void SetLanguage(string value)
        {
            SetInitArgs("Language", value);
        }
        public void SetDllPath(string value)
        {
            SetInitArgs("DllPath", value);
        }
        public void SetAppHandle(IntPtr value)
        {
            SetInitArgs("AppHandle", value);
        }
        /// <summary>
        /// Lookup is by exact public property name. A missing property throws through NotifyError,
        /// and a value of the wrong type makes SetValue throw.
        /// </summary>
        void SetInitArgs(string key, object value)
        {
            var property = _InitArgsType.GetProperty(key);

            if (property != null)
            {
                property.SetValue(_InitArgs, value, null);
            }
            else
            {
                Log.NotifyError("'" + key + "' başlangıç parametresi atanamadı.");
            }
        }

        /// <summary>
        /// Private, so instances are created only through Load.
        /// </summary>
        SylarelModule()
        {
        }

        static SylarelModule()
        {
            // Registered once per application domain, when the class is first used, so it is in
            // place before Load brings in the module and its dependencies.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
        {
            var currentDomain = sender as AppDomain;
            if (currentDomain != null)
            {
                try
                {
                    var assemblies = currentDomain.GetAssemblies();

                    // An assembly that is already loaded and has exactly the requested full name
                    // is returned first.
                    var assembly = assemblies.FirstOrDefault(a => a.FullName.Equals(e.Name));
                    if (assembly == null)
                    {
                        if ((e.Name ?? string.Empty).Contains(", "))    // AssemblyQualifiedName
                        {
                            string file = e.Name.Substring(0, e.Name.IndexOf(',')) + ".dll", assemblyFile;

                            // Satellite resource and XML serializer assemblies are not searched
                            // for; the handler returns null for them at once.
                            if (file.EndsWith("resources.dll", StringComparison.InvariantCultureIgnoreCase) ||
                                file.EndsWith("xmlserializers.dll", StringComparison.InvariantCultureIgnoreCase)) return null;

                            // Searches the whole tree under TOOLS\UTILS\NETTOOLS in the
                            // application's startup folder and takes the first match; a missing
                            // folder throws, and the catch below logs it.
                            assemblyFile = Directory.GetFiles(
                                                System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, @"TOOLS\UTILS\NETTOOLS"),
                                                file, SearchOption.AllDirectories).FirstOrDefault();

                            if ((assembly = LoadAssembly(assemblyFile)) == null)
                            {
                                Log.WriteEntry("The dependency '" + file + "' cannot be found.", System.Diagnostics.EventLogEntryType.Warning);
                            }
                            else
                            {
                                Log.WriteEntry("The dependency '" + file + "' has been loaded by modul loader.", System.Diagnostics.EventLogEntryType.Information);
                            }
                        }
                    }

                    return assembly;
                }
                catch (Exception error) { Log.Write(error); }
            }
            return null;
        }

        protected static Assembly LoadAssembly(string assemblyFile)
        {
            if (!string.IsNullOrEmpty(assemblyFile) && System.IO.File.Exists(assemblyFile))
            {
                // The assembly is loaded through the name read from the file's metadata rather
                // than directly by path.
                return AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(assemblyFile));
            }
            return null;
        }
        
        public static SylarelModule Load(string fileName)
        {
            SylarelModule module = new SylarelModule();

            // Load does not throw. A failure is logged and a module without an instance is
            // returned, which callers detect through IsAvailable.
            try { module.LoadInternal(fileName); }
            catch (Exception e) { Log.Write(e); }
            
            return module;
        }

        void LoadInternal(string fileName)
        {
            if (System.IO.File.Exists(fileName))
            {
                FindModule(fileName);
            }
            else
            {
                Log.NotifyError("Modül bulunamadı.");
            }
        }

        void FindModule(string assemblyFile)
        {
            var assembly = LoadAssembly(assemblyFile);
            if (assembly != null)
            {
                // Only the first attribute whose type has the matching full name is used. Matching
                // by name lets that type come from any assembly. If none matches, nothing is set
                // and IsAvailable stays false.
                foreach (var attribute in assembly.GetCustomAttributes(false))
                {
                    var type = attribute.GetType();
                    if (String.Equals(type.FullName, "Sylarel.Interop.Modules.SylarelModuleAttribute"))
                    {
                        // Each null check here relies on NotifyError throwing, so later steps
                        // never see a null value.
                        if ((_ModuleType = type.GetProperty("ModuleType").GetValue(attribute, null) as Type) == null)
                            Log.NotifyError("Modül tür bilgisi alınamadı.");

                        // Also stores the matched base class, which Initialize and FindField
                        // search later.
                        if (!ModuleIsValid(_ModuleType, out _ModuleBaseType))
                            Log.NotifyError("Modül geçerli değil.");

                        // Activator needs a public parameterless constructor and throws if there
                        // is none.
                        if ((_ModuleInstance = Activator.CreateInstance(_ModuleType)) == null)
                            Log.NotifyError("Modül için başvuru nesnesi yaratılamadı.");

                        // The field is chosen by the simple name of its type, and the first such
                        // field that GetFields returns is taken.
                        var fieldInfo = FindField(_ModuleBaseType, "ModuleInitEventArgs", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fieldInfo == null)
                            Log.NotifyError("Modüle ait temel başlangıç nesnesi bulunamadı.");
                        
                        if ((_InitArgs = fieldInfo.GetValue(_ModuleInstance)) == null)
                            Log.NotifyError("Modüle ait temel başlangıç nesnesi alınamadı.");

                        _InitArgsType = _InitArgs.GetType();
                        break;
                    }
                }
            }
        }

        FieldInfo FindField(Type type, string fieldTypeName, BindingFlags bindingAttr)
        {
            foreach (var item in type.GetFields(bindingAttr))
            {
                // Only the simple type name is compared, so the namespace plays no part.
                if (item.FieldType.Name.Equals(fieldTypeName))
                {
                    return item;
                }
            }
            return null;
        }

        bool ModuleIsValid(Type moduleType, out Type baseType)
        {
            // Walks up from the direct base class. For C : B : SylarelModule it checks B, then
            // SylarelModule, and returns true with baseType set to that class. If no match is
            // found, the walk ends with baseType null.
            while ((baseType = moduleType.BaseType) != null)
            {
                if (String.Equals(baseType.FullName, "Sylarel.Interop.Modules.SylarelModule"))
                {
                    return true;
                }
                moduleType = baseType;
            }
            return false;
        }
    }
}
