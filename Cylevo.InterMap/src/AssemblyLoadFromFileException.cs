/*
 * Exception for an assembly file that could not be loaded; it keeps the file location and adds it
 * to the message.
 */
using System;

namespace Cylevo.InterMap
{
	public class AssemblyLoadFromFileException : Exception
	{
		public string Location { get; }

		public AssemblyLoadFromFileException(string location, Exception innerException = null) : base("Не удалось загрузить сборку " + location, innerException)
		{
			Location = location;
		}
	}
}
