using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cylevo.InterMap.Geometry.Exceptions;
using Cylevo.InterMap.Geometry.Implementation;
using Cylevo.InterMap.Implementation;

namespace Cylevo.InterMap.Geometry
{
	/// <summary>
	/// Класс, выполняющий геометрические операции с примитивами.
	/// </summary>
	public static class PrimitiveOp
	{
		/// <summary>
		/// Очень низкое качество.
		/// </summary>
		public const int BufferLowQuality = 18;

		/// <summary>
		/// Среднее качество.
		/// </summary>
		public const int BufferMediumQuality = 36;

		/// <summary>
		/// Высокое качество.
		/// </summary>
		public const int BufferHighQuality = 72;

		/// <summary>
		/// Качество, применяемое в методах, не требующих дополнительного параметра качества, по умолчанию.
		/// </summary>
		public const int BufferDefaultQuality = 18;

		/// <summary>
		/// Number of noisy retries the retrying operations make after the first failing attempt
		/// before giving up with GeometryOperationFailedException.
		/// </summary>
		private const int MAX_ATTEMPTS = 8;

		/// <summary>
		/// Noise per attempt, relative to the largest coordinate. It is multiplied by
		/// 2^(attempt-1), so the last retry uses 64 times this ratio.
		/// </summary>
		private const double HACK_NOISE_RATIO = 1e-6;

		#region Union

