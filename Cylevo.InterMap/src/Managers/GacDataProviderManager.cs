/*
 * Lists data-provider types from GAC assemblies, using DataProviderManager's filters, and wraps
 * each in a DataProviderDescription.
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
	/// Менеджер создания поставщиков данных из GAC
	/// </summary>
	internal class GacDataProviderManager : GacTypesManager, IDataProviderManager
	{
		protected override bool AssemblyMatch(AssemblyName assemblyName)
		{
			return DataProviderManager.AssemblyMatch(assemblyName);
		}

		protected override bool TypeMatch(Type type)
		{
			return DataProviderManager.TypeMatch(type);
		}

		public DataProviderDescription[] GetDataProviders()
		{
			List<DataProviderDescription> result = new List<DataProviderDescription>();

			// The resolver is attached around the scan so references can be found through
			// TypesHelper.
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;
			Type[] types = GetTypes();
			foreach (Type type in types)
			{
				// A type without a display name is marked as an internal provider and named by its
				// full name.
				bool internalProvider = false;
				string name = TypesHelper.GetDisplayNameAttribute(type);
				if (name == string.Empty)
				{
					internalProvider = true;
					name = type.FullName;
				}
				result.Add(new DataProviderDescription(name, type) { InternalProvider = internalProvider });
			}
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;

			return result.ToArray();
		}

		/// <summary>
		/// Always reports no problem.
		/// </summary>
		public Exception Check()
		{
			// для GAC-поставщика данных нечего проверять
			return null;
		}
	}
}
