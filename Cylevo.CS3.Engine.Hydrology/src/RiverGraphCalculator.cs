/*
 * Turns river geometry into a flat array of RiverVertex records placed Step apart along the lines.
 * Next indices link each vertex to the one downstream. At joints where chains meet or split,
 * Branch indices link the vertices that share that point into a closed ring. FromRiverNet sorts
 * the segments and merges runs that pass through one-inflow, one-outflow joints into chains.
 * _AddVerticesChain places each chain's interior vertices and shares joint vertices through
 * _JointVertices. Both public methods fill the instance list _Vertices, set levels from ReliefGrid
 * and clear the shared state in finally, so an instance serves one call at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Cylevo.CS3.Model.Hydrology;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;


namespace Cylevo.CS3.Engine.Hydrology
{
	/// <summary>
	/// Расчёт графа дискретизированного представления гидросети
	/// </summary>
	public partial class RiverGraphCalculator
	{
		/// <summary>
		/// Spacing between neighbouring vertices, in the units of the geometry's coordinates; it is
		/// also stored as DistanceToNext of each evenly spaced vertex.
		/// </summary>
		public double Step { get; set; } = 50;

		/// <summary>
		/// Optional; when null, vertex levels are left as they are.
		/// </summary>
		public IGrid ReliefGrid { get; set; }

		/// <summary>
		/// Samples a single segment with GetPoints(Step) and chains the samples in order; no joint
		/// vertices or Branch rings are made here.
		/// </summary>
		public RiverVertex[] FromRiverSegment(RiverNetSegment riverSegment)
		{
			try
			{
				long riverId = long.Parse(riverSegment.MapObject.Id);

				_Vertices.AddRange(riverSegment.Geometry.GetPoints(Step).Select(point => new RiverVertex
				{
					Point = point,
					RiverId = riverId,
					Branch = -1,
					Next = -1,

				}));

				double distanceAccumulator1 = 0;
				// Every vertex but the last gets Next = i + 1 and position i * Step, e.g. vertex 3
				// sits at 150 with Step 50; the last vertex keeps Next = -1 as the line's end.
				for (int i = 0; i < _Vertices.Count - 1; i++)
				{
					var vertex = _Vertices[i];

					vertex.DistanceToNext = (float)Step;
					vertex.Next = i + 1;
					vertex.PositionOnSegment = (float)distanceAccumulator1;
					_Vertices[i] = vertex;

					distanceAccumulator1 += Step;
				}

				_AssignLevelsByRelief(_Vertices);

				return _Vertices.ToArray();
			}
			finally
			{
				// The list is emptied even when parsing the id or sampling throws, so the next
				// call starts again at index 0.
				_Vertices.Clear();
			}
		}

		public RiverVertex[] FromRiverNet(IEnumerable<RiverNetSegment> riverSegments)
		{
			List<RiverNetSegment> segmentChain = new List<RiverNetSegment>();

			try
			{
				var riverSegmentsArray = riverSegments.ToArray();
				RiverNetTopologicalSorter.Instance.Sort(riverSegmentsArray);

				var usedSegments = new HashSet<RiverNetSegment>();
				for (int i = 0; i < riverSegmentsArray.Length; i++)
				{
					RiverNetSegment parentSegment = riverSegmentsArray[i];
					// Zero length is checked before the used-segment test, so it applies to every
					// segment of the input array.
					if (GeoOp.Length(parentSegment.Geometry) == 0)
					{
						throw new ArgumentException("Не должно быть сегментов реки нулевой длины",
							nameof(riverSegments));
					}

					// A segment already merged into an earlier chain is skipped so that its
					// vertices are not added twice.
					if (usedSegments.Contains(parentSegment))
					{
						continue;
					}

					while (true)
					{
						usedSegments.Add(parentSegment);
						segmentChain.Add(parentSegment);

						// A chain grows only through joints with exactly one inflow and one
						// outflow; at a confluence, split or mouth it stops, and the next segment
						// starts its own chain with a joint vertex.
						if (parentSegment.End.OutflowSegments == null ||
							parentSegment.End.OutflowSegments.Length != 1 ||
							parentSegment.End.InflowSegments.Length != 1)
						{
							break;
						}

						var nextSegment = parentSegment.End.OutflowSegments.Single();
						parentSegment = nextSegment;
					}

					_AddVerticesChain(segmentChain);
					segmentChain.Clear();
				}

				_AssignLevelsByRelief(_Vertices);

				return _Vertices.ToArray();
			}
			finally
			{
				_Vertices.Clear();
				// Joint indices point into this call's list, so they must not survive into the
				// next call.
				_JointVertices.Clear();
			}
		}
		
		private void _AssignLevelsByRelief(List<RiverVertex> vertices)
		{
			if (ReliefGrid == null)
			{
				return;
			}

			for (int i = 0; i < vertices.Count; i++)
			{
				var vertex = vertices[i];

				if (ReliefGrid.Contains(vertex.Point) == false)
				{
					continue;
				}

				var level = _GetMinLevel(vertex.Point);
				if (!double.IsNaN(level))
				{
					vertex.Level = (float)level;
				}

				vertices[i] = vertex;
			}
		}

		/// <summary>
		/// Places vertices every Step along the joined polylines of the chain, measured from the
		/// start joint, so the spacing carries across segment boundaries.
		/// </summary>
		private void _AddVerticesChain(List<RiverNetSegment> segmentChain)
		{
			double distanceToNextValue = Step;
			double distanceAccumulator = 0;
			PointF lastPoint = PointF.Empty;

			int verticesCount = _Vertices.Count;
			_AddStartJointVertex(segmentChain.First());
			int firstInteriorIndex = _Vertices.Count;
			// startIndex is the chain's first vertex: either the one just appended, or the
			// existing end vertex that _AddStartJointVertex reused in place.
			int startIndex = firstInteriorIndex > verticesCount ? verticesCount : _JointVertices[segmentChain.First().Start];

			foreach (var river in segmentChain)
			{
				double partAccumulator = 0;
				// Only the first part of each geometry is walked.
				var riverPoints = river.Geometry[0].Points;
				long riverId = long.Parse(river.MapObject.Id);

				lastPoint = riverPoints[0];
				for (int i = 1, count = riverPoints.Length; i < count; i++)
				{
					var part0 = lastPoint;
					lastPoint = riverPoints[i];

					double xDistanceToNext = lastPoint.X - part0.X;
					double yDistanceToNext = lastPoint.Y - part0.Y;
					double distance = _Len(xDistanceToNext, yDistanceToNext);

					// distanceToNextValue is the next vertex's offset from this segment's start
					// and partAccumulator is the length already walked, so the vertex falls inside
					// the current piece and is interpolated along it.
					while (distanceToNextValue < partAccumulator + distance)
					{
						var vertexPoint = new PointD(
							part0.X + (distanceToNextValue - partAccumulator) * xDistanceToNext / distance,
							part0.Y + (distanceToNextValue - partAccumulator) * yDistanceToNext / distance);

						int currentIndex = _Vertices.Count;
						// Next points at the slot after this vertex, which holds either the
						// following interior vertex or the end joint vertex.
						_Vertices.Add(new RiverVertex
						{
							Point = vertexPoint,
							DistanceToNext = (float)Step,
							PositionOnSegment = (float)distanceToNextValue,
							RiverId = riverId,
							Next = currentIndex + 1,
							Branch = -1
						});

						distanceToNextValue += Step;
					}

					partAccumulator += distance;
				}

				// Rebases the pending offset onto the next segment: with Step 50 and a segment 120
				// long, vertices land at 50 and 100, and the next one falls 30 into the following
				// segment.
				distanceToNextValue -= partAccumulator;
				distanceAccumulator = partAccumulator;
			}

			double remainingDistance;
			// distanceToNextValue is now how far past the chain end the next vertex would fall, so
			// the last gap is Step minus it. A gap of at most half a step is merged into the one
			// before by dropping the last vertex. For a chain 120 long, d = 30, so vertex 100 goes
			// and vertex 50 gets 70. For 140, d = 10 and vertex 100 keeps 40. With no interior
			// vertices, the start vertex gets the chain length.
			if (distanceToNextValue < Step * 0.5 || _Vertices.Count <= firstInteriorIndex)
			{
				remainingDistance = Step - distanceToNextValue;
			}
			else
			{
				remainingDistance = Step + Step - distanceToNextValue;
				_Vertices.RemoveAt(_Vertices.Count - 1);
			}

			int lastIndex = _Vertices.Count > firstInteriorIndex ? _Vertices.Count - 1 : startIndex;
			var temp = _Vertices[lastIndex];
			temp.DistanceToNext = (float)remainingDistance;
			_Vertices[lastIndex] = temp;

			// The end vertex takes the slot that the last remaining interior vertex's Next already
			// points to; its position is the length of the last segment.
			_AddEndJointVertex(segmentChain.Last(), distanceAccumulator);
		}

		/// <summary>
		/// A joint seen for the first time gets a new, registered vertex. If the registered vertex
		/// still has Next = -1, it is an upstream chain's end and is reused, so the flow continues
		/// through it. Otherwise the joint already has an outgoing chain, and a new vertex at the
		/// same point joins its Branch ring.
		/// </summary>
		private void _AddStartJointVertex(RiverNetSegment segment)
		{
			var joint = segment.Start;
			long riverId = long.Parse(segment.MapObject.Id);

			if (_JointVertices.TryGetValue(joint, out int vertexIndex))
			{
				var vertex = _Vertices[vertexIndex];
				if (vertex.Next == -1)
				{
					int nextIndex = _Vertices.Count;
					var temp = _Vertices[vertexIndex];

					temp.Next = nextIndex;
					temp.RiverId = long.Parse(segment.MapObject.Id);
					temp.PositionOnSegment = 0;
					temp.DistanceToNext = (float)Step;

					_Vertices[vertexIndex] = temp;

					return;
				}

				// Walks to the ring's last member, whose Branch is -1 or points back to the
				// registered vertex; with ring 5→20→5 it stops at 20, and a new vertex 31 then
				// closes it as 5→20→31→5.
				int baseIndex = vertexIndex;
				int previousIndex = baseIndex;
				vertex = _Vertices[previousIndex];
				while (vertex.Branch != -1)
				{
					previousIndex = vertex.Branch;
					vertex = _Vertices[previousIndex];
					if (vertex.Branch == baseIndex)
					{
						break;
					}
				}

				vertexIndex = _Vertices.Count;
				_Vertices.Add(new RiverVertex
				{
					Point = joint.Point,
					DistanceToNext = (float)Step,
					RiverId = riverId,
					PositionOnSegment = 0,
					Next = vertexIndex + 1,
					Branch = baseIndex
				});

				var previousVertex = _Vertices[previousIndex];
				previousVertex.Branch = vertexIndex;
				_Vertices[previousIndex] = previousVertex;

				return;
			}

			vertexIndex = _Vertices.Count;
			_Vertices.Add(new RiverVertex
			{
				Point = joint.Point,
				DistanceToNext = (float)Step,
				PositionOnSegment = 0,
				RiverId = riverId,
				Next = vertexIndex + 1,
				Branch = -1
			});
			_JointVertices[joint] = vertexIndex;
		}

		/// <summary>
		/// Every chain end gets its own vertex with Next = -1; the first one at a joint is
		/// registered and later ones join its ring, so two chains meeting at a joint give two
		/// linked vertices.
		/// </summary>
		private void _AddEndJointVertex(RiverNetSegment segment, double position)
		{
			var joint = segment.End;
			long riverId = long.Parse(segment.MapObject.Id);
			int vertexIndex = _Vertices.Count;
			var vertex = new RiverVertex
			{
				Point = joint.Point,
				DistanceToNext = 0,
				PositionOnSegment = (float)position,
				RiverId = riverId,
				Next = -1,
				Branch = -1,
			};
			
			if (_JointVertices.TryGetValue(joint, out int previousIndex))
			{
				int objectIndex = previousIndex;
				var vertexPrevious = _Vertices[objectIndex];
				while (vertexPrevious.Branch != -1)
				{
					objectIndex = vertexPrevious.Branch;
					vertexPrevious = _Vertices[objectIndex];
					if (vertexPrevious.Branch == previousIndex)
					{
						break;
					}
				}

				vertex.Branch = previousIndex;
				var temp = _Vertices[objectIndex];
				temp.Branch = vertexIndex;
				_Vertices[objectIndex] = temp;
			}
			else
			{
				_JointVertices.Add(joint, vertexIndex);
			}

			_Vertices.Add(vertex);
		}

		/// <summary>
		/// Working list for one build; Next and Branch values are indices into it.
		/// </summary>
		private List<RiverVertex> _Vertices = new List<RiverVertex>();
		/// <summary>
		/// Maps each joint to the first vertex created at it, which anchors that joint's Branch
		/// ring.
		/// </summary>
		private Dictionary<RiverNetJoint, int> _JointVertices = new Dictionary<RiverNetJoint, int>();

		private static double _Len(double dx, double dy)
		{
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Наименьшая высота рельефа в клетках 3x3 вокруг точки (русло лежит в понижении);
		/// клетки за пределами сетки пропускаются, NaN - если ни одной не нашлось.
		/// </summary>
		private double _GetMinLevel(PointD point)
		{
			int rowIndex = ReliefGrid.GetRowIndex(point);
			int colIndex = ReliefGrid.GetColIndex(point);

			double level = double.PositiveInfinity;

			for (int dr = -1; dr <= 1; dr++)
			{
				for (int dc = -1; dc <= 1; dc++)
				{
					if (!ReliefGrid.Contains(rowIndex + dr, colIndex + dc))
					{
						continue;
					}

					double l = ReliefGrid[rowIndex + dr, colIndex + dc];

					// A NaN cell fails this comparison and is ignored.
					if (l < level)
					{
						level = l;
					}
				}
			}

			return double.IsPositiveInfinity(level) ? double.NaN : level;
		}
	}
}
