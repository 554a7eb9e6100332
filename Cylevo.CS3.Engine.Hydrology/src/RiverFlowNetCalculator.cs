/*
 * Builds a graph of river line segments and the joints between them from a line layer read through
 * IGeoService, either traced downstream or upstream from a point, or taken whole within an extent.
 * Each public method first fills _Segments; the traced methods do this by a best-first search from
 * the line nearest the origin, keyed by accumulated length. _ConnectSegments then finds segment
 * ends lying within tolerance of each other by a spatial divide-and-conquer and links them through
 * shared joints, shortest gaps first, refusing any link that would close a cycle. _AddEndingJoints
 * gives every free end its own joint; the traced methods then give each joint a signed along-river
 * offset from the origin and drop whatever that walk never reached. All working state lives in
 * instance fields and is cleared in finally blocks, so one instance must not run two calculations
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class RiverFlowNetCalculator
    {
        /// <summary>
        /// Layer queried through the geo service; every object read from it is treated as a river
        /// line that flows from its first vertex to its last.
        /// </summary>
        public string RiverLayerName { get; set; } = "Реки (линия)";

        /// <summary>
        /// Largest gap at which a segment may become an extra outflow of an existing joint, or at
        /// which two existing joints are merged into one.
        /// </summary>
        public double SplitSearchTolerance { get; set; } = 100.0;

        /// <summary>
        /// Largest gap at which a segment may be added as one more inflow of a joint that already
        /// exists.
        /// </summary>
        public double JoinSearchTolerance { get; set; } = 1000.0;

        /// <summary>
        /// Limit on the length accumulated from the origin during the traced searches; a candidate
        /// whose running sum reaches this value is neither added nor expanded. Null removes the
        /// limit.
        /// </summary>
        public double? MaxSumLength { get; set; } = 100000.0;

        /// <summary>
        /// Used for every query and every distance or length measurement; _ConnectSegments requires
        /// a projected system and _GetSearchExtent rejects a geodetic one.
        /// </summary>
        public int CoordinateSystemCode { get; set; } = CommonSettings.Instance.DefaultCS;

        /// <summary>
        /// When true, the start segment is a clone whose geometry is cut at the point nearest the
        /// origin, so the segment begins or ends there rather than at the line's own vertex.
        /// </summary>
        public bool IsSplitStartSegment { get; set; } = false;

        /// <summary>
        /// Every joint in the result, including joints made for free ends, is created through this
        /// factory.
        /// </summary>
        public IRiverNetJointFactory RiverNetJointFactory { get; set; } = new RiverNetJointFactory<RiverNetJoint>();

        private const double MIN_SEGMENT_LENGTH = 1;

        /// <summary>
        /// Search frontier for the traced methods: the key is the length accumulated from the
        /// origin and the value is an index into _Segments.
        /// </summary>
        private PriorityQueue<float, int> _Queue = new PriorityQueue<float, int>();

        /// <summary>
        /// Joints of the graph being built; _ConnectSegments removes joints from it when it merges
        /// them, and _RemoveHangingSegments replaces it with a filtered copy.
        /// </summary>
        private List<RiverNetJoint> _Joints = new List<RiverNetJoint>();

        /// <summary>
        /// Segments of the current calculation. Link.From, Link.To and the queue values index into
        /// this list, so entries are only appended until _RemoveHangingSegments runs.
        /// </summary>
        private List<RiverNetSegment> _Segments = new List<RiverNetSegment>();

        /// <summary>
        /// Scratch list reused by _Merge and _Remove; their results are copied out with ToArray
        /// before the next reuse.
        /// </summary>
        private List<RiverNetSegment> _Tmp = new List<RiverNetSegment>();

        /// <summary>
        /// Depth-first stack shared by the three _IsReachable overloads, each of which clears it
        /// before use.
        /// </summary>
        private Stack<RiverNetSegment> _Stack = new Stack<RiverNetSegment>();

        /// <summary>
        /// Candidate end-to-end links. _FindSegmentLinks may fill it from two threads, so every
        /// addition takes a lock on it.
        /// </summary>
        private List<Link> _Links = new List<Link>();

        /// <summary>
        /// Ids of map objects already taken as segments, so a line found again from another segment
        /// end is not added a second time.
        /// </summary>
        private HashSet<string> _UsedIds = new HashSet<string>();

        /// <summary>
        /// Visited set for the _IsReachable walks, cleared at the start of each walk.
        /// </summary>
        private HashSet<RiverNetSegment> _UsedSegments = new HashSet<RiverNetSegment>();

        /// <summary>
        /// Traces the net downstream of origin and returns its joints ordered by offset, where the
        /// offset is the distance along the river from origin.
        /// </summary>
        public RiverNetJoint[] CalculateRiverOutflowNet(PointD origin, IGeoService geoService)
        {
            try
            {
                // The search radius covers both tolerances because the choice between joining and
                // splitting is made later, per link, in _ConnectSegments.
                double searchTolerance = Math.Max(this.SplitSearchTolerance, this.JoinSearchTolerance);


                // Add start segment

                RiverNetSegment? startSegment = null;
                double startOffset = 0;

                // A square extent of side 2 × radius centred on origin.
                var searchExtentCollection = this._GetSearchExtent(origin, searchTolerance, this.CoordinateSystemCode);
                var mapObjects = geoService.GetObjects(this.RiverLayerName, searchExtentCollection, this.CoordinateSystemCode);
                double minDistance = double.MaxValue;
                // Keeps the line that passes closest to origin within the radius; on equal
                // distance the earlier object stays, because the test is a strict less-than.
                foreach (var mapObject in mapObjects)
                {
                    // Пропускаем линии с нулевой или отрицательной длиной
                    if (GeoOp.Length(mapObject.Geometry) < 1) continue;

                    // Result.Distance is the gap from origin to the line, and Tail is the part of
                    // the line after the split point, which is the downstream part.
                    var result = GeoOp.SplitLine(mapObject.Geometry, origin, this.CoordinateSystemCode, true);
                    if (result.Distance <= searchTolerance && result.Distance < minDistance)
                    {
                        minDistance = result.Distance;
                        // The downstream remainder becomes the offset of the segment's end: for
                        // example, a 2000 m line split 1500 m from its head gives 500.
                        startOffset = GeoOp.Length(result.Tail);
                        if (this.IsSplitStartSegment)
                        {
                            // The clone's geometry is replaced by the tail, so the segment now
                            // starts at the split point and its length equals startOffset.
                            var newMapObject = mapObject.Clone();
                            newMapObject.Geometry = result.Tail;
                            startSegment = new RiverNetSegment() { MapObject = newMapObject };
                        }
                        else
                            startSegment = new RiverNetSegment() { MapObject = mapObject };
                    }
                }
                // If no line lies within the radius, every later step runs on empty lists and an
                // empty array is returned.
                if (startSegment != null)
                {
                    this._Segments.Add(startSegment);
                    this._UsedIds.Add(startSegment.MapObject.Id);
                    // The start segment is always at index 0 and is queued with the offset of its
                    // end.
                    this._Queue.Enqueue((float)startOffset, 0);
                }

                // Add other segments

                while (this._Queue.Count > 0)
                {
                    int segmentIndex;
                    float length;
                    // Each dequeued segment is expanded once; its key is the accumulated length to
                    // its last vertex.
                    this._Queue.Dequeue(out length, out segmentIndex);

                    PointD tail = this._Tail(this._Segments[segmentIndex].Geometry);

                    // Searches around the segment's last vertex for lines whose first vertex is
                    // near it, which are the lines that continue downstream.
                    searchExtentCollection = this._GetSearchExtent(tail, searchTolerance, this.CoordinateSystemCode);
                    mapObjects = geoService.GetObjects(this.RiverLayerName, searchExtentCollection, this.CoordinateSystemCode);
                    foreach (MapObject mapObject in mapObjects)
                    {
                        // The first path that reaches a map object claims it; a later, shorter
                        // path does not replace it.
                        if (!this._UsedIds.Contains(mapObject.Id))
                        {
                            // Проверка что длина нового участка > 0
                            if (GeoOp.Length(mapObject.Geometry) < 1) continue;

                            double d = GeoOp.Distance(this._Head(mapObject.Geometry), tail, this.CoordinateSystemCode);
                            double polylineLength = GeoOp.Length(mapObject.Geometry, this.CoordinateSystemCode);
                            // Running length up to the candidate's end: for example, a key of 500
                            // plus a 3000 m line gives 3500, and that becomes the candidate's own
                            // key.
                            double sumLength = length + polylineLength;
                            if (d <= searchTolerance && (this.MaxSumLength == null || sumLength < this.MaxSumLength))
                            {
                                RiverNetSegment segment = new RiverNetSegment() { MapObject = mapObject };
                                int index = this._Segments.Count;
                                this._Segments.Add(segment);
                                this._UsedIds.Add(mapObject.Id);
                                this._Queue.Enqueue((float)sumLength, index);
                            }
                        }
                    }
                }

                // Calculate outflow net

                this._ConnectSegments();
                // Gives every end still free after linking its own joint, so every segment has
                // both Start and End set before offsets are computed.
                this._AddEndingJoints();
                if (startSegment != null)
                {
                    // Offsets spread only downstream from the start segment's end joint, so joints
                    // that can only be reached upstream keep a null offset.
                    this._CalculateOutflowOffset(startSegment.End, startOffset);

                    // The start joint is never reached by the downstream walk, so it gets its
                    // offset here; without it, _RemoveHangingSegments would drop the start
                    // segment. For example, an end offset of 500 and a segment length of 500 give
                    // 0.
                    startSegment.Start.Offset = startSegment.End.Offset - startSegment.Length;
                }
                // Drops every segment that has an end without an offset, such as a tributary whose
                // end lies on the traced net but whose start was never reached.
                this._RemoveHangingSegments();
                this._UpdateJointLocations();

                // Convert list to array

                return this._JointsToArrayWithIndices(this._Joints, isOrderByOffset: true);
            }
            finally
            {
                // Runs on success and on exceptions alike, so the next call starts from empty
                // working state.
                this._Queue.Clear();
                this._UsedIds.Clear();
                this._Joints.Clear();
                this._Segments.Clear();
                this._Links.Clear();
                this._Stack.Clear();
                this._Tmp.Clear();
            }
        }

        /// <summary>
        /// Mirror of CalculateRiverOutflowNet that traces upstream: candidates must end near the
        /// current segment's first vertex, and offsets grow more negative going up the river.
        /// </summary>
        public RiverNetJoint[] CalculateRiverInflowNet(PointD origin, IGeoService geoService)
        {
            try
            {
                // Same combined radius as the downstream trace, for the same reason.
                double searchTolerance = Math.Max(this.SplitSearchTolerance, this.JoinSearchTolerance);


                // Add start segment

                RiverNetSegment? startSegment = null;
                double startOffset = 0;

                // A square extent of side 2 × radius around origin.
                var searchExtentCollection = this._GetSearchExtent(origin, searchTolerance, this.CoordinateSystemCode);
                var mapObjects = geoService.GetObjects(this.RiverLayerName, searchExtentCollection, this.CoordinateSystemCode);
                double minDistance = double.MaxValue;
                // Keeps the line passing nearest to origin within the radius; on a tie the earlier
                // object stays.
                foreach (var mapObject in mapObjects)
                {
                    // Пропускаем линии с нулевой или отрицательной длиной
                    if (GeoOp.Length(mapObject.Geometry) < 1) continue;

                    // Here the Head part, from the line's first vertex to the split point, is the
                    // upstream side of origin.
                    var result = GeoOp.SplitLine(mapObject.Geometry, origin, this.CoordinateSystemCode, true);
                    if (result.Distance <= searchTolerance && result.Distance < minDistance)
                    {
                        minDistance = result.Distance;
                        // The length upstream of origin: for example, a 2000 m line split 400 m
                        // from its head gives 400, and the start joint will get -400.
                        startOffset = GeoOp.Length(result.Head);
                        if (this.IsSplitStartSegment)
                        {
                            // The clone keeps only the head part, so the segment ends at the split
                            // point.
                            var newMapObject = mapObject.Clone();
                            newMapObject.Geometry = result.Head;
                            startSegment = new RiverNetSegment() { MapObject = newMapObject };
                        }
                        else
                            startSegment = new RiverNetSegment() { MapObject = mapObject };
                    }
                }
                // If no line lies within the radius, an empty array is returned.
                if (startSegment != null)
                {
                    this._Segments.Add(startSegment);
                    this._UsedIds.Add(startSegment.MapObject.Id);
                    // The start segment is at index 0, queued with the upstream length.
                    this._Queue.Enqueue((float)startOffset, 0);
                }

                // Add other segments

                while (this._Queue.Count > 0)
                {
                    int segmentIndex;
                    float length;
                    this._Queue.Dequeue(out length, out segmentIndex);

                    // Searches around the first vertex of the dequeued segment for lines whose
                    // last vertex lies near it, which are the lines flowing into it.
                    PointD head = this._Head(this._Segments[segmentIndex].Geometry);

                    searchExtentCollection = this._GetSearchExtent(head, searchTolerance, this.CoordinateSystemCode);
                    mapObjects = geoService.GetObjects(this.RiverLayerName, searchExtentCollection, this.CoordinateSystemCode);
                    foreach (MapObject mapObject in mapObjects)
                    {
                        // Only objects with at most one part are taken, because _Head and _Tail
                        // accept only single-part paths.
                        if (!this._UsedIds.Contains(mapObject.Id) &&
                            mapObject.Geometry.Count <= 1) // Нужна фильтрация по количеству частей!
                        {
                            // Проверка что длина нового участка > 0
                            if (GeoOp.Length(mapObject.Geometry) < 1) continue;

                            // The candidate's last vertex must lie within the radius of the
                            // current segment's first vertex.
                            double d = GeoOp.Distance(this._Tail(mapObject.Geometry), head, this.CoordinateSystemCode);
                            double polylineLength = GeoOp.Length(mapObject.Geometry, this.CoordinateSystemCode);
                            // The running upstream length is built the same way as downstream: for
                            // example, 400 plus a 1000 m line gives 1400.
                            double sumLength = length + polylineLength;
                            if (d <= searchTolerance && (this.MaxSumLength == null || sumLength < this.MaxSumLength))
                            {
                                RiverNetSegment segment = new RiverNetSegment() { MapObject = mapObject };
                                int index = this._Segments.Count;
                                this._Segments.Add(segment);
                                this._UsedIds.Add(mapObject.Id);
                                this._Queue.Enqueue((float)sumLength, index);
                            }
                        }
                    }
                }

                // Calculate inflow net

                this._ConnectSegments();
                this._AddEndingJoints();
                if (startSegment != null)
                {
                    // The start joint gets minus the upstream length, and the walk subtracts each
                    // segment length going upstream.
                    this._CalculateInflowOffset(startSegment.Start, -startOffset);

                    // The downstream walk never assigns the start segment's end joint, so it is
                    // set here; without it that segment would be removed as hanging.
                    startSegment.End.Offset = startSegment.Start.Offset + startSegment.Length;
                }
                // Drops every segment with an end the upstream walk did not reach, such as side
                // branches that leave the traced net.
                this._RemoveHangingSegments();
                this._UpdateJointLocations();

                // Convert list to array

                return this._JointsToArrayWithIndices(this._Joints, isOrderByOffset: true);
            }
            finally
            {
                // Clears the working state on every exit, including exceptions.
                this._Queue.Clear();
                this._UsedIds.Clear();
                this._Joints.Clear();
                this._Segments.Clear();
                this._Links.Clear();
                this._Stack.Clear();
                this._Tmp.Clear();
            }
        }

        /// <summary>
        /// Builds the graph for every line found in the extent, with no tracing and no offset walk.
        /// For that reason no hanging segments are removed, and joints are returned in creation
        /// order.
        /// </summary>
        public RiverNetJoint[] CalculateRiverFlowNet(ExtentD extent, IGeoService geoService)
        {
            try
            {
                var searchExtent = extent.ToExtent();
                // Lines shorter than 1 are skipped below; every remaining object becomes a
                // segment.
                var mapObjects = geoService.GetObjects(this.RiverLayerName, searchExtent, this.CoordinateSystemCode);
                foreach (var mapObject in mapObjects)
                {
                    // Пропускаем линии с нулевой или отрицательной длиной
                    if (GeoOp.Length(mapObject.Geometry) < 1) continue;

                    RiverNetSegment segment = new RiverNetSegment { MapObject = mapObject };
                    this._Segments.Add(segment);
                }

                this._ConnectSegments();
                this._AddEndingJoints();
                // Joints are snapped to segment endpoints; _CalculateOutflowOffset and
                // _RemoveHangingSegments are not run in this mode.
                this._UpdateJointLocations();

                return this._JointsToArrayWithIndices(this._Joints, isOrderByOffset: false);
            }
            finally
            {
                // Clears the working state on every exit.
                this._Queue.Clear();
                this._Joints.Clear();
                this._Segments.Clear();
                this._Links.Clear();
                this._Stack.Clear();
                this._Tmp.Clear();
            }
        }

        /// <summary>
        /// Builds a square extent of side 2 × radius around center, in single precision. Geodetic
        /// coordinate systems are rejected.
        /// </summary>
        private ExtentF _GetSearchExtent(PointD center, double radius, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode)) throw new NotSupportedException();
            return new ExtentF(center.ToPointF(), (float)radius * 2, (float)radius * 2, coordinateSystemCode);
        }

        /// <summary>
        /// Links segments into joints, shortest gaps first. A link from segment From to segment To
        /// means that From's last vertex is near To's first vertex. Each link either creates a
        /// joint, adds an inflow, adds an outflow or merges two joints, and it is skipped if it
        /// would let water return to where it came from.
        /// </summary>
        private void _ConnectSegments()
        {
            // Requires a projected coordinate system and throws InvalidOperationException
            // otherwise.
            if (!CoordinateSystem.IsProjected(this.CoordinateSystemCode)) throw new InvalidOperationException();

            // Find segment links

            this._FindSegmentLinks();

            // Split segments and connect

            var orderedLinks = this._Links.OrderBy(link => link.Distance);
            foreach (var link in orderedLinks)
            {
                RiverNetSegment from = this._Segments[link.From];
                RiverNetSegment to = this._Segments[link.To];
                // If To already flows down into From, linking From to To would close a cycle.
                if (this._IsReachable(to, from)) continue;

                RiverNetJoint joint;
                // Neither end is attached yet. No tolerance check is needed here, because every
                // link already lies within the larger of the two tolerances.
                if (from.End == null && to.Start == null)
                {
                    // The new joint is placed at To's first vertex; _UpdateJointLocations
                    // reassigns it later.
                    joint = this.RiverNetJointFactory.ConstructRiverNetJoint();
                    joint.Point = this._Head(to.Geometry);
                    this._Joints.Add(joint);
                    joint.InflowSegments = new[] { from };
                    joint.OutflowSegments = new[] { to };
                }
                else if (from.End == null)
                {
                    joint = to.Start!;
                    if (link.Distance >= this.JoinSearchTolerance) continue;
                    joint.InflowSegments = this._Merge(joint.InflowSegments, from);
                }
                else if (to.Start == null)
                {
                    joint = from.End;
                    if (link.Distance >= this.SplitSearchTolerance) continue;
                    if (this._IsReachable(to, joint)) continue;
                    joint.OutflowSegments = this._Merge(joint.OutflowSegments, to);
                }
                else
                {
                    // Both ends have joints. joint2 is folded into joint1 only if neither joint
                    // can reach the other, since merging two joints on one downstream path would
                    // make a loop.
                    RiverNetJoint joint1 = from.End;
                    RiverNetJoint joint2 = to.Start;
                    if (joint1 == joint2) continue;
                    if (link.Distance >= this.SplitSearchTolerance) continue;
                    if (this._IsReachable(joint1, joint2)) continue;
                    if (this._IsReachable(joint2, joint1)) continue;
                    joint = joint1;

                    // Repoints every segment attached to joint2 at the surviving joint before
                    // joint2 is dropped from _Joints.
                    foreach (var segment in joint2.InflowSegments)
                        segment.End = joint;
                    foreach (var segment in joint2.OutflowSegments)
                        segment.Start = joint;

                    joint.InflowSegments = this._Merge(joint.InflowSegments, joint2.InflowSegments, from);
                    joint.OutflowSegments = this._Merge(joint.OutflowSegments, joint2.OutflowSegments, to);

                    this._Joints.Remove(joint2);
                }

                // In the attach and merge cases this re-states links that are already in place; in
                // the new-joint case it makes them.
                from.End = joint;
                to.Start = joint;

                #region Debug
                // Compiled only in DEBUG builds; after each link it verifies that joint arrays and
                // segment pointers still agree.
                this._CheckIntegrity();
                #endregion
            }
        }

        /// <summary>
        /// Collects every pair of segments whose end and start lie within the search tolerance by
        /// recursively partitioning an array of endpoint records. Each record keeps its index into
        /// _Segments, because partitioning reorders the array.
        /// </summary>
        private void _FindSegmentLinks()
        {
            double searchTolerance = Math.Max(this.SplitSearchTolerance, this.JoinSearchTolerance);
            SegmentLinkItem[] segmentLinkItems = this._Segments
                .Select((segment, i) => new SegmentLinkItem
                {
                    Head = this._Head(segment.Geometry),
                    Tail = this._Tail(segment.Geometry),
                    Index = i
                })
                .ToArray<SegmentLinkItem>();
            this._FindSegmentLinks(segmentLinkItems, 0, segmentLinkItems.Length, searchTolerance);
        }

        /// <summary>
        /// Works on the range [s, e). Records lying wholly on one side of a band around a pivot are
        /// split off, the pairs that involve the band are checked here, and the two outer groups
        /// recurse. No record on the far left can link to one on the far right, because the band is
        /// wider than the tolerance.
        /// </summary>
        private void _FindSegmentLinks(SegmentLinkItem[] segmentLinkItems, int s, int e, double searchTolerance)
        {
            int lowerIdx, upperIdx;
            // Small ranges are checked by brute force: with lowerIdx = s and upperIdx = e, the
            // whole range counts as the band.
            if (e - s < 10)
            {
                lowerIdx = s;
                upperIdx = e;
            }
            else
            {
                PointD referencePoint = segmentLinkItems[0].Head;
                // Coordinates are taken relative to a reference point, which keeps the sums below
                // small in magnitude.
                double referenceX = referencePoint.X;
                double referenceY = segmentLinkItems[1].Head.Y;
                double meanX = 0;
                double meanY = 0;
                double varianceX = 0;
                double varianceY = 0;
                double count = 0;
                for (int i = s; i < e; i++)
                {
                    SegmentLinkItem item = segmentLinkItems[i];
                    double dxHead = item.Head.X - referenceX;
                    double dyHead = item.Head.Y - referenceY;
                    double dxTail = item.Tail.X - referenceX;
                    double dyTail = item.Tail.Y - referenceY;
                    meanX += dxHead + dxTail;
                    meanY += dyHead + dyTail;
                    varianceX += dxHead * dxHead + dxTail * dxTail;
                    varianceY += dyHead * dyHead + dyTail * dyTail;
                    // Each record adds two points, its head and its tail, so count is twice the
                    // number of records.
                    count += 2;
                }
                PointD pivot = new PointD(referenceX + meanX / count, referenceY + meanY / count);
                // count × sum of squares − sum² equals count² times the variance, so this compares
                // the spread of the points along X and along Y and splits along the wider axis.
                if (varianceX * count - meanX * meanX > varianceY * count - meanY * meanY)
                {
                    // Вариация по X больше чем по Y

                    double deltaX = this._CalcDeltaX(pivot, searchTolerance * 0.55);

                    double pivotXL = pivot.X - deltaX;
                    // After this call, [s, lowerIdx) holds the records with both endpoints left of
                    // the band.
                    lowerIdx = this._SplitByXLower(segmentLinkItems, s, e, pivotXL);

                    double pivotXU = pivot.X + deltaX;
                    // After this call, [upperIdx, e) holds the records with both endpoints at or
                    // right of the band's upper edge, and [lowerIdx, upperIdx) is the band.
                    upperIdx = this._SplitByXUpper(segmentLinkItems, lowerIdx, e, pivotXU);
                }
                else
                {
                    // Вариация по Y больше чем по X

                    double deltaY = this._CalcDeltaY(pivot, searchTolerance * 0.55);

                    double pivotYL = pivot.Y - deltaY;
                    lowerIdx = this._SplitByYLower(segmentLinkItems, s, e, pivotYL);

                    double pivotYU = pivot.Y + deltaY;
                    upperIdx = this._SplitByYUpper(segmentLinkItems, lowerIdx, e, pivotYU);
                }
                // If either outer group is empty, the range would not shrink, so the whole range
                // is checked directly and no recursion follows.
                if (lowerIdx == s || upperIdx == e) { lowerIdx = s; upperIdx = e; }
            }

            // Every record in the range is paired with every record in the band, so each pair with
            // at least one member in the band is examined.
            for (int idx1 = s; idx1 < e; idx1++)
            {
                for (int idx2 = lowerIdx; idx2 < upperIdx; idx2++)
                {
                    if (idx1 == idx2) continue;
                    // Link from idx1 to idx2: idx1's last vertex is near idx2's first vertex.
                    double dist = GeoOp.Distance(segmentLinkItems[idx1].Tail, segmentLinkItems[idx2].Head, this.CoordinateSystemCode);
                    if (dist <= searchTolerance)
                    {
                        // The lock is needed because the two halves may run in parallel below.
                        lock (this._Links)
                        {
                            this._Links.Add(new Link()
                            {
                                From = segmentLinkItems[idx1].Index,
                                To = segmentLinkItems[idx2].Index,
                                Distance = (float)dist
                            });
                        }
                    }
                    // When both records are in the band, the reverse direction is already covered
                    // when the roles swap, so it is not tested twice.
                    if (idx1 >= lowerIdx && idx1 < upperIdx)
                        continue;
                    // Reverse direction: idx2's last vertex near idx1's first vertex gives a link
                    // from idx2 to idx1.
                    double dist2 = GeoOp.Distance(segmentLinkItems[idx1].Head, segmentLinkItems[idx2].Tail, this.CoordinateSystemCode);
                    if (dist2 <= searchTolerance)
                    {
                        lock (this._Links)
                        {
                            this._Links.Add(new Link()
                            {
                                From = segmentLinkItems[idx2].Index,
                                To = segmentLinkItems[idx1].Index,
                                Distance = (float)dist2
                            });
                        }
                    }
                }
            }

            // When both outer groups hold more than 500 records, the left group runs on a pool
            // task while the right group runs on this thread. The two work on disjoint array
            // ranges and share only the locked _Links.
            if (lowerIdx - s > 500 && e - upperIdx > 500)
            {
                Task task = Task.Run(() => this._FindSegmentLinks(segmentLinkItems, s, lowerIdx, searchTolerance));
                this._FindSegmentLinks(segmentLinkItems, upperIdx, e, searchTolerance);
                task.Wait();
            }
            else
            {
                if (lowerIdx > s) this._FindSegmentLinks(segmentLinkItems, s, lowerIdx, searchTolerance);
                if (upperIdx < e) this._FindSegmentLinks(segmentLinkItems, upperIdx, e, searchTolerance);
            }
        }

        /// <summary>
        /// Converts a ground distance into a coordinate offset along X: distance² / dx, where dx is
        /// the measured length of a coordinate span of that distance. When the two agree, the
        /// result equals distance.
        /// </summary>
        private double _CalcDeltaX(PointD pivot, double distance)
        {
            PointD ltp = new PointD(pivot.X - distance * 0.5, pivot.Y);
            PointD rtp = new PointD(pivot.X + distance * 0.5, pivot.Y);
            double dx = GeoOp.Distance(ltp, rtp, this.CoordinateSystemCode);
            return distance * distance / dx;
        }

        /// <summary>
        /// Same conversion along Y: distance² / dy, where dy is the measured length of a vertical
        /// coordinate span of that distance.
        /// </summary>
        private double _CalcDeltaY(PointD pivot, double distance)
        {
            PointD btp = new PointD(pivot.X, pivot.Y - distance * 0.5);
            PointD ttp = new PointD(pivot.X, pivot.Y + distance * 0.5);
            double dy = GeoOp.Distance(btp, ttp, this.CoordinateSystemCode);
            return distance * distance / dy;
        }

        /// <summary>
        /// In-place partition of [s, e) that moves records with both head and tail X below pivot to
        /// the front, and returns the index of the first record that does not qualify.
        /// </summary>
        private int _SplitByXLower(SegmentLinkItem[] segmentLinkItems, int s, int e, double pivot)
        {
            int lowerIdx = s, upperIdx = e - 1;
            while (lowerIdx <= upperIdx)
            {
                while (lowerIdx <= upperIdx && segmentLinkItems[lowerIdx].Head.X < pivot)
                {
                    if (segmentLinkItems[lowerIdx].Tail.X < pivot) lowerIdx++;
                    else break;
                }

                // Records with any endpoint at or above the pivot stay at the back.
                while (lowerIdx <= upperIdx && (segmentLinkItems[upperIdx].Head.X >= pivot || segmentLinkItems[upperIdx].Tail.X >= pivot))
                {
                    upperIdx--;
                }

                if (lowerIdx < upperIdx)
                {
                    SegmentLinkItem temp = segmentLinkItems[lowerIdx];
                    segmentLinkItems[lowerIdx] = segmentLinkItems[upperIdx];
                    segmentLinkItems[upperIdx] = temp;
                    lowerIdx++;
                    upperIdx--;
                }
            }
            return lowerIdx;
        }

        /// <summary>
        /// In-place partition of [s, e) that moves records with at least one endpoint X below pivot
        /// to the front, and returns the index where records with both endpoints at or above pivot
        /// begin.
        /// </summary>
        private int _SplitByXUpper(SegmentLinkItem[] segmentLinkItems, int s, int e, double pivot)
        {
            int lowerIdx = s, upperIdx = e - 1;
            while (lowerIdx <= upperIdx)
            {
                while (lowerIdx <= upperIdx)
                {
                    if (segmentLinkItems[lowerIdx].Head.X < pivot || segmentLinkItems[lowerIdx].Tail.X < pivot) lowerIdx++;
                    else break;
                }

                while (lowerIdx <= upperIdx && (segmentLinkItems[upperIdx].Head.X >= pivot && segmentLinkItems[upperIdx].Tail.X >= pivot))
                {
                    upperIdx--;
                }

                if (lowerIdx < upperIdx)
                {
                    SegmentLinkItem temp = segmentLinkItems[lowerIdx];
                    segmentLinkItems[lowerIdx] = segmentLinkItems[upperIdx];
                    segmentLinkItems[upperIdx] = temp;
                    lowerIdx++;
                    upperIdx--;
                }
            }
            return lowerIdx;
        }

        /// <summary>
        /// Same partition as _SplitByXLower, on Y: records with both endpoints below pivot go
        /// first.
        /// </summary>
        private int _SplitByYLower(SegmentLinkItem[] segmentLinkItems, int s, int e, double pivot)
        {
            int lowerIdx = s, upperIdx = e - 1;
            while (lowerIdx <= upperIdx)
            {
                while (lowerIdx <= upperIdx && segmentLinkItems[lowerIdx].Head.Y < pivot)
                {
                    if (segmentLinkItems[lowerIdx].Tail.Y < pivot) lowerIdx++;
                    else break;
                }

                while (lowerIdx <= upperIdx && (segmentLinkItems[upperIdx].Head.Y >= pivot || segmentLinkItems[upperIdx].Tail.Y >= pivot))
                {
                    upperIdx--;
                }

                if (lowerIdx < upperIdx)
                {
                    SegmentLinkItem temp = segmentLinkItems[lowerIdx];
                    segmentLinkItems[lowerIdx] = segmentLinkItems[upperIdx];
                    segmentLinkItems[upperIdx] = temp;
                    lowerIdx++;
                    upperIdx--;
                }
            }
            return lowerIdx;
        }

        /// <summary>
        /// Same partition as _SplitByXUpper, on Y: records with any endpoint below pivot go first.
        /// </summary>
        private int _SplitByYUpper(SegmentLinkItem[] segmentLinkItems, int s, int e, double pivot)
        {
            int lowerIdx = s, upperIdx = e - 1;
            while (lowerIdx <= upperIdx)
            {
                while (lowerIdx <= upperIdx)
                {
                    if (segmentLinkItems[lowerIdx].Head.Y < pivot || segmentLinkItems[lowerIdx].Tail.Y < pivot) lowerIdx++;
                    else break;
                }

                while (lowerIdx <= upperIdx && (segmentLinkItems[upperIdx].Head.Y >= pivot && segmentLinkItems[upperIdx].Tail.Y >= pivot))
                {
                    upperIdx--;
                }

                if (lowerIdx < upperIdx)
                {
                    SegmentLinkItem temp = segmentLinkItems[lowerIdx];
                    segmentLinkItems[lowerIdx] = segmentLinkItems[upperIdx];
                    segmentLinkItems[upperIdx] = temp;
                    lowerIdx++;
                    upperIdx--;
                }
            }
            return lowerIdx;
        }

        /// <summary>
        /// Gives each segment end that is still unattached its own joint with a single segment, so
        /// later steps can rely on Start and End being non-null.
        /// </summary>
        private void _AddEndingJoints()
        {
            foreach (RiverNetSegment segment in this._Segments)
            {
                if (segment.Start == null)
                {
                    var joint = this.RiverNetJointFactory.ConstructRiverNetJoint();
                    joint.Point = this._Head(segment.Geometry);
                    this._Joints.Add(joint);
                    joint.OutflowSegments = new[] { segment };
                    segment.Start = joint;
                }
                if (segment.End == null)
                {
                    var joint = this.RiverNetJointFactory.ConstructRiverNetJoint();
                    joint.Point = this._Tail(segment.Geometry);
                    this._Joints.Add(joint);
                    joint.InflowSegments = new[] { segment };
                    segment.End = joint;
                }
            }
        }

        /// <summary>
        /// Best-first walk downstream from startJoint: each segment's end joint receives the
        /// smallest value of upstream offset plus segment length. For example, a joint reached at
        /// 1500 by one path and at 1800 by another keeps 1500.
        /// </summary>
        private void _CalculateOutflowOffset(RiverNetJoint startJoint, double startOffset)
        {
            PriorityQueue<float, RiverNetJoint> queue = new PriorityQueue<float, RiverNetJoint>();
            queue.Enqueue((float)startOffset, startJoint);
            startJoint.Offset = startOffset;

            RiverNetJoint joint;
            float o;
            while (queue.Count > 0)
            {
                queue.Dequeue(out o, out joint);
                if (joint.OutflowSegments != null)
                {
                    foreach (RiverNetSegment segment in joint.OutflowSegments)
                    {
                        double o2 = o + segment.Length;
                        // A null offset compares false here, so an unvisited joint is always
                        // assigned. A joint is queued again only when its offset improves.
                        if (segment.End.Offset <= o2) continue;
                        segment.End.Offset = o2;
                        queue.Enqueue((float)segment.End.Offset, segment.End);
                    }
                }
            }
        }

        /// <summary>
        /// Upstream counterpart of _CalculateOutflowOffset: offsets decrease by each segment's
        /// length, and the value closest to zero wins. For example, -400 minus a 1000 m inflow
        /// gives -1400.
        /// </summary>
        private void _CalculateInflowOffset(RiverNetJoint startJoint, double startOffset)
        {
            PriorityQueue<float, RiverNetJoint> queue = new PriorityQueue<float, RiverNetJoint>();
            // The queue holds the negated offset, a positive upstream distance, which is turned
            // back into the offset when the entry is dequeued.
            queue.Enqueue((float)-startOffset, startJoint);
            startJoint.Offset = startOffset;

            RiverNetJoint joint;
            float o;
            while (queue.Count > 0)
            {
                queue.Dequeue(out o, out joint);
                o = -o;
                if (joint.InflowSegments != null)
                {
                    foreach (RiverNetSegment segment in joint.InflowSegments)
                    {
                        double o2 = o - segment.Length;
                        // A null offset compares false, so unvisited joints are assigned; an
                        // existing offset is replaced only by a larger one.
                        if (segment.Start.Offset >= o2) continue;
                        segment.Start.Offset = o2;
                        queue.Enqueue((float)-segment.Start.Offset, segment.Start);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every segment that has an end joint without an offset, detaching it from both of
        /// its joints, and then keeps only the joints that have an offset.
        /// </summary>
        private void _RemoveHangingSegments()
        {
            int i = 0;
            while (i < this._Segments.Count)
            {
                var segment = this._Segments[i];
                double? startOffset = segment.Start.Offset;
                double? endOffset = segment.End.Offset;

                if (startOffset != null && endOffset != null)
                {
                    // The index advances only for a kept segment, because RemoveAt shifts the next
                    // segment into position i.
                    ++i;
                    continue;
                }

                this._Segments.RemoveAt(i);
                // The segment is always in its joint's array, so when it is the only entry the
                // array becomes null.
                if (segment.Start.OutflowSegments.Length > 1)
                    segment.Start.OutflowSegments = this._Remove(segment.Start.OutflowSegments, segment);
                else
                    segment.Start.OutflowSegments = null;
                if (segment.End.InflowSegments.Length > 1)
                    segment.End.InflowSegments = this._Remove(segment.End.InflowSegments, segment);
                else
                    segment.End.InflowSegments = null;
            }
            // The list is rebuilt, so it is a new list instance after this point.
            this._Joints = this._Joints.Where(joint => joint.Offset != null).ToList();
        }

        /// <summary>
        /// Moves each joint onto the first vertex of its first outflow, or, when it has no outflow,
        /// onto the last vertex of its first inflow. Merged joints therefore sit exactly on a
        /// segment endpoint.
        /// </summary>
        private void _UpdateJointLocations()
        {
            foreach (var joint in this._Joints)
            {
                if (joint.OutflowSegments != null && joint.OutflowSegments.Length > 0)
                    joint.Point = this._Head(joint.OutflowSegments[0].Geometry);
                else if (joint.InflowSegments != null && joint.InflowSegments.Length > 0)
                    joint.Point = this._Tail(joint.InflowSegments[0].Geometry);
            }
        }

        /// <summary>
        /// Depth-first walk downstream from segment from through each End joint's outflows. It
        /// returns true if end is met, including when from is end itself.
        /// </summary>
        private bool _IsReachable(RiverNetSegment from, RiverNetSegment end)
        {
            this._UsedSegments.Clear();
            this._Stack.Clear();
            this._Stack.Push(from);

            while (this._Stack.Count > 0)
            {
                var segment = this._Stack.Pop();
                if (this._UsedSegments.Contains(segment))
                    continue;
                this._UsedSegments.Add(segment);

                if (segment == end)
                    return true;

                if (segment.End?.OutflowSegments != null)
                {
                    foreach (var s in segment.End.OutflowSegments)
                        this._Stack.Push(s);
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first downstream walk that returns true when any segment reached from from ends at
        /// joint.
        /// </summary>
        private bool _IsReachable(RiverNetSegment from, RiverNetJoint joint)
        {
            this._UsedSegments.Clear();
            this._Stack.Clear();
            this._Stack.Push(from);

            while (this._Stack.Count > 0)
            {
                var segment = this._Stack.Pop();
                if (this._UsedSegments.Contains(segment))
                    continue;
                this._UsedSegments.Add(segment);

                if (segment.End == joint)
                    return true;

                if (segment.End?.OutflowSegments != null)
                {
                    foreach (var s in segment.End.OutflowSegments)
                        this._Stack.Push(s);
                }
            }

            return false;
        }

        /// <summary>
        /// Depth-first walk that starts from the outflows of fromJoint and returns true when
        /// toJoint is reached. A joint with no outflows reaches nothing.
        /// </summary>
        private bool _IsReachable(RiverNetJoint fromJoint, RiverNetJoint toJoint)
        {
            this._UsedSegments.Clear();
            this._Stack.Clear();

            if (fromJoint.OutflowSegments != null)
            {
                foreach (var segment in fromJoint.OutflowSegments)
                    this._Stack.Push(segment);
            }

            while (this._Stack.Count > 0)
            {
                var segment = this._Stack.Pop();
                if (this._UsedSegments.Contains(segment))
                    continue;
                this._UsedSegments.Add(segment);

                if (segment.End == toJoint)
                    return true;

                if (segment.End?.OutflowSegments != null)
                {
                    foreach (var s in segment.End.OutflowSegments)
                        this._Stack.Push(s);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the union of both arrays plus item. Distinct drops repeats, so a segment linked
        /// twice appears only once.
        /// </summary>
        private RiverNetSegment[] _Merge(RiverNetSegment[]? firstArray, RiverNetSegment[]? secondArray, RiverNetSegment item)
        {
            this._Tmp.Clear();
            this._Tmp.AddRange(firstArray!);
            this._Tmp.AddRange(secondArray!);
            this._Tmp.Add(item);
            return this._Tmp.Distinct().ToArray();
        }

        /// <summary>
        /// Returns array plus item without repeats.
        /// </summary>
        private RiverNetSegment[] _Merge(RiverNetSegment[]? array, RiverNetSegment item)
        {
            this._Tmp.Clear();
            this._Tmp.AddRange(array!);
            this._Tmp.Add(item);
            return this._Tmp.Distinct().ToArray();
        }

        /// <summary>
        /// Returns a copy of array without itemToRemove, and throws if the item is not present.
        /// </summary>
        private RiverNetSegment[] _Remove(RiverNetSegment[] array, RiverNetSegment itemToRemove)
        {
            this._Tmp.Clear();
            this._Tmp.AddRange(array);
            if (this._Tmp.Remove(itemToRemove) == false) throw new Exception();
            return this._Tmp.ToArray();
        }

        /// <summary>
        /// Returns the first vertex of a single-part path, and throws ArgumentException for any
        /// other geometry.
        /// </summary>
        private PointD _Head(Primitive polyline)
        {
            if (polyline.GeometryType != GeometryType.GeoPath || polyline.Count != 1) throw new ArgumentException("polyline");
            return (PointD)polyline[0][0];
        }

        /// <summary>
        /// Returns the last vertex of a single-part path, and throws ArgumentException for any
        /// other geometry.
        /// </summary>
        private PointD _Tail(Primitive polyline)
        {
            if (polyline.GeometryType != GeometryType.GeoPath || polyline.Count != 1) throw new ArgumentException("polyline");
            Part part = polyline[0];
            return (PointD)part[part.Count - 1];
        }

        /// <summary>
        /// Преобразует список перехватов в массив перехватов и выставляет Index для каждого перехвата
        /// </summary>
        /// <param name="joints">Список перехватов</param>
        /// <param name="isOrderByOffset">Отсортировать ли массив по смещению</param>
        /// <returns>Массив перехватов, или отсортированный массив по смещению</returns>
        private RiverNetJoint[] _JointsToArrayWithIndices(List<RiverNetJoint> joints, bool isOrderByOffset)
        {
            RiverNetJoint[] jointArray;
            // Joints without an offset sort after all others; OrderBy is stable, so joints with
            // equal offsets keep their list order.
            if (isOrderByOffset)
                jointArray = this._Joints.OrderBy(joint => joint.Offset ?? double.PositiveInfinity).ToArray();
            else
                jointArray = this._Joints.ToArray();
            // Index always equals the joint's position in the returned array.
            for (int i = 0; i < jointArray.Length; i++) jointArray[i].Index = i;
            return jointArray;
        }

        /// <summary>
        /// Debug-only consistency check: each joint's inflow segments must end at that joint and
        /// its outflow segments must start there; otherwise it throws.
        /// </summary>
        [Conditional("DEBUG")]
        private void _CheckIntegrity()
        {
            for (int i = 0; i < this._Joints.Count; i++)
            {
                var joint = this._Joints[i];
                if (joint.InflowSegments != null)
                {
                    foreach (var s in joint.InflowSegments)
                        if (s.End != joint)
                            throw new Exception();
                }
                if (joint.OutflowSegments != null)
                {
                    foreach (var s in joint.OutflowSegments)
                        if (s.Start != joint)
                            throw new Exception();
                }
            }
        }

        /// <summary>
        /// Directed candidate link between two _Segments indices, with the endpoint gap stored as a
        /// float.
        /// </summary>
        private struct Link
        {
            public int From { get; set; }
            public int To { get; set; }
            public float Distance { get; set; }
        }

        /// <summary>
        /// Endpoint record used during partitioning; Index refers back to _Segments after the array
        /// has been reordered.
        /// </summary>
        private struct SegmentLinkItem
        {
            public PointD Head;
            public PointD Tail;
            public int Index;
        }
    }
}
