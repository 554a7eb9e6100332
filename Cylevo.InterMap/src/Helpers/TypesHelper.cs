/*
 * Reflection helpers that read a type's display name from attribute metadata and find loaded
 * assemblies by name and minimum version. When needed, an assembly is reloaded in the
 * reflection-only context. FindAssembly is the shared lookup behind IsAssemblyLoaded and
 * GetReflectionOnlyAssembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cylevo.InterMap.Helpers
{
    public static class TypesHelper
    {
        public static string GetDisplayNameAttribute(Type type)
        {
            // Reads attribute metadata without creating the attributes, and compares full type
            // names instead of Type objects.
            IList<CustomAttributeData> attrList = CustomAttributeData.GetCustomAttributes(type);
            foreach (CustomAttributeData attr in attrList)
            {
                if (attr.Constructor.DeclaringType.FullName == typeof(DisplayNameAttribute).FullName)
                {
                    // The first constructor argument is taken as the name; a type without the
                    // attribute yields an empty string.
                    CustomAttributeTypedArgument arg = attr.ConstructorArguments.First();
                    return arg.Value.ToString();
                }
            }
            return "";
        }

        public static Assembly GetReflectionOnlyAssembly(AssemblyName assemblyName)
        {
            Assembly assembly = FindAssembly(assemblyName);

            if (assembly == null)
            {
                // Try to load from disk
                try
                {
                    // The assembly is not loaded yet, so the loader resolves it by full name. A
                    // missing file is passed to Ignore with the assembly name, and null is
                    // returned.
                    assembly = Assembly.ReflectionOnlyLoad(assemblyName.FullName);
                    return assembly;
                }
                catch (FileNotFoundException e)
                {
                    e.Ignore("Файл сборки {0} не найден", assemblyName.Name);
                    return null;
                }
            }
            else
            {
                // Assembly found as "Real" Assembly, but we need
                // a "Reflection-Only" assembly.
                // ReflectionOnly assemblies are loaded without dependencies.
                // This is by design. You need to re-create the per-requisites that interest you.
                if (assembly.ReflectionOnly)
                    return assembly;

                // Try to find ReflectionOnly assembly based on location
                // Note: This does not work for assemblies located in GAC
                assembly = Assembly.ReflectionOnlyLoadFrom(assembly.Location);
                // Reloads the file of the already loaded copy as a reflection-only instance.
                return assembly;
            }
        }

        public static bool IsAssemblyLoaded(AssemblyName assemblyName)
        {
            return FindAssembly(assemblyName) != null;
        }

        public static Assembly FindAssembly(AssemblyName assemblyName)
        {
            Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblys)
            {
                AssemblyName name = assembly.GetName();
                // Each version part is compared on its own, so a loaded 2.0.0 does not match a
                // request for 1.5.0, because 0 < 5. The first match in load order wins.
                if (name.Name == assemblyName.Name &&
                    name.Version.Major >= assemblyName.Version.Major &&
                    name.Version.Minor >= assemblyName.Version.Minor &&
                    name.Version.Build >= assemblyName.Version.Build)
                {
                    return assembly;
                }
            }
            return null;
        }

        public static AssemblyName GetAssemblyName(string name)
        {
            // An existing file path is read from that file's metadata; any other string is parsed
            // as an assembly display name.
            return File.Exists(name) ? AssemblyName.GetAssemblyName(name) : new AssemblyName(name);
        }

    }
}
