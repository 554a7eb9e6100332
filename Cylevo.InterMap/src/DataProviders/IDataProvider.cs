using System;
using System.Collections.Generic;
using System.Data;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Поставщик данных хранилища: источники (таблицы) и загрузка их объектов.
	/// </summary>
	public interface IDataProvider
	{
		/// <summary>
		/// Поддерживает ли поставщик запись изменений.
		/// </summary>
		bool CanWrite { get; }

		/// <summary>
		/// Строка инициализации (строка подключения, адрес сервиса).
		/// </summary>
		string InitString { get; set; }

		void AddSource(Source source);

		/// <summary>
		/// Проверяет доступность данных; возвращает ошибку или null.
		/// </summary>
		Exception Check();

		void CreateIndex(Source source, object indexParameters);

		/// <summary>
		/// Восстанавливает настройки поставщика, сохранённые в проекте в двоичном виде.
		/// </summary>
		void Deserialize(byte[] data);

		DataColumn[] GetColumns(string tableName, bool system);

		ExtentF GetExtent(Source source);

		void GetMinMax(string tableName, string fieldName, out object min, out object max);

		/// <summary>
		/// Загружает в коллекцию объекты источника, попадающие в область <paramref name="box"/> и
		/// удовлетворяющие фильтру, учитывая уже загруженное по <paramref name="cacheInfo"/>.
		/// </summary>
		void GetObjects(GeometryCollection geometryCollection, Source source, ExtentF box, ref ICacheInfo cacheInfo, string filter);

		Source[] GetSources();

		Dictionary<object, int> GetUniqueValues(string tableName, string fieldName);

		bool IsIndexed(Source source);

		/// <summary>
		/// Записывает в источник изменения объектов слоя.
		/// </summary>
		void SaveChanges(Layer layer);
	}

	/// <summary>
	/// Поставщик, которому при выборке объектов нужны дополнительные параметры (размер окна,
	/// исходный экстент, слой, точка выбора).
	/// </summary>
	public interface IAdvanceDataProvider : IDataProvider
	{
		void GetObjects(GeometryCollection geometryCollection, Source source, ExtentF box, ref ICacheInfo cacheInfo, string filter, IDictionary<string, object> customValues);
	}

	/// <summary>
	/// Менеджер, находящий поставщиков данных.
	/// </summary>
	public interface IDataProviderManager
	{
		DataProviderDescription[] GetDataProviders();

		/// <summary>
		/// Проверяет, можно ли искать поставщиков; возвращает ошибку или null.
		/// </summary>
		Exception Check();
	}
}
