/*
 * Collects the exported types of the executing assembly that a subclass's TypeMatch accepts, with
 * a TypesHelper-backed reflection-only resolver attached around the scan.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер типов из ядра
	/// </summary>
	public abstract class KernelTypesManager : TypesManager
	{
		protected abstract bool TypeMatch(Type type);

		public override Type[] GetTypes()
		{
			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;

			List<Type> types = new List<Type>();
			Assembly asm = Assembly.GetExecutingAssembly();

			Type[] asmTypes = null;
			try
			{
				asmTypes = asm.GetExportedTypes();
			}
			catch (Exception ex)
			{
				// Wraps the failure together with the assembly's full name, so the caller sees
				// which assembly could not be read.
				throw new GetExportedTypesException(asm.GetName().FullName, ex);
			}

			foreach (Type t in asmTypes)
			{
				if (this.TypeMatch(t))
				{
					types.Add(t);
				}
			}

			AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;

			return types.ToArray();
		}

		/// <summary>
		/// Only TypesHelper is asked; unresolved names give null.
		/// </summary>
		private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName assemblyName = new AssemblyName(args.Name);
			return TypesHelper.GetReflectionOnlyAssembly(assemblyName);
		}
	}
}
