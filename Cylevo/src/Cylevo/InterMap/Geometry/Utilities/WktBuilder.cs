using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// Формирует текстовое представление геометрии в формате OGC WKT.
	/// </summary>
	public class WktBuilder
	{
		#region ИНИЦИАЛИЗАЦИЯ

		/// <summary>
		/// Holds the WKT text as it is written. End may remove its last character, the "(" written
		/// by a Begin call, when that level stayed empty.
		/// </summary>
		StringBuilder _StringBuilder = new StringBuilder();

		/// <summary>
		/// Open geometry levels with the innermost on top. The top decides what each Add or Begin
		/// call may write and how it writes it.
		/// </summary>
		Stack<OgcGeometryType> _Stack = new Stack<OgcGeometryType>();

		#endregion


		#region ПОСТРОЕНИЕ ГЕОМЕТРИИ

		/// <summary>
		/// Добавляет точку в текущую геометрию.
		/// </summary>
		public void AddPoint(PointD point)
		{
			AddPoint(point.X, point.Y);
		}

		/// <summary>
		/// Добавляет точку в текущую геометрию.
		/// </summary>
		public void AddPoint(double x, double y)
		{
			// With nothing open, the point becomes a whole POINT geometry: AddPoint(1, 2) on a
			// fresh builder gives "POINT (1 2)".
			if (_Stack.Count == 0)
			{
				// Добавление точки в произвольном месте.
				this.BeginPoint();
				this.AddPoint(x, y);
				this.End();
				return;
			}
			var geometryType = _Stack.Peek();
			if (geometryType == OgcGeometryType.Point)
			{
				// A POINT holds one coordinate pair, so a second pair is rejected. The first pair
				// falls through to the common writing code below.
				if (_IsFirstElementAdded) throw new InvalidOperationException("Нельзя добавлять в геометрию Point более одной точки");
			}
			else if ((geometryType != OgcGeometryType.LineString) && (geometryType != POLYGON_RING))
			{
				// Multi-points and collections take points as members, each wrapped by BeginPoint.
				// Inside MULTIPOINT a member is written as "(x y)", and inside GEOMETRYCOLLECTION
				// as "POINT (x y)".
				if ((geometryType == OgcGeometryType.MultiPoint) || (geometryType == OgcGeometryType.GeometryCollection))
				{
					this.BeginPoint();
					this.AddPoint(x, y);
					this.End();
					return;
				}
				throw new InvalidOperationException("Нельзя добавлять точки напрямую в " + geometryType);
			}

			// The first and latest points are recorded here so that End can close a ring.
			if (_IsFirstElementAdded)
			{
				_StringBuilder.Append(", ");
			}
			else
			{
				_IsFirstElementAdded = true;
				_FirstPoint = new PointD(x, y);
			}
			_LastPoint = new PointD(x, y);

			// Invariant culture keeps the decimal separator a dot whatever the thread's culture,
			// and a single space separates x from y.
			_StringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}", x, y);
		}

		/// <summary>
		/// Добавляет точки в текущую геометрию.
		/// </summary>
		public void AddPoints(params PointD[] points)
		{
			this.AddPoints((IEnumerable<PointD>)points);
		}

		/// <summary>
		/// Добавляет точки в текущую геометрию.
		/// </summary>
		public void AddPoints(IEnumerable<PointD> points)
		{
			// With nothing open, the points become one MULTIPOINT. For example, two points give
			// "MULTIPOINT ((1 2), (3 4))".
			if (_Stack.Count == 0)
			{
				// Добавление точек в произвольном месте - добавляем их внутрь мультиточечной геометрии.
				this.BeginMultiPoint();
				this.AddPoints(points);
				this.End();
				return;
			}
			var geometryType = _Stack.Peek();
			if ((geometryType == OgcGeometryType.LineString) || (geometryType == POLYGON_RING))
			{
				// Writes the pairs inline, using the same separator and first/last tracking as
				// AddPoint.
				foreach (var point in points)
				{
					if (_IsFirstElementAdded)
					{
						_StringBuilder.Append(", ");
					}
					else
					{
						_IsFirstElementAdded = true;
						_FirstPoint = point;
					}
					_LastPoint = point;

					_StringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}", point.X, point.Y);
				}
			}
			else if (geometryType == OgcGeometryType.Point)
			{
				// Goes through AddPoint, so a second point added here throws.
				foreach (var point in points)
				{
					this.AddPoint(point);
				}
			}
			else if (geometryType == OgcGeometryType.Polygon)
			{
				// A polygon takes the whole sequence as one ring through AddPart.
				this.AddPart(points);
			}
			else if ((geometryType == OgcGeometryType.MultiPoint) || (geometryType == OgcGeometryType.GeometryCollection))
			{
				// Каждая точка в виде отдельной точки.
				foreach (var point in points)
				{
					this.BeginPoint();
					this.AddPoint(point.X, point.Y);
					this.End();
				}
			}
			else if (geometryType == OgcGeometryType.MultiLineString)
			{
				// Все точки считаем ломаной.
				this.BeginLineString();
				// The recursive call sees LineString on top and writes the points inline.
				this.AddPoints(points);
				this.End();
			}
			else if (geometryType == OgcGeometryType.MultiPolygon)
			{
				// Все точки считаем кольцом полигональной мультигеометрии.
				this.BeginPolygon();
				// Inside the new Polygon, the recursive call reaches AddPart, which writes the
				// points as the single ring. The member therefore appears as "((x y, ...))" inside
				// the multipolygon.
				this.AddPoints(points);
				this.End();
			}
			else
			{
				throw new InvalidOperationException("Нельзя добавлять точки напрямую в " + geometryType);
			}
		}

		/// <summary>
		/// Добавляет линию в примитив.
		/// </summary>
		public void AddLineString(params PointD[] points)
		{
			this.AddLineString((IEnumerable<PointD>)points);
		}

		/// <summary>
		/// Добавляет линию в примитив.
		/// </summary>
		public void AddLineString(IEnumerable<PointD> points)
		{
			// BeginLineString throws unless nothing is open or the top is MultiLineString or
			// GeometryCollection.
			this.BeginLineString();
			this.AddPoints(points);
			this.End();
		}

		/// <summary>
		/// Добавляет полигон в примитив.
		/// </summary>
		public void AddPolygon(params PointD[] points)
		{
			this.AddPolygon((IEnumerable<PointD>)points);
		}

		/// <summary>
		/// Добавляет полигон в примитив.
		/// </summary>
		public void AddPolygon(IEnumerable<PointD> points)
		{
			// The points become the polygon's only ring, and End closes that ring if its last
			// point differs from its first.
			this.BeginPolygon();
			this.AddPoints(points);
			this.End();
		}

		/// <summary>
		/// Начинает точечную геометрию.
		/// </summary>
		public void BeginPoint()
		{
			_Begin(OgcGeometryType.Point, "POINT (", OgcGeometryType.MultiPoint);
		}

		/// <summary>
		/// Начинает линейную геометрию.
		/// </summary>
		public void BeginLineString()
		{
			_Begin(OgcGeometryType.LineString, "LINESTRING (", OgcGeometryType.MultiLineString);
		}

		/// <summary>
		/// Начинает полигональную геометрию.
		/// </summary>
		public void BeginPolygon()
		{
			_Begin(OgcGeometryType.Polygon, "POLYGON (", OgcGeometryType.MultiPolygon);
		}

		/// <summary>
		/// Начинает кольцо полигональной геометрии.
		/// </summary>
		public void BeginPolygonRing()
		{
			// A ring can only be opened directly inside a Polygon. This is the only place
			// POLYGON_RING is pushed.
			if (_Stack.Count == 0)
				throw new InvalidOperationException("PolygonRing можно добавлять только в Polygon");
			if (_Stack.Peek() != OgcGeometryType.Polygon)
				throw new InvalidOperationException("PolygonRing можно добавлять только в Polygon");

			// Separates this ring from earlier rings in the polygon. The flag is then reset for
			// the ring's own points, and End sets it back to true for the polygon.
			if (_IsFirstElementAdded)
			{
				_StringBuilder.Append(", ");
			}
			else
			{
				_IsFirstElementAdded = true;
			}
			_StringBuilder.Append("(");
			_Stack.Push(POLYGON_RING);
			_IsFirstElementAdded = false;
		}


		/// <summary>
		/// Начинает мультиточечную геометрию.
		/// </summary>
		public void BeginMultiPoint()
		{
			// Multi types pass None, and no Begin call ever pushes None. So these types can be
			// opened only at top level or inside a GeometryCollection.
			_Begin(OgcGeometryType.MultiPoint, "MULTIPOINT (", OgcGeometryType.None);
		}

		/// <summary>
		/// Начинает мультилинейную геометрию.
		/// </summary>
		public void BeginMultiLineString()
		{
			_Begin(OgcGeometryType.MultiLineString, "MULTILINESTRING (", OgcGeometryType.None);
		}

		/// <summary>
		/// Начинает мультиполигональную геометрию.
		/// </summary>
		public void BeginMultiPolygon()
		{
			_Begin(OgcGeometryType.MultiPolygon, "MULTIPOLYGON (", OgcGeometryType.None);
		}

		/// <summary>
		/// Начинает коллекцию геометрий.
		/// </summary>
		public void BeginGeometryCollection()
		{
			_Begin(OgcGeometryType.GeometryCollection, "GEOMETRYCOLLECTION (", OgcGeometryType.None);
		}

		/// <summary>
		/// Завершает создание текущей геометрии.
		/// </summary>
		public void End()
		{
			if (_Stack.Count == 0) throw new InvalidOperationException();

			// A ring is closed by repeating its first point when the last point differs: points 0
			// 0, 1 0, 1 1 get ", 0 0" appended. A ring with no points gets nothing added here.
			if ((_Stack.Peek() == POLYGON_RING) && _IsFirstElementAdded && (_LastPoint != _FirstPoint)) this.AddPoint(_FirstPoint);

			_Stack.Pop();
			// A level with no members has only its "(" written so far, and that is replaced:
			// "POINT (" becomes "POINT EMPTY".
			if (_IsFirstElementAdded)
			{
				_StringBuilder.Append(")");
			}
			else
			{
				_StringBuilder.Remove(_StringBuilder.Length - 1, 1); // Удаляем скобку, которая открывалась в Begin().
				_StringBuilder.Append("EMPTY");
			}
			// The closed level now counts as a member of its parent, so the parent's next member
			// gets a separator.
			_IsFirstElementAdded = true;
		}

		/// <summary>
		/// Начинает часть геометрии.
		/// </summary>
		public void BeginPart()
		{
			// Opens the natural member of the open geometry: a LineString in a MultiLineString, a
			// ring in a Polygon, or a Point in a MultiPoint. EndPart or End closes it.
			if (_Stack.Count == 0) throw new InvalidOperationException("Для добавления частей нужно сначала создать геометрию верхнего уровня");

			var parentGeometryType = _Stack.Peek();
			if (parentGeometryType == OgcGeometryType.MultiLineString)
			{
				this.BeginLineString();
			}
			else if (parentGeometryType == OgcGeometryType.Polygon)
			{
				this.BeginPolygonRing();
			}
			else if (parentGeometryType == OgcGeometryType.MultiPoint)
			{
				this.BeginPoint();
			}
			else
			{
				throw new InvalidOperationException("Нельзя добавлять часть напрямую в " + parentGeometryType);
			}
		}

		/// <summary>
		/// Завершает текущую часть геометрии.
		/// </summary>
		public void EndPart()
		{
			// Needs a parent below the part and accepts only the part kinds that BeginPart opens,
			// so it cannot close a top-level geometry.
			if (_Stack.Count < 2) throw new InvalidOperationException();
			var geometryType = _Stack.Peek();
			if ((geometryType != OgcGeometryType.LineString) && (geometryType != OgcGeometryType.Point) && (geometryType != POLYGON_RING)) throw new InvalidOperationException();
			this.End();
		}

		/// <summary>
		/// Добавляет часть геометрии.
		/// </summary>
		public void AddPart(params PointD[] points)
		{
			this.AddPart((IEnumerable<PointD>)points);
		}

		/// <summary>
		/// Добавляет часть геометрии.
		/// </summary>
		public void AddPart(IEnumerable<PointD> points)
		{
			// Writes a whole part in one call: a LineString in a MultiLineString, a single-ring
			// Polygon in a MultiPolygon, or a ring in a Polygon.
			if (_Stack.Count == 0) throw new InvalidOperationException();
			var geometryType = _Stack.Peek();
			if (geometryType == OgcGeometryType.MultiLineString)
			{
				this.BeginLineString();
				this.AddPoints(points);
				this.End();
			}
			else if (geometryType == OgcGeometryType.MultiPolygon)
			{
				this.BeginPolygon();
				this.AddPoints(points);
				this.End();
			}
			else if (geometryType == OgcGeometryType.Polygon)
			{
				this.BeginPolygonRing();
				this.AddPoints(points);
				this.End();
			}
			else
			{
				throw new InvalidOperationException("Нельзя добавлять часть напрямую в " + geometryType);
			}
		}

		/// <summary>
		/// Writes the opening text of a geometry and pushes its type. At top level the full marker,
		/// such as "LINESTRING (", is written. Inside a GeometryCollection, members keep their type
		/// name. Inside the allowed parent only "(" is written, because WKT multi-geometries list
		/// their members without names.
		/// </summary>
		private void _Begin(OgcGeometryType geometryType, string geometryTypeMarker, OgcGeometryType allowedParentGeometryType = OgcGeometryType.None)
		{
			if (_Stack.Count == 0)
			{
				_StringBuilder.Append(geometryTypeMarker);
			}
			else
			{
				var parentGeometryType = _Stack.Peek();
				if (_IsFirstElementAdded)
				{
					_StringBuilder.Append(", ");
				}
				else
				{
					_IsFirstElementAdded = true;
				}

				if (parentGeometryType == OgcGeometryType.GeometryCollection)
				{
					_StringBuilder.Append(geometryTypeMarker);
				}
				else if (parentGeometryType == allowedParentGeometryType)
				{
					_StringBuilder.Append("(");
				}
				else
				{
					throw new InvalidOperationException("Нельзя помещать геометрию типа " + geometryType + " внутрь геометрии типа " + parentGeometryType);
				}
			}

			// The new level starts with no members, so its first element gets no separator.
			_Stack.Push(geometryType);
			_IsFirstElementAdded = false;
		}

		/// <summary>
		/// Очищает текущую геометрию и позволяет снова строить ее.
		/// </summary>
		public void Clear()
		{
			// _FirstPoint and _LastPoint are left unchanged here; the next first point written
			// overwrites them.
			_StringBuilder.Clear();
			_Stack.Clear();
			_IsFirstElementAdded = false;
		}
		#endregion


		#region ПОЛУЧЕНИЕ ГЕОМЕТРИИ

		/// <summary>
		/// Возвращает геометрию.
		/// </summary>
		public string GetWkt()
		{
			// Open levels would leave unbalanced parentheses, so the text is returned only once
			// the stack is empty.
			if (_Stack.Count > 0) throw new NotImplementedException("Возвращение недостроенной геометрии не реализовано");
			return _StringBuilder.ToString();
		}

		/// <summary>
		/// Возвращает строковое представление WKT.
		/// </summary>
		public override string ToString()
		{
			// Unlike GetWkt, this returns whatever has been written so far, even while levels are
			// still open.
			return _StringBuilder.ToString();
		}
		#endregion


		/// <summary>
		/// Stack marker for an open polygon ring, pushed only by BeginPolygonRing.
		/// </summary>
		const OgcGeometryType POLYGON_RING = (OgcGeometryType)(-1);

		/// <summary>
		/// True once the innermost open level has a member, which means the next member needs a ",
		/// " separator.
		/// </summary>
		bool _IsFirstElementAdded = false;

		/// <summary>
		/// First and latest point written to the current level. End uses them to close a ring.
		/// </summary>
		PointD _FirstPoint;
		PointD _LastPoint;
	}
}
