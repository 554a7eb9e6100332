/*
 * Keeps one shared data provider per pair of provider type and init string, creating it on first
 * request and returning that same instance on later calls.
 */
using System;
using System.Collections.Generic;
using Cylevo.InterMap;

namespace Cylevo.CS3.Provider.Geo.InterMap
{
  /// <summary>
  /// Пулл использующихся данных провайдеров
  /// </summary>
  class DataProviderPool
  {
    public static readonly DataProviderPool Instance = new DataProviderPool();

    Dictionary<Tuple<Type, string>, IDataProvider> _Providers = new Dictionary<Tuple<Type, string>, IDataProvider>();
    public IDataProvider GetOrCreate(Type providerType, string initString)
    {
      // The lock covers both lookup and add, so two threads asking for one key cannot both create
      // a provider.
      lock (_Providers)
      {
        IDataProvider idp;
        var key = Tuple.Create(providerType, initString);
        if (!_Providers.TryGetValue(key, out idp))
        {
          System.Diagnostics.Trace.WriteLine(string.Format("Создаем провайдер данных с типом '{0}'. Строка инициализации '{1}'", providerType.FullName, initString));
          // The type needs a public parameterless constructor and must implement IDataProvider, or
          // this throws.
          idp = (IDataProvider)Activator.CreateInstance(providerType);
          idp.InitString = initString;
          _Providers.Add(key, idp);
        }
        return idp;
      }
    }
  }
}
