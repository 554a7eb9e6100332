/*
 * Exception for an assembly that could not be loaded; it keeps the assembly name and puts it in
 * the message.
 */
using System;

namespace Cylevo.InterMap
{
	public class AssemblyLoadException : Exception
	{
		public string AssemblyName { get; }

		public AssemblyLoadException(string assemblyName, Exception innerException = null) : base("Не удалось загрузить сборку " + assemblyName, innerException) 
		{
			AssemblyName = assemblyName;
		}
	}
}
