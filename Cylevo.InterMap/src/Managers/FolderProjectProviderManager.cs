/*
 * Lists project-provider types found in the assemblies of a configured folder, using the assembly
 * and type filters of ProjectProviderManager. GetProjectProviders attaches the base class's
 * reflection-only resolver around the scan. It describes each type by display name, full name and
 * assembly file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер создания поставщиков проектов из указанной папки
	/// </summary>
	internal class FolderProjectProviderManager : FolderTypesManager, IProjectProviderManager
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
			// The resolver looks up referenced assemblies in the same folder while exported types
			// are read.
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
			Type[] types = this.GetTypes();
			List<ProjectProviderDescription> projectProviders = new List<ProjectProviderDescription>();
			foreach (Type type in types)
			{
				string name = TypesHelper.GetDisplayNameAttribute(type);
				// A type without a display name is listed under its full name.
				if (name == "")
				{
					name = type.FullName;
				}
				string location = type.Assembly.Location;
				ProjectProviderDescription desc = new ProjectProviderDescription(name, type.FullName, location);
				projectProviders.Add(desc);
			}
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;

			return projectProviders.ToArray();
		}

		/// <summary>
		/// Reports a missing folder as a returned exception instead of throwing it.
		/// </summary>
		public Exception Check()
		{
			if (FolderExists)
			{
				return null;
			}
			return new DirectoryNotFoundException(Folder);
		}
	}
}
