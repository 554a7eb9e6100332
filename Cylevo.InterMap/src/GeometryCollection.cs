/*
 * Keeps map objects keyed by string id in a dictionary, with a spatial index of their extents
 * under the same ids and, when present, a DataTable whose first column holds the same ids. Area
 * and point queries take candidate ids from the spatial index and pass them through _GetByFilter,
 * which either looks them up directly or applies a DataTable.Select filter. Primitive queries then
 * keep only objects that pass an exact overlay test. BeginChange and EndChange nest through a
 * counter: while the counter is above zero, Changed is only recorded, and it is raised once at the
 * outermost EndChange. The nested GeometrySerializator writes the object count, an optional column
 * schema and then every object to a binary stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
	/// Коллекция объектов.
	/// Основной контейнер для хранения объектов
	/// </summary>
	[Serializable]
	public partial class GeometryCollection : IEnumerable, IDisposable
	{
		///<summary>
		///Режимы блокировок в соответствии с которыми можно вносить изменения в коллекцию
		///</summary>
		[Flags]
		public enum LockModes
		{
			///<summary>
			///Отсутствуют какие-либо блокировки
			///</summary>
			None = 0,

			///<summary>
			///При изменении коллекции, пересоздавать пространственный индекс
			///</summary>
			Reindex = 1,

			/// <summary>
			/// When this flag is part of the mode gathered since the outermost BeginChange,
			/// EndChange does not raise Changed even if changes were recorded. The values are
			/// powers of two so modes can be combined with |.
			/// </summary>
			DisableChangeNotification = 2,

			///<summary>
			///Добавление объектов
			///</summary>
			Insert = 4,

			///<summary>
			///Изменение объектов
			///</summary>
			Update = 8,

			///<summary>
			///Удаление объектов
			///</summary>
			Delete = 16
		}

		///<summary>
		///Класс сериализации геометрии
		///</summary>
		private partial class GeometrySerializator
		{
			/// <summary>
			/// Set by Serialize to the number of DataTable columns whose schema it writes.
			/// </summary>
			private int _columnCount;


			public GeometrySerializator()
			{
			}

			/// <summary>
			/// Reads one value in the layout that _Serialize writes: when allowDbNull is set, a
			/// presence byte comes first (0 gives DBNull.Value and nothing more is read), then a
			/// payload chosen by the lower-cased Type.Name of the column type.
			/// </summary>
			private object _Deserialize(BinaryReader br, Type type, bool allowDbNull)
			{
				object value = null;
				if (allowDbNull)
				{
					var nullFlag = br.ReadByte();
					if (nullFlag == 0)
					{
						return DBNull.Value;
					}
				}

				var typeName = type.Name.ToLower();
				switch (typeName)
				{
					case "datetime":
						// Only ticks are stored, so the restored DateTime has Kind Unspecified.
						value = new DateTime(br.ReadInt64());
						break;
					case "byte[]":
						{
							// A byte array is stored as an Int32 length prefix followed by exactly
							// that many bytes.
							var byteLenght = br.ReadInt32();
							value = br.ReadBytes(byteLenght);
						}
						break;
					case "string":
						value = br.ReadString();
						break;
					case "char":
						value = br.ReadChar();
						break;
					case "float":
						value = br.ReadSingle();
						break;
					case "double":
						value = br.ReadDouble();
						break;
					case "boolean":
						value = br.ReadBoolean();
						break;
					case "byte":
						value = br.ReadByte();
						break;
					case "sbyte":
						value = br.ReadSByte();
						break;
					case "int16":
						value = br.ReadInt16();
						break;
					case "uint16":
						value = br.ReadUInt16();
						break;
					case "int32":
						value = br.ReadInt32();
						break;
					case "uint32":
						value = br.ReadUInt32();
						break;
					case "int64":
						value = br.ReadInt64();
						break;
					case "uint64":
						value = br.ReadUInt64();
						break;
					case "decimal":
						value = br.ReadDecimal();
						break;
					default:
						// Any other serializable type is read as an Int32 length prefix followed
						// by a BinaryFormatter payload of that length.
						if (type.IsSerializable)
						{
							var byteLenght = br.ReadInt32();
							var fieldbytes = br.ReadBytes(byteLenght);
							var stream = new MemoryStream(fieldbytes);
							var formater = new BinaryFormatter();
							value = formater.Deserialize(stream);
							stream.Close();
						}
						else
						{
							throw new Exception("Нельзя сериализовать указанное значение!");
						}
						break;
				}
				return value;
			}

			/// <summary>
			/// Scales the absolute value by k, truncates it to int and keeps the first size bytes
			/// from BitConverter (machine byte order). Because of Math.Abs the sign is not stored.
			/// Example: value 1.5, k 100, size 2 gives 150, i.e. bytes {150, 0}.
			/// </summary>
			private byte[] _FloatToInt(float value, float k, int size)
			{
				var bytes = new byte[size];
				var intValue = (int)(Math.Abs(value) * k);
				var buffer = BitConverter.GetBytes(intValue);
				Array.Copy(buffer, bytes, size);
				return bytes;
			}

			/// <summary>
			/// Finds the smallest byte width, from 1 to 4, whose scale k = maxInt / range reaches 1
			/// / tolerance; range is the larger of dx and dy. Example: dx 100, dy 50, tolerance
			/// 0.01 gives a target of 100. The first pass yields k 2.54 with 1 byte, and the second
			/// yields k 652.79 with 2 bytes, where the loop stops.
			/// </summary>
			private void _GetPrecision(float dx, float dy, float tolerance, ref float k, ref int intSize)
			{
				var tol = 1 / tolerance;
				float range;
				uint maxInt = 254;
				intSize = 0;
				if (dx > dy)
				{
					range = dx;
				}
				else
				{
					range = dy;
				}
				do
				{
					intSize++;
					k = maxInt / range;
					// Widens the limit by one byte for the next pass: 254, 65279, 16711679, and so
					// on.
					maxInt = (maxInt << 8) | 255;
				} while ((k < tol) & (intSize < 4));
			}

			/// <summary>
			/// Inverse of _FloatToInt: pads the stored bytes to four, reads them as Int32 and
			/// divides by k. For example, {150, 0} with k 100 gives 1.5. The input may be at most
			/// four bytes long.
			/// </summary>
			private float _IntToFloat(byte[] value, float k)
			{
				var bytes = new byte[4];
				value.CopyTo(bytes, 0);
				var iValue = BitConverter.ToInt32(bytes, 0);
				return iValue / k;
			}

			/// <summary>
			/// Writes the layout that _Deserialize reads. With allowDbNull it writes 0 for DBNull
			/// and stops, or 1 before the payload. The type used is the column type passed in, not
			/// the runtime type of value.
			/// </summary>
			private void _Serialize(BinaryWriter bw, object value, Type type, bool allowDbNull)
			{
				if (allowDbNull)
				{
					if (value.GetType().Equals(typeof(DBNull)))
					{
						bw.Write((byte)0);
						return;
					}
					bw.Write((byte)1);
				}

				switch (type.Name.ToLower())
				{
					case "datetime":
						bw.Write(((DateTime)value).Ticks);
						break;
					case "byte[]":
						bw.Write(((byte[])value).Length);
						bw.Write((byte[])value);
						break;
					case "string":
						bw.Write((string)value);
						break;
					case "char":
						bw.Write((char)value);
						break;
					case "float":
						bw.Write((float)value);
						break;
					case "double":
						bw.Write((double)value);
						break;
					case "boolean":
						bw.Write((bool)value);
						break;
					case "byte":
						bw.Write((byte)value);
						break;
					case "sbyte":
						bw.Write((sbyte)value);
						break;
					case "int16":
						bw.Write((short)value);
						break;
					case "uint16":
						bw.Write((ushort)value);
						break;
					case "int32":
						bw.Write((int)value);
						break;
					case "uint32":
						bw.Write((uint)value);
						break;
					case "int64":
						bw.Write((long)value);
						break;
					case "uint64":
						bw.Write((ulong)value);
						break;
					case "decimal":
						bw.Write((decimal)value);
						break;
					default:
						// The BinaryFormatter output is buffered first so that its length can be
						// written ahead of it, which lets the reader take exactly those bytes.
						if (type.IsSerializable)
						{
							var stream = new MemoryStream();
							var formater = new BinaryFormatter();
							formater.Serialize(stream, value);
							var values = stream.ToArray();
							stream.Close();
							bw.Write(values.Length);
							bw.Write(values);
						}
						else
						{
							throw new Exception("Нельзя сериализовать указанное значение!");
						}
						break;
				}
			}

			/// <summary>
			/// Output order: Int32 object count, bool for whether a table exists, and, if it does,
			/// the column count and, for each column, its name, the full type name and AllowDBNull.
			/// Each object then goes to _WritePrimitive in dictionary enumeration order. The reader
			/// must consume the fields in the same order.
			/// </summary>
			public void Serialize(Stream stream, GeometryCollection geometry)
			{
				var bw = new BinaryWriter(stream);
				bw.Write(geometry.Count);
				if (geometry.DataTable != null)
				{
					//В случае, если есть таблица данных
					bw.Write(true);
					_columnCount = geometry.DataTable.Columns.Count;
					bw.Write(_columnCount);
					for (var i = 0; i < _columnCount; i++)
					{
						bw.Write(geometry.DataTable.Columns[i].ColumnName);
						bw.Write(geometry.DataTable.Columns[i].DataType.FullName);
						bw.Write(geometry.DataTable.Columns[i].AllowDBNull);
					}
				}
				else
				{
					//В случае если нет таблицы данных
					bw.Write(false);
				}
				foreach (MapObject mapObject in geometry)
				{
					_WritePrimitive(bw, mapObject);
				}
			}
		}

		///<summary>
		///Таблица данных векторного объекта
		///</summary>
		private DataTable _dataTable;

		/// <summary>
		/// Records that a change happened while _lockLevel was above zero, so that the outermost
		/// EndChange can raise Changed.
		/// </summary>
		private bool _isChanged;
		private bool _isEmpty;
		private Layer _layer;
		/// <summary>
		/// Nesting depth of BeginChange calls; zero means changes notify at once.
		/// </summary>
		private int _lockLevel;
		/// <summary>
		/// OR of every mode requested since the outermost BeginChange; it is reset only when the
		/// next outermost BeginChange starts.
		/// </summary>
		private LockModes _lockMode;

		/// <summary>
		/// Holds every object under its id string. Spatial index entries use the same keys, as do
		/// the first-column values of DataTable rows converted with ToString.
		/// </summary>
		private Dictionary<string, MapObject> _mapObjects;

		/// <summary>
		/// Bounding-box index used by every GetObjects overload; it is not part of binary
		/// serialization.
		/// </summary>
		[NonSerialized]
		private ISpatialIndex _spatialIndex;

		/// <summary>
		/// Objects put aside by CaptureObject; CaptureObject keeps entries unique.
		/// </summary>
		[NonSerialized]
		List<MapObject> _capturedObjects = new List<MapObject>();

		/// <summary>
		/// Starts from the layer's table. The stored layer is then set on each added object and has
		/// its cache reset by Clear.
		/// </summary>
		internal GeometryCollection(Layer layer)
			: this(layer.DataTable)
		{
			_layer = layer;
		}

		/// <summary>
		/// Only the GetObjects overloads lock this object here; Add, Remove and Clear do not take
		/// it.
		/// </summary>
		public readonly object SyncRoot = new object();


		public GeometryCollection()
		{
			_mapObjects = new Dictionary<string, MapObject>();
			_isEmpty = true;
			_spatialIndex = new ExtentsIndex();
		}

		public GeometryCollection(DataTable dataTable)
			: this()
		{
			_dataTable = dataTable;
		}

		/// <summary>
		/// Chooses a new id from the first column: a new Guid string when there is no table, no
		/// column or a String column; null for an AutoIncrement column; MAX plus one for Int32,
		/// Int64 and Decimal columns. Any other type throws. Example: an Int32 column whose largest
		/// value is 41 gives "42"; an empty table makes Compute return DBNull, which gives "1". The
		/// maximum comes from table rows, not from dictionary keys.
		/// </summary>
		private string _GenerateMapObjectId(MapObject mapObject)
		{
			if (_dataTable == null)
			{
				return Guid.NewGuid().ToString();
			}
			if (_dataTable.Columns.Count == 0)
			{
				return Guid.NewGuid().ToString();
			}
			if (_dataTable.Columns[0].AutoIncrement)
			{
				return null;
			}
			if (_dataTable.Columns[0].DataType.Name == "Int32")
			{
				var id = _dataTable.Compute("MAX(" + _dataTable.Columns[0].ColumnName + ")", null);
				if (id == null || id is DBNull)
				{
					return "1";
				}
				var intValue = (int)id;
				// Refuses the top value, because adding one to it would wrap.
				if (intValue >= Int32.MaxValue)
				{
					throw new Exception("Превышен диапазон значение идентификатора");
				}
				return (intValue + 1).ToString();
			}
			if (_dataTable.Columns[0].DataType.Name == "Int64")
			{
				var id = _dataTable.Compute("MAX(" + _dataTable.Columns[0].ColumnName + ")", null);
				if (id == null || id is DBNull)
				{
					return "1";
				}
				var intValue = (long)id;
				if (intValue == Int64.MaxValue)
				{
					throw new Exception("Превышен диапазон значение идентификатора");
				}
				return (intValue + 1).ToString();
			}
			if (_dataTable.Columns[0].DataType.Name == "Decimal")
			{
				var id = _dataTable.Compute("MAX(" + _dataTable.Columns[0].ColumnName + ")", null);
				if (id == null || id is DBNull)
				{
					return "1";
				}
				var decimalValue = (decimal)id;
				if (decimalValue == Decimal.MaxValue)
				{
					throw new Exception("Превышен диапазон значение идентификатора");
				}
				// Invariant culture keeps the decimal separator as '.' whatever the thread culture
				// is.
				return (decimalValue + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			if (_dataTable.Columns[0].DataType.Name == "String")
			{
				return Guid.NewGuid().ToString();
			}
			throw new Exception("Не удается создать уникальный идентификатор для объекта, добавляемого в коллекцию");
		}

		/// <summary>
		/// With no filter, each candidate id is looked up in the dictionary in index order. With a
		/// filter, rows matching it are kept when their first-column text is among the candidates,
		/// so the result follows table row order. Filtering needs _dataTable to be set.
		/// </summary>
		private MapObject[] _GetByFilter(IList identifiers, string filter)
		{
			// An empty collection returns before any filter is evaluated, so a wrong filter raises
			// no error here.
			if (_mapObjects.Count == 0)
			{
				return new MapObject[0];
			}
			List<MapObject> resultMapObjects = new List<MapObject>();

			if (string.IsNullOrWhiteSpace(filter))
			{
				resultMapObjects.AddRange(System.Linq.Enumerable.Cast<string>(identifiers).Select((key) => _mapObjects[key]));
			}
			else
			{
				try
				{
					// identifiers.Contains is a linear scan that runs once for each matching row.
					resultMapObjects.AddRange(this._dataTable.Select(filter).Where((row) => identifiers.Contains(row[0].ToString())).Select((row) => _mapObjects[row[0].ToString()]));
				}
				catch (System.Data.EvaluateException ex)
				{
					// Detects the missing-column case by the start of the exception message, so
					// that the column-name case hint can be added.
					if (ex.Message.StartsWith("Cannot find column"))
					{
						throw new System.Exception($"При использовании фильтра '{filter}' на слой '{Layer.Name}' произошла ошибка ({ex.Message}). Проверьте правильность выражения, а также регистр имен полей, это важно при использовании на Linux.");
					}
					throw new System.Data.EvaluateException($"При использовании фильтра '{filter}' на объекты слоя '{Layer.Name}' произошла ошибка ({ex.Message}). Проверье условия фильтра на слое и на классах отображения для этого слоя.");
				}
			}	

			return resultMapObjects.ToArray();
		}

		/// <summary>
		/// Gives the collection a table on first use: a clone of the schema of the object's row
		/// table (Clone copies structure, not rows) or a new empty table. It then settles the id,
		/// lets the object attach itself, stores it in the dictionary and the spatial index, sets
		/// its layer and reports the change.
		/// </summary>
		public void Add(MapObject mapObject)
		{
			var generateDataRow = true;

			if (_dataTable == null)     // если это первый вставляемый объект
			{
				if (mapObject.Semantics.DataRow != null)    // и он содержит осмысленная строку БД
				{
					DataTable objectDataTable = mapObject.Semantics.DataRow.Table;  // то её таблица будет и таблицей коллекции..
					_dataTable = objectDataTable.Clone();
				}
				else if ((mapObject.Semantics.DataRow == null) & (generateDataRow == true))
				{
					_dataTable = new DataTable();
				}
			}

			bool IdHasToBeGenerated;
			bool MapObjectIsInCollection;

			IdHasToBeGenerated = string.IsNullOrEmpty(mapObject.Id);

			if (IdHasToBeGenerated)
			{
				MapObjectIsInCollection = false;
			}
			else
			{
				MapObjectIsInCollection = _mapObjects.ContainsKey(mapObject.Id);
			}
			

			// Duplicates are not rejected: an object with an empty id or an id already in use gets
			// a new one and the New state. Example: adding Id "5" when "5" exists and the Int32
			// maximum is 7 makes it "8".
			if (IdHasToBeGenerated | MapObjectIsInCollection)
			{
				mapObject.Id = _GenerateMapObjectId(mapObject);
				mapObject.State = MapObjectState.New;
			}

			// Runs after the final id is assigned and before the object enters the dictionary.
			mapObject.AddToGeometryCollection(this);

			_mapObjects.Add(mapObject.Id, mapObject);

			//Обновляем пространственный индекс объектов
			ExtentF extent = mapObject.Geometry.Extent;
			// The extent is read after the id is fixed, so the index entry and the dictionary key
			// match.
			_spatialIndex.Add(mapObject.Id, extent.XMin, extent.YMin, extent.XMax, extent.YMax);

			mapObject.Layer = _layer;

			OnChanged();
		}

		[Obsolete("Заменить на BeginChange()")]
		public void Begin()
		{
			BeginChange(LockModes.Reindex);
		}

		/// <summary>
		/// Calls can nest. The outermost call clears the gathered mode and any recorded change.
		/// Modes from inner calls add to the gathered mode and last until the outermost EndChange.
		/// </summary>
		public void BeginChange(LockModes lockMode = LockModes.Reindex)
		{
			if (_lockLevel == 0)
			{
				_lockMode = LockModes.None;
				// начальное состояние, без фиксации изменений
				// все атрибуты (в т.ч. режим и предыдущие изменения) сбиваем
				_isChanged = false;
			}

			// Starts the index batch only the first time Reindex appears in a session, which pairs
			// it with the single _spatialIndex.End in EndChange.
			if ((lockMode & LockModes.Reindex) != 0 && (_lockMode & LockModes.Reindex) == 0)
			{
				// режим реиндексации немедленно разрешаем, при первом установлении
				_spatialIndex.Begin();
			}

			_lockMode |= lockMode;
			_lockLevel++;
		}

		/// <summary>
		/// Adds the object only if the list does not already contain it (List.Contains uses
		/// Equals).
		/// </summary>
		public void CaptureObject(MapObject mapObject)
		{
			if (_capturedObjects.Contains(mapObject) == false)
			{
				_capturedObjects.Add(mapObject);
			}
		}

		///<summary>
		///Очищает коллекцию объектов и вызывает события изменения коллекции
		///</summary>
		public void Clear(bool keepCache=false)
		{
			// Clearing an empty collection raises no Changed and leaves the layer cache untouched.
			if (_mapObjects.Count == 0)
			{ return; }

			// The collection disposes each object it holds before it drops them.
			foreach (var mapObject in this._mapObjects.Values)
			{
				// По идее, тут объекты нужно удалять (Dispose) для механизма UnLoad
				mapObject.Dispose();
			}

			_mapObjects.Clear();
			if (_dataTable != null)
			{
				_dataTable.Dispose();
				_dataTable = null;
			}
			_spatialIndex.Clear();

			// Если коллекция в уровне, то у layera кэш соответственно задет 
			// очищаем их тоже
			if (_layer != null && !keepCache)
				_layer.CacheInfo = null;

			// Inside a BeginChange session, Clear neither raises Changed nor sets _isChanged.
			if (_lockLevel == 0)
			{
				OnChanged();
			}
		}

		/// <summary>
		/// The key is id.ToString(), so 5 and "5" find the same object.
		/// </summary>
		public bool ContainKey(object id)
		{
			return _mapObjects.ContainsKey(id.ToString());
		}

		///<summary>
		/// Обратная функция к Serialize, предназначена для десериализации коллекции
		/// объектов из потока.
		///</summary>
		///<param name="stream">Поток, из которого производится чтение данных.</param>
		public void DeSerialize(Stream stream, float tolerance, bool isAppend)
		{
			// Passes the stream, this collection and isAppend to a new serializer; tolerance is
			// not passed on.
			var geometrySerializator = new GeometrySerializator();

			geometrySerializator.DeSerialize(stream, this, isAppend);
		}

		public void Dispose()
		{
			// keepCache false also resets the layer cache; Changed fires if the collection was not
			// empty and not locked.
			Clear(false);
		}

		[Obsolete("Заменить на EndChange()")]
		public void End()
		{
			EndChange();
		}

		/// <summary>
		/// Throws InvalidOperationException when there was no matching BeginChange. When the
		/// outermost level closes, it ends the index batch if Reindex was gathered and raises
		/// Changed once if a change was recorded and notification is not disabled. If notification
		/// is disabled, _isChanged stays set until the next outermost BeginChange clears it.
		/// </summary>
		public void EndChange()
		{
			if (_lockLevel <= 0)
			{
				throw new InvalidOperationException();
			}

			_lockLevel--;

			if (_lockLevel == 0)
			{ // если последний уровень, то закрываем операции с коллекцией (переиндексация и уведомления об изменении)
				if ((_lockMode & LockModes.Reindex) != 0)
				// был режим реиндексации и он отключается только сейчас (был задан раньше)
				{
					_spatialIndex.End();
				}

				if (_isChanged & (_lockMode & LockModes.DisableChangeNotification) == 0)
				// было изменение, и уведомления об изменении не блокированы
				{
					_isChanged = false;
					OnChanged();
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Dictionary enumeration throws if the collection changes while it is being
			// enumerated.
			return _mapObjects.Values.GetEnumerator();
		}

		///<summary>
		///Возвращает массив объектов, пересекающихся с примитивом
		///</summary>
		///<param name="primitive">Интересующий примитив</param>
		///<returns>Найденные объекты</returns>
		public MapObject[] GetObjects(Primitive primitive, string filter)
		{
			lock (SyncRoot)
			{
				// Locking SyncRoot again in the inner overload is allowed because Monitor locks
				// are reentrant.
				return GetObjects(primitive, filter, OverlayType.Intersects);
			}
		}

		public MapObject[] GetObjects(Primitive primitive, string filter, OverlayType overlayType)
		{
			lock (SyncRoot)
			{
				// The index returns bounding-box candidates only; the filter is applied next, then
				// the exact overlay test with PrimitiveOp.
				IList identifiers = _spatialIndex.Select(primitive.Extent.XMin, primitive.Extent.YMin, primitive.Extent.XMax, primitive.Extent.YMax);
				MapObject[] results = _GetByFilter(identifiers, filter);
				var resultMapObjects = new List<MapObject>();
				foreach (MapObject mapObject in results)
				{
					if (PrimitiveOp.CheckForOverlay(primitive, mapObject.Geometry, overlayType))
						resultMapObjects.Add(mapObject);
				}
				return resultMapObjects.ToArray();
			}
		}

		///<summary>
		///Возвращает массив объектов размещенных ближайше к точке
		///</summary>
		///<param name="point">Интересующая точка</param>
		///<returns>Найденные объекты</returns>
		public MapObject[] GetObjects(System.Drawing.PointF point, string filter)
		{
			lock (SyncRoot)
			{
				// Candidates come from the index's point overload, with no further geometric test.
				IList identifiers = _spatialIndex.Select(point.X, point.Y);
				return _GetByFilter(identifiers, filter);
			}
		}

		///<summary>
		///Возвращает массив объектов, попадающих в заданный прямоугольник
		///</summary>
		///<param name="box">Интересующий прямоугольник</param>
		///<returns>Найденные объекты</returns>
		public MapObject[] GetObjects(ExtentF box, string filter)
		{
			lock (SyncRoot)
			{
				IList identifiers = _spatialIndex.Select(box.XMin, box.YMin, box.XMax, box.YMax);
				return _GetByFilter(identifiers, filter);
			}
		}

		public void ReleaseCapturedObject(MapObject mapObject)
		{
			// Does nothing when the object is not captured.
			if (_capturedObjects.Contains(mapObject))
			{
				_capturedObjects.Remove(mapObject);
			}
		}

		///<summary>
		///Удаляет объект
		///</summary>
		public void Remove(object id)
		{
			// An unknown id returns quietly. Otherwise the object leaves the index, then its row,
			// found by first column, is deleted from the table. String and Guid keys are quoted
			// with apostrophes doubled, so O'Neil gives Name='O''Neil'; other keys are inserted as
			// they are. More than one matching row throws.
			MapObject mapObject;
			_mapObjects.TryGetValue(id.ToString(), out mapObject);
			if (mapObject == null)
			{ return; }
			_spatialIndex.Remove(mapObject.Id);
			if (_dataTable != null && _dataTable.Columns.Count > 0)
			{
				var primaryKey = _dataTable.Columns[0].ColumnName;
				string filter;
				if (_dataTable.Columns[0].DataType == typeof(string) || _dataTable.Columns[0].DataType == typeof(Guid))
				{
					filter = string.Format("{0}='{1}'", primaryKey, mapObject.Id.Replace("'", "''"));
				}
				else
				{
					filter = string.Format("{0}={1}", primaryKey, mapObject.Id);
				}
				var rows = _dataTable.Select(filter);
				if (rows.Length == 1)
				{
					// DataRow.Delete removes an Added row at once and marks any other row as
					// Deleted until AcceptChanges.
					rows[0].Delete();
				}
				else if (rows.Length > 1)
				{
					throw new Exception();
				}
			}
			_mapObjects.Remove(id.ToString());
			// Detaches the object from the layer after it leaves the dictionary.
			mapObject.Layer = null;
			OnChanged();
		}


		///<summary>
		/// Позволяет сериализовать коллекцию объектов в поток
		///</summary>
		///<param name="stream">Поток, в который производится сериализация.</param>
		public void Serialize(Stream stream, float tolerance)
		{
			var geometrySerializator = new GeometrySerializator();

			geometrySerializator.Serialize(stream, this);
		}

		public event EventHandler Changed;

		/// <summary>
		/// While a session is open it only records the change; otherwise it raises Changed right
		/// away.
		/// </summary>
		protected void OnChanged()
		{
			if (_lockLevel > 0)
			{
				// Если нет блокировки, то генерируем событие, а если есть, то излучаем только в момент снятия блокировки
				_isChanged = true;
				return;
			}

			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Moves an object from oldId to newId in both the dictionary and the index. The index
		/// entry is added again under mapObject.Id, so the object's Id must already equal newId.
		/// The bracket does not call OnChanged, so this raises no Changed by itself. An unknown
		/// oldId throws.
		/// </summary>
		internal void UpdateMapObjectId(object oldId, object newId)
		{
			MapObject mapObject;
			_mapObjects.TryGetValue(oldId.ToString(), out mapObject);
			if (mapObject != null)
			{
				// Default Reindex wraps the index remove and add in one index batch.
				BeginChange();
				_mapObjects.Remove(oldId.ToString());
				_mapObjects.Add(newId.ToString(), mapObject);
				_spatialIndex.Remove(oldId);
				_spatialIndex.Add(mapObject.Id, mapObject.Geometry.Extent.XMin, mapObject.Geometry.Extent.YMin, mapObject.Geometry.Extent.XMax, mapObject.Geometry.Extent.YMax);
				EndChange();
			}
			else
			{
				throw new Exception("Не найден картографический объект по указанному идентификатору!");
			}
		}

		/// <summary>
		/// Returns the live list, so callers share its changes; CapturedObjects returns a copy.
		/// </summary>
		internal List<MapObject> CapturedObjectsList
		{
			get
			{
				return _capturedObjects;
			}
		}

		internal Layer Layer
		{
			get
			{
				if (_layer != null)
				{
					return _layer;
				}
				return null;
			}
		}

		public MapObject[] CapturedObjects
		{
			get
			{
				return _capturedObjects.ToArray();
			}
		}

		public int Count
		{
			get
			{
				return _mapObjects.Count;
			}
		}

		///<summary>
		///Таблица данных объектов коллекции
		///</summary>
		public DataTable DataTable
		{
			get
			{
				// When no table is set, takes the layer's table (if any) and keeps it in the field
				// for later calls.
				return _dataTable ?? (_dataTable = Layer?.DataTable);
			}
			set
			{
				_dataTable = value;
			}
		}

		///<summary>
		///Признак, указывающий пуста ли коллекция
		///</summary>
		public bool IsEmpty
		{
			get
			{
				return _mapObjects.Count == 0;
			}
		}

		public ISpatialIndex SpatialIndex
		{
			get
			{
				return _spatialIndex;
			}
		}

		public MapObject this[object id]
		{
			get
			{
				// A missing id gives null instead of an exception; the key is compared as
				// id.ToString().
				var key = id.ToString();
				if (_mapObjects.ContainsKey(key))
					return _mapObjects[key];
				else
					return null;
			}
		}
	}
}
