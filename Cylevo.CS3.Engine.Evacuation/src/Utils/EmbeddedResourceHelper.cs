/*
 * Opens a stream on a resource embedded in this assembly, given a path relative to the assembly.
 * The assembly is looked up on first use and kept in a static field.
 */
namespace Cylevo.CS3.Engine.Evacuation.Utils
{
    using System;
    using System.IO;
    using System.Reflection;

    internal static class EmbeddedResourceHelper
    {
        private static Assembly _Assembly;

        public static Stream GetStream(string fileName)
        {
            if (_Assembly == null)
            {
                _Assembly = Assembly.GetAssembly(typeof(EmbeddedResourceHelper));
            }
            string assemblyName = _Assembly.GetName().Name;
            string resourcePath = $"{assemblyName}.{fileName}";
            // Manifest names use dots for folders, so "Tables/FoodNorm.txt" becomes "<assembly
            // name>.Tables.FoodNorm.txt". An unknown name makes GetManifestResourceStream return
            // null.
            resourcePath = resourcePath.Replace('\\', '.');
            resourcePath = resourcePath.Replace('/', '.');
            return _Assembly.GetManifestResourceStream(resourcePath);
        }
    }
}
