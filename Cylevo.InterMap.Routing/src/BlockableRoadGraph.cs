/*
 * Adds obstacle penalties to the weights that road-graph routing uses. Obstacles sit in an
 * observable list, and any change to it marks the cached per-edge penalties as stale. Begin then
 * rebuilds the cache from point, polyline and polygon obstacles before it calls the base Begin,
 * and changing the list between Begin and End throws. Whole-edge weights add the cached forward or
 * backward penalty. Partly traversed edges that have a cache entry instead get their penalty
 * recomputed against the traversed part, and penalties from several obstacles on one edge add up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using Geometry = Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Routing
{
	/// <summary>
	/// Route weights are the base graph's weights plus per-direction obstacle penalties, and
	/// Obstacles may only be edited while no route calculation is running.
	/// </summary>
	public class BlockableRoadGraph : RoadGraph
	{
		public IList<RoadObstaсle> Obstacles { get; }

		/// <summary>
		/// Cached penalties keyed by road edge index. Begin rebuilds them and both weight overrides
		/// read them, and an edge with no entry carries no obstacle penalty.
		/// </summary>
		private Dictionary<int, EdgeBlockage> _EdgeBlockages = new Dictionary<int, EdgeBlockage>();

		/// <summary>
		/// This is a value type, so a copy read from the dictionary must be stored back after it is
		/// changed, as _ApplyPenalty does.
		/// </summary>
		struct EdgeBlockage
		{
			public float FwdPenalty { get; set; }
			public float BwdPenalty { get; set; }
		}

		public BlockableRoadGraph(Digraph graph, RoadEdge[] roadEdges)
			: base(graph, roadEdges)
		{
			// The observable collection sends every add, remove or replace to
			// _ObstaclesCollectionChanged, which marks the cache stale.
			var obstacles = new System.Collections.ObjectModel.ObservableCollection<RoadObstaсle>();
			obstacles.CollectionChanged += _ObstaclesCollectionChanged;
			this.Obstacles = obstacles;
		}

		protected override double GetRoadEdgeWeight(int edge, bool isBackward)
		{
			var weight = base.GetRoadEdgeWeight(edge, isBackward);

			EdgeBlockage b;
			// Edges with no entry keep their base weight unchanged.
			if (!_EdgeBlockages.TryGetValue(edge, out b))
			{
				return weight;
			}

			// The direction picks the penalty. A point obstacle with Penalty 5 on an edge of base
			// weight 100 gives 105 both ways, while zone obstacles can give different forward and
			// backward values.
			if (isBackward)
			{
				return weight + b.BwdPenalty;
			}
			else
			{
				return weight + b.FwdPenalty;
			}
		}

		/// <summary>
		/// Weighs the part of an edge between positions from and to. Only edges that got a cache
		/// entry in Begin are rechecked against each obstacle, so an obstacle is charged only when
		/// the traversed part meets it, and all other edges fall through to the base weight.
		/// </summary>
		protected override double CalcEdgePartWeight(int edge, PointF[] line, double from, double to, double offRoadDistance)
		{
			// For example, from 40 and to 10 mean the part is driven backward.
			bool isBackward = to < from;

			if (_EdgeBlockages.ContainsKey(edge))
			{
				// Point and polygon obstacles are tested against the whole road geometry, while
				// polyline obstacles are tested only against the traversed part.
				Geometry.Primitive roadGeometry = Roads[edge].Geometry;
				Geometry.Primitive lineGeometry = Geometry.PrimitiveFactory.Polyline(line);

				// The penalty starts from the base weight of the traversed part, including the
				// off-road distance.
				double penalty = base.CalcEdgePartWeight(edge, line, from, to, offRoadDistance);
				foreach (var obstacle in Obstacles)
				{
					if (obstacle.Geometry.GeometryType == Geometry.GeometryType.Point)
					{
						var obstaclePoint = obstacle.Geometry.ToPointD().ToPointF();
						// Obstacle can be located in or out of the edge.
						// Nearest edge is calculated in both cases.
						// Then it's checked if the found edge is equal to current edge in iteration.
						int nearestEdgeIndex;
						// A point obstacle counts only for its nearest edge, which is the same
						// edge ApplyPointObstacle chose.
						FindNearestEdge(obstacle.Geometry.ToPointD().ToPointF(), out nearestEdgeIndex);
						if (nearestEdgeIndex == edge)
						{
							// Part of track to obstacle
							var headLength = GetHeadLength(roadGeometry[0].Points, obstaclePoint);

							// The XOR is true when the obstacle's head length lies between from
							// and to in either direction. With from 10, to 50 and head length 30
							// it is true; with head length 60 both comparisons are true, so it is
							// false.
							if (headLength > from ^ headLength > to) // intersects obstacle
							{
								System.Diagnostics.Debug.WriteLine($"Intersection point obstacle. Edge:{edge}");
								penalty += obstacle.Penalty;
							}
						}
					}
					else if (obstacle.Geometry.GeometryType == Geometry.GeometryType.Polyline)
					{
						if (lineGeometry.IntersectsWith(obstacle.Geometry))
						{
							var intersection = Geometry.PrimitiveOp.Intersection(obstacle.Geometry, lineGeometry);
							// Each intersection piece costs one Penalty, so two crossings of a
							// line with Penalty 5 add 10.
							penalty += intersection.Count * obstacle.Penalty;
						}
					}
					else // Polygon
					{
						if (roadGeometry.IntersectsWith(obstacle.Geometry))
						{
							// A polygon that is not a ZoneObstacle adds its flat Penalty once when
							// it touches the road.
							var zoneObstacle = obstacle as ZoneObstacle;
							if (zoneObstacle != null)
							{
								var zoneGeometry = zoneObstacle.Geometry;
								var intersection = Geometry.PrimitiveOp.Intersection(zoneGeometry, roadGeometry);

								// Length inside the zone is charged per meter, and if the
								// perimeter calculation throws, nothing is added for it.
								if (zoneObstacle.PenaltyPerMeter > 0)
								{
									try
									{
										var perimeter = Geometry.PrimitiveOp.GetPerimeter(intersection);
										penalty += perimeter * zoneObstacle.PenaltyPerMeter;
									}
									catch { };
								}

								// The fromIn and toIn signs give which ends of the part lie inside
								// the zone; pieceCount is the number of intersection pieces, and each
								// piece beyond the first costs one extra enter plus exit.
								if (zoneObstacle.EnterZonePenalty > 0 || zoneObstacle.ExitZonePenalty > 0)
								{
									// line.First and line.Last are the start and end of the part
									// as it is driven.
									var fromIn = zoneObstacle.Geometry.Contains(line.First());
									var toIn = zoneObstacle.Geometry.Contains(line.Last());
									var pieceCount = intersection.Count;

									// In the -+ case, driving forward enters the zone and driving
									// backward leaves it. With Enter 10, Exit 4 and two pieces,
									// forward adds 10 + 14 = 24.
									if (!fromIn && toIn)    // -+
									{
										if (isBackward) // +_
										{
											penalty += zoneObstacle.ExitZonePenalty;
										}
										else            // _+
										{
											penalty += zoneObstacle.EnterZonePenalty;
										}

										if (pieceCount > 1)
										{
											penalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
										}
									}
									else if (fromIn && !toIn)    // +-
									{
										if (isBackward) // -_
										{
											penalty += zoneObstacle.EnterZonePenalty;
										}
										else            // _-
										{
											penalty += zoneObstacle.ExitZonePenalty;
										}

										if (pieceCount > 1)
										{
											penalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
										}
									}
									else if (fromIn && toIn && pieceCount > 1) // ++
									{
										// Enter zone anyway
										var fromToIntersection = Geometry.PrimitiveOp.Intersection(roadGeometry, zoneObstacle.Geometry);
										// When both ends are inside and there are several pieces,
										// the route leaves and re-enters, so each piece of a fresh
										// road-zone intersection costs an enter plus an exit. With
										// a single piece nothing is added.
										if (fromToIntersection.Count > 0)
										{
											penalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * fromToIntersection.Count;
										}
									}
									else if (!fromIn && !toIn && pieceCount > 0) // --
									{
										// Enter zone anyway
										penalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * pieceCount;
									}
								}
							}
							else
							{
								System.Diagnostics.Debug.WriteLine($"Intersection polygon obstacle. Edge:{edge}");
								penalty += obstacle.Penalty;
							}
						}
					}
				}

				// The returned value already includes the base part weight, so it replaces that
				// weight rather than adding to it.
				return penalty;
			}

			return base.CalcEdgePartWeight(edge, line, from, to, offRoadDistance);
		}

		protected override void Begin(RouteFindingOptions options)
		{
			// The flag is set before the rebuild, so any change to Obstacles from here until End
			// throws.
			_IsCalculating = true;

			// The cache is rebuilt only when the list has changed; otherwise the previous
			// penalties are reused.
			if (_IsObstaclesChanged)
			{
				// Clearing first keeps out penalties from removed obstacles, because _ApplyPenalty
				// adds onto existing entries.
				_EdgeBlockages.Clear();

				foreach (var obstacle in Obstacles)
				{
					if (obstacle.Geometry.GeometryType == Geometry.GeometryType.Point)
					{
						ApplyPointObstacle(obstacle);
					}
					else if (obstacle.Geometry.GeometryType == Geometry.GeometryType.Polyline)
					{
						ApplyPolylineObstacle(obstacle);
					}
					else // Polygon
					{
						ApplyPolygonObstacle(obstacle);
					}
				}
			}

			// The base Begin runs after the cache is ready, so weights requested during the
			// calculation see the new penalties.
			base.Begin(options);
		}

		protected override void End()
		{
			_IsCalculating = false;

			base.End();
		}

		protected void ApplyPointObstacle(RoadObstaсle obstacle)
		{
			if (obstacle.Geometry.GeometryType != Geometry.GeometryType.Point)
			{
				// Each Apply method accepts only its own geometry type.
				throw new ArgumentException();
			}

			var point = obstacle.Geometry.ToPointD().ToPointF();

			// Point should not be exactly on a few edges shuch as a crossroad,
			// because penalty can not be on the crossroad. Penalty can be on a road only.

			int nearestEdgeIndex;
			FindNearestEdge(point, out nearestEdgeIndex);

			// A value of -1 means no nearest edge was found, and the obstacle is skipped.
			if (nearestEdgeIndex != -1)
			{
				_ApplyPenalty(nearestEdgeIndex, obstacle.Penalty, obstacle.Penalty);
			}
		}

		protected void ApplyPolylineObstacle(RoadObstaсle obstacle)
		{
			if (obstacle.Geometry.GeometryType != Geometry.GeometryType.Polyline)
			{
				throw new ArgumentException();
			}

			// Because && short-circuits, the full geometry test runs only for roads whose geometry
			// meets the obstacle's extent.
			var extentF = obstacle.Geometry.Extent;

			for (int i = 0; i < Roads.Count; i++)
			{
				Geometry.Primitive geometry = Roads[i].Geometry;

				if (geometry.IntersectsWith(extentF) && geometry.IntersectsWith(obstacle.Geometry))
				{
					double fwdPenalty;
					double bwdPenalty;

					// A finite penalty scales with the number of intersection pieces, counting at
					// least one, so Penalty 5 and 3 pieces give 15 per direction. An infinite
					// penalty is applied unscaled.
					if (obstacle.Penalty != double.PositiveInfinity)
					{
						var intersection = Geometry.PrimitiveOp.Intersection(obstacle.Geometry, geometry);
						fwdPenalty = bwdPenalty = obstacle.Penalty * Math.Max(intersection.Count, 1);
					}
					else
					{
						fwdPenalty = bwdPenalty = obstacle.Penalty;
					}

					_ApplyPenalty(i, fwdPenalty, bwdPenalty);
				}
			}
		}

		protected void ApplyPolygonObstacle(RoadObstaсle obstacle)
		{
			if (obstacle.Geometry.GeometryType != Geometry.GeometryType.Polygon)
			{
				throw new ArgumentException();
			}

            // Records, for this obstacle only, whether each graph vertex lies in the zone, so a
            // vertex shared by several roads is tested once.
            Dictionary<int, bool> vertexContainsPointDictionary = new Dictionary<int, bool>();

			var extentF = obstacle.Geometry.Extent;

			for (int i = 0; i < Roads.Count; i++)
			{
				Geometry.Primitive geometry = Roads[i].Geometry;

				//// Если препятствие попадает в рамки участка графа,
				//// то необходимо проверить каждую дугу на пересечение с препятствием
				if (geometry.IntersectsWith(extentF) && geometry.IntersectsWith(obstacle.Geometry))
				{
					double fwdPenalty;
					double bwdPenalty;

					var zoneObstacle = obstacle as ZoneObstacle;
					if (zoneObstacle != null)
					{
						// Если пересечения есть, то
						fwdPenalty = 0;
						bwdPenalty = 0;
						
                        // The road's first and last points stand for its start and end vertices.
                        var linePoints = geometry[0].Points;
						var intersection = Geometry.PrimitiveOp.Intersection(zoneObstacle.Geometry, geometry);

						// Посчитать общую длину участков дороги, попавших в зону, см 

						if (zoneObstacle.PenaltyPerMeter > 0)
						{
							try
							{
								var perimeter = Geometry.PrimitiveOp.GetPerimeter(intersection);
								fwdPenalty += perimeter * zoneObstacle.PenaltyPerMeter;
								bwdPenalty += perimeter * zoneObstacle.PenaltyPerMeter;
							}
							catch { };
						}

						if (zoneObstacle.EnterZonePenalty > 0 || zoneObstacle.ExitZonePenalty > 0)
						{
							// Если хоть одна вершина геометрии в зоне, то фиксируем ранодступ в ноду 

							int vertexFromIndex = Graph.GetStartVertex(i * 2);
                            int vertexToIndex = Graph.GetEndVertex(i * 2);

                            bool fromIn;
                            bool toIn;

                            if (!vertexContainsPointDictionary.TryGetValue(vertexFromIndex, out fromIn))
                            {
                                var fromPoint = linePoints[0];
                                fromIn = zoneObstacle.Geometry.Contains(fromPoint);
                                vertexContainsPointDictionary[vertexFromIndex] = fromIn; 
                            }
                            if (!vertexContainsPointDictionary.TryGetValue(vertexToIndex, out toIn))
                            {
                                var toPoint = linePoints[linePoints.Length - 1];
                                toIn = zoneObstacle.Geometry.Contains(toPoint);
                                vertexContainsPointDictionary[vertexToIndex] = toIn;
                            }
                            
							var pieceCount = intersection.Count;

							// Forward travel enters the zone and backward travel leaves it,
							// matching CalcEdgePartWeight with the direction fixed.
							if (!fromIn && toIn)    // -+
							{
								fwdPenalty += zoneObstacle.EnterZonePenalty;
								bwdPenalty += zoneObstacle.ExitZonePenalty;

								if (pieceCount > 1)
								{
									fwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
									bwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
								}
							}
							else if (fromIn && !toIn)    // +-
							{
								// This is the mirror case: forward travel leaves the zone and
								// backward travel enters it.
								fwdPenalty += zoneObstacle.ExitZonePenalty;
								bwdPenalty += zoneObstacle.EnterZonePenalty;

								if (pieceCount > 1)
								{
									fwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
									bwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * (pieceCount - 1);
								}
							}
							else if (fromIn && toIn && pieceCount > 1) // ++
							{
								// Въезжаем в зону всё равно
								var fromToIntersection = Geometry.PrimitiveOp.Intersection(geometry, zoneObstacle.Geometry);
								// With both ends inside, the piece count of a fresh intersection
								// sets how many enter and exit pairs are charged, the same amount
								// in each direction.
								if(fromToIntersection.Count > 0)
								{
									fwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * fromToIntersection.Count;
									bwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * fromToIntersection.Count;
								}
							}
							else if (!fromIn && !toIn && pieceCount > 0) // --
							{
								// Въезжаем в зону всё равно
								fwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * pieceCount;
								bwdPenalty += (zoneObstacle.EnterZonePenalty + zoneObstacle.ExitZonePenalty) * pieceCount;
							}
						}
					}
					else
					{
						// A plain polygon obstacle charges the same flat Penalty in both
						// directions.
						fwdPenalty = obstacle.Penalty;
						bwdPenalty = obstacle.Penalty;
					}
					// This runs even when both penalties are zero, which still creates a cache
					// entry, so CalcEdgePartWeight will recheck this edge.
					_ApplyPenalty(i, fwdPenalty, bwdPenalty);
				}
			}
		}

		private void _ObstaclesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Throws if the list changes between Begin and End.
			if (_IsCalculating)
			{
				throw new Exception("Коллекция препятствий изменена во время расчёта");
			}

			_IsObstaclesChanged = true;
		}

		private bool _IsObstaclesChanged;
		private bool _IsCalculating;

		private void _ApplyPenalty(int edgeIndex, double fwdPenalty, double bwdPenalty)
		{
			EdgeBlockage eb;
			// Penalties from several obstacles on one edge add up, so 5 and then 3 give 8, stored
			// as float.
			if (_EdgeBlockages.TryGetValue(edgeIndex, out eb))
			{
				eb.FwdPenalty += (float)fwdPenalty;
				eb.BwdPenalty += (float)bwdPenalty;
				// Writes the changed copy back into the dictionary.
				_EdgeBlockages[edgeIndex] = eb;
			}
			else
			{
				_EdgeBlockages[edgeIndex] = new EdgeBlockage()
				{
					FwdPenalty = (float)fwdPenalty,
					BwdPenalty = (float)bwdPenalty,
				};
			}
		}
	}
}
