/*
 * Scans one folder for data provider types, using the base type scanner with the assembly and type
 * filters from DataProviderManager, and turns each type into a description. A type without a
 * display name gets its full name as its name and is flagged internal. Any failure is swallowed
 * and the descriptions gathered so far are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Cylevo.InterMap.Managers
{
    internal class FolderDataProviderManager : FolderTypesManager, IDataProviderManager
    {
        protected override bool AssemblyMatch(AssemblyName assemblyName)
        {
            return DataProviderManager.AssemblyMatch(assemblyName);
        }

        protected override bool TypeMatch(System.Type type)
        {
            return DataProviderManager.TypeMatch(type);
        }

        public DataProviderDescription[] GetDataProviders()
        {
            List<DataProviderDescription> descriptions = new List<DataProviderDescription>();
            try
            {
                System.Diagnostics.Trace.TraceInformation($"Ищем провайдеры в папке ({Folder})");

                if (!Directory.Exists(Folder))
                {
                    return descriptions.ToArray();
                }

                // The reflection-only resolve handler is subscribed for the duration of GetTypes
                // and the loop, so dependencies of scanned assemblies can be resolved.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
                System.Type[] types = GetTypes();

                foreach (System.Type type in types)
                {
                    bool providerInternal = false;
                    string name = Helpers.TypesHelper.GetDisplayNameAttribute(type);
                    // DataProviderManager leaves internal descriptions out of its cached provider
                    // list.
                    if (name == string.Empty)
                    {
                        providerInternal = true;
                        name = type.FullName;
                    }

                    string location = type.Assembly.Location;
                    var providerDescription = new DataProviderDescription(name, type.FullName, location)
                    {
                        InternalProvider = providerInternal
                    };
                    descriptions.Add(providerDescription);
                }

                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;
            }
            catch
            {
                // ignored
            }

            return descriptions.ToArray();
        }
        /// <summary>
        /// Returns null when the folder exists, otherwise a DirectoryNotFoundException naming it;
        /// the exception is returned, not thrown, so the caller decides what to do.
        /// </summary>
        public System.Exception Check()
        {
            if (FolderExists)
            {
                return null;
            }

            return new DirectoryNotFoundException(Folder);
        }
    }
}
