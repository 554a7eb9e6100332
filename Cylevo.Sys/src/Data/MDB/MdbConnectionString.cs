using System.Data.Common;

namespace Cylevo.Sys.Data.MDB
{
	/// <summary>
	/// Строка соединения OLE DB с базой данных MS Access (.mdb) через Jet.
	/// </summary>
	public class MdbConnectionString
	{
		private const string PROVIDER = "Provider";
		private const string JET_PROVIDER = "Microsoft.Jet.OLEDB.4.0";
		private const string DATA_SOURCE = "Data Source";
		private const string USER_ID = "User ID";
		private const string PASSWORD = "Jet OLEDB:Database Password";

		private readonly DbConnectionStringBuilder builder = new DbConnectionStringBuilder();

		public MdbConnectionString()
		{
			builder[PROVIDER] = JET_PROVIDER;
		}

		/// <summary>
		/// Разбирает строку соединения; параметры, которых нет в форме, сохраняются.
		/// </summary>
		public void SetConnectionString(string connectionString)
		{
			builder.ConnectionString = connectionString;
			if (!builder.ContainsKey(PROVIDER))
			{
				builder[PROVIDER] = JET_PROVIDER;
			}
		}

		/// <summary>
		/// Путь к файлу базы данных.
		/// </summary>
		public string DataSource
		{
			get { return Get(DATA_SOURCE); }
			set { Set(DATA_SOURCE, value); }
		}

		public string UserId
		{
			get { return Get(USER_ID); }
			set { Set(USER_ID, value); }
		}

		/// <summary>
		/// Пароль базы данных.
		/// </summary>
		public string Password
		{
			get { return Get(PASSWORD); }
			set { Set(PASSWORD, value); }
		}

		public override string ToString()
		{
			return builder.ConnectionString;
		}

		private string Get(string key)
		{
			object value;
			return builder.TryGetValue(key, out value) ? value.ToString() : string.Empty;
		}

		// Пустое значение убирает параметр из строки.
		private void Set(string key, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				builder.Remove(key);
			}
			else
			{
				builder[key] = value;
			}
		}
	}
}
