/*
 * Attaches existing cross-sections to their nearest river-net segments and links them downstream.
 * CalculateGraph assigns each section a segment and collects the sections per segment in a
 * dictionary field. It sets each section's offset from the segment start and sorts the sections by
 * it. It then links neighbours within a segment and links each segment's last section to the first
 * section of the next downstream segments that hold any. The dictionary is cleared when the call
 * ends, and sections that match no segment are left out of the result.
 */
using Cylevo.CS3.Engine.Hydrology;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Hydrology
{
    /// <summary>
    /// 河流断面图计算，需要借助其它计算过程
    /// </summary>
    public class RiverCrossSectionGraphCalculator
    {
        public RiverCrossSection[] CalculateGraph(IList<RiverCrossSection> crossSections, IList<RiverNetSegment> riverNetSegments, IList<MapObject> allRivers = null)
        {
            try
            {
                int crossSectionCount = crossSections.Count;
         
                for (int i = 0; i < crossSectionCount; i++)
                {
                    var crossSection = crossSections[i];
                    // 确定 segment
                    RiverNetSegment minDistanceSegment = null;
                    // Without allRivers, the threshold stays infinite after 30 is added, so the
                    // nearest segment is taken whenever any segment exists. With allRivers, a
                    // segment must be less than 30 farther than the nearest river object: if that
                    // object is 12 away, only segments closer than 42 qualify, and otherwise
                    // Segment becomes null.
                    double minDistance = double.PositiveInfinity;
                    if (allRivers != null)
                    {
                        //先求与当前大的图斑的距离
                        foreach (var riverCrossSection in allRivers)
                        {
                           var  distance = GeoOp.Distance(riverCrossSection.Geometry, crossSection.Location);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                            }
                        }
                    }
                    //操作河段与小的图斑的距离
                    minDistance += 30;
                    foreach (var riverNetSegment in riverNetSegments)
                    {
                        var distance = GeoOp.Distance(riverNetSegment.Geometry, crossSection.Location);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceSegment = riverNetSegment;
                        }
                    }

                    crossSection.Segment = minDistanceSegment;
                    if (minDistanceSegment != null)
                    {
                        if (!_CrossSectionsInSegments.TryGetValue(minDistanceSegment, out var crossSectionsInSegment))
                        {
                            crossSectionsInSegment = new List<RiverCrossSection>();
                            _CrossSectionsInSegments.Add(minDistanceSegment, crossSectionsInSegment);
                        }
                        crossSectionsInSegment.Add(crossSection);
                    }
                }

                foreach (var kv in _CrossSectionsInSegments)
                {
                    var segment = kv.Key;
                    var crossSectionsInSegment = kv.Value;
                    foreach (var crossSection in crossSectionsInSegment)
                    {
                        // Offset is the segment's start offset plus the length of the head part
                        // when the segment is split at the location, clamped to the segment's
                        // Length. Start.Offset must have a value here, or .Value throws.
                        var lengths = GeoOp.SplitLine(segment.Geometry, crossSection.Location, true);
                        double length = GeoOp.Length(lengths.Head);
                        if (length > segment.Length)
                            length = segment.Length;
                        crossSection.Offset = segment.Start.Offset.Value + length;
                    }
                    //采集断面剖面数据同断面
                    {
                        // Sorting by offset orders the sections from the segment's start, so that
                        // consecutive pairs can be linked.
                        crossSectionsInSegment.Sort((l, r) => l.Offset.Value.CompareTo(r.Offset.Value));
                    }
                }
                //为河段做采集剖面图
                foreach (var kv in _CrossSectionsInSegments)
                {
                    var segment = kv.Key;
                    var crossSectionsInSegment = kv.Value;

                    // Each link's length is the difference of the two offsets.
                    for (int i = 0; i < crossSectionsInSegment.Count - 1; i++)
                    {
                        _LinkCrossSections(crossSectionsInSegment[i], crossSectionsInSegment[i + 1]);
                    }

                    // The visited set is reset for each segment, so each onward search starts
                    // fresh but still cannot enter a segment twice.
                    _VisitedSegments.Clear();
                    // Only the last section of the segment links onward. The list is never empty,
                    // because an entry is created only when its first section is added.
                    _Link(crossSectionsInSegment[crossSectionsInSegment.Count - 1], segment.End);

                }


                // Returns every assigned section, ordered by offset across all segments.
                return _CrossSectionsInSegments.SelectMany(crossSectionsInSegment => crossSectionsInSegment.Value).OrderBy(crossSection => crossSection.Offset).ToArray();
            }
            finally
            {
                _CrossSectionsInSegments.Clear();
            }
        }

        private void _LinkCrossSections(RiverCrossSection startCrossSection, RiverCrossSection endCrossSection)
        {
            var link = new RiverCrossSectionLink { Start = startCrossSection, End = endCrossSection, Length = endCrossSection.Offset.Value - startCrossSection.Offset.Value };
            startCrossSection.OutflowLinks = _AddLinkToArray(startCrossSection.OutflowLinks, link);
            endCrossSection.InflowLinks = _AddLinkToArray(endCrossSection.InflowLinks, link);
        }

        /// <summary>
        /// Returns a new array one element longer, with the link at the end; a null array gives a
        /// single-element array.
        /// </summary>
        private RiverCrossSectionLink[] _AddLinkToArray(RiverCrossSectionLink[] linkArray, RiverCrossSectionLink linkToAdd)
        {
            if (linkArray == null)
            {
                return new[] { linkToAdd };
            }
            RiverCrossSectionLink[] result = new RiverCrossSectionLink[linkArray.Length + 1];
            linkArray.CopyTo(result, 0);
            result[linkArray.Length] = linkToAdd;
            return result;
        }

        /// <summary>
        /// Follows a joint's outflow segments depth-first. A segment holding sections gets a link
        /// from startCrossSection to its first, lowest-offset section, and the search stops there.
        /// A segment without sections is passed through to its end joint. _VisitedSegments keeps a
        /// segment from being entered twice in one search.
        /// </summary>
        private void _Link(RiverCrossSection startCrossSection, RiverNetJoint joint)
        {
            if (joint.OutflowSegments == null)
                return;

            foreach (var segment in joint.OutflowSegments)
            {
                if (!_VisitedSegments.Contains(segment))
                {
                    _VisitedSegments.Add(segment);

                    if (_CrossSectionsInSegments.TryGetValue(segment, out var crossSections))
                    {
                        _LinkCrossSections(startCrossSection, crossSections[0]);
                    }
                    else
                    {
                        _Link(startCrossSection, segment.End);
                    }
                }
            }
        }

        private HashSet<RiverNetSegment> _VisitedSegments = new HashSet<RiverNetSegment>();
        private Dictionary<RiverNetSegment, List<RiverCrossSection>> _CrossSectionsInSegments = new Dictionary<RiverNetSegment, List<RiverCrossSection>>();
    }
}
