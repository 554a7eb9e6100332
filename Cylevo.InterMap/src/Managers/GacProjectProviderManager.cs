/*
 * Lists project-provider types from GAC assemblies, using ProjectProviderManager's filters, and
 * wraps each in a ProjectProviderDescription built from the type.
 */
using System;
using System.Collections.Generic;
using System.GAC;
using System.Linq;
using System.Reflection;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер создания поставщиков проектов из GAC
	/// </summary>
	internal class GacProjectProviderManager : GacTypesManager, IProjectProviderManager
	{
		protected override bool AssemblyMatch(AssemblyName assemblyName)
		{
			return ProjectProviderManager.AssemblyMatch(assemblyName);
		}

		protected override bool TypeMatch(Type type)
		{
			return ProjectProviderManager.TypeMatch(type);
		}

		public ProjectProviderDescription[] GetProjectProviders()
		{
			List<ProjectProviderDescription> result = new List<ProjectProviderDescription>();

			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
			Type[] types = GetTypes();
			foreach (Type type in types)
			{
				string name = TypesHelper.GetDisplayNameAttribute(type);
				// A missing display name falls back to the full type name.
				if (name == "")
				{
					name = type.FullName;
				}
				// Built from the Type itself, unlike the folder manager, which also passes a file
				// location.
				result.Add(new ProjectProviderDescription(name, type));
			}
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;

			return result.ToArray();
		}

		public Exception Check()
		{
			// для GAC-поставщика проекта нечего проверять
			return null;
		}
	}
}
