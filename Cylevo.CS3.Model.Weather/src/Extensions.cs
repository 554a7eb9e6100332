/*
 * Loads and caches one weather provider per assembly name. It loads the named DLL from this
 * library's own directory, creates the first concrete IWeatherProvider type found there and
 * initialises it with the provider's settings string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Cylevo.CS3.Model.Weather
{
    public static class Extensions
    {
        private static readonly Dictionary<string, IWeatherProvider> _providers = new Dictionary<string, IWeatherProvider>();

        public static IWeatherProvider GetInstance(this Provider provider)
        {
            if (_providers.ContainsKey(provider.AssemblyName))
            {
                return _providers[provider.AssemblyName];
            }

            IWeatherProvider result = null;

            // CodeBase is a URI, so LocalPath turns it into a file path that is used to find the
            // DLL.
            Uri dir = new Uri(typeof(Provider).Assembly.CodeBase);
            Assembly asm = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(dir.LocalPath), provider.AssemblyName + ".dll"));

            foreach (Type type in asm.GetTypes())
            {
                if (!typeof(IWeatherProvider).IsAssignableFrom(type))
                {
                    continue;
                }

                if (type.IsAbstract)
                {
                    continue;
                }

                result = (IWeatherProvider)Activator.CreateInstance(type);
                result.Init(provider.Settings);
                break;
            }

            // A null result is cached as well when no type matches, so later calls for that name
            // return null without loading the assembly again.
            _providers.Add(provider.AssemblyName, result);

            return result;
        }
    }
}
