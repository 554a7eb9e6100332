/*
 * Clips geometry to an axis-aligned rectangle after mapping every vertex through an affine matrix,
 * and drives the crossing search between two sets of polygon contours. ClipPolygon copies the
 * transformed vertices into the shared `_Points` buffer and records each boundary entry and exit
 * as a cross in `_ClipCrosses`. It then groups those crosses in `_IndexA` with SplitClipVertices,
 * orders them along the boundary with SortClipVertices, and links exits to entries with
 * ConnectClipVertices before tracing the chains into output parts. ClipPolyline and ClipPoint work
 * without these buffers and emit parts directly through PartBegin/PartAddPoint/PartEnd or new
 * Part. FindCrosses fills `_IndexA` and `_IndexB` with vertex indices per operand, runs the
 * degenerate, mutual and self crossing searches (some possibly as tasks in `_Tasks`), then waits
 * for them before releasing the scratch arrays.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace Cylevo.InterMap.Geometry.Implementation {
	internal partial class GeometryProcessor {
		//
		// Вырезает область целевого прямоугольника из примитива по методу Сазерленда-Ходжмана.
		public Primitive ClipPolygon(Primitive primitive, ExtentD clipRectangle, Matrix transformation) {
			// Matrix.Elements holds m11, m12, m21, m22, dx, dy, so each vertex below maps to x' =
			// pfmt0·x + pfmt2·y + pfmt4 and y' = pfmt1·x + pfmt3·y + pfmt5.
			float pfmt0 = transformation.Elements[0];
			float pfmt1 = transformation.Elements[1];
			float pfmt2 = transformation.Elements[2];
			float pfmt3 = transformation.Elements[3];
			float pfmt4 = transformation.Elements[4];
			float pfmt5 = transformation.Elements[5];

			// A negative determinant means the matrix mirrors the plane. For example, a y flip
			// gives 1·(-1) - 0·0 = -1. Vertices are then read backwards so the transformed contour
			// keeps its winding direction.
			bool pfmting = ((pfmt0 * pfmt3) - (pfmt1 * pfmt2)) < 0;

			float clipXMin = (float)clipRectangle.XMin;
			float clipYMin = (float)clipRectangle.YMin;
			float clipXMax = (float)clipRectangle.XMax;
			float clipYMax = (float)clipRectangle.YMax;

			int primitiveLength = primitive.Count;

			// Parity flags shared by all parts of the primitive. Each one flips when a contour
			// passes between two outside regions around a corner of the rectangle. Any flag left
			// set after every part is walked adds a pair of crosses at its corner.
			bool insideLeftClipEdge = false;
			bool insideTopClipEdge = false;
			bool insideRightClipEdge = false;
			bool insideBottomClipEdge = false;

			//
			// Выходной примитив.
			Primitive outputPrimitive = new Primitive(GeometryType.Polygon, _CoordinateSystemCode);

			//
			// Текущее состояние пересечений окна вывода с контуром - пуст.
			_ClipCrossesCount = 0;
			// `_ClipCrosses` and `_Points` are instance fields reused as scratch storage. They are
			// reset here, so two overlapping calls on one instance would write into the same
			// buffers.
			_PointsCount = 0;

			for (int i = 0; i < primitiveLength; i++) {
				PointF[] vertices = primitive[i].Points;
				int vertexCount = primitive[i].Count;

				//
				// Элементарными полигонами не имеют формы.
				// Их не обрабатываем.
				if (vertexCount >= 3) {
					// Start of this contour in `_Points`. Crosses refer back into `_Points` by
					// index through their ClipVertex value.
					int originFirst = _PointsCount; // позиция элементарного полигона в массиве Points.
					// Room is needed for vertexCount points plus one closing copy. For example, a
					// length of 8 with 6 points used and 5 new vertices needs 12, so the buffer
					// grows to 16. Only the filled prefix is copied.
					while (_Points.Length < _PointsCount + vertexCount + 1) {
						PointF[] oldPoints = _Points;
						_Points = new PointF[_Points.Length * 2];
						Array.Copy(oldPoints, _Points, _PointsCount);
					}

					//
					// Координаты каждой вершины еще перемножаем по матрице.
					// Таким образом, работа с экраном у нас будет осуществляться также и при произвольных преобразованиях элементарных координат.
					if (pfmting) {
						for (int j = vertexCount - 1; j >= 0; j--) {
							float pointX = vertices[j].X;
							float pointY = vertices[j].Y;
							_Points[_PointsCount++] = new PointF((pfmt0 * pointX + pfmt2 * pointY + pfmt4), (pfmt1 * pointX + pfmt3 * pointY + pfmt5));
						}
					} else {
						for (int j = 0; j < vertexCount; j++) {
							float pointX = vertices[j].X;
							float pointY = vertices[j].Y;
							_Points[_PointsCount++] = new PointF((pfmt0 * pointX + pfmt2 * pointY + pfmt4), (pfmt1 * pointX + pfmt3 * pointY + pfmt5));
						}
					}

					//
					// Добавляем замыкающую вершину.
					int originLast = _PointsCount++;
					// The closing copy of the first vertex makes the last edge (last vertex to
					// first) walk like any other edge. originLast is the upper bound for originA.
					_Points[originLast] = _Points[originFirst];

					//
					// Обход полигона против часовой стрелки.
					int originA = originFirst + 1;
					// Index the next cross will get, which is this contour's first cross. A
					// contour that never leaves the rectangle links back to it to form a closed
					// chain.
					int loopOrigin = _ClipCrossesCount;
					// Holds the most recent start cross. Every exit cross is stored as that
					// cross's Next, so an exit is only recorded after a start exists.
					int loopLast = -1;

					// A is the vertex before originA and B is the vertex at originA. The segment
					// A→B is the edge being classified.
					float xa = _Points[originA - 1].X;
					float ya = _Points[originA - 1].Y;
					float xb = _Points[originA].X;
					float yb = _Points[originA].Y;

					// x is tested before y, so a vertex in a corner region counts as left or
					// right. With <= a vertex lying exactly on the boundary counts as outside.
					if (xa <= clipXMin) { goto leftOutside; }
					if (xa >= clipXMax) { goto rightOutside; }
					if (ya <= clipYMin) { goto topOutside; }
					if (ya >= clipYMax) { goto bottomOutside; }

					//
					// Начальная вершина полигона - внутри целевого прямоугольника.
					loopLast = AddClipCross(ClipCrossFlags.Inside, 0, xa, ya, originA);

				// State where A is inside the rectangle. The code decides whether B leaves and, if
				// so, across which boundary line.
				checkOffsetsA:
					if (xb <= clipXMin) {
						// Compares where the segment meets x = clipXMin and y = clipYMin by
						// cross-multiplying instead of dividing. For a rectangle 0..100, A (50,50)
						// and B (-50,50), neither corner test holds, so the left branch gives the
						// exit (0,50) with position -50. Every branch then falls through to
						// leftOutside because B is left of the rectangle.
						if ((clipXMin - xa) * (yb - ya) > (clipYMin - ya) * (xb - xa)) {
							insideLeftClipEdge = !insideLeftClipEdge;

							float py = clipYMin;
							float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
							// Position along the boundary is x on the top edge, -x on the bottom,
							// -y on the left and y on the right. Sorting ascending within each
							// edge therefore runs top by rising x, right by rising y, bottom by
							// falling x and left by falling y.
							_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Top | ClipCrossFlags.End, px, px, py, originA);
						} else {
							if ((clipXMin - xa) * (yb - ya) < (clipYMax - ya) * (xb - xa)) {
								insideTopClipEdge = !insideTopClipEdge;

								float py = clipYMax;
								float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
								// A bottom exit at x = 30 gets position -30 and one at x = 10 gets
								// -10, so the x = 30 cross sorts first.
								_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Bottom | ClipCrossFlags.End, -px, px, py, originA);
							} else {
								float px = clipXMin;
								float py = ya + ((clipXMin - xa) * (yb - ya) / (xb - xa));
								_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Left | ClipCrossFlags.End, -py, px, py, originA);
							}
						}
					} else {
						if (xb >= clipXMax) {
							if ((clipXMax - xa) * (yb - ya) < (clipYMin - ya) * (xb - xa)) {
								insideRightClipEdge = !insideRightClipEdge;

								float py = clipYMin;
								float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
								_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Top | ClipCrossFlags.End, px, px, py, originA);
								goto rightOutside;
							} else {
								if ((clipXMax - xa) * (yb - ya) > (clipYMax - ya) * (xb - xa)) {
									insideBottomClipEdge = !insideBottomClipEdge;

									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
									_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Bottom | ClipCrossFlags.End, -px, px, py, originA);
									goto rightOutside;
								} else {
									float px = clipXMax;
									float py = ya + ((clipXMax - xa) * (yb - ya) / (xb - xa));
									// An exit through x = clipXMax uses this flag combination and
									// position py, the same convention as the Right entries made
									// in rightOutside.
									_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Left | ClipCrossFlags.Top | ClipCrossFlags.End, py, px, py, originA);
									goto rightOutside;
								}
							}
						} else {
							if (yb <= clipYMin) {
								float py = clipYMin;
								float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
								_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Top | ClipCrossFlags.End, px, px, py, originA);
								goto topOutside;
							} else {
								if (yb >= clipYMax) {
									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
									_ClipCrosses[loopLast].Next = AddClipCross(ClipCrossFlags.Bottom | ClipCrossFlags.End, -px, px, py, originA);
									goto bottomOutside;
								} else {
									// Both endpoints are inside, so the walk advances to the next
									// edge. Passing originLast means the whole contour stayed
									// inside the rectangle.
									if (++originA > originLast) {
										// ClipVertex originFirst + vertexCount equals originLast,
										// so the output copies every stored vertex between the
										// Inside cross and this one. The end point (xb, yb) is the
										// closing copy of the first vertex.
										int last = AddClipCross(ClipCrossFlags.Left | ClipCrossFlags.Bottom | ClipCrossFlags.End, 0, xb, yb, originFirst + vertexCount);
										_ClipCrosses[loopLast].Next = last;
										// Pointing the last exit back at the contour's Inside
										// cross makes a closed chain, which the output loop traces
										// as one ring.
										_ClipCrosses[last].Next = loopOrigin;
										continue;
									}
									xa = xb;
									ya = yb;
									xb = _Points[originA].X;
									yb = _Points[originA].Y;
									goto checkOffsetsA;
								}
							}
						}
					}

				// State where A lies left of clipXMin. Nothing is recorded until some B reaches x
				// > clipXMin.
				leftOutside:
					if (xb > clipXMin) {
						// The segment meets y = clipYMin before x = clipXMin, so it moves into the
						// top region past the corner and flips parity instead of entering.
						if ((clipXMin - xa) * (yb - ya) <= (clipYMin - ya) * (xb - xa)) {
							insideLeftClipEdge = !insideLeftClipEdge;
							goto topOutside;
						} else {
							if ((clipXMin - xa) * (yb - ya) >= (clipYMax - ya) * (xb - xa)) {
								insideTopClipEdge = !insideTopClipEdge;
								goto bottomOutside;
							} else {
								float px = clipXMin;
								float py = ya + ((clipXMin - xa) * (yb - ya) / (xb - xa));
								// Entry through the left edge is stored at position -py. It
								// becomes loopLast so that the next exit links from it.
								loopLast = AddClipCross(ClipCrossFlags.Left, -py, px, py, originA);
								goto checkOffsetsA;
							}
						}
					} else {
						// B is still left: the window moves one vertex on. When the vertices run
						// out, the contour ends outside and the next part starts.
						if (++originA <= originLast) {
							xa = xb;
							ya = yb;
							xb = _Points[originA].X;
							yb = _Points[originA].Y;
							goto leftOutside;
						}
						continue;
					}

				// Mirror of leftOutside for the region right of clipXMax.
				rightOutside:
					if (xb < clipXMax) {
						if ((clipXMax - xa) * (yb - ya) >= (clipYMin - ya) * (xb - xa)) {
							insideRightClipEdge = !insideRightClipEdge;
							goto topOutside;
						} else {
							if ((clipXMax - xa) * (yb - ya) <= (clipYMax - ya) * (xb - xa)) {
								insideBottomClipEdge = !insideBottomClipEdge;
								goto bottomOutside;
							} else {
								float px = clipXMax;
								float py = ya + ((clipXMax - xa) * (yb - ya) / (xb - xa));
								// Entry through the right edge is stored at position py.
								loopLast = AddClipCross(ClipCrossFlags.Right, py, px, py, originA);
								goto checkOffsetsA;
							}
						}
					} else {
						if (++originA <= originLast) {
							xa = xb;
							ya = yb;
							xb = _Points[originA].X;
							yb = _Points[originA].Y;
							goto rightOutside;
						}
						continue;
					}

				// The top and bottom states use for(;;) loops. Here `continue` only steps to the
				// next vertex, so leaving the part needs goto loopBreak.
				topOutside:
					for (; ; ) {
						if (yb > clipYMin) {
							if ((clipYMin - ya) * (xb - xa) < (clipXMin - xa) * (yb - ya)) {
								insideLeftClipEdge = !insideLeftClipEdge;
								goto leftOutside;
							} else {
								if ((clipYMin - ya) * (xb - xa) > (clipXMax - xa) * (yb - ya)) {
									insideRightClipEdge = !insideRightClipEdge;
									goto rightOutside;
								} else {
									float py = clipYMin;
									float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
									loopLast = AddClipCross(ClipCrossFlags.Top, px, px, py, originA);
									goto checkOffsetsA;
								}
							}
						} else {
							// B stays above clipYMin but moves into a side region. This passes a
							// corner, so the matching parity flag flips.
							if (xb <= clipXMin) {
								insideLeftClipEdge = !insideLeftClipEdge;
								goto leftOutside;
							} else {
								if (xb >= clipXMax) {
									insideRightClipEdge = !insideRightClipEdge;
									goto rightOutside;
								} else {
									if (++originA <= originLast) {
										xa = xb;
										ya = yb;
										xb = _Points[originA].X;
										yb = _Points[originA].Y;
										continue;
									}
									goto loopBreak;
								}
							}
						}
					}

				// Region below clipYMax. The `break` at the end leaves this loop and reaches
				// loopBreak by falling out of the if block.
				bottomOutside:
					for (; ; ) {
						if (yb < clipYMax) {
							if ((clipYMax - ya) * (xb - xa) > (clipXMin - xa) * (yb - ya)) {
								insideTopClipEdge = !insideTopClipEdge;
								goto leftOutside;
							} else {
								if ((clipYMax - ya) * (xb - xa) < (clipXMax - xa) * (yb - ya)) {
									insideBottomClipEdge = !insideBottomClipEdge;
									goto rightOutside;
								} else {
									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
									loopLast = AddClipCross(ClipCrossFlags.Bottom, -px, px, py, originA);
									goto checkOffsetsA;
								}
							}
						} else {
							if (xb <= clipXMin) {
								insideTopClipEdge = !insideTopClipEdge;
								goto leftOutside;
							} else {
								if (xb >= clipXMax) {
									insideBottomClipEdge = !insideBottomClipEdge;
									goto rightOutside;
								} else {
									if (++originA <= originLast) {
										xa = xb;
										ya = yb;
										xb = _Points[originA].X;
										yb = _Points[originA].Y;
										continue;
									}
									break;
								}
							}
						}
					}
				}
			// Shared exit for the state machine. The empty statement lets goto skip straight to
			// the next part.
			loopBreak:
				;
			}

			//
			// Дополнительная обработка.
			// Добавляет новые контуры в образованые пересечения.
			if (insideLeftClipEdge) {
				// Corner pair for an odd parity count. The start cross at +∞ sorts last in its
				// group and the end cross at -∞ sorts first. Both have ClipVertex 0, so no stored
				// vertices are copied between them, only the corner point.
				int cross = AddClipCross(ClipCrossFlags.Left, float.PositiveInfinity, clipXMin, clipYMin, 0);
				_ClipCrosses[cross].Next = AddClipCross(ClipCrossFlags.Top | ClipCrossFlags.End, float.NegativeInfinity, clipXMin, clipYMin, 0);
			}
			if (insideTopClipEdge) {
				int cross = AddClipCross(ClipCrossFlags.Bottom, float.PositiveInfinity, clipXMin, clipYMax, 0);
				_ClipCrosses[cross].Next = AddClipCross(ClipCrossFlags.Left | ClipCrossFlags.End, float.NegativeInfinity, clipXMin, clipYMax, 0);
			}
			if (insideRightClipEdge) {
				int cross = AddClipCross(ClipCrossFlags.Top, float.PositiveInfinity, clipXMax, clipYMin, 0);
				_ClipCrosses[cross].Next = AddClipCross(ClipCrossFlags.Left | ClipCrossFlags.Top | ClipCrossFlags.End, float.NegativeInfinity, clipXMax, clipYMin, 0);
			}
			if (insideBottomClipEdge) {
				int cross = AddClipCross(ClipCrossFlags.Right, float.PositiveInfinity, clipXMax, clipYMax, 0);
				_ClipCrosses[cross].Next = AddClipCross(ClipCrossFlags.Bottom | ClipCrossFlags.End, float.NegativeInfinity, clipXMax, clipYMax, 0);
			}

			//
			// Обрабатываем пересечения.
			//
			// Первоначально сортируем пересечения таким образом, чтобы с начала шли стартовые пересечения окна вывода ("левый верх").
			// В последствии будем работать только с этой группой, переходя по связям от одного пересечения к другому.
			if (_IndexA.Length < _ClipCrossesCount) {
				// Only the length matters because the array is refilled with 0..count-1 straight
				// after, so no copy is made.
				_IndexA = new int[_ClipCrossesCount];
			}
			for (int i = 0; i < _ClipCrossesCount; i++) {
				_IndexA[i] = i;
			}

			//
			// Деление массива.
			int s0 = 0;
			// Each SplitClipVertices call moves the entries whose flag value is below the given
			// one to the front of its range. Together the calls cut `_IndexA` into start groups
			// [0,e0) and end groups [e0,count). These match the boundary groups named in the
			// comments.
			int e0 = SplitClipVertices(s0, _ClipCrossesCount, ClipCrossFlags.Left | ClipCrossFlags.End); // конечные вершины, нужные для замыкания полигонального примитива

			int s1 = SplitClipVertices(s0, e0, ClipCrossFlags.Right); // пересечения по краям окна вывода средние
			int s2 = SplitClipVertices(s0, s1, ClipCrossFlags.Top); // пересечения по краям окна вывода верхние

			int s3 = SplitClipVertices(s1, e0, ClipCrossFlags.Bottom); // пересечения по краям окна вывода нижние
			int s4 = SplitClipVertices(s3, e0, ClipCrossFlags.Inside); // сами пересечения, т.е. те, которые внутри окна вывода

			int s5 = SplitClipVertices(e0, _ClipCrossesCount, ClipCrossFlags.Left | ClipCrossFlags.Top | ClipCrossFlags.End); // стартовые или конечные вершины в левом верхнем углу окна вывода
			int s6 = SplitClipVertices(e0, s5, ClipCrossFlags.Top | ClipCrossFlags.End); // конечные вершины в левом верхнем углу окна вывода

			int s7 = SplitClipVertices(s5, _ClipCrossesCount, ClipCrossFlags.Bottom | ClipCrossFlags.End); // вершины в левом нижнем углу окна вывода
			int s8 = SplitClipVertices(s7, _ClipCrossesCount, ClipCrossFlags.Left | ClipCrossFlags.Bottom | ClipCrossFlags.End); // конечные вершины в левом нижнем углу окна вывода

			//
			// Иерархическая сортировка.
			SortClipVertices(s0, s2); // левый верх.
			// Within each group the crosses are ordered by Pos, which is their place along that
			// edge of the rectangle.
			SortClipVertices(s2, s1); // верх.
			SortClipVertices(s1, s3); // право.
			SortClipVertices(s3, s4); // низ.

			SortClipVertices(e0, s6); // левый верх.
			SortClipVertices(s6, s5); // верх.

			SortClipVertices(s5, s7); // право.
			SortClipVertices(s7, s8); // низ.

			//
			// Соединение.
			ConnectClipVertices(s0, s2, e0, s6); // левый верх.
			// Each pairs the k-th sorted end cross with the k-th sorted start cross of the
			// matching group. The end cross's Next then points to where the path resumes along the
			// boundary.
			ConnectClipVertices(s2, s1, s6, s5); // верх.
			ConnectClipVertices(s1, s3, s5, s7); // право.
			ConnectClipVertices(s3, s4, s7, s8); // низ.

			//
			// Перебор всех получившихся пересечений.
			for (int i = 0; i < e0; i++) {
				if (_ClipCrosses[_IndexA[i]].Flags != ClipCrossFlags.None) {
					PartBegin();

					int start = _IndexA[i]; // Начальное пересечение.
					while (_ClipCrosses[start].Flags != ClipCrossFlags.None) {
						// Marking the start records that this chain has been reached. The walk
						// continues while the next start's Flags is not None.
						_ClipCrosses[start].Flags = ClipCrossFlags.Visited; // Перед завершением обработки будет изменен на None.

						int end = _ClipCrosses[start].Next;
						PartAddPoint(_ClipCrosses[start].X, _ClipCrosses[start].Y);

						int originStart = _ClipCrosses[start].ClipVertex;
						int originEnd = _ClipCrosses[end].ClipVertex;
						// Copies stored vertices from the start's ClipVertex up to, but not
						// including, the exit's. For example, 5 and 8 add `_Points` 5, 6 and 7.
						// When the indices are equal or reversed, as for corner pairs, only the
						// two cross points are added.
						if (originStart < originEnd) {
							for (int b = originStart; b < originEnd; b++) {
								PartAddPoint(_Points[b].X, _Points[b].Y);
							}
						}

						PartAddPoint(_ClipCrosses[end].X, _ClipCrosses[end].Y);

						start = _ClipCrosses[end].Next;
					}

					// PartEnd may return null, and only a non-null part is added to the output.
					Part part = PartEnd(true, false);
					if (part != null) {
						outputPrimitive.AddPart(part);
					}
				}
			}

			return outputPrimitive;
		}

		//
		// Вырезает область целевого прямоугольника из примитива.
		public Primitive ClipPolyline(Primitive primitive, ExtentD clipRectangle, Matrix transformation) {
			// Polyline version: vertices are transformed on the fly instead of buffered, and each
			// run inside the rectangle becomes its own open part.
			float pfmt0 = transformation.Elements[0];
			float pfmt1 = transformation.Elements[1];
			float pfmt2 = transformation.Elements[2];
			float pfmt3 = transformation.Elements[3];
			float pfmt4 = transformation.Elements[4];
			float pfmt5 = transformation.Elements[5];

			float clipXMin = (float)clipRectangle.XMin;
			float clipYMin = (float)clipRectangle.YMin;
			float clipXMax = (float)clipRectangle.XMax;
			float clipYMax = (float)clipRectangle.YMax;

			int primitiveLength = primitive.Count;

			//
			// Выходной примитив.
			Primitive outputPrimitive = new Primitive(GeometryType.Polyline, _CoordinateSystemCode);

			for (int i = 0; i < primitiveLength; i++) {
				PointF[] vertices = primitive[i].Points;
				int vertexCount = primitive[i].Count;

				//
				// Элементарными полилиниями не имеют формы.
				// Их не обрабатываем.
				if (vertexCount >= 2) {
					//
					// Обход полигона по часовой стрелке.
					int originB = 1;

					float xa = pfmt0 * vertices[0].X + pfmt2 * vertices[0].Y + pfmt4;
					float ya = pfmt1 * vertices[0].X + pfmt3 * vertices[0].Y + pfmt5;
					float xb = pfmt0 * vertices[1].X + pfmt2 * vertices[1].Y + pfmt4;
					float yb = pfmt1 * vertices[1].X + pfmt3 * vertices[1].Y + pfmt5;

					// Strict comparisons here mean a vertex exactly on the boundary counts as
					// inside, unlike in ClipPolygon.
					if (xa < clipXMin) { goto leftOutside; }
					if (xa > clipXMax) { goto rightOutside; }
					if (ya < clipYMin) { goto topOutside; }
					if (ya > clipYMax) { goto bottomOutside; }

					//
					// Начальная вершина полигона - внутри целевого прямоугольника.
					PartBegin();
					PartAddPoint(xa, ya);

				checkOffsetsA:
					if (xb < clipXMin) {
						// Same cross-multiplied choice of exit line as in ClipPolygon. The exit
						// point closes the current part.
						if ((clipXMin - xa) * (yb - ya) > (clipYMin - ya) * (xb - xa)) {
							float py = clipYMin;
							float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
							PartAddPoint(px, py);

							Part part = PartEnd(false, false);
							if (part != null) {
								outputPrimitive.AddPart(part);
							}
						} else {
							if ((clipXMin - xa) * (yb - ya) < (clipYMax - ya) * (xb - xa)) {
								float py = clipYMax;
								float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
								PartAddPoint(px, py);

								Part part = PartEnd(false, false);
								if (part != null) {
									outputPrimitive.AddPart(part);
								}
							} else {
								float px = clipXMin;
								float py = ya + ((clipXMin - xa) * (yb - ya) / (xb - xa));
								PartAddPoint(px, py);

								Part part = PartEnd(false, false);
								if (part != null) {
									outputPrimitive.AddPart(part);
								}
							}
						}
					} else {
						if (xb > clipXMax) {
							if ((clipXMax - xa) * (yb - ya) < (clipYMin - ya) * (xb - xa)) {
								float py = clipYMin;
								float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
								PartAddPoint(px, py);

								Part part = PartEnd(false, false);
								if (part != null) {
									outputPrimitive.AddPart(part);
								}

								goto rightOutside;
							} else {
								if ((clipXMax - xa) * (yb - ya) > (clipYMax - ya) * (xb - xa)) {
									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
									PartAddPoint(px, py);

									Part part = PartEnd(false, false);
									if (part != null) {
										outputPrimitive.AddPart(part);
									}

									goto rightOutside;
								} else {
									float px = clipXMax;
									float py = ya + ((clipXMax - xa) * (yb - ya) / (xb - xa));
									PartAddPoint(px, py);

									Part part = PartEnd(false, false);
									if (part != null) {
										outputPrimitive.AddPart(part);
									}

									goto rightOutside;
								}
							}
						} else {
							if (yb < clipYMin) {
								float py = clipYMin;
								float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));
								PartAddPoint(px, py);

								Part part = PartEnd(false, false);
								if (part != null) {
									outputPrimitive.AddPart(part);
								}

								goto topOutside;
							} else {
								if (yb > clipYMax) {
									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));
									PartAddPoint(px, py);

									Part part = PartEnd(false, false);
									if (part != null) {
										outputPrimitive.AddPart(part);
									}

									goto bottomOutside;
								} else {
									// B is inside, so it joins the current part and the walk moves
									// to the next vertex.
									PartAddPoint(xb, yb);

									if (++originB < vertexCount) {
										xa = xb;
										ya = yb;
										xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
										yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;
										goto checkOffsetsA;
									} else {
										// The last vertex was inside, so the open part is finished
										// here.
										Part part = PartEnd(false, false);
										if (part != null) {
											outputPrimitive.AddPart(part);
										}
										continue;
									}
								}
							}
						}
					}

				leftOutside:
					if (xb >= clipXMin) {
						// While skipping, the outside states refresh only the coordinate they
						// test, so xa and ya are stale. Both endpoints are recomputed from
						// vertices originB - 1 and originB before the crossing tests.
						xa = pfmt0 * vertices[originB - 1].X + pfmt2 * vertices[originB - 1].Y + pfmt4;
						ya = pfmt1 * vertices[originB - 1].X + pfmt3 * vertices[originB - 1].Y + pfmt5;
						xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
						yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;

						if ((clipXMin - xa) * (yb - ya) < (clipYMin - ya) * (xb - xa)) {
							goto topOutside;
						} else {
							if ((clipXMin - xa) * (yb - ya) > (clipYMax - ya) * (xb - xa)) {
								goto bottomOutside;
							} else {
								float px = clipXMin;
								float py = ya + ((clipXMin - xa) * (yb - ya) / (xb - xa));

								PartBegin();
								PartAddPoint(px, py);
								goto checkOffsetsA;
							}
						}
					} else {
						// Only x decides whether the polyline leaves the left region, so only xb
						// is transformed while skipping.
						if (++originB < vertexCount) {
							xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
							goto leftOutside;
						}
						continue;
					}

				rightOutside:
					if (xb <= clipXMax) {
						xa = pfmt0 * vertices[originB - 1].X + pfmt2 * vertices[originB - 1].Y + pfmt4;
						ya = pfmt1 * vertices[originB - 1].X + pfmt3 * vertices[originB - 1].Y + pfmt5;
						xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
						yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;

						if ((clipXMax - xa) * (yb - ya) > (clipYMin - ya) * (xb - xa)) {
							goto topOutside;
						} else {
							if ((clipXMax - xa) * (yb - ya) < (clipYMax - ya) * (xb - xa)) {
								goto bottomOutside;
							} else {
								float px = clipXMax;
								float py = ya + ((clipXMax - xa) * (yb - ya) / (xb - xa));

								PartBegin();
								PartAddPoint(px, py);
								goto checkOffsetsA;
							}
						}
					} else {
						if (++originB < vertexCount) {
							xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
							goto rightOutside;
						}
						continue;
					}

				topOutside:
					for (; ; ) {
						if (yb >= clipYMin) {
							xa = pfmt0 * vertices[originB - 1].X + pfmt2 * vertices[originB - 1].Y + pfmt4;
							ya = pfmt1 * vertices[originB - 1].X + pfmt3 * vertices[originB - 1].Y + pfmt5;
							xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
							yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;

							if ((clipYMin - ya) * (xb - xa) < (clipXMin - xa) * (yb - ya)) {
								goto leftOutside;
							} else {
								if ((clipYMin - ya) * (xb - xa) > (clipXMax - xa) * (yb - ya)) {
									goto rightOutside;
								} else {
									float py = clipYMin;
									float px = xa + ((clipYMin - ya) * (xb - xa) / (yb - ya));

									PartBegin();
									PartAddPoint(px, py);
									goto checkOffsetsA;
								}
							}
						} else {
							// The polyline ended while still above the rectangle. loopBreak moves
							// on to the next part.
							if (++originB >= vertexCount) {
								goto loopBreak;
							}
							yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;
						}
					}

				bottomOutside:
					for (; ; ) {
						if (yb <= clipYMax) {
							xa = pfmt0 * vertices[originB - 1].X + pfmt2 * vertices[originB - 1].Y + pfmt4;
							ya = pfmt1 * vertices[originB - 1].X + pfmt3 * vertices[originB - 1].Y + pfmt5;
							xb = pfmt0 * vertices[originB].X + pfmt2 * vertices[originB].Y + pfmt4;
							yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;

							if ((clipYMax - ya) * (xb - xa) > (clipXMin - xa) * (yb - ya)) {
								goto leftOutside;
							} else {
								if ((clipYMax - ya) * (xb - xa) < (clipXMax - xa) * (yb - ya)) {
									goto rightOutside;
								} else {
									float py = clipYMax;
									float px = xa + ((clipYMax - ya) * (xb - xa) / (yb - ya));

									PartBegin();
									PartAddPoint(px, py);
									goto checkOffsetsA;
								}
							}
						} else {
							if (++originB >= vertexCount) {
								goto loopBreak;
							}
							yb = pfmt1 * vertices[originB].X + pfmt3 * vertices[originB].Y + pfmt5;
						}
					}
				}
			loopBreak:
				;
			}

			return outputPrimitive;
		}

		//
		// Отбирает точки внутри целевого прямоугольника.
		public Primitive ClipPoint(Primitive primitive, ExtentD clipRectangle, Matrix transformation) {
			// Point clipping: every transformed vertex of every part is tested against inclusive
			// bounds. Each one kept becomes a separate single-point part.
			float pfmt0 = transformation.Elements[0];
			float pfmt1 = transformation.Elements[1];
			float pfmt2 = transformation.Elements[2];
			float pfmt3 = transformation.Elements[3];
			float pfmt4 = transformation.Elements[4];
			float pfmt5 = transformation.Elements[5];

			float clipXMin = (float)clipRectangle.XMin;
			float clipYMin = (float)clipRectangle.YMin;
			float clipXMax = (float)clipRectangle.XMax;
			float clipYMax = (float)clipRectangle.YMax;

			int primitiveLength = primitive.Count;

			//
			// Выходной примитив.
			Primitive outputPrimitive = new Primitive(GeometryType.Point, _CoordinateSystemCode);

			for (int i = 0; i < primitiveLength; i++) {
				PointF[] vertices = primitive[i].Points;
				int vertexCount = primitive[i].Count;

				for (int j = 0; j < vertexCount; j++) {
					float x = pfmt0 * vertices[j].X + pfmt2 * vertices[j].Y + pfmt4;
					float y = pfmt1 * vertices[j].X + pfmt3 * vertices[j].Y + pfmt5;
					if ((x >= clipXMin) && (y >= clipYMin) && (x <= clipXMax) && (y <= clipYMax)) {
						outputPrimitive.AddPart(new Part(x, y));
					}
				}
			}

			return outputPrimitive;
		}

		//
		// Быстрая сортировка Хоара.
		// Сортирует область индексов вершин.
		private int SplitClipVertices(int s, int e, ClipCrossFlags pivot) {
			// One partition pass over `_IndexA[s,e)` by the integer value of Flags. For example,
			// values [3,1,2] with pivot 2 become [1,3,2] and the method returns 1. Order within
			// each side is not preserved.
			int a = s;
			int b = e - 1;

			while (a <= b) {
				while ((a <= b) && ((int)_ClipCrosses[_IndexA[a]].Flags < (int)pivot)) {
					a++;
				}
				while ((a <= b) && ((int)_ClipCrosses[_IndexA[b]].Flags >= (int)pivot)) {
					b--;
				}
				if (a < b) {
					int temp = _IndexA[a];
					_IndexA[a] = _IndexA[b];
					_IndexA[b] = temp;
					a++;
					b--;
				}
			}
			return a;
		}
		private void SortClipVertices(int s, int e) {
			// Iterative quicksort of `_IndexA[s,e)` by Pos using `_SortStack` instead of
			// recursion. An empty range gives end = s - 1, so the loop body never runs.
			int depth = 0;
			_SortStack[depth++] = s;
			_SortStack[depth++] = e - 1;

			while (depth > 0) {
				int end = _SortStack[--depth];
				int begin = _SortStack[--depth];
				while ((end - begin) > 0) {
					if ((end - begin) == 1) {
						// A two-element range is ordered with a single compare and swap.
						if (_ClipCrosses[_IndexA[begin]].Pos > _ClipCrosses[_IndexA[end]].Pos) {
							int temp = _IndexA[begin]; _IndexA[begin] = _IndexA[end]; _IndexA[end] = temp;
						}
						break;
					}

					// The pivot is the Pos at the middle index. Infinite corner positions compare
					// normally and end up at the edges of the range.
					float pos = _ClipCrosses[_IndexA[(end + begin) / 2]].Pos;
					int top = begin;
					int bottom = end;
					do {
						while (_ClipCrosses[_IndexA[top]].Pos < pos) { top++; }
						while (_ClipCrosses[_IndexA[bottom]].Pos > pos) { bottom--; }

						if (top <= bottom) {
							int temp = _IndexA[top]; _IndexA[top] = _IndexA[bottom]; _IndexA[bottom] = temp;
							top++;
							bottom--;
						}
					} while (top <= bottom);
					// One side of the partition is pushed for later and the other keeps being
					// split in this loop.
					if ((bottom - begin) > (end - top)) {
						_SortStack[depth++] = top;
						_SortStack[depth++] = end;
						end = bottom;
					} else {
						_SortStack[depth++] = begin;
						_SortStack[depth++] = bottom;
						begin = top;
					}
				}
			}
		}
		private void ConnectClipVertices(int startS, int startE, int endS, int endE) {
			// Links only as many pairs as the shorter range holds. The size check after the loop
			// throws when the start and end counts differ.
			for (int si = startS, ei = endS; (si < startE) && (ei < endE); si++, ei++) {
				_ClipCrosses[_IndexA[ei]].Next = _IndexA[si];
			}

			if ((endS - startS) != (endE - startE)) {
				throw new Exception(string.Format(
					"Внутренняя ошибка: Размер интервала начальных вершин({0}) не совпадает с размером интервала конечных вершин({1}). Метод PrimitiveOp.ConnectClipVertices().",
					(endS - startS), (endE - startE)
					));
			}
		}

		//
		// Осуществляет обработку полигонов.
		private void FindCrosses() {
			//
			// Добавляет все существующие области первого примитива в массивы индексов вершин.
			int countA = 0;
			// Gathers vertex indices of all First operand contours into `_IndexA` and the union of
			// their extents. The next loop does the same for Second into `_IndexB`.
			ExtentF extentA = ExtentF.Empty;
			for (int i = 0; i < _ContoursCount; i++) {
				Contour target = _Contours[i];
				if (target.Operand == Operand.First) {
					extentA = ExtentF.Union(extentA, target.Extent);

					int newSizeOfIndex = countA + target.E - target.S;
					// Growth keeps earlier entries and at least doubles, so repeated contours do
					// not resize on every step.
					if (newSizeOfIndex > _IndexA.Length) { Array.Resize<int>(ref _IndexA, Math.Max(newSizeOfIndex, _IndexA.Length * 2)); }
					for (int j = target.S; j < target.E; j++) { _IndexA[countA++] = j; }
				}
			}

			//
			// Добавляет все существующие области второго примитива в массив индексов вершин.
			int countB = 0;
			ExtentF extentB = ExtentF.Empty;
			for (int i = 0; i < _ContoursCount; i++) {
				Contour target = _Contours[i];
				if (target.Operand == Operand.Second) {
					extentB = ExtentF.Union(extentB, target.Extent);

					int newSizeOfIndex = countB + target.E - target.S;
					if (newSizeOfIndex > _IndexB.Length) { Array.Resize<int>(ref _IndexB, Math.Max(newSizeOfIndex, _IndexB.Length * 2)); }
					for (int j = target.S; j < target.E; j++) { _IndexB[countB++] = j; }
				}
			}

			//
			// Обрабатывает пересечения полигонов с точками пересечения или касания друг с другом.
			// В таких точках выполняется сложная обработка для корректного результата.
			int countC = 0;
			// indexC lists every contour, whichever operand it belongs to.
			int[] indexC = _AllocateIntArray(_ContoursCount);
			for (int i = 0; i < _ContoursCount; i++) {
				indexC[countC] = i;
				countC++;
			}
			FindDegenerateCrossesCoincidence(indexC, 0, countC);
			// Each call gets its own copies of the index arrays, so one call's work on its arrays
			// stays apart from another's, including work run as tasks.
			FindDegenerateCrossesStart(_CloneIntArray(indexC, countC), 0, countC, _CloneIntArray(_IndexA, countA), 0, countA, Operand.First);
			FindDegenerateCrossesStart(indexC, 0, countC, _CloneIntArray(_IndexB, countB), 0, countB, Operand.Second);
			int[] indexD = _AllocateIntArray(_ContoursCount);
			int countD = 0;
			// indexD keeps only contours whose vertex at S differs in X or Y from the vertex at E.
			for (int i = 0; i < _ContoursCount; i++) {
				Contour target = _Contours[i];
				if ((_Vertices[target.S].X != _Vertices[target.E].X) || (_Vertices[target.S].Y != _Vertices[target.E].Y)) {
					indexD[countD] = i;
					countD++;
				}
			}
			FindDegenerateCrossesEnd(_CloneIntArray(indexD, countD), 0, countD, _CloneIntArray(_IndexA, countA), 0, countA, Operand.First);
			FindDegenerateCrossesEnd(indexD, 0, countD, _CloneIntArray(_IndexB, countB), 0, countB, Operand.Second);

			//
			// Обрабатывает пересечения полигонов друг с другом.
			if (extentA.IntersectsWith(extentB)) {
				ExtentF extent = ExtentF.Intersection(extentA, extentB);
				FindCrosses(_CloneIntArray(_IndexA, countA), 0, countA, Operand.First, _CloneIntArray(_IndexB, countB), 0, countB, Operand.Second, extent.XMin, extent.YMin, extent.XMax, extent.YMax);
			}

			//
			// Обрабатывает самопересечения, некоторые из которых также обусловлены вырожденными вершинами.
			FindSelfCrosses(_IndexA, 0, countA, Operand.First, extentA.XMin, extentA.YMin, extentA.XMax, extentA.YMax);
			FindSelfCrosses(_IndexB, 0, countB, Operand.Second, extentB.XMin, extentB.YMin, extentB.XMax, extentB.YMax);

			//
			// Ожидает завершения всех заданий.
			_WaitForAllTasks();

			//
			// Высвобождает массивы, занятые на время выполнения операции.
			_ReleaseAllocatedArrays();
		}
		private void FindDegenerateCrossesStart(int[] indexA, int sa, int ea, int[] indexB, int sb, int eb, Operand operandB) {
			//
			// В случае, если количество элементов мало, выполняем прямой перебор.
			if ((ea - sa < MIN_VERTICES_TO_SPLIT) || (eb - sb < MIN_VERTICES_TO_SPLIT)) {
				ProcessDegenerateCrossesStart(indexA, sa, ea, indexB, sb, eb, operandB);
				return;
			}

			//
			// Выбирает наиболее оптимальный порог деления.
			float threshold;
			// Direction and threshold are chosen from the vertices of indexB alone. Contours in
			// indexA are split on the same line.
			SplitDirection sd = SelectSplitThreshold(indexB, sb, eb, out threshold);

			//
			// Выполняет деление в текущем пороге.
			int ma, smb, d;
			if (sd == SplitDirection.Horizontal) {
				// indexA is split once at the threshold. indexB is split once and then each half
				// is split again, giving boundaries smb ≤ mb ≤ d.
				ma = SplitContoursBySX(indexA, sa, ea, threshold);
				int mb = SplitVerticesBySX(indexB, sb, eb, threshold);
				smb = SplitVerticesByEX(indexB, sb, mb, threshold);
				d = SplitVerticesByEX(indexB, mb, eb, threshold);
			} else if (sd == SplitDirection.Vertical) {
				ma = SplitContoursBySY(indexA, sa, ea, threshold);
				int mb = SplitVerticesBySY(indexB, sb, eb, threshold);
				smb = SplitVerticesByEY(indexB, sb, mb, threshold);
				d = SplitVerticesByEY(indexB, mb, eb, threshold);
			} else {
				throw new Exception();
			}

			//
			// В случае, если деление не произошло, обрабатываем напрямую.
			if (((ma == sa) || (ma == ea)) && ((d == sb) || (d == eb)) && ((d == sb) || (d == eb))) {
				ProcessDegenerateCrossesStart(indexA, sa, ea, indexB, sb, eb, operandB);
				return;
			}

			//
			// Обработка общей области.
			ProcessDegenerateCrossesStart(indexA, sa, ea, indexB, smb, d, operandB);

			//
			// Проверка многопотового режима.
			if (_IsParallel && (((ea - sa) > MIN_VERTICES_TO_PARALLELLIZE) || ((eb - sb) > MIN_VERTICES_TO_PARALLELLIZE))) {
				//
				// Обработка левой \ верхней частей.
				_Tasks.Add(Task.Run(() => { FindDegenerateCrossesStart(indexA, sa, ma, indexB, sb, smb, operandB); }));
			} else {
				//
				// Обработка левой \ верхней частей.
				FindDegenerateCrossesStart(indexA, sa, ma, indexB, sb, smb, operandB);
			}

			//
			// Обработка правой \ нижней частей.
			FindDegenerateCrossesStart(indexA, ma, ea, indexB, d, eb, operandB);
		}
	}
}
