/*
 * Works on a river network of segments joined at joints, and on cross sections placed on those
 * segments. The nearest-downstream search walks outflow segments breadth-first from a joint and
 * keeps the stored section with the smallest offset. Flow accumulation visits section states in
 * offset order and adds each flow into the states its outflow links point to. The line builder
 * first walks inflow segments upstream from the end section to mark the connecting segments.
 * _AddBranch then walks outflow segments downstream from the start section through only those
 * marked segments, cutting the first and last segments at the section locations.
 */
using System.Drawing;

using System;
using System.Collections.Generic;
using System.Linq;

using Cylevo.CS3.Model.Hydrology;
using Cylevo.InterMap.Geometry.Utilities;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Hydrology
{
    /// <summary>
    /// Only static members are public; the single instance serves as the lock object and as the
    /// receiver for DoGetNearestDownstreamCrossSection.
    /// </summary>
    public class RiverCrossSectionOperations
    {
        private static readonly RiverCrossSectionOperations _Instance = new RiverCrossSectionOperations();


        public static RiverCrossSection GetNearestDownstreamCrossSection(
            IList<RiverCrossSection> crossSections,
            IList<RiverNetSegment> riverNetSegments, 
            RiverNetJoint riverNetJoint)
        {
            // The lock serializes every call to the nearest-section search across threads.
            lock (_Instance)
            {
                return _Instance.DoGetNearestDownstreamCrossSection(crossSections, riverNetSegments, riverNetJoint);
            }
        }


        /// <summary>
        /// Adds each state's flow into the states at the ends of its outflow links, in ascending
        /// offset order. An upstream total is therefore complete before it is passed on only when
        /// every link ends at a larger offset than it starts. Example: A (5) and B (3) both link to
        /// C, so C's state Flow becomes 8, and C passes on 8 because a set state Flow takes
        /// precedence over C's own section Flow.
        /// </summary>
        public static void AccumulateFlow(
            IEnumerable<RiverCrossSectionState> riverCrossSectionStates)
        {
            // OrderBy on a nullable offset puts sections without an offset first.
            List<RiverCrossSectionState> states = riverCrossSectionStates.OrderBy((RiverCrossSectionState state) => state.RiverCrossSection.Offset).ToList();

            // ToDictionary throws if two states share a cross section, and the indexer below
            // throws if a link ends at a section that has no state in the input.
            var crossSectionToState = states.ToDictionary<RiverCrossSectionState, RiverCrossSection>( 
                (RiverCrossSectionState riverCrossSectionState) => { return riverCrossSectionState.RiverCrossSection; });

            foreach (RiverCrossSectionState state in states)
            {
                // Accumulated state flow wins over the section's own flow; with neither set, the
                // section contributes zero.
                double flow = state.Flow ?? state.RiverCrossSection.Flow ?? 0D;

                RiverCrossSectionLink[] outflowLinks = state.RiverCrossSection.OutflowLinks;
                if (outflowLinks != null)
                {
                    foreach (RiverCrossSectionLink outflowLink in outflowLinks)
                    {
                        RiverCrossSectionState endState = crossSectionToState[outflowLink.End];
                        // A null end flow counts as zero, so the first contribution replaces the
                        // null.
                        endState.Flow = flow + (endState.Flow ?? 0D);
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when both sections share a segment and the end offset is below the start
        /// offset, or when the end cannot be reached downstream from the start. Throws if the two
        /// sections are the same object or if a segment geometry has other than one part.
        /// </summary>
        public static Primitive GetLineBetweenSections(
            RiverCrossSection startCrossSection,
            RiverCrossSection endCrossSection,
            IList<RiverNetJoint> riverNetJoints)
        {
            if (startCrossSection == endCrossSection)
            {
                throw new ArgumentException("Начальный и конечный створы не должны совпадать", "endCrossSection");
            }

            var splitter = new PolylineSplitter();

            // segments are the same
            if (startCrossSection.Segment == endCrossSection.Segment)
            {
                // The order check applies only when both offsets are set.
                if (startCrossSection.Offset.HasValue && endCrossSection.Offset.HasValue
                    && endCrossSection.Offset.Value < startCrossSection.Offset.Value)
                {
                    return null;
                }
                Primitive genericSegmentGeometry = startCrossSection.Segment.Geometry;
                if (genericSegmentGeometry.Count != 1)
                {
                    throw new Exception("Тип геометрии сегмента водотока должен быть простой линией");
                }
                PointF[] segmentGeometry = startCrossSection.Segment.Geometry[0].Points;

                // Only the remainder after the start location is kept; splitting that remainder at
                // the end location yields the stretch between the two sections.
                PointF[] between;
                PointF[] rest;

                // cut begin from segments geometry
                splitter.DivideLine(out between, out rest, segmentGeometry, startCrossSection.Location.ToPointF());

                // cut end from rest of segments geometry
                splitter.DivideLine(out between, out _, rest, endCrossSection.Location.ToPointF());

                return PrimitiveFactory.Polyline(genericSegmentGeometry.CoordinateSystemCode, between);
            }


            // The search runs between the two inner joints; the segments that hold the sections
            // are cut separately.
            RiverNetJoint startRiverNetJoint = startCrossSection.Segment.End;
            RiverNetJoint endRiverNetJoint = endCrossSection.Segment.Start;

            // Breadth-first walk upstream. Each inflow segment is marked once, which stops
            // revisits on braided nets and records the candidate segments for _AddBranch.
            var endpointsQueue = new Queue<RiverNetJoint>();
            var markedSegments = new HashSet<RiverNetSegment>();

            endpointsQueue.Enqueue(endRiverNetJoint);
            bool found = false;
            // collect all segments between that we should march
            while (endpointsQueue.Count > 0)
            {
                RiverNetJoint end = endpointsQueue.Dequeue();

                // The walk does not expand past the start joint, so segments upstream of it are
                // marked only if they are reached by another route.
                if (end == startRiverNetJoint)
                {
                    found = true;
                    continue;
                }

                if (end.InflowSegments == null)
                {
                    continue;
                }

                foreach (RiverNetSegment inflowSegment in end.InflowSegments)
                {
                    // Add returns false for an already-marked segment, so its start joint is not
                    // queued twice.
                    if (markedSegments.Add(inflowSegment))
                    {
                        endpointsQueue.Enqueue(inflowSegment.Start);
                    }
                }
            }

            // not found
            if (!found)
            {
                return null;
            }

            var buffer = new List<PointF>();
            // cutting start of segment

            {
                Primitive genericSegmentGeometry = startCrossSection.Segment.Geometry;
                if (genericSegmentGeometry.Count != 1)
                {
                    throw new Exception("Тип геометрии сегмента водотока должен быть простой линией");
                }
                PointF[] _;
                PointF[] segmentGeometry = genericSegmentGeometry[0].Points;
  
                // The part of the start segment past the start location opens the first polyline
                // part.
                splitter.DivideLine(out _, out PointF[] rest, segmentGeometry, startCrossSection.Location.ToPointF());

                // start of path
                buffer.AddRange(rest);

                var primitive = new Primitive(GeometryType.Polyline, 0);

                // continues path 
                _AddBranch(primitive, buffer, startCrossSection.Segment.End, endCrossSection.Segment.Start, markedSegments, endCrossSection);

                return primitive;
            }
        }

        /// <summary>
        /// Depth-first walk downstream from joint s through marked segments, appending points to
        /// the shared buffer until e is reached; there the end segment is cut at the end location.
        /// The buffer is flushed into a new part as each call returns, so the first path forms one
        /// part from start to end. A second branch from a fork becomes its own part, which begins
        /// at the fork and stops where it rejoins segments already used.
        /// </summary>
        private static void _AddBranch(
            Primitive polyline, List<PointF> buffer, 
            RiverNetJoint s, RiverNetJoint e, HashSet<RiverNetSegment> markedSegments,
            RiverCrossSection endCrossSection)
        {
            // found end creating the last barnch
            if (s == e)
            {
                // cut end from positions and complite branch
                Primitive geometry = endCrossSection.Segment.Geometry;

                if (geometry.Count != 1)
                {
                    throw new Exception("Тип геометрии сегмента водотока должен быть простой линией");
                }
                PointF[] _, between;
                // The end segment up to the end location closes the path.
                new PolylineSplitter().DivideLine(out between, out _, geometry[0].Points, endCrossSection.Location.ToPointF());

                buffer.AddRange(between);
            }
            // found end, lets go to the next
            else if (s.OutflowSegments != null)
            {
                foreach (RiverNetSegment outflowSegment in s.OutflowSegments)
                {
                    if (markedSegments.Contains(outflowSegment))
                    {
                        // Removing before recursing keeps a segment reached again by a later
                        // branch from being emitted twice.
                        markedSegments.Remove(outflowSegment);

                        // continue branch, we know that an geometry type is simple polyline, beacuse net never contains multipolyline
                        Primitive geometry = outflowSegment.Geometry;
                        if (geometry.Count != 1)
                        {
                            throw new Exception("Тип геометрии сегмента водотока должен быть простой линией");
                        }
                        buffer.AddRange(geometry[0].Points);

                        _AddBranch(polyline, buffer, outflowSegment.End, e, markedSegments, endCrossSection);
                    }
                }
            }

            // we just flushed buffer and we should add it to current polyline part
            if (buffer.Count > 0)
            {
                // Clearing lets the next sibling branch start a new part.
                polyline.AddPart(buffer.ToArray());
                buffer.Clear();
            }
        }

        // finds downstream cross sections and returns one with min offset, that is a closest one
        protected RiverCrossSection DoGetNearestDownstreamCrossSection(
            IList<RiverCrossSection> crossSections, 
            IList<RiverNetSegment> riverNetSegments, 
            RiverNetJoint riverNetJoint)
        {
            // Keeps one section per segment. A later section replaces the stored one only if both
            // offsets are set and the later offset is smaller.
            var orderedCrossSections = new Dictionary<RiverNetSegment, RiverCrossSection>();
            var bfsQueue = new Queue<RiverNetJoint>();
            var visitedJoints = new HashSet<RiverNetJoint>();
            foreach (RiverCrossSection crossSection in crossSections)
            {
                if (crossSection.Segment == null)
                {
                    continue;
                }
                if (orderedCrossSections.TryGetValue(crossSection.Segment, out var existedCrossSection))
                {
                    double? offset = crossSection.Offset;
                    double? existedOffset = existedCrossSection.Offset;
                    // Example: offsets 50 then 30 leave 30 stored; null then 30 leaves the null
                    // one, which the search below ignores.
                    if (offset.GetValueOrDefault() < existedOffset.GetValueOrDefault() && (offset.HasValue & existedOffset.HasValue))
                    {
                        orderedCrossSections[crossSection.Segment] = crossSection;
                    }
                }
                else
                {
                    orderedCrossSections[crossSection.Segment] = crossSection;
                }
            }
            // visitedJoints makes each joint expand once even where branches merge.
            bfsQueue.Enqueue(riverNetJoint);
            double minOffset = double.PositiveInfinity;
            RiverCrossSection nearestCrossSection = null;
            while (bfsQueue.Count > 0)
            {
                RiverNetJoint joint = bfsQueue.Dequeue();
                if (visitedJoints.Contains(joint))
                {
                    continue;
                }
                visitedJoints.Add(joint);
                if (joint.OutflowSegments == null)
                {
                    continue;
                }
                foreach (RiverNetSegment outflowSegment in joint.OutflowSegments)
                {
                    // A segment holding a section ends the search along that branch even when the
                    // section has no offset, so sections further down that branch are never
                    // reached.
                    if (orderedCrossSections.TryGetValue(outflowSegment, out var downstreamCrossSection))
                    {
                        // A stored section without an offset is not a candidate.
                        if (downstreamCrossSection.Offset.HasValue && downstreamCrossSection.Offset.Value < minOffset)
                        {
                            double? offset = downstreamCrossSection.Offset;
                            minOffset = offset.Value;
                            nearestCrossSection = downstreamCrossSection;
                        }
                        continue;
                    }
                    bfsQueue.Enqueue(outflowSegment.End);
                }
            }
            // Null when no branch meets a section with a set offset. Example: outflow S1 holds
            // offset 120; outflow S2 has no section and leads to a joint whose outflow holds
            // offset 90, so the offset-90 section is returned.
            return nearestCrossSection;
        }
    }
}
