/*
 * Discovers data provider types once and caches their descriptions in a static array that the
 * lookup and factory methods fill on first use. Discovery runs under a lock and merges entries by
 * type full name, the first source winning: exported IDataProvider implementations from already
 * loaded assemblies, then folder scans, then the GAC on non-Linux systems. Folder scans go through
 * FolderDataProviderManager, which uses AssemblyMatch and TypeMatch as its filters. Descriptions
 * marked internal are dropped from the cached result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
    public static class DataProviderManager
    {
        /// <summary>
        ///     Список папок для поиска провайдеров
        /// </summary>
        public static List<string> AdditionalSearchFolders { get; } = new List<string>();

        /// <summary>
        /// Cached result; null until the first discovery. A failed discovery leaves it unchanged.
        /// </summary>
        private static DataProviderDescription[] providers;
        private static readonly object _Lock = new object();
        /// <summary>
        /// Folders already scanned in the current pass, compared as exact strings, so the same
        /// folder reached by two routes is scanned once, while "C:\App" and "C:\App\" count as
        /// different folders.
        /// </summary>
        private static List<string> _addedFolders = new List<string>();

        private static void AddProvidersFromAssembly(this Dictionary<string, DataProviderDescription> dictionary, Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }

            string path = Path.GetDirectoryName(assembly.CodeBase);
            // CodeBase is a file URI, so its directory string starts with a scheme. The lookbehind
            // skips the "e:" of "file:" and the match starts at the drive letter. For example,
            // file:\C:\App\bin yields C:\App\bin. A path without a drive letter gives no match and
            // is skipped.
            Regex rRegex = new Regex(@"(?<!fil)[A-Za-z]:\\+[\S\s]*");
            Match rMatch = rRegex.Match(path);
            string spathValue = rMatch.Value;

            if (!string.IsNullOrEmpty(spathValue))
            {
                AddProvidersFromFolder(dictionary, spathValue);
            }
        }

        private static void AddProvidersFromFolder(this Dictionary<string, DataProviderDescription> dictionary, string folder)
        {
            // Skipping already scanned folders also keeps earlier descriptions from being re-read.
            if (_addedFolders.Contains(folder))
            {
                return;
            }

            var dataProviderManager = new FolderDataProviderManager { Folder = folder };
            Exception exception = dataProviderManager.Check();
            // A missing folder is skipped silently; Check returns the exception instead of
            // throwing it.
            if (exception != null)
            {
                return;
            }

            try
            {
                foreach (DataProviderDescription providerDescription in dataProviderManager.GetDataProviders())
                {
                    // Existing keys are never replaced, so a source scanned earlier keeps
                    // precedence over this folder.
                    if (!dictionary.ContainsKey(providerDescription.TypeFullName))
                    {
                        dictionary.Add(providerDescription.TypeFullName, providerDescription);
                    }
                }

                // The folder is recorded only after a successful enumeration, so a folder whose
                // scan threw is tried again when it is reached later.
                _addedFolders.Add(folder);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Any assembly whose full name contains "Cylevo" is scanned; others are skipped.
        /// </summary>
        public static bool AssemblyMatch(AssemblyName assemblyName)
        {
            return assemblyName.FullName.Contains("Cylevo");
        }

        /// <summary>
        ///     Создаёт объект доступа к данным по типу и набору данных
        /// </summary>
        public static IDataProvider CreateDataProvider(string typeName, byte[] data)
        {
            // Lazy discovery; later calls reuse the cached array.
            if (providers == null)
            {
                GetProviderDescriptions();
            }

            // Matches the type full name ignoring case. Only the first matching description is
            // instantiated, because Select runs lazily up to FirstOrDefault; the result is null
            // when nothing matches.
            return providers.Where(info => info.TypeFullName.Equals(typeName, StringComparison.InvariantCultureIgnoreCase))
                .Select(info => info.CreateDataProvider(data)).FirstOrDefault();
        }

        /// <summary>
        /// Поиск провайдера
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DataProviderDescription GetDataProvider(string name)
        {
            if (providers == null)
            {
                GetProviderDescriptions();
            }

            // Looks up by display name, ignoring case, rather than by type name; returns null when
            // nothing matches.
            return providers.FirstOrDefault(description => description.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        ///     Возвращает список описаний всех провайдеров
        /// </summary>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public static DataProviderDescription[] GetProviderDescriptions(bool refresh = false)
        {
            lock (_Lock)
            {
                // Without refresh, the cached array is returned as it is, even when it is empty.
                if (providers != null && !refresh)
                {
                    return providers;
                }

                // Clearing the folder list lets a refresh rescan every folder; this happens under
                // the lock because the list is shared.
                _addedFolders.Clear();
                System.Diagnostics.Trace.TraceInformation("Поиск провайдеров данных...");
                IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(assembly => !assembly.IsDynamic);

                // Составляем список всех загруженных провайдеров в сборках.
                Dictionary<string, DataProviderDescription> dictionary = assemblies.Select(assembly =>
                    {
                        try
                        {
                            // Only TypeMatch filters here; loaded assemblies are not checked with
                            // AssemblyMatch. Descriptions with an empty Name are left out, and
                            // GroupBy keeps the first description per type full name.
                            return assembly.GetExportedTypes().Where(TypeMatch).Select(type =>
                                    new DataProviderDescription(type))
                                .Where(description => !string.IsNullOrEmpty(description.Name));
                        }
                        catch
                        {
                            // An assembly whose exported types cannot be read contributes nothing
                            // instead of stopping discovery.
                            return Array.Empty<DataProviderDescription>();
                        }
                    }).SelectMany(providerDescriptions => providerDescriptions)
                    .GroupBy(providerDescription => providerDescription.TypeFullName)
                    .ToDictionary(group => group.Key, group => group.First());

                // Добавляем провайдеры из указанных папок.
                var specialFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
                if (specialFolder != null)
                {
                    dictionary.AddProvidersFromFolder(specialFolder);
                }

                dictionary.AddProvidersFromFolder(Environment.CurrentDirectory);
                dictionary.AddProvidersFromAssembly(Assembly.GetEntryAssembly());
                dictionary.AddProvidersFromAssembly(Assembly.GetExecutingAssembly());

                // Добавляем провайдеры из доп папок.
                foreach (string additionalSearchFolder in AdditionalSearchFolders)
                {
                    dictionary.AddProvidersFromFolder(additionalSearchFolder);
                }

                if (!EnvironmentHelper.IsLinux())
                {
                    var gacDataProviderManager = new GacDataProviderManager();
                    Exception exception = gacDataProviderManager.Check();
                    if (exception != null)
                    {
                        // The exception leaves the lock and discovery. providers keeps its earlier
                        // value, which is null on a first run, so the next call tries again.
                        throw exception;
                    }

                    foreach (DataProviderDescription providerDescription in gacDataProviderManager.GetDataProviders())
                    {
                        if (!dictionary.ContainsKey(providerDescription.TypeFullName))
                        {
                            dictionary.Add(providerDescription.TypeFullName, providerDescription);
                        }
                    }
                }

                // Internal descriptions still hold their type name's slot during merging, so a
                // later source cannot add that type, but they are not part of the cached result.
                providers = dictionary.Values.Where(description => !description.InternalProvider).ToArray();
                foreach (DataProviderDescription description in providers)
                {
                    System.Diagnostics.Trace.TraceInformation($@"Найден провайдер '{description.Name}', в сборке {description.AssemblyFullName}");
                }

                if (providers.Length == 0)
                {
                    System.Diagnostics.Trace.TraceWarning("Не найдено ни одного провайдера данных!!!");
                }
            }

            return providers;
        }

        /// <summary>
        ///     Возвращает список всех провайдеров на которые удалось осуществить поиск, и которые удастся инстанцировать в
        ///     исполняемом домене
        /// </summary>
        public static IDataProvider[] GetProviders()
        {
            DataProviderDescription[] d = GetProviderDescriptions();

            // Instantiates every cached description with the parameterless factory on each call;
            // nothing is cached at this level.
            return d.Select(info => info.CreateDataProvider()).ToArray();
        }

        public static bool TypeMatch(Type type)
        {
            // GetInterface matches by full name, so an interface with the same name counts even
            // when it comes from another load of the assembly. Abstract types are excluded.
            return type.GetInterface(typeof(IDataProvider).FullName ?? string.Empty) != null && !type.IsAbstract;
        }

        /// <summary>
        /// Reads the configured provider folder. It returns an empty string when reading the
        /// setting throws (after logging a warning) or when the setting is null.
        /// </summary>
        private static string Folder
        {
            get
            {
                string folder;
                try
                {
                    folder = Properties.Settings.Default.DataProvidersFolder;
                }
                catch (Exception e)
                {
                    e.LogWarning();
                    return string.Empty;
                }

                if (folder == null)
                {
                    return string.Empty;
                }

                return folder;
            }
        }
    }
}
