/*
 * Reads and writes the map objects of a geometry collection as a binary stream. A stream starts
 * with the object count and a flag telling whether a column schema follows; the schema is each
 * column's name, type name and null flag. Each object record is then its id, geometry type byte,
 * coordinate system code and parts with X/Y points, followed by its field values. The field count
 * `_columnCount` is shared state: `DeSerialize` sets it, and both record methods loop over it.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	public partial class GeometryCollection
	{
		private partial class GeometrySerializator
		{
			///<summary>
			///Записывает объект: идентификатор, тип геометрии, код системы координат, части с
			///точками, затем значения полей таблицы коллекции.
			///</summary>
			private void _WritePrimitive(BinaryWriter bw, MapObject mapObject)
			{
				bw.Write(mapObject.Id ?? string.Empty);
				Primitive geometry = mapObject.Geometry;
				bw.Write((byte)geometry.GeometryType);
				bw.Write(geometry.CoordinateSystemCode);
				bw.Write(geometry.Count);
				foreach (Part part in geometry)
				{
					bw.Write(part.Count);
					foreach (PointF point in part)
					{
						bw.Write(point.X);
						bw.Write(point.Y);
					}
				}
				// The field types come from the table of the object's own row. When `_columnCount`
				// is zero, the loop never runs and that table is not touched.
				DataTable dataTable = mapObject.Semantics.DataRow?.Table;
				for (var i = 0; i < _columnCount; i++)
				{
					DataColumn column = dataTable.Columns[i];
					// A null field value is written as DBNull, so the reader gets a database null
					// back.
					_Serialize(bw, mapObject.Semantics[i] ?? DBNull.Value, column.DataType, column.AllowDBNull);
				}
			}

			private MapObject _ReadPrimitive(BinaryReader br, DataTable dataTable)
			{
				string id = br.ReadString();
				var geometryType = (GeometryType)br.ReadByte();
				// The Int32 read right after the type byte is the coordinate system code, in the
				// order `_WritePrimitive` writes them.
				var geometry = new Primitive(geometryType, br.ReadInt32());
				int partCount = br.ReadInt32();
				for (var i = 0; i < partCount; i++)
				{
					var points = new PointF[br.ReadInt32()];
					for (var j = 0; j < points.Length; j++)
						points[j] = new PointF(br.ReadSingle(), br.ReadSingle());
					geometry.AddPart(points);
				}
				DataRow row = null;
				// Without a schema, the object gets a null row.
				if (dataTable != null)
				{
					row = dataTable.NewRow();
					for (var i = 0; i < _columnCount; i++)
					{
						DataColumn column = dataTable.Columns[i];
						row[i] = _Deserialize(br, column.DataType, column.AllowDBNull);
					}
				}
				return new MapObject(geometry, row) { Id = id };
			}

			///<summary>
			///Читает объекты, записанные <see cref="Serialize"/>; без <paramref name="isAppend"/>
			///коллекция предварительно очищается.
			///</summary>
			public void DeSerialize(Stream stream, GeometryCollection geometry, bool isAppend)
			{
				var br = new BinaryReader(stream);
				int count = br.ReadInt32();
				DataTable dataTable = null;
				// The count is reset so that a value from an earlier stream does not leak into one
				// without a schema.
				_columnCount = 0;
				if (br.ReadBoolean())
				{
					_columnCount = br.ReadInt32();
					dataTable = new DataTable();
					for (var i = 0; i < _columnCount; i++)
					{
						// With throwOnError true, a type name that cannot be resolved throws
						// instead of yielding a null column type.
						var column = new DataColumn(br.ReadString(), Type.GetType(br.ReadString(), true));
						column.AllowDBNull = br.ReadBoolean();
						dataTable.Columns.Add(column);
					}
				}
				if (!isAppend)
					geometry.Clear(false);
				// An existing table is kept, but new rows are still created from the table just
				// read.
				if (geometry._dataTable == null)
					geometry._dataTable = dataTable;
				geometry.BeginChange();
				try
				{
					for (var i = 0; i < count; i++)
						geometry.Add(_ReadPrimitive(br, dataTable));
				}
				finally
				{
					// `finally` makes sure `EndChange` runs even when a read fails partway through
					// the objects.
					geometry.EndChange();
				}
			}
		}
	}
}