		/// <summary>
		/// Объединяет два примитива.
		/// </summary>
		/// <param name="a">Примитив A.</param>
		/// <param name="b">Примитив B.</param>
		/// <returns>Объединение примитивов.</returns>
		public static Primitive Union(Primitive a, Primitive b)
		{
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(a, b);

			// Retry pattern shared by the set operations. Each attempt gets a fresh processor with
			// more coordinate noise. A NotSupportedException is rethrown at once, because the type
			// combination is unsupported and noise cannot change that. Any other exception
			// triggers another attempt, and the last one is wrapped once the attempts run out.
			Exception exception;
			int attempt = 0;
			do
			{
				// The shift and noise are computed from the joint extent, so both operands are
				// moved into the same frame.
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, ExtentF.Union(a.Extent, b.Extent));
				try
				{
					if (a.GeometryType == GeometryType.Polygon)
					{
						if (b.GeometryType == GeometryType.Polygon)
						{
							var result = p.UnionPolygons(a, b);
							// The parts order is normalized only for polygon results, the same as
							// in every other polygon-producing operation here.
							p.NormalizePolygonPartsOrder(result);
							return result;
						}
					}
					else if (a.GeometryType == GeometryType.Polyline)
					{
						if (b.GeometryType == GeometryType.Polyline) return p.UnionPolylines(a, b);
					}
					else if (a.GeometryType == GeometryType.Point && b.GeometryType == GeometryType.Point)
					{
						return p.UnionPoints(a, b);
					}

					throw new NotSupportedException(string.Format("Операция Union({0}, {1}) не определена", a.GeometryType, b.GeometryType));
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					// Runs on every attempt, including the returning one, so each attempt holds
					// exactly one semaphore permit.
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			// Reached only after all attempts failed; the last exception is kept as the inner one.
			throw new GeometryOperationFailedException(exception, "Union", new object[] { a, b });
		}

		/// <summary>
		/// Объединяет множество примитивов.
		/// </summary>
		/// <param name="operands">Объединяемые примитивы.</param>
		/// <returns>Объединение примитивов.</returns>
		public static Primitive Union(params Primitive[] operands)
		{
			return Union((IEnumerable<Primitive>)operands);
		}

		/// <summary>
		/// Объединяет множество примитивов.
		/// </summary>
		/// <param name="operands">Объединяемые примитивы.</param>
		/// <returns>Объединение примитивов или <b>null</b>, если множество пусто.</returns>
		public static Primitive Union(IEnumerable<Primitive> operands)
		{
			// Copies the input into a new list, because _UnionPolygons removes and reinserts items
			// in the list it is given.
			var list = new List<Primitive>();
			list.AddRange(operands);

			if (list.Count == 0)
				return null;
			// With a single operand a clone is returned, so the caller never receives the input
			// instance.
			if (list.Count == 1)
				return list.Single().Clone();
			// The geometry type is checked only for three or more operands; with two, the pairwise
			// Union decides which combinations are valid.
			if (list.Count == 2)
				return Union(list[0], list[1]);

			var geometryType = list.First().GeometryType;
			if (list.Any(operand => operand.GeometryType != geometryType))
				throw new ArgumentException("Тип геометрии всех операндов должен совпадать", "operands");

			if (geometryType == GeometryType.Point) return _UnionPoints(list);
			if (geometryType == GeometryType.Polyline) return _UnionPolylines(list);
			if (geometryType == GeometryType.Polygon) return _UnionPolygons(list);

			throw new ArgumentException("Недопустимый тип геометрии", "operands");
		}

		#endregion

		#region Intersection

		/// <summary>
		/// Вычисляет пересечение двух примитивов.
		/// </summary>
		/// <param name="a">Примитив A.</param>
		/// <param name="b">Примитив B.</param>
		/// <returns>Пересечение примитивов.</returns>
		public static Primitive Intersection(Primitive a, Primitive b)
		{
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(a, b);

			// Disjoint extents cannot overlap, so an empty primitive of the result type is
			// returned without taking a processor. Polygon with polygon gives a polygon. Polyline
			// with polyline gives points, since crossings of lines are points. Any pair that
			// includes a point gives a point. A polygon with a polyline gives a polyline.
			if (!a.Extent.IntersectsWith(b.Extent))
			{
				if (a.GeometryType == GeometryType.Polygon && b.GeometryType == GeometryType.Polygon)
					return new Primitive(GeometryType.Polygon, coordinateSystemCode);
				if (a.GeometryType == GeometryType.Polyline && b.GeometryType == GeometryType.Polyline)
					return new Primitive(GeometryType.Point, coordinateSystemCode);
				if (a.GeometryType == GeometryType.Point || b.GeometryType == GeometryType.Point)
					return new Primitive(GeometryType.Point, coordinateSystemCode);
				return new Primitive(GeometryType.Polyline, coordinateSystemCode);
			}

			Exception exception;
			int attempt = 0;
			do
			{
				// No shift when A is a point. Shift and noise still come from the joint extent.
				bool isOffset = a.GeometryType != GeometryType.Point;
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, ExtentF.Union(a.Extent, b.Extent), isOffset);
				try
				{
					if (a.GeometryType == GeometryType.Polygon)
					{
						if (b.GeometryType == GeometryType.Polygon)
						{
							var result = p.IntersectionPolygonPolygon(a, b);
							p.NormalizePolygonPartsOrder(result);
							return result;
						}
						// Polygon-polyline and polygon-point share one implementation each. The
						// polygon is always passed first, so the mirrored branches below swap the
						// arguments.
						if (b.GeometryType == GeometryType.Polyline) return p.IntersectionPolygonPolyline(a, b);
						if (b.GeometryType == GeometryType.Point) return p.IntersectionPolygonPoint(a, b);
					}
					else if (a.GeometryType == GeometryType.Polyline)
					{
						if (b.GeometryType == GeometryType.Polygon) return p.IntersectionPolygonPolyline(b, a);
						if (b.GeometryType == GeometryType.Polyline) return p.IntersectionPolylinePolyline(a, b);
					}
					else if (a.GeometryType == GeometryType.Point && b.GeometryType == GeometryType.Polygon)
					{
						return p.IntersectionPolygonPoint(b, a);
					}

					throw new NotSupportedException(string.Format("Операция Intersection({0}, {1}) не определена", a.GeometryType, b.GeometryType));
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new GeometryOperationFailedException(exception, "Intersection", new object[] { a, b });
		}

		#endregion

		#region Substruction

		/// <summary>
		/// Вычитает из примитива A полигон B.
		/// </summary>
		/// <param name="a">Уменьшаемый примитив.</param>
		/// <param name="b">Вычитаемый полигон.</param>
		/// <returns>Разность примитивов.</returns>
		public static Primitive Substruction(Primitive a, Primitive b)
		{
			// Only a polygon can be subtracted; A may be any type.
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(a, b);

			// When the extents do not meet, nothing is removed. A clone is returned so the result
			// never aliases A.
			if (!a.Extent.IntersectsWith(b.Extent))
				return a.Clone();

			Exception exception;
			int attempt = 0;
			do
			{
				bool isOffset = a.GeometryType != GeometryType.Point;
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, ExtentF.Union(a.Extent, b.Extent), isOffset);
				try
				{
					if (b.GeometryType == GeometryType.Polygon)
					{
						if (a.GeometryType == GeometryType.Polygon)
						{
							var result = p.SubstructionPolygonPolygon(a, b);
							p.NormalizePolygonPartsOrder(result);
							return result;
						}
						if (a.GeometryType == GeometryType.Polyline) return p.SubstructionPolylinePolygon(a, b);
						if (a.GeometryType == GeometryType.Point) return p.SubstructionPointPolygon(a, b);
					}

					throw new NotSupportedException(string.Format("Операция Subtruction({0}, {1}) не определена", a.GeometryType, b.GeometryType));
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new GeometryOperationFailedException(exception, "Substruction", new object[] { a, b });
		}

		#endregion

		#region SymmetricDifference

		/// <summary>
		/// Вычисляет симметрическую разность двух примитивов.
		/// </summary>
		/// <param name="a">Примитив A.</param>
		/// <param name="b">Примитив B.</param>
		/// <returns>Симметрическая разность примитивов.</returns>
		public static Primitive SymmetricDifference(Primitive a, Primitive b)
		{
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(a, b);

			Exception exception;
			int attempt = 0;
			do
			{
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, ExtentF.Union(a.Extent, b.Extent));
				try
				{
					if (a.GeometryType == GeometryType.Polygon)
					{
						if (b.GeometryType == GeometryType.Polygon)
						{
							var result = p.SymmetricDifferencePolygons(a, b);
							p.NormalizePolygonPartsOrder(result);
							return result;
						}
					}
					else if (a.GeometryType == GeometryType.Polyline)
					{
						if (b.GeometryType == GeometryType.Polyline) return p.SymmetricDifferencePolylines(a, b);
					}
					else if (a.GeometryType == GeometryType.Point && b.GeometryType == GeometryType.Point)
					{
						return p.SymmetricDifferencePoints(a, b);
					}

					throw new NotSupportedException(string.Format("Операция SymmetricDifference({0}, {1}) не определена", a.GeometryType, b.GeometryType));
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new GeometryOperationFailedException(exception, "SymmetricDifference", new object[] { a, b });
		}

		/// <summary>
		/// Вычисляет симметрическую разность множества примитивов.
		/// </summary>
		/// <param name="operands">Примитивы.</param>
		/// <returns>Симметрическая разность примитивов.</returns>
		public static Primitive SymmetricDifference(params Primitive[] operands)
		{
			return SymmetricDifference((IEnumerable<Primitive>)operands);
		}

		/// <summary>
		/// Вычисляет симметрическую разность множества примитивов.
		/// </summary>
		/// <param name="operands">Примитивы.</param>
		/// <returns>Симметрическая разность примитивов или <b>null</b>, если множество пусто.</returns>
		public static Primitive SymmetricDifference(IEnumerable<Primitive> operands)
		{
			// The list is materialized once, so the input sequence is enumerated only one time.
			var list = operands.ToList();
			if (list.Count == 0)
				return null;

			// Zero codes are skipped. The result carries the single non-zero code, or 0 if all
			// operands are 0.
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(list);

			var geometryType = list.First().GeometryType;
			if (list.Any(operand => operand.GeometryType != geometryType))
				throw new ArgumentException("Тип геометрии всех операндов должен совпадать", "operands");

			// Noise and shift use the extent of all operands, keeping every operand in one frame.
			ExtentF extent = ExtentF.Union(list.Select(primitive => primitive.Extent));

			Exception exception;
			int attempt = 0;
			do
			{
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, extent);
				try
				{
					if (geometryType == GeometryType.Polygon)
					{
						var result = p.SymmetricDifferencePolygonList(list);
						p.NormalizePolygonPartsOrder(result);
						return result;
					}
					if (geometryType == GeometryType.Polyline) return p.SymmetricDifferencePolylineList(list);
					if (geometryType == GeometryType.Point) return p.SymmetricDifferencePointList(list);

					// Reached only for a geometry type outside the three handled above.
					throw new Exception();
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new GeometryOperationFailedException(exception, "SymmetricDifference", list.Cast<object>().ToArray());
		}

		#endregion

		#region Buffer

		/// <summary>
		/// Строит буфер вокруг примитива.
		/// </summary>
		/// <param name="primitive">Примитив.</param>
		/// <param name="distance">Расстояние от примитива до границы буфера.</param>
		/// <param name="numRoundPoints">Количество точек, аппроксимирующих окружность.</param>
		/// <returns>Полигон буфера.</returns>
		public static Primitive Buffer(Primitive primitive, float distance, int numRoundPoints)
		{
			// A distance of zero or less is rejected before any processor is taken.
			if (distance <= 0)
				throw new ArgumentOutOfRangeException("distance", distance, "Расстояние от примитива до его буфера должно быть строго положительно");
			if (numRoundPoints < 3)
				throw new ArgumentOutOfRangeException("numRoundPoints", numRoundPoints, "Параметр roundPointsCount должен быть не ментьше 3");

			// Preprocessing works on a clone so the caller's primitive is not modified. If
			// normalization or simplification throws, the original primitive is buffered
			// unchanged.
			if (primitive.GeometryType == GeometryType.Polygon)
			{
				try
				{
					var normalized = primitive.Clone();
					FullNormalize(normalized);

					int pointCount = 0;
					for (int i = 0; i < normalized.Count; ++i)
						pointCount += normalized[i].Count;

					// Only polygons with more vertices in total than the circle resolution are
					// simplified first, with a tolerance of a quarter of the buffer distance. For
					// distance 8 the tolerance is 2.
					if (pointCount > numRoundPoints)
						normalized = Simplify(normalized, distance / 4);

					primitive = normalized;
				}
				catch
				{
				}
			}
			else
			{
				try
				{
					var normalized = primitive.Clone();
					FullNormalize(normalized);
					primitive = normalized;
				}
				catch
				{
				}
			}

			Primitive result = null;
			Exception exception = null;
			int attempt = 0;
			do
			{
				var p = _BeginProcessGeometry(primitive.CoordinateSystemCode, attempt, primitive.Extent);
				try
				{
					p.BufferInit(numRoundPoints);

					if (primitive.GeometryType == GeometryType.Polygon)
						result = p.BufferPolygon(primitive, distance);
					else if (primitive.GeometryType == GeometryType.Polyline)
						result = p.BufferPolyline(primitive, distance);
					else if (primitive.GeometryType == GeometryType.Point)
						result = p.BufferPoint(primitive, distance);
					else
						throw new NotSupportedException(string.Format("Операция Buffer({0}, float, int) не определена", primitive.GeometryType));
					// Leaves the loop after the first attempt that succeeds. A null result after
					// the loop therefore means that every attempt failed.
					break;
				}
				catch (NotSupportedException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(ex);
						exception = ex;
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			if (result == null)
				throw new GeometryOperationFailedException(exception, "Buffer", new object[] { primitive, distance, numRoundPoints });

			// The final simplification tolerance is 1.5 times the spacing between round points on
			// a circle of radius distance, that is 2*pi*d*1.5/n. For d = 10 and n = 18: 62.83 *
			// 1.5 / 18 ≈ 5.24. The buffer result is a polygon, as Simplify requires.
			return Simplify(result, (float)(distance * Math.PI * 2 * 1.5 / numRoundPoints));
		}

		#endregion

		#region Для совместимости

		#region CheckForOverlay

		/// <summary>
		/// Проверяет, перекрываются ли примитивы.
		/// </summary>
		/// <param name="a">Примитив A.</param>
		/// <param name="b">Примитив B.</param>
		/// <param name="overlayType">Тип перекрытия для определения.</param>
		/// <returns>Логический код, перекрываются ли примитивы.</returns>
		[Obsolete("Заменить на вызов экземплярного метода IntersectsWith, IsInside или Contains класса Primitive")]
		public static bool CheckForOverlay(Primitive a, Primitive b, OverlayType overlayType)
		{
			// The processor is taken without noise or shift, and the check is made only once;
			// there are no retries here.
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(a, b));
			try
			{
				if (overlayType == OverlayType.Touch)
				{
					if (a.GeometryType == GeometryType.Polygon)
					{
						if (b.GeometryType == GeometryType.Polygon) return p.IsTouchingPolygonPolygon(a, b);
						if (b.GeometryType == GeometryType.Polyline) return p.IsTouchingPolygonPolyline(a, b);
						if (b.GeometryType == GeometryType.Point) return p.IsTouchingPolygonPoint(a, b);
					}
					else if (a.GeometryType == GeometryType.Polyline)
					{
						if (b.GeometryType == GeometryType.Polygon) return p.IsTouchingPolygonPolyline(b, a);
						if (b.GeometryType == GeometryType.Polyline) return p.IsTouchingPolylinePolyline(a, b);
					}
					else
					{
						if (a.GeometryType == GeometryType.Point && b.GeometryType == GeometryType.Polygon) return p.IsTouchingPolygonPoint(b, a);
					}
				}
				else if (overlayType == OverlayType.Overlap)
				{
					// Overlap means that B lies inside polygon A, so the arguments are passed to
					// the IsInside checks in swapped order.
					if (a.GeometryType == GeometryType.Polygon)
					{
						if (b.GeometryType == GeometryType.Polygon) return p.IsInsidePolygonPolygon(b, a);
						if (b.GeometryType == GeometryType.Polyline) return p.IsInsidePolylinePolygon(b, a);
						if (b.GeometryType == GeometryType.Point) return p.IsInsidePointPolygon(b, a);
					}
				}
				else if (overlayType == OverlayType.Inside)
				{
					// Inside means that A lies inside polygon B.
					if (b.GeometryType == GeometryType.Polygon)
					{
						if (a.GeometryType == GeometryType.Polygon) return p.IsInsidePolygonPolygon(a, b);
						if (a.GeometryType == GeometryType.Polyline) return p.IsInsidePolylinePolygon(a, b);
						if (a.GeometryType == GeometryType.Point) return p.IsInsidePointPolygon(a, b);
					}
				}
			}
			finally
			{
				_EndProcessGeometry(p);
			}

			// Reached by any combination not matched above, after the processor has been returned
			// in finally.
			throw new NotSupportedException(string.Format("Операция CheckForOverlay({0}, {1}, {2}) не определена", a.GeometryType, b.GeometryType, overlayType));
		}

		/// <summary>
		/// Проверяет, перекрываются ли примитив и прямоугольник.
		/// </summary>
		/// <param name="primitive">Примитив.</param>
		/// <param name="extent">Прямоугольник.</param>
		/// <param name="overlayType">Тип перекрытия для определения.</param>
		/// <returns>Логический код, перекрываются ли примитив и прямоугольник.</returns>
		[Obsolete("Заменить на вызов экземплярного метода IntersectsWith, IsInside или Contains класса Primitive")]
		public static bool CheckForOverlay(Primitive primitive, ExtentD extent, OverlayType overlayType)
		{
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(primitive.CoordinateSystemCode, extent.CoordinateSystemCode));
			try
			{
				if (overlayType == OverlayType.Touch)
				{
					if (primitive.GeometryType == GeometryType.Polygon) return p.IsTouchingPolygonRectangle(primitive, (ExtentF)extent);
					if (primitive.GeometryType == GeometryType.Polyline) return p.IsTouchingPolylineRectangle(primitive, (ExtentF)extent);
					if (primitive.GeometryType == GeometryType.Point) return p.IsTouchingPointRectangle(primitive, (ExtentF)extent);
				}
				else if (overlayType == OverlayType.Overlap)
				{
					// Overlap here means that the rectangle lies inside the polygon.
					if (primitive.GeometryType == GeometryType.Polygon) return p.IsInsideRectanglePolygon((ExtentF)extent, primitive);
				}
				else if (overlayType == OverlayType.Inside)
				{
					if (primitive.GeometryType == GeometryType.Polygon) return p.IsInsidePrimitiveRectangle(primitive, (ExtentF)extent);
					if (primitive.GeometryType == GeometryType.Polyline) return p.IsInsidePrimitiveRectangle(primitive, (ExtentF)extent);
					if (primitive.GeometryType == GeometryType.Point) return p.IsInsidePrimitiveRectangle(primitive, (ExtentF)extent);
				}
			}
			finally
			{
				_EndProcessGeometry(p);
			}

			throw new NotSupportedException(string.Format("Операция CheckForOverlay({0}, ExtentD, {1}) не определена", primitive.GeometryType, overlayType));
		}

		#endregion

		#region CheckForSelfCrosses

		/// <summary>
		/// Проверяет, пересекаются ли участки примитива сами с собой.
		/// </summary>
		/// <param name="primitive">Примитив.</param>
		/// <returns>Логический код, пересекаются ли участки примитива сами с собой.</returns>
		/// <remarks>Не детектирует наложения. (Для обнаружения наложений использовать операцию CheckForOverlay.)</remarks>
		public static bool CheckForSelfCrosses(Primitive primitive)
		{
			var p = _BeginProcessGeometry(primitive.CoordinateSystemCode);
			try
			{
				if (primitive.GeometryType == GeometryType.Polygon) return p.CheckForSelfCrossesPolygon(primitive);
				if (primitive.GeometryType == GeometryType.Polyline) return p.CheckForSelfCrossesPolyline(primitive);
				if (primitive.GeometryType == GeometryType.Point) return p.CheckForSelfCrossesPoint(primitive);

				throw new NotSupportedException(string.Format("Операция CheckForSelfCrosses({0}) не определена", primitive.GeometryType));
			}
			finally
			{
				_EndProcessGeometry(p);
			}
		}

		#endregion

		#region Transform

		/// <summary>
		/// Трансформирует примитив с использованием матрицы преобразования.
		/// </summary>
		/// <param name="primitive">Примитив для трансформации.</param>
		/// <param name="transformation">Матрица преобразования.</param>
		public static void Transform(Primitive primitive, Matrix transformation)
		{
			TransformOperations.Instance.Transform(primitive, transformation);
		}

		#endregion

		#region Translate

		/// <summary>
		/// Сдвигает примитив на заданное смещение.
		/// </summary>
		/// <param name="primitive">Примитив для смещения.</param>
		/// <param name="offsetX">Смещение по оси X.</param>
		/// <param name="offsetY">Смещение по оси Y.</param>
		public static void Translate(Primitive primitive, float offsetX, float offsetY)
		{
			// A zero shift returns before validation, so no work is done for it.
			if (offsetX == 0 && offsetY == 0)
			{
				return;
			}
			if (float.IsNaN(offsetX) || float.IsInfinity(offsetX))
			{
				throw new ArgumentException("offsetX");
			}
			if (float.IsNaN(offsetY) || float.IsInfinity(offsetY))
			{
				throw new ArgumentException("offsetY");
			}

			TransformOperations.Instance.Translate(primitive, offsetX, offsetY);
		}

		#endregion

		#region Clip

		/// <summary>
		/// Заменяет участки примитива, которые выходят за пределы прямоугольника, на дуги этого прямоугольника.
		/// </summary>
		/// <param name="primitive">Примитив для обрезки.</param>
		/// <param name="clipRectangle">Прямоугольник, пределы которого использовать для обрезки примитива.</param>
		/// <returns>Обрезанный примитив.</returns>
		public static Primitive Clip(Primitive primitive, ExtentD clipRectangle)
		{
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(primitive.CoordinateSystemCode, clipRectangle.CoordinateSystemCode));
			try
			{
				// The overload without a matrix clips with the processor's identity matrix.
				if (primitive.GeometryType == GeometryType.Polygon)
					return p.ClipPolygon(primitive, clipRectangle, p.IdentityMatrix);
				if (primitive.GeometryType == GeometryType.Polyline)
					return p.ClipPolyline(primitive, clipRectangle, p.IdentityMatrix);
				if (primitive.GeometryType == GeometryType.Point)
					return p.ClipPoint(primitive, clipRectangle, p.IdentityMatrix);
			}
			finally { _EndProcessGeometry(p); }

			// Reached only for an unsupported type; the processor has already been returned.
			throw new NotSupportedException(string.Format("Операция Clip({0}, ExtentD) не определена", primitive.GeometryType));
		}

		/// <summary>
		/// Заменяет участки примитива, которые выходят за пределы прямоугольника, на дуги этого прямоугольника.
		/// </summary>
		/// <param name="primitive">Примитив для обрезки.</param>
		/// <param name="clipRectangle">Прямоугольник, пределы которого использовать для обрезки примитива.</param>
		/// <param name="transformation">Матрица преобразования примитива при работе с его частями в пределах прямоугольника.</param>
		/// <returns>Обрезанный примитив.</returns>
		public static Primitive Clip(Primitive primitive, ExtentD clipRectangle, Matrix transformation)
		{
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(primitive.CoordinateSystemCode, clipRectangle.CoordinateSystemCode));
			try
			{
				if (primitive.GeometryType == GeometryType.Polygon)
					return p.ClipPolygon(primitive, clipRectangle, transformation);
				if (primitive.GeometryType == GeometryType.Polyline)
					return p.ClipPolyline(primitive, clipRectangle, transformation);
				if (primitive.GeometryType == GeometryType.Point)
					return p.ClipPoint(primitive, clipRectangle, transformation);
			}
			finally { _EndProcessGeometry(p); }

			throw new NotSupportedException(string.Format("Операция Clip({0}, ExtentD, Matrix) не определена", primitive.GeometryType));
		}

		#endregion

		#region IsPointInside

		/// <summary>
		/// Определяет, находится ли точка внутри полигона.
		/// </summary>
		/// <param name="point">Точка.</param>
		/// <param name="polygon">Полигон, в котором вычисляется положение точки.</param>
		/// <param name="isContourInside">Если <b>true</b>, то метод возвращает <b>true</b>, когда точка находится на границе полигона; если
		/// <b>false</b>, то метод не возвращает <b>true</b>, когда точка находится на границе полигона.</param>
		/// <returns>Логический код, находится ли точка внутри полигона.</returns>
		public static bool IsPointInside(PointF point, Primitive polygon, bool isContourInside = true)
		{
			if (polygon.GeometryType != GeometryType.Polygon)
				throw new ArgumentException("Примитив не является полигоном", "polygon");

			return ContourOperations.IsPointInsidePolygon(point, polygon, isContourInside);
		}

		#endregion

		#region GetArea

		/// <summary>
		/// Возвращает площадь полигона.
		/// </summary>
		/// <param name="polygon">Полигон.</param>
		/// <returns>Площадь полигона.</returns>
		public static double GetArea(Primitive polygon)
		{
			if (polygon.GeometryType != GeometryType.Polygon)
				throw new ArgumentException("Примитив не является полигоном", "polygon");

			return DistanceOperations.Instance.GetAreaPolygon(polygon);
		}

		#endregion

		#region GetPerimeter

		/// <summary>
		/// Возвращает периметр примитива.
		/// </summary>
		/// <param name="primitive">Примитив, периметр которого требуется вычислить.</param>
		/// <returns>Периметр примитива.</returns>
		public static double GetPerimeter(Primitive primitive)
		{
			if (primitive.GeometryType == GeometryType.Polygon)
				return DistanceOperations.Instance.GetPerimeterPolygon(primitive);
			
			if (primitive.GeometryType == GeometryType.Polyline)
				return DistanceOperations.Instance.GetPerimeterPolyline(primitive);

			throw new NotSupportedException(string.Format("Операция GetPerimeter({0}) не определена", primitive.GeometryType));
		}

		#endregion

		#region GetCenter

		/// <summary>
		/// Возвращает точку, равноудаленную от всех границ примитива.
		/// </summary>
		/// <param name="primitive">Полигон.</param>
		/// <returns>Точка, равноудаленная от всех границ полигона.</returns>
		public static PointF GetCenter(Primitive primitive)
		{
			if (primitive.GeometryType == GeometryType.Polygon)
				return DistanceOperations.Instance.GetCenterPolygon(primitive);

			if (primitive.GeometryType == GeometryType.Polyline)
				return DistanceOperations.Instance.GetCenterPolyline(primitive);

			if (primitive.GeometryType == GeometryType.Point)
				return DistanceOperations.Instance.GetCenterPoint(primitive);

			throw new ArgumentException("Недопустимый тип примитива", "primitive");
		}

		#endregion

		#region GetDistance

		/// <summary>
		/// Возвращает расстояние от точки до примитива в пространстве плоских координат.
		/// </summary>
		/// <param name="nearestPoint">Ближайшая к заданной точке точка на границе примитива.</param>
		/// <param name="point">Точка.</param>
		/// <param name="primitive">Примитив.</param>
		/// <returns>Расстояние от точки до примитива в пространстве плоских координат.</returns>
		public static double GetDistance(out PointF nearestPoint, PointF point, Primitive primitive)
		{
			if (primitive.GeometryType == GeometryType.Polygon)
				return DistanceOperations.Instance.GetDistancePolygon(out nearestPoint, point, primitive);

			if (primitive.GeometryType == GeometryType.Polyline)
				return DistanceOperations.Instance.GetDistancePolyline(out nearestPoint, point, primitive);

			if (primitive.GeometryType == GeometryType.Point)
				return DistanceOperations.Instance.GetDistancePoint(out nearestPoint, point, primitive);

			throw new ArgumentException("Недопустимый тип примитива", "primitive");
		}

		/// <summary>
		/// Возвращает ориентированное расстояние от точки до примитива в пространстве плоских координат. Ориентированное расстояние может быть отрицательным, если заданная точка лежит внутри полигона.
		/// </summary>
		/// <param name="nearestPoint">Ближайшая к заданной точке точка на границе примитива.</param>
		/// <param name="point">Точка.</param>
		/// <param name="primitive">Примитив.</param>
		/// <returns>Расстояние от точки до примитива в пространстве плоских координат.</returns>
		public static double GetOrientedDistance(out PointF nearestPoint, PointF point, Primitive primitive)
		{
			if (primitive.GeometryType == GeometryType.Polygon)
				return DistanceOperations.Instance.GetOrientedDistancePolygon(out nearestPoint, point, primitive);

			// Distances to polylines and points are never oriented, so they come back non-negative
			// for those types.
			if (primitive.GeometryType == GeometryType.Polyline)
				return DistanceOperations.Instance.GetDistancePolyline(out nearestPoint, point, primitive);

			if (primitive.GeometryType == GeometryType.Point)
				return DistanceOperations.Instance.GetDistancePoint(out nearestPoint, point, primitive);

			throw new ArgumentException("Недопустимый тип примитива", "primitive");
		}

		#endregion

		#region GetMinDistance

		/// <summary>
		/// Вычисление минимального расстояния между двумя примитивами в пространстве плоских координат.
		/// </summary>
		/// <param name="aPoint">Точка на первом примитиве, ближайшая ко второму примитиву.</param>
		/// <param name="bPoint">Точка на втором примитиве, ближайшая к первому примитиву.</param>
		/// <param name="a">Первый примитив.</param>
		/// <param name="b">Второй примитив.</param>
		/// <returns>Минимальное расстояние между примитивами в пространстве плоских координат.</returns>
		public static double GetMinDistance(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
		{
			// Only the compatibility check matters here; the returned code is not needed by the
			// distance routines.
			_CheckCoordinateSystemCompatibility(a, b);

			if (a.GeometryType == GeometryType.Polygon)
			{
				if (b.GeometryType == GeometryType.Polygon) return DistanceOperations.Instance.GetMinDistancePolygonPolygon(out aPoint, out bPoint, a, b);
				if (b.GeometryType == GeometryType.Polyline) return DistanceOperations.Instance.GetMinDistancePolygonPolyline(out aPoint, out bPoint, a, b);
				if (b.GeometryType == GeometryType.Point) return DistanceOperations.Instance.GetMinDistancePolygonPoint(out aPoint, out bPoint, a, b);
			}
			else if (a.GeometryType == GeometryType.Polyline)
			{
				// The mirrored combinations call the same routine with the operands swapped and
				// also swap the out parameters, so aPoint always lies on a and bPoint on b.
				if (b.GeometryType == GeometryType.Polygon) return DistanceOperations.Instance.GetMinDistancePolygonPolyline(out bPoint, out aPoint, b, a);
				if (b.GeometryType == GeometryType.Polyline) return DistanceOperations.Instance.GetMinDistancePolylinePolyline(out aPoint, out bPoint, a, b);
				if (b.GeometryType == GeometryType.Point) return DistanceOperations.Instance.GetMinDistancePolylinePoint(out aPoint, out bPoint, a, b);
			}
			else if (a.GeometryType == GeometryType.Point)
			{
				if (b.GeometryType == GeometryType.Polygon) return DistanceOperations.Instance.GetMinDistancePolygonPoint(out bPoint, out aPoint, b, a);
				if (b.GeometryType == GeometryType.Polyline) return DistanceOperations.Instance.GetMinDistancePolylinePoint(out bPoint, out aPoint, b, a);
				if (b.GeometryType == GeometryType.Point) return DistanceOperations.Instance.GetMinDistancePointPoint(out aPoint, out bPoint, a, b);
			}

			throw new NotSupportedException(string.Format("Операция GetMinDistance({0}, {1}) не определена", a.GeometryType, b.GeometryType));
		}

		#endregion

		#region FindInternalPoint

		/// <summary>
		/// Вычисляет точку на полигоне.
		/// </summary>
		/// <param name="internalPoint">Точка, расположенная в полигоне.</param>
		/// <param name="polygon">Полигон, содержащий вычисляемую точку.</param>
		/// <param name="isTryCenter">Если параметр задан как true, перед запуском сложного метода выполняется попытка найти точку, поиском относительно центра полигона.</param>
		/// <param name="isScanFast">Если параметр задан как true, внутренняя точка ищется в упрощенной геометрии.</param>
		/// <returns>Является ли точка <paramref name="internalPoint"/> действительно внутренней (строго).</returns>
		public static bool FindInternalPoint(out PointF internalPoint, Primitive polygon, bool isTryCenter = true, bool isScanFast = false)
		{
			// Only polygons are accepted.
			if (polygon.GeometryType != GeometryType.Polygon)
				throw new ArgumentException("Примитив не является полигоном", "internalPoint");

			var geometry = _BeginProcessGeometry(polygon.CoordinateSystemCode);
			try
			{
				return geometry.FindInternalPointPolygon(out internalPoint, polygon, isTryCenter, isScanFast);
			}
			finally
			{
				_EndProcessGeometry(geometry);
			}
		}

		#endregion

		#region Split

		/// <summary>
		/// Разбивает полигон на полигоны без внутренних вырезов.
		/// </summary>
		/// <param name="polygon">Полигон, разбиваемый на полигоны без внутренних вырезов.</param>
		/// <returns>Множество полигонов без внутренних вырезов.</returns>
		public static Primitive[] Split(Primitive polygon)
		{
			if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Примитив не является полигоном", "polygon");

			var p = _BeginProcessGeometry(polygon.CoordinateSystemCode);
			try { return p.SplitPolygon(polygon); }
			finally { _EndProcessGeometry(p); }
		}

		#endregion

		#region Simplify

		/// <summary>
		/// Упрощает полигон.
		/// </summary>
		/// <param name="polygon">Полигон, упрощаемый методом.</param>
		/// <param name="simplifyRectangle">Прямоугольник, в пределах которого выполняется упрощение полигона. Диапазоны прямоугольника включают все крайние позиции, то есть упрощение выполняется в полузакрытом интервале диапазонов [MinX{, MaxX), [MinY{, MaxY).</param>
		/// <param name="maxSimplifyDistance">Максимальное расстояние векторов при упрощении.</param>
		/// <returns>Упрощённый полигон.</returns>
		public static Primitive Simplify(Primitive polygon, ExtentD simplifyRectangle, float maxSimplifyDistance)
		{
			if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Примитив не является полигоном", "polygon");

			// The processor gets the polygon's extent for its shift, with attempt 0 and no noise.
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(polygon.CoordinateSystemCode, simplifyRectangle.CoordinateSystemCode), 0, polygon.Extent);
			try { return p.SimplifyPolygon(polygon, (float)simplifyRectangle.XMin, (float)simplifyRectangle.YMin, (float)simplifyRectangle.XMax, (float)simplifyRectangle.YMax, maxSimplifyDistance); }
			catch (Exception ex)
			{
				Trace.TraceWarning("Simplify operation failed: " + ex.Message);
				// The permit is returned first, because FullNormalize takes one of its own.
				_EndProcessGeometry(p);
				p = null;
				Primitive x = polygon.Clone();
				FullNormalize(x);
				return x;
			}
			finally { if (p != null) _EndProcessGeometry(p); }
		}

		/// <summary>
		/// Упрощает полигон.
		/// </summary>
		/// <param name="polygon">Упрощаемый полигон.</param>
		/// <param name="maxSimplifyDistance">Максимальное расстояние векторов при упрощении.</param>
		/// <returns>Упрощённый полигон.</returns>
		public static Primitive Simplify(Primitive polygon, float maxSimplifyDistance)
		{
			if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Примитив не является полигоном", "polygon");

			var p = _BeginProcessGeometry(polygon.CoordinateSystemCode, 0, polygon.Extent);
			try
			{
				// Infinite bounds make the whole plane the simplification area.
				return p.SimplifyPolygon(polygon, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, maxSimplifyDistance);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning("Simplify operation failed: " + ex.Message);
				// The permit is returned first, because FullNormalize takes one of its own.
				_EndProcessGeometry(p);
				p = null;
				Primitive x = polygon.Clone();
				FullNormalize(x);
				return x;
			}
			finally { if (p != null) _EndProcessGeometry(p); }
		}

		#endregion

		#region BuildContours

		/// <summary>
		/// Вырезает из полигона его контурные дуги.
		/// </summary>
		/// <param name="polygon">Полигон, из которого нужно вырезать контурные дуги.</param>
		/// <returns>Примитив с дугами, соответствующими контурным дугам полигона.</returns>
		public static Primitive BuildContours(Primitive polygon)
		{
			if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Примитив не является полигоном.", "polygon");

			var p = _BeginProcessGeometry(polygon.CoordinateSystemCode);
			try { return p.BuildPolygonContours(polygon); }
			finally { _EndProcessGeometry(p); }
		}

		#endregion

		#region BuildVertices

		/// <summary>
		/// Преобразует примитив в набор точек.
		/// </summary>
		/// <param name="primitive">Примитив.</param>
		/// <returns>Набор точек (в виде набора примитивов).</returns>
		public static Primitive BuildVertices(Primitive primitive)
		{
			var p = _BeginProcessGeometry(primitive.CoordinateSystemCode);
			try { return p.BuildPrimitiveVertices(primitive); }
			finally { _EndProcessGeometry(p); }
		}

		#endregion

		#region FullNormalize

		/// <summary>
		/// Полностью нормализует примитив.
		/// </summary>
		/// <param name="primitive">Примитив, нормализуемый операции.</param>
		public static void FullNormalize(Primitive primitive)
		{
			// Normalizes in place with the same noisy retries as the set operations. Here
			// ArgumentException, not NotSupportedException, is the error that ends retrying at
			// once.
			Exception exception;
			int attempt = 0;
			do
			{
				bool isOffset = primitive.GeometryType != GeometryType.Point;
				var p = _BeginProcessGeometry(primitive.CoordinateSystemCode, attempt, primitive.Extent, isOffset);
				try
				{
					if (primitive.GeometryType == GeometryType.Polygon)
					{
						p.FullNormalizePolygon(primitive);
						p.NormalizePolygonPartsOrder(primitive);
					}
					else if (primitive.GeometryType == GeometryType.Polyline)
						p.FullNormalizePolyline(primitive);
					else if (primitive.GeometryType == GeometryType.Point)
						p.FullNormalizePoint(primitive);
					else
						throw new ArgumentException("Недопустимый тип примитива", "primitive");
					return;
				}
				catch (ArgumentException)
				{
					throw;
				}
				catch (Exception ex)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						exception = ex;
						_Warn(ex);
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new GeometryOperationFailedException(exception, "FullNormalize", primitive);
		}

		#endregion

		#region FastNormalize

		/// <summary>
		/// Выполняет быструю нормализацию примитива.
		/// Быстрая нормализация включает удаление нежелательных вершин и наложений контуров полигона.
		/// Функция не удаляет самопересечения, самоналожения, контуры с площадью ноль, не упорядочивает внешние и внутренние контуры.
		/// Для применения функции необходимо, чтобы в полигоне не было линий с нулевой длиной и вершин, совпадающих с концами дуг,
		/// а также чтобы все вершины лежали в координатных границах контуров.
		/// </summary>
		/// <param name="primitive">Примитив для быстрой нормализации.</param>
		public static void FastNormalize(Primitive primitive)
		{
			// Only polygons are changed; other types are left untouched without taking a
			// processor.
			if (primitive.GeometryType == GeometryType.Polygon)
			{
				var p = _BeginProcessGeometry(primitive.CoordinateSystemCode);
				try
				{
					p.FastNormalizePolygon(primitive);
					p.NormalizePolygonPartsOrder(primitive);
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			}
		}

		#endregion

		#region GetPoints

		/// <summary>
		/// Вычисляет точки, находящиеся на заданном расстоянии друг от друга.
		/// </summary>
		/// <param name="primitive">Примитив, на котором должны располагаться точки.</param>
		/// <param name="step">Расстояние между соседними точками.</param>
		/// <returns>Множество точек.</returns>
		public static IEnumerable<PointD> GetPoints(Primitive primitive, double step)
		{
			// This is an iterator, so the step check and all other work run on the first MoveNext,
			// not at the call.
			if (step <= 0) throw new ArgumentException("step");
			bool isClosed = primitive.GeometryType == GeometryType.Polygon;

			// Each part always yields its first vertex. Point parts then yield their remaining
			// vertices unchanged.
			foreach (var part in primitive)
			{
				var p = part[0];
				yield return (PointD)p;

				if (part.Count == 1)
					continue;

				if (primitive.GeometryType == GeometryType.Point)
				{
					for (int i = 1; i < part.Count; ++i)
						yield return (PointD)part[i];
				}
				else
				{
					int end = part.Count;
					// A polygon ring has one extra segment from the last vertex back to part[0].
					if (isClosed) ++end;

					// pos is the distance along the current segment to the next sample. The part
					// left over past a segment's end carries into the next segment, so the spacing
					// holds across vertices. A zero-length segment yields nothing and leaves pos
					// unchanged.
					double pos = step;
					for (int i = 1; i < end; ++i)
					{
						var s = p;
						if (i == end - 1 && isClosed) p = part[0];
						else p = part[i];

						double dx = p.X - s.X;
						double dy = p.Y - s.Y;
						double len = _Len(dx, dy);
						while (pos < len)
						{
							yield return new PointD(s.X + pos * dx / len, s.Y + pos * dy / len);
							pos += step;
						}
						pos -= len;
					}

					// For an open line the last vertex is added only if the next sample would have
					// fallen less than half a step past it. Step 10 and length 27: samples at 0,
					// 10 and 20, pos ends at 3, so the end point is added. Length 25: pos ends at
					// 5, so it is not.
					if (!isClosed)
						if (pos < step * 0.5)
							yield return (PointD)part[part.Count - 1];
				}
			}
		}

		#endregion

		#region RemoveSmallComponents

		/// <summary>
		/// Удаляет малые компоненты из примитива.
		/// </summary>
		/// <param name="primitive">Примитив, из которого необходимо удалить мелкие компоненты.</param>
		/// <param name="threshold">Минимальная мера компоненты.</param>
		/// <returns>Примитив с удаленными мелкими компонентами.</returns>
		/// <remarks>Для полигонов мерой компоненты является площадь ее контура; для полилиний - сумма длин дуг, формирующих полилинию.</remarks>
		public static Primitive RemoveSmallComponents(Primitive primitive, double threshold)
		{
			// A threshold of zero is allowed. The work is done on a clone, so the input stays
			// unchanged.
			if (threshold < 0) throw new ArgumentOutOfRangeException("threshold");

			var result = primitive.Clone();

			if (primitive.GeometryType == GeometryType.Polygon)
				Cylevo.InterMap.Implementation.ComponentOperations.RemoveSmallComponentsFromPolygon(result, threshold, false);
			else if (primitive.GeometryType == GeometryType.Polyline)
				Cylevo.InterMap.Implementation.ComponentOperations.RemoveSmallPartsFromPolyline(result, threshold, false);
			else
				throw new NotSupportedException(string.Format("Операция RemoveSmallComponents({0}, ...) не определена", primitive.GeometryType));

			return result;
		}

		#endregion

		#region ConvexHull

		/// <summary>
		/// Возвращает выпуклый полигон минимальной площади, в который входит заданная геометрия.
		/// </summary>
		/// <param name="primitive">Геометрия.</param>
		/// <returns>Выпуклый полигон минимальной площади, в который входит заданная геометрия.</returns>
		public static Primitive ConvexHull(Primitive primitive)
		{
			var p = _BeginProcessGeometry(primitive.CoordinateSystemCode, 0, primitive.Extent);
			try { return p.ConvexHull(primitive); }
			finally { _EndProcessGeometry(p); }
		}

		#endregion

		#region SplitLine

		/// <summary>
		/// Разделяет линию в заданной точке на две смежных линии.
		/// </summary>
		/// <param name="line">Полигональный примитив.</param>
		/// <param name="point">Точка разделения линии на две.</param>
		/// <param name="isReturnSplittedParts">Если параметр задан как true, метод вернет два новых примитива: линии до и после указанной точки; если параметр задан как false, метод не вернет эти примитивы.</param>
		/// <returns>Результат деления линии на две.</returns>
		public static SplitLineResult SplitLine(Primitive line, PointD point, bool isReturnSplittedParts = false)
		{
			if (line.GeometryType != GeometryType.Polyline)
				throw new InvalidGeometryTypeException(string.Format("Недопустимый тип геометрии ({0})", line.GeometryType));
			// Exactly one part with at least two points is required.
			if (line.Count != 1)
				throw new InvalidOperationException("Линейный примитив должен содержать ровно одну часть");

			var arc = line[0].Points;
			if (arc.Length < 2)
				throw new InvalidOperationException("Линейный примитив содержит менее двух точек");

			var p = _BeginProcessGeometry(line.CoordinateSystemCode);
			try
			{
				return p.SplitLine(arc, point, isReturnSplittedParts);
			}
			finally
			{
				_EndProcessGeometry(p);
			}
		}

		/// <summary>
		/// Разделяет линию в заданной точке на две смежных линии.
		/// </summary>
		/// <param name="line">Множество точек с плавающей запятой, формирующих часть линии.</param>
		/// <param name="point">Точка разделения линии на две.</param>
		/// <param name="isReturnSplittedParts">Если параметр задан как true, метод вернет две новых части: линии до и после указанной точки; если параметр задан как false, метод не вернет эти части.</param>
		/// <returns>Результат деления линии на две.</returns>
		public static SplitLineResult SplitLine(PointF[] line, PointD point, bool isReturnSplittedParts = false)
		{
			if (line.Length < 2)
				throw new InvalidOperationException("Линейный примитив содержит менее двух точек");

			// Raw points carry no coordinate system, so code 0 is used.
			var p = _BeginProcessGeometry(0);
			try
			{
				return p.SplitLine(line, point, isReturnSplittedParts);
			}
			finally
			{
				_EndProcessGeometry(p);
			}
		}

		#endregion

		#endregion

		#region Managing of Geometry Processors

		/// <summary>
		/// Caps the number of geometry operations in flight at the processor count. The parallel
		/// polygon union in _Union schedules work through Task.Run, and each pairwise Union there
		/// also takes a permit.
		/// </summary>
		private static SemaphoreSlim _Semaphore = new SemaphoreSlim(Environment.ProcessorCount);

		/// <summary>
		/// Acquires a processor for one operation. It must always be paired with
		/// _EndProcessGeometry in a finally block, because that call returns the processor to the
		/// pool and releases the semaphore permit. The semaphore is entered after the shift and
		/// noise are computed, so a throw there holds no permit, and a caller blocks here whenever
		/// Environment.ProcessorCount operations are already running. The shift and noise are
		/// handed to the pool together with the coordinate system code.
		/// </summary>
		private static GeometryProcessor _BeginProcessGeometry(int coordinateSystemCode, int attempt = 0, ExtentF extent = default(ExtentF), bool isOffset = true)
		{
			PointF shift;
			if (isOffset)
				shift = _CalcCheatOffset(extent);
			else
				shift = PointF.Empty;

			float noise;
			// Noise is zero on the first attempt and then doubles on each retry, scaled by the
			// largest absolute coordinate of the extent. For an extent reaching 1000, attempt 1
			// gives 1000 * 1e-6 = 0.001, attempt 2 gives 0.002, and attempt 7 gives 0.064. An
			// empty extent passed by the short overloads only matters on attempt 0, where the
			// value is not computed.
			if (attempt == 0)
				noise = 0;
			else
				noise = (float)(_GetMaxCoordinate(extent) * HACK_NOISE_RATIO * Math.Pow(2, attempt - 1));

			// wait for finishing of one of remaining operations
			_Semaphore.Wait();

			return GeometryProcessorPool.BeginProcessGeometry(coordinateSystemCode, shift, noise);
		}

		private static void _EndProcessGeometry(GeometryProcessor geometryProcessor)
		{
			GeometryProcessorPool.EndProcessGeometry(geometryProcessor);
			_Semaphore.Release();
		}

		#endregion

		#region Misc

		#region _CalcCheatOffset, _GetMaxCoordinate

		/// <summary>
		/// Returns the shift that moves the extent's centre to the origin on each axis. An axis is
		/// shifted only when the extent lies more than three of its own sizes away from zero.
		/// Example: XMin = 1000, XMax = 1010, width 10. Since 1000 &gt; 30, shiftX = -1005, and the
		/// shape is processed around zero, where float keeps finer resolution. An axis near the
		/// origin gets 0, and an empty extent gets no shift.
		/// </summary>
		private static PointF _CalcCheatOffset(ExtentF extent)
		{
			if (extent.IsEmpty)
				return PointF.Empty;

			float shiftX;
			if (extent.XMin > extent.Width * 3 || extent.XMax < -extent.Width * 3)
				shiftX = -(extent.XMin + extent.XMax) * 0.5f;
			else
				shiftX = 0;

			float shiftY;
			if (extent.YMin > extent.Height * 3 || extent.YMax < -extent.Height * 3)
				shiftY = -(extent.YMin + extent.YMax) * 0.5f;
			else
				shiftY = 0;

			// A non-finite extent would produce a non-finite shift; in that case no shift is
			// applied at all.
			if (float.IsNaN(shiftX) || float.IsInfinity(shiftX) || float.IsNaN(shiftY) || float.IsInfinity(shiftY))
				return PointF.Empty;

			return new PointF(shiftX, shiftY);
		}

		/// <summary>
		/// Gives the largest distance of any extent bound from zero along an axis. For XMin = -50,
		/// XMax = 20, YMin = 0, YMax = 30 the result is 50. An infinite result throws; it comes from
		/// _BeginProcessGeometry, outside the retry loops' try, so the operation ends with it.
		/// </summary>
		private static float _GetMaxCoordinate(ExtentF extent)
		{
			float result = Math.Max(Math.Max(-extent.XMin, -extent.YMin), Math.Max(extent.XMax, extent.YMax));

			if (float.IsInfinity(result))
				throw new Exception("Входные данные содержат бесконечность.");

			return result;
		}

		#endregion

		#region _Det2, _Warn

		/// <summary>
		/// Determinant of the 2x2 matrix [[m11, m12], [m21, m22]].
		/// </summary>
		private static double _Det2(double m11, double m12, double m21, double m22)
		{
			return m11 * m22 - m12 * m21;
		}

		private static void _Warn(Exception ex)
		{
		}

		#endregion

		#region Specific operations

		private static Primitive _UnionPoints(List<Primitive> list)
		{
			// An empty extent means no shift, and with attempt 0 there is no noise.
			var p = _BeginProcessGeometry(_CheckCoordinateSystemCompatibility(list), 0, ExtentF.Empty);
			try
			{
				return p.UnionPointList(list);
			}
			finally
			{
				_EndProcessGeometry(p);
			}
		}

		/// <summary>
		/// Retries with growing noise like the public operations. After the last attempt it throws
		/// a plain Exception rather than GeometryOperationFailedException.
		/// </summary>
		private static Primitive _UnionPolylines(List<Primitive> list)
		{
			int coordinateSystemCode = _CheckCoordinateSystemCompatibility(list);
			// One extent for the whole list, so every operand gets the same shift.
			ExtentF extent = ExtentF.Union(list.Select(primitive => primitive.Extent));

			int attempt = 0;
			do
			{
				var p = _BeginProcessGeometry(coordinateSystemCode, attempt, extent);
				try
				{
					return p.UnionPolylineList(list);
				}
				catch (Exception e)
				{
					if (attempt < MAX_ATTEMPTS)
					{
						_Warn(e);
						++attempt;
					}
					else
						throw;
				}
				finally
				{
					_EndProcessGeometry(p);
				}
			} while (attempt < MAX_ATTEMPTS);

			throw new Exception("Не удалось выполнить геометрическую операцию");
		}

		/// <summary>
		/// Operands are first grouped greedily into packets whose extents are pairwise disjoint.
		/// For shapes that cannot overlap, the symmetric difference equals the union. Each packet
		/// result is put back at the front and the grouping repeats. The loop stops when a packet
		/// holds one operand only, and the remaining list is then unioned in pairs.
		/// </summary>
		private static Primitive _UnionPolygons(List<Primitive> list)
		{
			var extentList = new List<ExtentF>();

			var packet = new List<Primitive>();
			while (list.Count > 1)
			{
				extentList.Clear();
				packet.Clear();

				// Each packet starts from the last operand. Empty operands contribute no extent,
				// so they never block other operands from joining the packet.
				var operand = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);

				packet.Add(operand);
				if (!operand.IsEmpty)
					extentList.Add(operand.Extent);

				// Walking backwards keeps the indexes valid while items are removed.
				for (int i = list.Count - 1; i >= 0; --i)
				{
					var item = list[i];

					var operandExtent = item.Extent;
					if (!extentList.Any(extent => extent.IntersectsWith(operandExtent)))
					{
						packet.Add(item);
						extentList.Add(operandExtent);
						list.RemoveAt(i);
					}
				}

				if (packet.Count >= 2)
					list.Insert(0, SymmetricDifference(packet));
				else
				{
					list.AddRange(packet);
					break;
				}
			}

			return _Union(list, 0, list.Count);
		}

		/// <summary>
		/// Divide-and-conquer union of the range [s, e). The left half runs on the thread pool and
		/// the right half on the current thread. An empty range throws. A single-item range returns
		/// the operand itself, not a clone.
		/// </summary>
		private static Primitive _Union(List<Primitive> operands, int s, int e)
		{
			if (e - s < 1) throw new Exception();
			if (e - s == 1) return operands[s];

			// For s = 0 and e = 5, m = 2: the range splits into [0, 2) and [2, 5).
			int m = (e + s) / 2;

			var taskA = Task.Run(() => _Union(operands, s, m));
			var b = _Union(operands, m, e);

			// taskA.Result waits for the left half. Its exceptions arrive wrapped in an
			// AggregateException.
			return Union(taskA.Result, b);
		}

		#endregion

		#region _CheckCoordinateSystemCompatibility

		/// <summary>
		/// Code 0 means unspecified and is compatible with any code. Two different non-zero codes
		/// throw. The non-zero code is returned when there is one, otherwise 0.
		/// </summary>
		private static int _CheckCoordinateSystemCompatibility(Primitive a, Primitive b)
		{
			if (a.CoordinateSystemCode != b.CoordinateSystemCode && a.CoordinateSystemCode != 0 && b.CoordinateSystemCode != 0)
				throw new IncompatibleCoordinateSystemsException(a.CoordinateSystemCode, b.CoordinateSystemCode);

			if (a.CoordinateSystemCode != 0)
				return a.CoordinateSystemCode;

			return b.CoordinateSystemCode;
		}

		private static int _CheckCoordinateSystemCompatibility(int firstCoordinateSystem, int secondCoordinateSystem)
		{
			if (firstCoordinateSystem != secondCoordinateSystem && firstCoordinateSystem != 0 && secondCoordinateSystem != 0)
				throw new IncompatibleCoordinateSystemsException(firstCoordinateSystem, secondCoordinateSystem);

			if (firstCoordinateSystem != 0)
				return firstCoordinateSystem;

			return secondCoordinateSystem;
		}

		/// <summary>
		/// Returns the first non-zero code found and throws on any other non-zero code that
		/// differs. A list where every code is 0 gives 0.
		/// </summary>
		private static int _CheckCoordinateSystemCompatibility(IEnumerable<Primitive> primitives)
		{
			int coordinateSystemCode = 0;
			foreach (var primitive in primitives)
			{
				if (primitive.CoordinateSystemCode == 0)
					continue;

				if (coordinateSystemCode == 0)
					coordinateSystemCode = primitive.CoordinateSystemCode;
				else if (coordinateSystemCode != primitive.CoordinateSystemCode)
					throw new IncompatibleCoordinateSystemsException(coordinateSystemCode, primitive.CoordinateSystemCode);
			}

			return coordinateSystemCode;
		}

		#endregion

		#region _Len

		private static double _Len(double dx, double dy)
		{
			return Math.Sqrt(dx * dx + dy * dy);
		}

		#endregion

		#endregion

		#region Для совместимости

		#region GetCross

		/// <summary>
		/// Возвращает точку пересечения отрезков в пространстве плоских координат.
		/// </summary>
		/// <param name="sx1">Первая координата X начала первого отрезка.</param>
		/// <param name="sy1">Первая координата Y начала первого отрезка.</param>
		/// <param name="ex1">Первая координата X конца первого отрезка.</param>
		/// <param name="ey1">Первая координата Y конца первого отрезка.</param>
		/// <param name="sx2">Первая координата X начала второго отрезка.</param>
		/// <param name="sy2">Первая координата Y начала второго отрезка.</param>
		/// <param name="ex2">Первая координата X конца второго отрезка.</param>
		/// <param name="ey2">Первая координата Y конца второго отрезка.</param>
		/// <returns>Точка пересечения отрезков или <b>PointF.Empty</b>, если отрезки не пересекаются.</returns>
		[Obsolete]
		public static PointF GetCross(float sx1, float sy1, float ex1, float ey1, float sx2, float sy2, float ex2, float ey2)
		{
			// Cramer's rule for s1 + u*(e1 - s1) = s2 + v*(e2 - s2): t is the determinant, and t1
			// and t2 are u*t and v*t. The crossing lies on both segments when both parameters fall
			// within [0, t] on the sign side of t.
			double t = _Det2(ex1 - sx1, sx2 - ex2, ey1 - sy1, sy2 - ey2);
			double t1 = _Det2(sx2 - sx1, sx2 - ex2, sy2 - sy1, sy2 - ey2);
			double t2 = _Det2(ex1 - sx1, sx2 - sx1, ey1 - sy1, sy2 - sy1);

			if (t > 0)
			{
				if (t1 >= 0 && t1 <= t && t2 >= 0 && t2 <= t)
				{
					// pos is u, the fraction along the first segment. For segments (0,0)-(2,0) and
					// (1,-1)-(1,1): t = 4, t1 = 2, so pos = 0.5 and the crossing is (1,0).
					double pos = t1 / t;
					return new PointF((float)(sx1 + pos * (ex1 - sx1)),
					                  (float)(sy1 + pos * (ey1 - sy1)));
				}
			}
			else if (t < 0)
			{
				if (t1 <= 0 && t1 >= t && t2 <= 0 && t2 >= t)
				{
					double pos = t1 / t;
					return new PointF((float)(sx1 + pos * (ex1 - sx1)),
					                  (float)(sy1 + pos * (ey1 - sy1)));
				}
			}
			else
			{
				// A zero t means the segments are parallel. Both t1 and t2 being zero means they
				// are also collinear; otherwise PointF.Empty is returned.
				if ((t1 == 0) && (t2 == 0))
				{
					// Являются одинаково направленными или противонаправленными отрезки
					double d = (ex1 - sx1) * (ex2 - sx2) + (ey1 - sy1) * (ey2 - sy2);

					// Each endpoint of one segment is tested by projection for lying on the other
					// segment, and the first endpoint found is returned as the common point.
					double d1 = (sx2 - sx1) * (ex2 - sx2) + (sy2 - sy1) * (ey2 - sy2);
					double d2 = (ex2 - sx1) * (ex2 - sx2) + (ey2 - sy1) * (ey2 - sy2);
					double d3 = (ex1 - sx1) * (sx1 - sx2) + (ey1 - sy1) * (sy1 - sy2);
					double d4 = (ex1 - sx1) * (ex1 - sx2) + (ey1 - sy1) * (ey1 - sy2);

					if (d >= 0)
					{
						if (d1 >= 0 && d1 <= d) return new PointF(sx2, sy2);
						if (d2 >= 0 && d2 <= d) return new PointF(ex2, ey2);
						if (d3 >= 0 && d3 <= d) return new PointF(sx1, sy1);
						if (d4 >= 0 && d4 <= d) return new PointF(ex1, ey1);
					}
					else
					{
						if (d1 <= 0 && d1 >= d) return new PointF(sx2, sy2);
						if (d2 <= 0 && d2 >= d) return new PointF(ex2, ey2);
						if (d3 <= 0 && d3 >= d) return new PointF(sx1, sy1);
						if (d4 <= 0 && d4 >= d) return new PointF(ex1, ey1);
					}
				}
			}

			// No common point; PointF.Empty stands for "no crossing".
			return PointF.Empty;
		}

		#endregion

		#region Обрыв из-за объединения IPrimitive и IPersistablePrimitive

		/// <summary>
		/// Сбрасывает все последние значения.
		/// </summary>
		[Obsolete("Использование метода Flush() больше не требуется")]
		public static void Flush()
		{
		}

		#endregion

		#region Обрезка до объединения Rectangle и PrimitiveD

		/// <summary>
		/// Проверяет, перекрываются ли примитив и прямоугольник.
		/// </summary>
		/// <param name="primitive">Примитив.</param>
		/// <param name="rectangle">Прямоугольник.</param>
		/// <param name="overlayType">Тип перекрытия для определения.</param>
		/// <returns>Логический код, перекрываются ли примитив и прямоугольник.</returns>
		[Obsolete("Заменить RectangleF на ExtentD")]
		public static bool CheckForOverlay(Primitive primitive, RectangleF rectangle, OverlayType overlayType)
		{
			// The rectangle is converted to ExtentD and checked by the ExtentD overload.
			return CheckForOverlay(primitive, (ExtentD)rectangle, overlayType);
		}

		/// <summary>
		/// Заменяет участки примитива, которые выходят за пределы прямоугольника, на дуги этого прямоугольника.
		/// </summary>
		/// <param name="primitive">Примитив для обрезки.</param>
		/// <param name="clipRectangle">Прямоугольник, пределы которого использовать для обрезки примитива.</param>
		/// <returns>Обрезанный примитив.</returns>
		[Obsolete("Заменить RectangleF на ExtentD")]
		public static Primitive Clip(Primitive primitive, RectangleF clipRectangle)
		{
			return Clip(primitive, (ExtentD)clipRectangle);
		}

		/// <summary>
		/// Заменяет участки примитива, которые выходят за пределы прямоугольника, на дуги этого прямоугольника.
		/// </summary>
		/// <param name="primitive">Примитив для обрезки.</param>
		/// <param name="clipRectangle">Прямоугольник, пределы которого использовать для обрезки примитива.</param>
		/// <param name="transformation">Матрица преобразования примитива при работе с его частями в пределах прямоугольника.</param>
		/// <returns>Обрезанный примитив.</returns>
		[Obsolete("Заменить RectangleF на ExtentD")]
		public static Primitive Clip(Primitive primitive, RectangleF clipRectangle, Matrix transformation)
		{
			return Clip(primitive, (ExtentD)clipRectangle, transformation);
		}

		/// <summary>
		/// Упрощает полигон.
		/// </summary>
		/// <param name="polygon">Полигон, упрощаемый методом.</param>
		/// <param name="simplifyRectangle">Прямоугольник, в пределах которого выполняется упрощение полигона. Диапазоны прямоугольника включают все крайние позиции, то есть
		/// упрощение выполняется в полузакрытом интервале диапазонов [MinX{, MaxX), [MinY{, MaxY).</param>
		/// <param name="maxSimplifyDistance">Максимальное расстояние векторов при упрощении.</param>
		/// <returns>Упрощённый полигон.</returns>
		[Obsolete("Заменить Rectangle на ExtentD")]
		public static Primitive Simplify(Primitive polygon, Rectangle simplifyRectangle, float maxSimplifyDistance)
		{
			return Simplify(polygon, (ExtentD)simplifyRectangle, maxSimplifyDistance);
		}

		#endregion

		#endregion
	}
}
