/*
 * Lists project-provider types from the running assembly itself, using ProjectProviderManager's
 * type filter, and names each by its display name or its full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер создания поставщиков проектов из ядра
	/// </summary>
	internal class KernelProjectProviderManager : KernelTypesManager, IProjectProviderManager
	{
		protected override bool TypeMatch(Type type)
		{
			return ProjectProviderManager.TypeMatch(type);
		}

		public ProjectProviderDescription[] GetProjectProviders()
		{
			List<ProjectProviderDescription> projectProviders = new List<ProjectProviderDescription>();
			Type[] types = GetTypes();
			foreach (Type type in types)
			{
				string name = TypesHelper.GetDisplayNameAttribute(type);
				if (name == "")
				{
					name = type.FullName;
				}
				// Built from the Type alone, since the assembly is already loaded.
				ProjectProviderDescription desc = new ProjectProviderDescription(name, type);
				projectProviders.Add(desc);
			}
			return projectProviders.ToArray();
		}

		public Exception Check()
		{
			// для kernel-поставщика проекта нечего проверять
			return null;
		}
	}
}
