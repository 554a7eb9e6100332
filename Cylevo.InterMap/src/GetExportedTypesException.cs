/*
 * Exception for an assembly whose exported types cannot be listed; GetMessage builds the message
 * from the assembly name, which AssemblyName also keeps.
 */
using System;

namespace Cylevo.InterMap
{
	public class GetExportedTypesException : Exception
	{
		private static string GetMessage(string assemblyName)
		{
			return "Невозможно получить список доступных типов из сборки " + assemblyName;
		}

		public string AssemblyName { get; }

		public GetExportedTypesException(string assemblyName, Exception innerException = null) : base(GetMessage(assemblyName), innerException)
		{
			AssemblyName = assemblyName;
		}
	}
}
