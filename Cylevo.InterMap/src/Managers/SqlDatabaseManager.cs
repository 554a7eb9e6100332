using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер подключения к базе
	/// </summary>
	public class SqlDatabaseManager
	{
		/// <summary>
		/// Возвращает условие для фильтра, связанное с AND, то есть все запросы
		/// должны быть истинны. 
		/// </summary>
		/// <param name="clauses">Запросы</param>
		/// <returns></returns>
		public static string GetConjunction(string[] clauses)
		{
			List<string> results = new List<string>();
			foreach (string str in clauses)
			{
				if (str == null)
					throw new NullReferenceException();
				if (str.Trim() != string.Empty)
				{
					results.Add(str);
				}
			}
			return string.Join(" and ", results.ToArray());
		}

		/// <summary>
		/// Возвращает условие для фильтра, связанное с OR, то есть один из запросов
		/// должен быть истинен. Если в поиске содержится пустой запрос, 
		/// напрямую возвращается пустая строка
		/// </summary>
		/// <param name="clauses"></param>
		/// <returns></returns>
		public static string GetAlternation(string[] clauses)
		{
			List<string> results = new List<string>();
			foreach (string str in clauses)
			{
				if (str == null)
					throw new NullReferenceException();
				if (str.Trim() == string.Empty)
				{ // Пустой запрос - возвращаем пустую строку
					return string.Empty;
				}
				else
				{ // Запрос есть
					results.Add(str);
				}
			}
			return string.Join(" or ", results.ToArray());
		}

		public static string FormatWhereClause(string clause)
		{
			return clause.Replace(",", ".");
		}

		/// <summary>
		/// Заключает имя объекта БД в квадратные скобки
		/// </summary>
		/// <param name="name">Имя объекта БД</param>
		/// <returns></returns>
		private static string QuoteIdentifier(string name)
		{
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}

		SqlConnection connection;

		/// <summary>
		/// Создает подключение с указанной строкой соединения
		/// </summary>
		/// <param name="connectionString">Строка соединения</param>
		public SqlDatabaseManager(string connectionString)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			Connection = connection;
		}

		/// <summary>
		/// Создает подключение с указанным подключением
		/// </summary>
		/// <param name="connection"></param>
		public SqlDatabaseManager(SqlConnection connection)
		{
			Connection = connection;
		}

		/// <summary>
		/// Возвращает или задает подключение
		/// </summary>
		public SqlConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		/// <summary>
		/// Проверяет возможность подключения. При проверке будет выполнена команда чтения
		/// имен таблиц для проверки возможности открытия подключения и чтения сведений
		/// </summary>
		/// <returns>
		/// При успешной установке подключения возвращает <c>null</c>, при неудачном - 
		/// ошибку, объясняющую возможную причину.
		/// </returns>
		public Exception CheckConnection()
		{
			Exception error = null;
			try
			{
				ExecuteCommandText("SELECT * FROM dbo.sysobjects", Connection);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			return error;
		}

		/// <summary>
		/// Получает список имен таблиц или представлений для указанных полей для диалога
		/// добавления таблицы. 
		/// </summary>
		/// <param name="fields">
		/// Список полей, которые должны быть во всех таблицах - критерий поиска таблицы
		/// </param>
		/// <param name="include">
		/// Если указано в <c>true</c>, то в результат попадут все таблицы, содержащие указанные поля,
		/// в противном случае, только не содержащие их
		/// </param>
		/// <param name="databaseObject">Объект БД</param>
		/// <returns></returns>
		private string[] GetTableOrViewNames(string[] fields, bool include, DatabaseObject databaseObject)
		{
			if (Connection == null)
			{
				throw new Exception(Exceptions.SqlDatabaseManager_ConnectionNull);
			}
			string t = string.Empty;
			switch (databaseObject)
			{
				case DatabaseObject.Table:
					t = " OBJECTPROPERTY(sysobjects.id, N'IsUserTable') = 1 ";
					break;
				case DatabaseObject.View:
					t = " OBJECTPROPERTY(sysobjects.id, N'IsView') = 1 ";
					break;
				default:
					throw new NotSupportedException();
			}
			List<string> objNames = new List<string>();
			string exp = string.Empty;
			if (fields.Length == 0)
			{
				exp = @"SELECT sysobjects.name FROM sysobjects WHERE  {0} AND category = 0 ORDER BY sysobjects.name";
				exp = string.Format(exp, t);
				string[] results = ExecuteCommandText(exp, connection);
				objNames.AddRange(results);
			}
			else
			{
				string[] fln = new string[fields.Length];
				for (int i = 0; i < fields.Length; i++)
				{
					fln[i] = string.Format("N'{0}'", (fields[i] ?? string.Empty).Replace("'", "''"));
				}
				string _fields = string.Join(",", fln);
				if (include)
				{
					exp = string.Format("SELECT sysobjects.name FROM syscolumns INNER JOIN sysobjects ON syscolumns.id = sysobjects.id WHERE (syscolumns.name in ({0})) and {1} order by sysobjects.name",
						_fields, t);
					string[] results = ExecuteCommandText(exp, connection);
					Dictionary<string, int> count = new Dictionary<string, int>();
					foreach (string str in results)
					{
						if (count.ContainsKey(str))
						{
							count[str]++;
						}
						else
						{
							count.Add(str, 1);
						}
					}
					foreach (string str in count.Keys)
					{
						if (count[str] == fields.Length)
						{
							objNames.Add(str);
						}
					}
					objNames.Sort();
				}
				else
				{
					string[] rightNames = null;
					string[] containedNames = null;
					switch (databaseObject)
					{
						case DatabaseObject.Table:
							rightNames = GetTables();
							containedNames = GetTables(fields, true);
							break;
						case DatabaseObject.View:
							rightNames = GetViews();
							containedNames = GetViews(fields, true);
							break;
						default:
							throw new NotSupportedException();
					}
					List<string> commonNames = new List<string>();
					commonNames.AddRange(containedNames);
					foreach (string name in rightNames)
					{
						if (!commonNames.Contains(name))
						{
							objNames.Add(name);
						}
					}
				}
			}
			return objNames.ToArray();
		}

		/// <summary>
		/// Создает колонку данных в указанной таблице с указанными характеристиками
		/// </summary>
		/// <param name="name"></param>
		/// <param name="nullable"></param>
		/// <param name="dataType"></param>
		/// <returns></returns>
		private DataColumn CreateDataColumn(string name, string nullable, string dataType)
		{
			DataColumn newColumn = new DataColumn(name);
			switch (nullable)
			{
				case "no":
					newColumn.AllowDBNull = false;
					break;
				case "yes":
					newColumn.AllowDBNull = true;
					break;
			}
			switch (dataType)
			{
				case "int":
					newColumn.DataType = typeof(int);
					break;
				case "float":
					newColumn.DataType = typeof(double);
					break;
				case "decimal":
					newColumn.DataType = typeof(decimal);
					break;
				case "image":
					newColumn.DataType = typeof(byte[]);
					break;
				case "bit":
					newColumn.DataType = typeof(bool);
					break;
				case "datetime":
					newColumn.DataType = typeof(DateTime);
					break;
				case "binary":
					newColumn.DataType = typeof(byte[]);
					break;
				case "smallint":
					newColumn.DataType = typeof(short);
					break;
				case "varchar":
					newColumn.DataType = typeof(string);
					break;
				default:
					newColumn.DataType = typeof(object);
					break;
			}
			return newColumn;
		}

		/// <summary>
		/// Получает список имен всех таблиц
		/// </summary>								
		/// <returns></returns>
		public string[] GetTables()
		{
			return GetTables(new string[0], true);
		}

		/// <summary>
		/// Получает список имен таблиц для указанных полей для диалога
		/// добавления таблицы. 
		/// </summary>
		/// <param name="fields">
		/// Список полей, которые должны быть во всех таблицах - критерий поиска таблицы
		/// </param>
		/// <param name="include">
		/// Если указано в <c>true</c>, то в результат попадут все таблицы, содержащие указанные поля,
		/// в противном случае, только не содержащие их
		/// </param>
		/// <returns></returns>
		public string[] GetTables(string[] fields, bool include)
		{
			return GetTableOrViewNames(fields, include, DatabaseObject.Table);
		}

		/// <summary>
		/// Получает список имен всех представлений
		/// </summary>								
		/// <returns></returns>
		public string[] GetViews()
		{
			return GetViews(new string[0], true);
		}

		/// <summary>
		/// Получает список имен представлений для указанных полей для диалога
		/// добавления таблицы. 
		/// </summary>
		/// <param name="fields">
		/// Список полей, которые должны быть во всех представлениях - критерий поиска представления
		/// </param>
		/// <param name="include">
		/// Если указано в <c>true</c>, то в результат попадут все представления, содержащие указанные поля,
		/// в противном случае, только не содержащие их
		/// </param>
		/// <returns></returns>
		public string[] GetViews(string[] fields, bool include)
		{
			return GetTableOrViewNames(fields, include, DatabaseObject.View);
		}

		/// <summary>
		/// Выполняет команду по строке SQL команды и подключению.
		/// </summary>
		/// <param name="commandText">Строка SQL команды</param>
		/// <param name="connection">Подключение</param>
		/// <returns>
		/// Значения первого поля всех записей, возвращенных при выполнении команды
		/// </returns>
		private string[] ExecuteCommandText(string commandText, SqlConnection connection)
		{
			List<string> result = new List<string>();
			using (SqlCommand command = new SqlCommand(commandText, Connection))
			{
				bool shouldOpen = (Connection.State == ConnectionState.Closed);
				if (shouldOpen)
				{
					Connection.Open();
				}
				try
				{
					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							string objectName = reader.GetString(0);
							result.Add(objectName);
						}
					}
				}
				finally
				{
					if (shouldOpen)
					{
						Connection.Close();
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Получает колонки таблицы по имени таблицы
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <returns>Колонки таблицы</returns>
		public DataColumn[] GetColumns(string tableName)
		{
			if (tableName == string.Empty)
				throw new ArgumentNullException();
			if (Connection == null)
			{
				throw new Exception(Exceptions.SqlDatabaseManager_ConnectionNull);
			}
			bool openRequired = false;
			SqlDataReader reader = null;
			List<DataColumn> columns = new List<DataColumn>();
			string q = "SELECT COLUMN_NAME, IS_NULLABLE, DATA_TYPE, COLUMN_DEFAULT from INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName ";
			SqlCommand command = new SqlCommand(q, Connection);
			command.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
				openRequired = true;
			}
			try
			{
				reader = command.ExecuteReader();
				while (reader.Read())
				{
					string columnName = reader.GetString(0);
					string nullable = reader.GetString(1).Trim().ToLower();
					string dataType = reader.GetString(2);
					DataColumn newColumn = CreateDataColumn(columnName, nullable, dataType);
					columns.Add(newColumn);
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (command != null)
					command.Dispose();
				if (openRequired)
				{
					Connection.Close();
				}
			}
			return columns.ToArray();
		}

		/// <summary>
		/// Создает таблицу данных с именем указанной таблицы БД
		/// </summary>
		/// <param name="tableName">Имя таблицы БД</param>
		/// <returns></returns>
		public DataTable CreateTable(string tableName)
		{
			if (tableName == null)
				throw new ArgumentNullException();
			DataTable table = new DataTable(tableName);
			DataColumn[] columns = GetColumns(tableName);
			table.Columns.AddRange(columns);
			return table;
		}

		/// <summary>
		/// Загружает данные указанной таблицы БД
		/// </summary>
		/// <param name="tableName">Имя таблицы БД</param>
		/// <returns></returns>
		public DataTable LoadData(string tableName)
		{
			return LoadData(tableName, string.Empty);
		}

		/// <summary>
		/// Загружает данные указанной таблицы БД при условии
		/// </summary>
		/// <param name="tableName">Имя таблицы БД</param>
		/// <param name="clause">Условие выполнения запроса</param>
		/// <returns></returns>
		public DataTable LoadData(string tableName, string clause)
		{
			if (tableName == string.Empty)
				throw new ArgumentNullException();
			DataTable table = new DataTable(tableName);
			LoadData(tableName, clause, table);
			return table;
		}

		/// <summary>
		/// Загружает данные в указанную таблицу при условии
		/// </summary>
		/// <param name="table"></param>
		/// <param name="clause"></param>
		/// <returns></returns>
		public DataRow[] LoadData(DataTable table, string clause)
		{
			if (table == null)
				throw new ArgumentNullException();
			return LoadData(table.TableName, clause, table);
		}

		/// <summary>
		/// Загружает данные в указанную таблицу
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public DataRow[] LoadData(DataTable table)
		{
			if (table == null)
				throw new ArgumentNullException();
			return LoadData(table, string.Empty);
		}

		/// <summary>
		/// Загружает данные из указанной таблицы БД при условии в предопределенную таблицу
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="clause">Условие выполнения запроса</param>
		/// <param name="table">Предопределенная таблица для загрузки данных из таблицы БД</param>
		/// <returns></returns>
		public DataRow[] LoadData(string tableName, string clause, DataTable table)
		{
			if (tableName == string.Empty)
				throw new ArgumentNullException();
			if (Connection == null)
			{
				throw new Exception(Exceptions.SqlDatabaseManager_ConnectionNull);
			}
			if (table == null)
				throw new ArgumentNullException();
			if (clause == null)
				throw new ArgumentNullException();
			SqlCommand queryCommand = new SqlCommand();
			queryCommand.CommandType = CommandType.Text;
			queryCommand.Connection = Connection;
			string commandText = string.Empty;
			if (clause.Trim() != string.Empty)
			{
				commandText = string.Format("select * from {0} where {1}", QuoteIdentifier(tableName), clause);
			}
			else
			{
				commandText = string.Format("select * from {0}", QuoteIdentifier(tableName));
			}
			queryCommand.CommandText = commandText;
			SqlDataAdapter adapter = new SqlDataAdapter(queryCommand);
			DataRow[] resultRows = null;
			bool openRequired = false;
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
					openRequired = true;
				}
				adapter.Fill(table);
				if (clause.Trim() == string.Empty)
				{
					List<DataRow> rows = new List<DataRow>();
					foreach (DataRow row in table.Rows)
					{
						rows.Add(row);
					}
					resultRows = rows.ToArray();
				}
				else
				{
					resultRows = table.Select(clause);
				}
			}
			finally
			{
				if (adapter != null)
				{
					adapter.Dispose();
				}
				if (queryCommand != null)
				{
					queryCommand.Dispose();
				}
				if (openRequired && Connection.State != ConnectionState.Closed)
				{
					Connection.Close();
				}
			}
			if (resultRows == null)
			{
				resultRows = new DataRow[0];
			}
			return resultRows;
		}

		/// <summary>
		/// Возвращает словарь уникальных значений и их количество из указанной таблицы и колонки
		/// </summary>
		/// <param name="tableName">Таблица в БД</param>
		/// <param name="fieldName">Поле таблицы в БД</param>
		/// <returns></returns>
		public Dictionary<object, int> GetUniqueValues(string tableName, string fieldName)
		{
			if (tableName == string.Empty)
				throw new ArgumentNullException();
			if (Connection == null)
			{
				throw new Exception(Exceptions.SqlDatabaseManager_ConnectionNull);
			}
			bool openRequired = false;
			SqlDataReader reader = null;
			Hashtable result = new Hashtable();
			string field = QuoteIdentifier(fieldName);
			string q = "SELECT DISTINCT " + field + ", COUNT(*) AS count FROM " + QuoteIdentifier(tableName) + " GROUP BY " + field + " ORDER BY " + field;
			SqlCommand command = new SqlCommand(q, Connection);
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
				openRequired = true;
			}
			try
			{
				reader = command.ExecuteReader();
				while (reader.Read())
				{
					object value = reader.GetValue(0);
					int count = reader.GetInt32(1);
					result.Add(value, count);
				}
			}
			catch (SqlException ex)
			{
				ex.LogError(null);throw ex;
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (command != null)
					command.Dispose();
				if (openRequired)
				{
					Connection.Close();
				}
			}
			Dictionary<object, int> resultDictionary = new Dictionary<object, int>();
			foreach (DictionaryEntry entry in result)
			{
				resultDictionary.Add(entry.Key, (int)entry.Value);
			}
			return resultDictionary;
		}

		/// <summary>
		/// Возвращает минимальное и максимальное значения из указанной таблицы и колонки
		/// </summary>
		/// <param name="tableName">Таблица в БД</param>
		/// <param name="fieldName">Поле таблицы в БД</param>
		/// <param name="min">Минимальное значение таблицы</param>
		/// <param name="max">Максимальное значение таблицы</param>
		/// <returns></returns>
		public void GetMinMax(string tableName, string fieldName, out object min, out object max)
		{
			min = 0;
			max = 1;
			if (tableName == string.Empty)
				throw new ArgumentNullException();
			if (Connection == null)
			{
				throw new Exception(Exceptions.SqlDatabaseManager_ConnectionNull);
			}
			bool openRequired = false;
			SqlDataReader reader = null;
			Hashtable result = new Hashtable();
			string field = QuoteIdentifier(fieldName);
			string q = "SELECT MIN(" + field + ") as min, MAX(" + field + ") as max FROM " + QuoteIdentifier(tableName);
			SqlCommand command = new SqlCommand(q, Connection);
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
				openRequired = true;
			}
			try
			{
				reader = command.ExecuteReader();
				if (reader.Read())
				{
					min = reader.GetValue(0);
					max = reader.GetValue(1);
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if (command != null)
					command.Dispose();
				if (openRequired)
				{
					Connection.Close();
				}
			}
		}
	}
}
