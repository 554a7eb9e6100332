/*
 * Gathers project provider descriptions from the built-in file and REST providers, from a GAC
 * scan, and from the folder named by the ProjectProvidersFolder setting, then caches the merged
 * array in a static field on first use. Entries are keyed by type full name, and the first source
 * to supply a name wins, so built-ins take precedence over GAC entries and GAC entries take
 * precedence over folder entries. GetProviders and GetControls build fresh provider instances and
 * their connection controls from that cached array on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cylevo.InterMap.Properties;
using Cylevo.Diagnostics;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Управляет провайдерами проектов.
	/// </summary>
	public static class ProjectProviderManager
	{
		/// <summary>
		/// Stays null until GetProviderDescriptions fills it; later calls return the same array, so
		/// providers added to the GAC or the folder afterwards are not picked up.
		/// </summary>
		private static ProjectProviderDescription[] providers;

		private static IProjectProviderManager manager;
		/// <summary>
		/// Каталог с провайдерами проекта.
		/// </summary>
		private static string Folder
		{
			// Returns an empty string when the setting is null or cannot be read, and
			// GetProviderDescriptions then skips the folder scan.
			get
			{
				string u = string.Empty;
				try
				{
					u = Settings.Default.ProjectProvidersFolder;
				}
				catch (Exception exc)
				{
					exc.LogWarning();
					return string.Empty;
				}
				if (u == null)
				{
					return string.Empty;
				}
				return u;
			}
		}

		/// <summary>
		/// Получает дескрипторы всех поставщиков проекта.
		/// </summary>
		public static ProjectProviderDescription[] GetProviderDescriptions()
		{
			if (providers == null)
			{
				Exception exc;
				Dictionary<string, ProjectProviderDescription> dictionary = new Dictionary<string, ProjectProviderDescription>();
				ProjectProviderDescription[] value = null;
				FileProjectProviderDescription fileProjectProvider = new FileProjectProviderDescription();
				dictionary.Add(fileProjectProvider.TypeFullName, fileProjectProvider);
				RESTProjectProviderDescription restProjectProvider = new RESTProjectProviderDescription();
				dictionary.Add(restProjectProvider.TypeFullName, restProjectProvider);

				GacProjectProviderManager gacProjectProviderManager = new GacProjectProviderManager();
				exc = gacProjectProviderManager.Check();
				// A failed check throws before providers is assigned, so the next call runs the
				// whole scan again.
				if (exc != null) throw exc;
				value = gacProjectProviderManager.GetProjectProviders();
				foreach (ProjectProviderDescription v in value)
				{
					if (!dictionary.ContainsKey(v.TypeFullName))
					{
						dictionary.Add(v.TypeFullName, v);
					}
				}

				if (Folder != string.Empty)
				{
					FolderProjectProviderManager folderProjectProviderManager = new FolderProjectProviderManager();
					folderProjectProviderManager.Folder = Folder;
					exc = folderProjectProviderManager.Check();
					if (exc != null) throw exc;
					value = folderProjectProviderManager.GetProjectProviders();
					foreach (ProjectProviderDescription v in value)
					{
						if (!dictionary.ContainsKey(v.TypeFullName))
						{
							dictionary.Add(v.TypeFullName, v);
						}
					}
				}
				// The array follows Dictionary enumeration order, which the collection does not
				// promise to be insertion order.
				providers = new ProjectProviderDescription[dictionary.Count];
				dictionary.Values.CopyTo(providers, 0);
			}
			return providers;
		}

		/// <summary>
		/// Возвращает экземпляры всех поставщиков проекта.
		/// </summary>
		public static IProjectProvider[] GetProviders()
		{
			ProjectProviderDescription[] providerInfos = GetProviderDescriptions();
			List<IProjectProvider> providers = new List<IProjectProvider>();
			foreach (ProjectProviderDescription projectProviderInfo in providerInfos)
			{
				// Every call creates new provider instances from the cached descriptions.
				providers.Add(projectProviderInfo.CreateProjectProvider());
			}
			return providers.ToArray();
		}

		/// <summary>
		/// Возвращает элементы управления поставщиков!
		/// </summary>
		public static IConnectionUserControl[] GetControls()
		{
			List<IConnectionUserControl> controls = new List<IConnectionUserControl>();
			IProjectProvider[] providers = GetProviders();
			foreach (IProjectProvider provider in providers)
			{
				IConnectionUserControl control = GetControl(provider);
				// Providers without a control add a null entry, so the result has one element per
				// provider, in the same order.
				controls.Add(control);
			}
			return controls.ToArray();
		}

		/// <summary>
		/// Проверяет совпадают ли версии.
		/// </summary>
		public static bool AssemblyMatch(AssemblyName assemblyName)
		{
			AssemblyName executingAssemblyName = Assembly.GetExecutingAssembly().GetName();
			// Главный номер.
			if (executingAssemblyName.Version.Major != assemblyName.Version.Major)
			{
				return false;
			}
			// Побочный номер.
			if (executingAssemblyName.Version.Minor != assemblyName.Version.Minor)
			{
				return false;
			}
			// Билд.
			if (executingAssemblyName.Version.Build != assemblyName.Version.Build)
			{
				return false;
			}
			return true;
		}

		
		/// <summary>
		/// Проверяет, подходит ли этот тип под поставщика проектов.
		/// </summary>
		public static bool TypeMatch(Type type)
		{
			// Проверяем интерфейс типа.
			if (type.GetInterface(typeof(IProjectProvider).FullName) != null)
			{
				// Проверяем абстрактность типа.
				if (!type.IsAbstract)
				{
					// Все в порядке.
					return true;
				}
			}
			// Reached for types that lack IProjectProvider (looked up by full name) and for
			// abstract types. Interfaces report IsAbstract as true, so an interface that extends
			// IProjectProvider is rejected too.
			return false;
		}


		/// <summary>
		/// Возвращает панель управления поставщика проекта.
		/// </summary>
		/// <param name="provider"></param>
		/// <returns></returns>
		public static IConnectionUserControl GetControl(IProjectProvider provider)
		{
			// Returns the control only when the provider implements IConnectionUserControlOwner;
			// any other provider yields null.
			if (provider.GetType().GetInterface(typeof(IConnectionUserControlOwner).FullName) != null)
			{
				// Проверяем интерфейс типа.
				IConnectionUserControlOwner controlOwner = (IConnectionUserControlOwner)provider;
				return controlOwner.ConnectionUserControl;
			}
			return null;
		}
	}
}
