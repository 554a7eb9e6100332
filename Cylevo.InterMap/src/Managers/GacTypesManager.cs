/*
 * Walks the global assembly cache and filters each entry's name with AssemblyMatch. Each matching
 * assembly is loaded for reflection only by its full name, and its exported types that pass
 * TypeMatch are collected. A reflection-only resolver backed by TypesHelper stays attached for the
 * whole walk.
 */
using System;
using System.Collections.Generic;
using System.GAC;
using System.Reflection;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер всех типов из GAC
	/// </summary>
	public abstract class GacTypesManager : TypesManager
	{
		protected abstract bool AssemblyMatch(AssemblyName assemblyName);

		protected abstract bool TypeMatch(Type type);

		public override Type[] GetTypes()
		{
			List<Type> dataProviders = new List<Type>();

			System.GAC.IAssemblyEnum asmEnum = System.GAC.AssemblyCache.CreateGACEnum();
			IAssemblyName asmName;
			Version ver = Assembly.GetExecutingAssembly().GetName().Version;

			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;

			// The loop runs while GetNextAssembly returns 0.
			while (AssemblyCache.GetNextAssembly(asmEnum, out asmName) == 0)
			{
				AssemblyName asmNameForm = AssemblyCache.GetAssemblyName(asmName);
				// Skips "Cylevo.InterMap*" assemblies older than the running one, so a stale
				// installed copy does not add providers; other assemblies pass whatever their
				// version.
				if (!asmNameForm.Name.StartsWith("Cylevo.InterMap", StringComparison.InvariantCultureIgnoreCase) || !(asmNameForm.Version < ver))
				{
					if (AssemblyMatch(asmNameForm))
					{
						// Loaded by full display name, so the exact GAC version is used.
						Assembly ro = Assembly.ReflectionOnlyLoad(asmNameForm.FullName);
						if (ro == null)
						{
							throw new Exception();
						}
						// Failing to list one assembly's types is logged and the walk goes on;
						// load errors above this block are not caught here.
						try
						{
							Type[] types = ro.GetExportedTypes();
							foreach (Type t in types)
							{
								if (TypeMatch(t))
								{
									dataProviders.Add(t);
								}
							}
						}
						catch (Exception ex)
						{
							ex.LogWarning();
						}
					}
				}
			}

			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;

			return dataProviders.ToArray();
		}

		/// <summary>
		/// Looks only in TypesHelper, with no file search.
		/// </summary>
		protected Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName assemblyName = new AssemblyName(args.Name);
			return TypesHelper.GetReflectionOnlyAssembly(assemblyName);
		}
	}
}
