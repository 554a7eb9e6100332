namespace Cylevo.Sys.Data
{
	/// <summary>
	/// Вид узла схемы источника данных.
	/// </summary>
	public enum DataSchemaType
	{
		Catalog
	}

	/// <summary>
	/// Узел дерева схемы источника данных (сервер, каталог и т. д.) с дочерними узлами.
	/// Наследник для конкретного источника возвращает его DbConnectionDialog.CreateDataSourceSchemaProvider.
	/// </summary>
	public abstract class DataSchemaProvider
	{
		/// <summary>
		/// Имя узла.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Вид узла.
		/// </summary>
		public abstract DataSchemaType DataSchemaType { get; }

		/// <summary>
		/// Число дочерних узлов.
		/// </summary>
		public abstract int Count { get; }

		/// <summary>
		/// Дочерний узел с индексом <paramref name="index"/>.
		/// </summary>
		public abstract DataSchemaProvider GetChildSchema(int index);
	}
}
