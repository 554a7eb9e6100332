using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// Применяется для разделения многоугольника (полилинии) на части в точках, 
	/// ближайших к заданным точкам разделения. 
	/// </summary>
	public class PolylineSplitter
	{
		/// <summary>
		/// Делит полилинию в точках splitPoints.
		/// </summary>
		/// <param name="polyline">Делимая полилиния.</param>
		/// <param name="splitPoints">Точки разделения.</param>
		/// <returns>Массив частей полилинии.</returns>
		public Primitive[] SplitPolyline(Primitive polyline, PointF[] splitPoints)
		{
			// Splitting walks the divide points in part, segment and offset order, so they must be
			// sorted before use.
			DividePoint[] dividePoints = _BindSplitPointsToPolyline(polyline, splitPoints);
			_SortDividePoints(dividePoints);

			return _SplitByDividePoints(polyline, dividePoints);
		}


		/// <summary>
		/// Делит линию точкой.
		/// </summary>
		/// <param name="headPart">Выходной параметр: часть до точки.</param>
		/// <param name="tailPart">Выходной параметр: часть после точки.</param>
		/// <param name="line">Линия.</param>
		/// <param name="point">Точка.</param>
		public void DivideLine(out PointF[] headPart, out PointF[] tailPart, PointF[] line, PointF point)
		{
			//выставляем в null
			headPart = null;
			tailPart = null;

			int n = line.Length;

			if (n < 2)
			{
				throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");
			}

			int index;
			float u;
			// Index is the segment start and u the offset along it in [0, 1]. A point nearest a
			// vertex comes back as u = 1 on the segment before it, or as index 0, u = 0 for the
			// first vertex.
			_GetDividePoint(out index, out u, line, point);

			PointF a = line[index];
			PointF b = line[index + 1];
			PointF divPoint = new PointF(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y));

			// With u = 0 the division point is vertex index itself, so it is not added a second
			// time to the head.
			if (u > 0)
			{
				headPart = new PointF[index + 2];
				Array.Copy(line, 0, headPart, 0, index + 1);
				headPart[index + 1] = divPoint;
			}
			else
			{
				headPart = new PointF[index + 1];
				Array.Copy(line, 0, headPart, 0, index + 1);
			}

			// With u = 1 the division point equals vertex index + 1, which the copy already holds.
			// Example: 4 points, index 1, u = 0.5 gives a head of 3 points and a tail of 3 points.
			if (u < 1)
			{
				tailPart = new PointF[n - index];
				tailPart[0] = divPoint;
				Array.Copy(line, index + 1, tailPart, 1, n - index - 1);
			}
			else
			{
				tailPart = new PointF[n - index - 1];
				Array.Copy(line, index + 1, tailPart, 0, n - index - 1);
			}
		}


		/// <summary>
		/// Делит линию точкой.
		/// </summary>
		/// <param name="headPartLength">Выходной параметр: длина части до точки (если точка проекции находится на предыдущем сегменте,
		/// часть образуется без включения вершины).</param>
		/// <param name="tailPartLength">Выходной параметр: длина части после точки (если точка проекции находится на следующем сегменте,
		/// часть образуется без включения предыдущей вершины).</param>
		/// <param name="divisionPoint">Выходной параметр: точка разделения.</param>
		/// <param name="line">Линия.</param>
		/// <param name="point">Точка.</param>
		public void DivideLine(out float headPartLength, out float tailPartLength, out PointF divisionPoint, PointF[] line, PointF point)
		{
			headPartLength = 0;
			tailPartLength = 0; 
			divisionPoint = PointF.Empty;

			int n = line.Length;

			if (n < 2)
			{
				throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");
			}

			int index;
			float u;
			_GetDividePoint(out index, out u, line, point);

			PointF a = line[index];
			PointF b = line[index + 1];
			PointF divPoint = new PointF(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y));

			double len = 0.0;

			// The head length runs from the division point back to line[0]. The tail length runs
			// from line[index + 1] to the last point. Their sum is the full length of the line.
			a = line[index];
			len = Math.Sqrt((divPoint.X - a.X) * (divPoint.X - a.X) + (divPoint.Y - a.Y) * (divPoint.Y - a.Y));
			for (int i = index - 1; i >= 0; i--)
			{
				b = line[i];
				len += Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
				a = b;
			}
			headPartLength = (float)len;

			a = line[index + 1];
			len = Math.Sqrt((divPoint.X - a.X) * (divPoint.X - a.X) + (divPoint.Y - a.Y) * (divPoint.Y - a.Y));
			for (int i = index + 2; i < n; i++)
			{
				b = line[i];
				len += Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
				a = b;
			}
			tailPartLength = (float)len;

			divisionPoint = divPoint;
		}


		/// <summary>
		/// Делит линию в точке.
		/// </summary>
		/// <param name="line">Делимая линия.</param>
		/// <param name="point">Точка.</param>
		/// <returns>Индекс.</returns>
		public int GetDividePoint(PointF[] line, PointF point)
		{
			int n = line.Length;

			if (n < 2)
			{
				throw new ArgumentException("Линия line должна содержать не менее двух точек", "line");
			}

			int index;
			float u;
			_GetDividePoint(out index, out u, line, point);
            
			// Only the segment index is returned; the offset along the segment is dropped.
			return index;
		}


        //привязывает точки деления к ближайшим частям полилинии
		private DividePoint[] _BindSplitPointsToPolyline(Primitive polyline, PointF[] points)
		{
			int n = polyline.Count;
			int m = points.Length;

			DividePoint[] dividePoints = new DividePoint[m];

			for (int n_pnt = 0; n_pnt < m; n_pnt++)
			{
				PointF divPoint = points[n_pnt];

				// Each point is bound to the part it lies closest to. On a tie the earlier part
				// wins, because the comparison is strict.
				double minDist = double.PositiveInfinity;

				DividePoint bestDivPoint;
				bestDivPoint = default(DividePoint);
				bestDivPoint.Point = divPoint;

				//находим точку наиболее близкую к части линии
				for (int n_part = 0; n_part < n; n_part++)
				{
					Part polylinePart = polyline[n_part];

					int index;
					float u;
					double dist = _GetDividePoint(out index, out u, polylinePart.Points, divPoint);
					if (dist < minDist)
					{
						minDist = dist;
						bestDivPoint.PointIndex = index;
						bestDivPoint.PartIndex = n_part;
						bestDivPoint.U = u;
					}
				}

				dividePoints[n_pnt] = bestDivPoint;
			}

			return dividePoints;
		}


        //разделяет полилинии на части по точкам деления
		private Primitive[] _SplitByDividePoints(Primitive polyline, DividePoint[] dividePoints)
		{
			int n = polyline.Count;
			int m = dividePoints.Length;

			List<Primitive> newPolylines = new List<Primitive>();

            //цикл по частям полилинии
			for (int n_part = 0; n_part < n; n_part++)
			{
				// Each piece runs from the previous divide point to the current one. Before the
				// first divide point, the start is the beginning of the part (index 0, u = 0).
				int startI = 0;
				float startU = 0;

                //цикл по всем точкам деления заданной полилинии
				for (int i = 0; i < m; i++)
				{
					if (dividePoints[i].PartIndex != n_part)
					{
						continue;
					}

					int endI = startI;
					float endU = startU;
					
					startI = dividePoints[i].PointIndex;
					startU = dividePoints[i].U;

					// Skips empty pieces, such as a divide point at the very start of the part or
					// duplicate divide points.
					if (startI > endI || startU > endU)
					{
						//извлекаем часть
						PointF[] newPoints = _ExtractPart(polyline[n_part].Points, endI, endU, startI, startU);

                        //создаем новый объект поверх массива точек
						newPolylines.Add(PrimitiveFactory.Polyline(newPoints));
					}
				}

				int i_e = startI;
				float u_e = startU;
				// The last segment with u = 1 is the final vertex, so the remainder after the last
				// divide point becomes the closing piece.
				startI = polyline[n_part].Count - 2;
				startU = 1;

				if (startI > i_e || startU > u_e)
				{
					//извлекаем часть
					PointF[] newPoints = _ExtractPart(polyline[n_part].Points, i_e, u_e, startI, startU);
                    
					newPolylines.Add(PrimitiveFactory.Polyline(newPoints));
				}
			}
			
			return newPolylines.ToArray();
		}


        //сортирует точки деления по возрастанию индекса части, по возрастанию индекса точки, и если равны индексы, то по U
		private void _SortDividePoints(DividePoint[] dividePoints)
		{
			// Ties in part index fall back to segment index, then to u. This keeps the divide
			// points in the order they occur along the line.
			Array.Sort(dividePoints, (l, r) => 
			{
				if (l.PartIndex < r.PartIndex)
				{
					return -1;
				}
				else if (l.PartIndex > r.PartIndex)
				{
					return 1;
				}
				else
				{
					if (l.PointIndex < r.PointIndex)
					{
						return -1;
					}
					else if (l.PointIndex > r.PointIndex)
					{
						return 1;
					}
					else
					{
						if (l.U < r.U)
						{
							return -1;
						}
						else if (l.U > r.U)
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
				}
			});
		}


		/// <summary>
		/// Returns the distance from the point to the nearest location on the line. Vertices are
		/// tested by squared distance, and segments by projection, to avoid a square root in every
		/// iteration.
		/// </summary>
		private double _GetDividePoint(out int index, out float u, PointF[] line, PointF point)
		{
			int n = line.Length;

			PointF v1 = line[0];
			double key = (v1.X - point.X) * (v1.X - point.X) + (v1.Y - point.Y) * (v1.Y - point.Y);
		
			double minKey = key;
			int best_i = 0;
			float best_u = 0;

			for (int i = 1; i < n; i++)
			{
				PointF v2 = line[i];

                //расчитываем квадрат расстояния от точки до вершины
				key = (v2.X - point.X) * (v2.X - point.X) + (v2.Y - point.Y) * (v2.Y - point.Y);
				if (key < minKey)
				{
					best_i = i - 1;
					best_u = 1;
					minKey = key; //квадрат расстояния соответствует точке!
				}

                //расчитываем квадрат длины текущего сегмента
				double detV = _Det(v2.X - v1.X, v1.Y - v2.Y, v2.Y - v1.Y, v2.X - v1.X); 
				if (detV != 0)
				{
                    //расчитываем скалярное произведение вектора от v1 до точки и вектора сегмента
					double detA = _Det(point.X - v1.X, v1.Y - v2.Y, point.Y - v1.Y, v2.X - v1.X);

					// Holds exactly when 0 < detA <= detV, that is, when the projection lands on
					// the segment past its start. Example: segment (0,0)-(2,0) and point (1,1)
					// give detV = 4 and detA = 2, so u = 0.5.
					if (detA > 0 ^ detA > detV) //если проекция точки попадает на сегмент
					{
                        //расчитывает векторное произведение вектора сегмента и вектора от v1 до точки
						double detB = _Det(v2.X - v1.X, point.X - v1.X, v2.Y - v1.Y, point.Y - v1.Y);

                        //если квадрат расстояния от точки до сегмента меньше найденного минимума,
                        //запоминаем проекцию точки на сегмент
						if (detB * detB < minKey * detV)
						{
							best_i = i - 1;
							minKey = detB * detB / detV;
							best_u = (float)(detA / detV);
						}
					}
				}
    
				v1 = v2; //переходим к следующему сегменту
			}

			index = best_i;
			u = best_u;

			return Math.Sqrt(minKey);
		}


		private PointF[] _ExtractPart(PointF[] points, int startI, float startU, int endI, float endU)
		{
			// The count covers vertices startI + 1 through endI plus the two interpolated ends. An
			// end that falls exactly on a vertex is not counted twice. Example: startI 0, u 0.5,
			// endI 2, u 0.5 gives 4 points.
			int n = endI - startI + 2;
			if (startU == 1)
			{
				n--;
			}
			if (endU == 0)
			{
				n--;
			}

			PointF[] newPoints = new PointF[n];

			if (startU == 1)
			{
				Array.Copy(points, startI + 1, newPoints, 0, n - 1);
			}
			else
			{
				Array.Copy(points, startI + 1, newPoints, 1, n - 2);
			}

			// The ends are written after the copy, so that they overwrite the slots the copy may
			// fill when u is 1 or 0.
			newPoints[0] = _Interpolate(points, startI, startU);
			newPoints[n - 1] = _Interpolate(points, endI, endU);

			return newPoints;
		}


		private PointF _Interpolate(PointF[] points, int index, float u)
		{
			PointF a = points[index];
			PointF b = points[index + 1];

			return new PointF(a.X + u * (b.X - a.X), a.Y + u * (b.Y - a.Y));
		}

        
		private double _Det(double m11, double m12, double m21, double m22)
		{
			return m11 * m22 - m12 * m21;
		}


        //структура данных для храннеия о точке деления
		private struct DividePoint
		{
            /// <summary>
            /// Точка.
            /// </summary>
			public PointF Point;

            /// <summary>
            /// Смещение на сегменте.
            /// </summary>
			public float U;

            /// <summary>
            /// Индекс элемента.
            /// </summary>
			public int PointIndex;

            /// <summary>
            /// Индекс части.
            /// </summary>
			public int PartIndex;
		}
	}
}
