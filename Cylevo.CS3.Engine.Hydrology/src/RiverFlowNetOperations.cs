/*
 * Edits and inspects river networks made of RiverNetSegment edges between RiverNetJoint nodes,
 * where each joint holds arrays of its inflow and outflow segments. Union welds joints that sit on
 * the same point, drops self-loop segments and duplicated outflows, recomputes joint offsets along
 * the flow and returns the segments topologically sorted. Cut trims a sorted network where it
 * meets multi-polyline cut geometries and removes what lies downstream of each trimmed segment.
 * Both work through one shared instance whose dictionary, queues and sets are scratch state, so
 * the public entry points lock that instance. Static helpers check that inflow and outflow arrays
 * mirror each other, find joints, test ordering and round-trip a network through JSON.
 */
using Cylevo.CS3.Engine.Common;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.CS3.Model.Hydrology;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Cylevo.CS3.Engine.Hydrology {
	public class RiverFlowNetOperations {
		public static RiverNetSegment[] Union(IEnumerable<RiverNetSegment> segments) {
			// The lock serializes callers because DoUnion fills and clears the instance's shared
			// _Joints and offset queues; the joints and segments passed in are rewired in place.
			lock (_Instance) {
				return _Instance.DoUnion(segments);
			}
		}

		public static RiverNetSegment[] Union(IEnumerable<IEnumerable<RiverNetSegment>> riverNets) {
			lock (_Instance) {
				// Flattens all nets into one sequence, so joints from different nets that sit on
				// the same point are welded together.
				return _Instance.DoUnion(riverNets.SelectMany(riverNet => riverNet));
			}
		}

		public static RiverNetSegment[] Cut(IEnumerable<RiverNetSegment> segments, IEnumerable<Primitive> cutGeometries) {
			lock (_Instance) {
				// The list copy is what DoCut reorders and shrinks; the joint and segment objects
				// themselves are still edited in place.
				return _Instance.DoCut(segments.ToList(), cutGeometries.ToArray());
			}
		}

		public static void CheckIntegrity(IEnumerable<RiverNetSegment> segments) {
			CheckIntegrity(GetJoints(segments));
		}

		/// <summary>
		/// Throws a bare Exception when a segment listed at a joint points to a different joint, or
		/// does not appear exactly once in both its start's outflow array and its end's inflow
		/// array.
		/// </summary>
		public static void CheckIntegrity(IEnumerable<RiverNetJoint> joints) {
			foreach (var joint in joints) {
				if (joint.OutflowSegments != null) {
					foreach (var segment in joint.OutflowSegments) {
						if (segment.Start != joint) {
							throw new Exception();
						}
						if (segment.Start.OutflowSegments.Count(sgm => sgm == segment) != 1) {
							throw new Exception();
						}
						if (segment.End.InflowSegments.Count(sgm => sgm == segment) != 1) {
							throw new Exception();
						}
					}
				}
				if (joint.InflowSegments != null) {
					foreach (var segment in joint.InflowSegments) {
						if (segment.End != joint) {
							throw new Exception();
						}
						if (segment.Start.OutflowSegments.Count(sgm => sgm == segment) != 1) {
							throw new Exception();
						}
						if (segment.End.InflowSegments.Count(sgm => sgm == segment) != 1) {
							throw new Exception();
						}
					}
				}
			}
		}

		/// <summary>
		/// The set keeps each joint once even when many segments share it; the result is ordered by
		/// Index, not by input order.
		/// </summary>
		public static RiverNetJoint[] GetJoints(IEnumerable<RiverNetSegment> segments) {
			var joints = new HashSet<RiverNetJoint>();

			foreach (var segment in segments) {
				joints.Add(segment.Start);
				joints.Add(segment.End);
			}
			
			return joints.OrderBy(joint => joint.Index).ToArray();
		}

		/// <summary>
		/// Ties keep the first joint found because the comparison is strict; with no segments the
		/// result is null and distance is positive infinity.
		/// </summary>
		public static RiverNetJoint GetNearestJoint(IEnumerable<RiverNetSegment> segments, PointD point, out double distance) {
			var minDistance = double.PositiveInfinity;
			RiverNetJoint minJoint = null;

			foreach (var segment in segments) {
				var startDistance = _Distance(segment.Start.Point, point);
				if (startDistance < minDistance) {
					minDistance = startDistance;
					minJoint = segment.Start;
				}
				
				var endDistance = _Distance(segment.End.Point, point);
				if (endDistance < minDistance) {
					minDistance = endDistance;
					minJoint = segment.End;
				}
			}

			distance = minDistance;
			return minJoint;
		}

		public static RiverNetJoint GetNearestJoint(IEnumerable<RiverNetSegment> segments, PointD point) {
			return GetNearestJoint(segments, point, out var distance);
		}

		/// <summary>
		/// Segments come out in order of first sighting while walking the joints, inflows before
		/// outflows at each joint; a segment reachable from two joints is listed once.
		/// </summary>
		public static RiverNetSegment[] GetSegments(IEnumerable<RiverNetJoint> riverJoints) {
			var sortedSegments = new List<RiverNetSegment>();
			var visitedSegments = new HashSet<RiverNetSegment>();

			foreach (var joint in riverJoints) {
				if (joint.InflowSegments != null) {
					foreach (var segment in joint.InflowSegments) {
						if (visitedSegments.Add(segment)) {
							sortedSegments.Add(segment);
						}
					}
				}
				if (joint.OutflowSegments != null) {
					foreach (var segment in joint.OutflowSegments) {
						if (visitedSegments.Add(segment)) {
							sortedSegments.Add(segment);
						}
					}
				}
			}
			return sortedSegments.ToArray();
		}

		/// <summary>
		/// Numbers each joint when it is first met, start before end within a segment, and fails if
		/// a segment's end was numbered earlier than its start. Example: [A→B, B→C] numbers A0, B1,
		/// C2 and passes; [B→C, A→B] numbers B0, C1, then A2, and A→B fails because 0 &lt; 2.
		/// </summary>
		public static bool IsTopologicallySorted(IList<RiverNetSegment> segments) {
			var orders = new Dictionary<RiverNetJoint, int>();

			for (var index = 0; index < segments.Count; ++index) {
				var segment = segments[index];

				if (!orders.TryGetValue(segment.Start, out var startOrder)) {
					startOrder = orders.Count;
					orders[segment.Start] = startOrder;
				}

				if (!orders.TryGetValue(segment.End, out var endOrder)) {
					endOrder = orders.Count;
					orders[segment.End] = endOrder;
				}
				if (endOrder < startOrder) {
					return false;
				}
			}
			return true;
		}

		public static void WriteToJson(TextWriter textWriter, IList<RiverNetSegment> segments) {
			// Disposing the JsonTextWriter also closes textWriter, since Json.NET's CloseOutput
			// defaults to true.
			using (var jsonWriter = new JsonTextWriter(textWriter) { Formatting = Formatting.Indented }) {
				WriteToJson(jsonWriter, segments);
			}
		}

		public static void WriteToJson(JsonWriter jsonWriter, IList<RiverNetSegment> segments) {
			var joints = GetJoints(segments);

			jsonWriter.WriteStartObject();
			{
				// Maps each joint to its position in the written "joints" array; segments refer to
				// joints by that position, not by Index.
				var jointsIndices = new Dictionary<RiverNetJoint, int>();
				jsonWriter.WritePropertyName("joints");
				jsonWriter.WriteStartArray();
				{
					var jointIndex = 0;

					foreach (var join in joints) {
						jsonWriter.WriteStartObject();
						{
							jsonWriter.WritePropertyName("point");
							jsonWriter.WriteStartArray();
							jsonWriter.WriteValue(join.Point.X);
							jsonWriter.WriteValue(join.Point.Y);
							jsonWriter.WriteEndArray();

							jsonWriter.WritePropertyName("index");
							jsonWriter.WriteValue(join.Index);

							// The "offset" property is omitted for joints without an offset, and
							// ReadFromJson reads a missing property back as null.
							if (join.Offset.HasValue) {
								jsonWriter.WritePropertyName("offset");
								jsonWriter.WriteValue(join.Offset);
							}
						}
						jsonWriter.WriteEndObject();

						jointsIndices[join] = jointIndex++;
					}
				}
				jsonWriter.WriteEndArray();

				jsonWriter.WritePropertyName("segments");
				jsonWriter.WriteStartArray();
				foreach (var segment in segments) {
					jsonWriter.WriteStartObject();
					{
						jsonWriter.WritePropertyName("id");
						jsonWriter.WriteValue(segment.MapObject.Id);

						jsonWriter.WritePropertyName("geometry");
						jsonWriter.WriteValue(segment.Geometry.ToWkt());

						jsonWriter.WritePropertyName("start");
						jsonWriter.WriteValue(jointsIndices[segment.Start]);

						jsonWriter.WritePropertyName("end");
						jsonWriter.WriteValue(jointsIndices[segment.End]);

						jsonWriter.WritePropertyName("riverNameOrId");
						jsonWriter.WriteValue(segment.RiverNameOrId);

						jsonWriter.WritePropertyName("length");
						jsonWriter.WriteValue(segment.Length);
					}
					jsonWriter.WriteEndObject();
				}
				jsonWriter.WriteEndArray();
			}
			jsonWriter.WriteEndObject();
		}

		/// <summary>
		/// Inverse of WriteToJson: joints are rebuilt by array position, then each segment is wired
		/// into its start's outflow and end's inflow arrays in file order. The "riverNameOrId" and
		/// "length" properties are not read here.
		/// </summary>
		public static RiverNetSegment[] ReadFromJson(JObject jObject) {
			var jJoints = (JArray)jObject["joints"];
			var jSegments = (JArray)jObject["segments"];

			var joints = new RiverNetJoint[jJoints.Count];
			for (int index = 0; index < jJoints.Count; ++index) {
				var jJoint = jJoints[index];
				var jPoint = (JArray)jJoint["point"];
				var joint = new RiverNetJoint {
					Index = jJoint["index"].Value<int>(),
					Point = new PointD(jPoint[0].Value<double>(), jPoint[1].Value<double>()),
					Offset = jJoint["offset"]?.Value<double>()
				};
				joints[index] = joint;
			}

			var segments = new RiverNetSegment[jSegments.Count];
			for (int index = 0; index < jSegments.Count; ++index) {
				var jSegment = jSegments[index];
				var segment = new RiverNetSegment();
				// The id is parsed as a long and stored back as its decimal string, so only
				// numeric ids survive a write and read.
				var id = jSegment["id"].Value<long>();
				var geometry = Primitive.FromWkt(jSegment["geometry"].Value<string>());
				segment.MapObject = new MapObject(geometry) { Id = id.ToString() };
				var startIndex = jSegment["start"].Value<int>();
				segment.Start = joints[startIndex];
				var endIndex = jSegment["end"].Value<int>();
				segment.End = joints[endIndex];

				if (segment.Start.OutflowSegments == null) {
					segment.Start.OutflowSegments = new RiverNetSegment[] { segment };
				}
				else {
					// Arrays are copied on each append, matching the copy-on-change style of the
					// instance helpers.
					segment.Start.OutflowSegments = segment.Start.OutflowSegments.Append(segment).ToArray();
				}
				if (segment.End.InflowSegments == null) {
					segment.End.InflowSegments = new RiverNetSegment[] { segment };
				}
				else {
					segment.End.InflowSegments = segment.End.InflowSegments.Append(segment).ToArray();
				}
				segments[index] = segment;
			}

			return segments;
		}

		private static double _Distance(PointD first, PointD second) {
			var deltaX = second.X - first.X;
			var deltaY = second.Y - first.Y;

			return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
		}

		/// <summary>
		/// Welds joints by point, drops self-loops, checks integrity, removes duplicate outflows,
		/// recomputes offsets and collects the sorted segments; _Joints is cleared even when a step
		/// throws.
		/// </summary>
		protected RiverNetSegment[] DoUnion(IEnumerable<RiverNetSegment> segments) {
			try {
				foreach (var segment in segments) {
					_AddJoint(segment.Start);
					_AddJoint(segment.End);

					// Checked after both _AddJoint calls, because welding can re-point Start or
					// End so that a segment starts and ends on the same joint.
					if (segment.Start == segment.End) {
						_RemoveSegment(segment);
					}
				}
				CheckIntegrity(_Joints.Values);

				foreach (var joint in _Joints.Values) {
					if (joint.OutflowSegments != null) {
						_RemoveDuplicatedOutflowSegments(joint);
					}
				}

				_RecalculateJoinOffsets();

				return _GetSegments(_Joints.Values);
			}
			finally {
				_Joints.Clear();
			}
		}

		/// <summary>
		/// Needs the list topologically sorted, so downstream segments come after the one being cut
		/// and can be removed without moving the loop's index. Segments whose geometry meets a cut
		/// are trimmed to the piece nearest their start, or dropped with their downstream tail;
		/// untouched segments mark their joints as outer.
		/// </summary>
		protected RiverNetSegment[] DoCut(List<RiverNetSegment> segments, Primitive[] cutGeometries) {
			if (!IsTopologicallySorted(segments)) {
				RiverNetTopologicalSorter.Instance.Sort(segments);
			}
			if (cutGeometries.Any(geometry => geometry.GeometryType != GeometryType.MultiPolyline)) {
				throw new NotImplementedException();
			}
			CheckIntegrity(segments);
			var outerJoints = new HashSet<RiverNetJoint>();

			// The index advances inside the branches, because removing a segment shifts the next
			// one into the current slot.
			for (int segmentIndex = 0; segmentIndex < segments.Count;) {
				var segment = segments[segmentIndex];
				var segmentGeometry = segment.Geometry;
				var isCut = false;
				var segmentStart = segment.Start.Point;
				var minDistance = 0.0;

				// Each intersecting cut is subtracted in turn, and after each one only the piece
				// nearest the segment's start point is kept for the next cut.
				foreach (var cutGeometry in cutGeometries) {
					if (segment.Geometry.IntersectsWith(cutGeometry)) {
						isCut = true;
						var segmentSubtract = PrimitiveOp.Substruction(segmentGeometry, cutGeometry);
						var splittedGeometries = _Split(segmentSubtract);
						minDistance = double.PositiveInfinity;
						segmentGeometry = null;
						
						for (var index = 0; index < splittedGeometries.Length; ++index) {
							var distance = PrimitiveOp.GetDistance(out var _, segmentStart.ToPointF(), splittedGeometries[index]);
							if (distance < minDistance) {
								minDistance = distance;
								segmentGeometry = splittedGeometries[index];
							}
						}
					}
				}
				
				if (!isCut) {
					outerJoints.Add(segment.Start);
					outerJoints.Add(segment.End);
					++segmentIndex;
				}
				else if (segmentGeometry != null && minDistance < EPS) {
					var headEnd = segment.End;
					var newSegmentObject = segment.MapObject.Clone();
					newSegmentObject.Geometry = segmentGeometry;
					// Holds the points of the first part of the kept geometry; its last point
					// becomes the new end joint.
					var segmentStartIndex = segmentGeometry[0].Points;
					var segmentHead = segment.Start;
					var segmentTail = new RiverNetJoint {
						Point = segmentStartIndex[segmentStartIndex.Length - 1]
					};

					_RemoveSegment(segment);

					var newSegment = new RiverNetSegment {
						MapObject = newSegmentObject,
						Start = segmentHead,
						End = segmentTail
					};

					segmentHead.OutflowSegments = _AddSegmentToArray(segmentHead.OutflowSegments, newSegment);
					segmentTail.InflowSegments = new RiverNetSegment[] { newSegment };
					if (segmentHead.Offset != null) {
						// newSegment.Length is the length of the kept piece only.
						segmentTail.Offset = segmentHead.Offset + newSegment.Length;
					}
					segments[segmentIndex] = newSegment;

					// Everything that flowed on from the old end joint is detached and removed
					// from the list, since the trimmed segment no longer reaches it.
					_RemoveTail(segments, headEnd);
					++segmentIndex;

					outerJoints.Add(newSegment.Start);
					outerJoints.Add(newSegment.End);

					CheckIntegrity(segments);
				}
				else if (_CheckForOuterJointsInHead(outerJoints, segment.Start)) {
					var tailEnd = segment.End;

					segments.RemoveAt(segmentIndex);
					_RemoveSegment(segment);
					_RemoveTail(segments, tailEnd);
				}
				else {
					++segmentIndex;
				}
			}
			
			CheckIntegrity(segments);
			return segments.ToArray();
		}

		/// <summary>
		/// Registers a joint by point; if another joint already sits on an equal point, that one
		/// survives and absorbs this joint's segments, so segments are re-pointed before the arrays
		/// are merged. The absorbed joint ends with no segments.
		/// </summary>
		private void _AddJoint(RiverNetJoint joint) {
			if (!_Joints.TryGetValue(joint.Point, out var other)) {
				_Joints.Add(joint.Point, joint);
				return;
			}
			if (joint == other) {
				return;
			}
			var firstOffset = other.Offset;
			var secondOffset = joint.Offset;

			// Offsets merge to the larger value when both are set; a set incoming offset replaces
			// a missing one, otherwise the survivor's offset stays.
			if (firstOffset != null && secondOffset != null) {
				other.Offset = Math.Max((double)firstOffset, (double)secondOffset);
			} else if (secondOffset != null) {
				other.Offset = (double)secondOffset;
			}

			// ReSharper disable once AssignNullToNotNullAttribute
			// ReSharper disable once PossibleNullReferenceException
			if (joint.InflowSegments != null) {
				foreach (var inflowSegment in joint.InflowSegments) {
					inflowSegment.End = other;
				}
			}
			// ReSharper disable once PossibleNullReferenceException
			if (joint.OutflowSegments != null) {
				foreach (var outflowSegment in joint.OutflowSegments) {
					outflowSegment.Start = other;
				}
			}
			other.InflowSegments = _MergeSegmentArrays(other.InflowSegments, joint.InflowSegments);
			other.OutflowSegments = _MergeSegmentArrays(other.OutflowSegments, joint.OutflowSegments);

			joint.InflowSegments = null;
			joint.OutflowSegments = null;
		}

		/// <summary>
		/// An outflow is a duplicate when it has the same MapObject.Id and the same End as an
		/// earlier one. Removing it replaces joint.OutflowSegments with a shorter array, so the
		/// loop rereads the array and secondIndex stays put to test the element that moved in.
		/// </summary>
		private void _RemoveDuplicatedOutflowSegments(RiverNetJoint joint) {
			// ReSharper disable once ForCanBeConvertedToForeach
			for (var firstIndex = 0; firstIndex < joint.OutflowSegments.Length; ++firstIndex) {
				var firstSegment = joint.OutflowSegments[firstIndex];
				var secondIndex = firstIndex + 1;

				while (secondIndex < joint.OutflowSegments.Length) {
					var secondSegment = joint.OutflowSegments[secondIndex];

					if (firstSegment.MapObject.Id == secondSegment.MapObject.Id && firstSegment.End == secondSegment.End) {
						_RemoveSegment(secondSegment);
					} else {
						++secondIndex;
					}
				}
			}
		}

		/// <summary>
		/// Unlinks the segment from both its joints; it is not removed from any list of segments.
		/// </summary>
		private void _RemoveSegment(RiverNetSegment segment) {
			segment.Start.OutflowSegments = _RemoveSegment(segment.Start.OutflowSegments, segment);
			segment.End.InflowSegments = _RemoveSegment(segment.End.InflowSegments, segment);
		}

		/// <summary>
		/// When one side is null or empty the other array is returned as is, without copying; both
		/// null gives null, and an empty first with a null second also gives null.
		/// </summary>
		private RiverNetSegment[] _MergeSegmentArrays(RiverNetSegment[] firstArray, RiverNetSegment[] secondArray) {
			if (firstArray == null && secondArray == null) {
				return null;
			}
			if (firstArray == null || firstArray.Length == 0) {
				return secondArray;
			}
			if (secondArray == null || secondArray.Length == 0) {
				return firstArray;
			}
			var result = new RiverNetSegment[firstArray.Length + secondArray.Length];
			
			firstArray.CopyTo(result, 0);
			secondArray.CopyTo(result, firstArray.Length);

			return result;
		}

		private RiverNetSegment[] _AddSegmentToArray(RiverNetSegment[] segmentArray, RiverNetSegment segmentToAdd) {
			if (segmentArray == null) {
				return new [] { segmentToAdd };
			}

			var newArray = new RiverNetSegment[segmentArray.Length + 1];
			segmentArray.CopyTo(newArray, 0);
			newArray[segmentArray.Length] = segmentToAdd;
			return newArray;
		}

		/// <summary>
		/// Expects a non-null array, since Array.IndexOf throws on null. Removes only the first
		/// occurrence and returns the same array when the segment is absent, otherwise a new array
		/// one shorter.
		/// </summary>
		private RiverNetSegment[] _RemoveSegment(RiverNetSegment[] segments, RiverNetSegment segmentToRemove) {
			var indexOfSegmentToRemove = Array.IndexOf(segments, segmentToRemove);

			if (indexOfSegmentToRemove == -1) {
				return segments;
			}
			var newArray = new RiverNetSegment[segments.Length - 1];

			if (indexOfSegmentToRemove > 0) {
				Array.Copy(segments, 0, newArray, 0, indexOfSegmentToRemove);
			}
			if (indexOfSegmentToRemove < segments.Length - 1) {
				Array.Copy(
					segments, indexOfSegmentToRemove + 1,
					newArray, indexOfSegmentToRemove,
					segments.Length - indexOfSegmentToRemove - 1
				);
			}
			return newArray;
		}

		/// <summary>
		/// A segment sits in its start's outflow array, so collecting outflows finds each linked
		/// segment; Distinct guards against repeats before the sort.
		/// </summary>
		private RiverNetSegment[] _GetSegments(IEnumerable<RiverNetJoint> joints) {
			var segments = (from joint in joints
			                where joint.OutflowSegments != null
			                from segment in joint.OutflowSegments
			                select segment
			               ).Distinct().ToArray();

			RiverNetTopologicalSorter.Instance.Sort(segments);
			return segments;
		}

		/// <summary>
		/// Each joint is handled in exactly one component, because _VisitedJoints persists across
		/// components until the finally block.
		/// </summary>
		private void _RecalculateJoinOffsets() {
			try {
				foreach (var joint in _Joints.Values) {
					if (!_VisitedJoints.Contains(joint)) {
						_RecalculateJoinOffsetsInComponent(joint);
					}
				}
			}
			finally {
				_InflowQueue.Clear();
				_OutflowQueue.Clear();
				_VisitedJoints.Clear();
				_ComponentJoints.Clear();
			}
		}

		/// <summary>
		/// Walks the whole connected component in both directions from startJoint, which gets
		/// offset 0; a joint is fixed at its first dequeue. Downstream joints get offset plus
		/// segment length and upstream joints offset minus length. Then every joint is shifted by
		/// the largest old-minus-new offset. Example: A had 10 and gets 0, B one 4-long segment
		/// downstream had 12 and gets 4; the shift is max(10, 8) = 10, so A becomes 10 and B 14.
		/// </summary>
		private void _RecalculateJoinOffsetsInComponent(RiverNetJoint startJoint) {
			_ComponentJoints.Clear();
			_OutflowQueue.Enqueue(0.0, startJoint);
			
			var maxOffset = double.NegativeInfinity;
			double currentOffset;
			RiverNetJoint currentJoint;

			while (true) {
				// Pending upstream joints are always taken before downstream ones.
				if (_InflowQueue.Count > 0) {
					_InflowQueue.Dequeue(out currentOffset, out currentJoint);
					// Inflow priorities are stored negated, so the real offset is restored here
					// and the inflow queue releases joints in the reverse order to the outflow
					// queue.
					currentOffset = -currentOffset;
				}
				else if (_OutflowQueue.Count > 0) {
					_OutflowQueue.Dequeue(out currentOffset, out currentJoint);
				}
				else {
					break;
				}

				if (!_VisitedJoints.Contains(currentJoint)) {
					_VisitedJoints.Add(currentJoint);
					_ComponentJoints.Add(currentJoint);
					var jointOffset = currentJoint.Offset;

					if (jointOffset != null) {
						// Measures how far the new relative offset falls below the joint's
						// previous offset; only joints that had an offset take part.
						var calculatedMaxOffset = (double)jointOffset - currentOffset;
						if (calculatedMaxOffset > maxOffset) {
							maxOffset = calculatedMaxOffset;
						}
					}
					currentJoint.Offset = currentOffset;

					if (currentJoint.OutflowSegments != null) {
						foreach (var outflowSegment in currentJoint.OutflowSegments) {
							_OutflowQueue.Enqueue(currentOffset + outflowSegment.Length, outflowSegment.End);
						}
					}
					if (currentJoint.InflowSegments != null) {
						foreach (var inflowSegment in currentJoint.InflowSegments) {
							_InflowQueue.Enqueue(-(currentOffset - inflowSegment.Length), inflowSegment.Start);
						}
					}
				}
			}
			// When no joint in the component had an offset, the maximum stays negative infinity
			// and the offsets remain relative to startJoint.
			if (!double.IsInfinity(maxOffset)) {
				Debug.WriteLine("RecalculateOffsets: ViGrow {0}", maxOffset);
				foreach (var joint in _ComponentJoints) {
					joint.Offset += maxOffset;	// поднимаем отметки воды везде на максимальный перепад
				}
			}
		}

		/// <summary>
		/// Turns each part of a multi-part geometry into its own polyline in the same coordinate
		/// system.
		/// </summary>
		private Primitive[] _Split(Primitive geometry) {
			var geometries = new Primitive[geometry.Count];

			for (var index = 0; index < geometry.Count; ++index) {
				geometries[index] = PrimitiveFactory.Polyline(geometry.CoordinateSystemCode, geometry[index].Points);
			}
			return geometries;
		}

		/// <summary>
		/// Removes every segment downstream of startJoint from the graph and the list: extra
		/// outflows are removed and followed recursively, and the first outflow is followed in the
		/// loop.
		/// </summary>
		private void _RemoveTail(IList<RiverNetSegment> segments, RiverNetJoint startJoint) {

			for (var joint = startJoint; joint != null; ) {
				// This local array stays intact while segments are removed, because _RemoveSegment
				// swaps in new arrays rather than editing this one.
				var outflowSegments = joint.OutflowSegments;

				if (outflowSegments == null) {
					joint = null;
					continue;
				}
				for (var segmentIndex = 1; segmentIndex < outflowSegments.Length; ++segmentIndex) {
					var segment = outflowSegments[segmentIndex];
					var tailEnd = segment.End;

					_RemoveSegment(segment);
					segments.Remove(segment);
					_RemoveTail(segments, tailEnd);
				}
				if (outflowSegments.Length == 0) {
					joint = null;
					continue;
				}
				var firstSegment = outflowSegments[0];
				joint = firstSegment.End;
				segments.Remove(firstSegment);
				_RemoveSegment(firstSegment);
			}
		}

		/// <summary>
		/// Walks upstream from the given joint through inflow segments and reports whether any
		/// joint on the way is in outerJoints.
		/// </summary>
		private bool _CheckForOuterJointsInHead(HashSet<RiverNetJoint> outerJoints, RiverNetJoint endJoint) {
			if (outerJoints.Contains(endJoint)) {
				return true;
			}
			if (endJoint.InflowSegments == null) {
				return false;
			}
			foreach (var inflowSegment in endJoint.InflowSegments) {
				if (_CheckForOuterJointsInHead(outerJoints, inflowSegment.Start)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Point-to-joint map that DoUnion fills through _AddJoint and always clears when it ends.
		/// </summary>
		private Dictionary<PointD, RiverNetJoint> _Joints = new Dictionary<PointD, RiverNetJoint>();
		/// <summary>
		/// These queues and collections are scratch state for the offset walk;
		/// _RecalculateJoinOffsets clears them in its finally block.
		/// </summary>
		private PriorityQueue<double, RiverNetJoint> _InflowQueue = new PriorityQueue<double, RiverNetJoint>();
		private PriorityQueue<double, RiverNetJoint> _OutflowQueue = new PriorityQueue<double, RiverNetJoint>();
		private List<RiverNetJoint> _ComponentJoints = new List<RiverNetJoint>();
		private HashSet<RiverNetJoint> _VisitedJoints = new HashSet<RiverNetJoint>();

		/// <summary>
		/// The single instance whose scratch state the static entry points share and lock on.
		/// </summary>
		private static readonly RiverFlowNetOperations _Instance = new RiverFlowNetOperations();

		/// <summary>
		/// Largest distance allowed between a segment's start point and the piece kept after a cut
		/// for that piece to replace the segment.
		/// </summary>
		private const double EPS = 1.0;
	}
}
