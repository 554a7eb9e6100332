/*
 * Opens a resource embedded in the assembly that holds ZoneDepthTable, loading that assembly once
 * and reusing it on later calls.
 */
using System;
using System.Reflection;
using System.IO;

namespace Cylevo.CS3.Source.ReactorDestruction.Utils
{
	internal static class EmbeddedResourceHelper
	{
		private static Assembly _Assembly;

		public static Stream GetStream(String fileName)
		{
			if (_Assembly == null)
				_Assembly = Assembly.GetAssembly(typeof(ZoneDepthTable));

			String assemblyName = _Assembly.GetName().Name;

			String resourceName = assemblyName + "." + fileName;
			// Path separators become dots, so "Tables/X.txt" maps to "<assembly
			// name>.Tables.X.txt".
			resourceName = resourceName.Replace('\\', '.');
			resourceName = resourceName.Replace('/', '.');

			return _Assembly.GetManifestResourceStream(resourceName);
		}
	}
}
