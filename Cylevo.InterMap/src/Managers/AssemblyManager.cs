/*
 * Process-wide static holder for a set of loaded assembly names, a plugin directory path (empty by
 * default) and a lock object.
 */
using System.Collections.Generic;

namespace Cylevo.InterMap.Managers
{
    internal class AssemblyManager
    {
        public AssemblyManager()
        {
        }
        static HashSet<string> _LoadedAssemblies = new HashSet<string>();
        public static string PluginDirectory { get; set; } = "";
        public static object Sync { get; } = new object();

    }
}
