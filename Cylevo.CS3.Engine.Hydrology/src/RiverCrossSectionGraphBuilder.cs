/*
 * Turns a river network into cross-sections joined by links from upstream to downstream.
 * BuildRiverCrossSections builds a vertex graph from the segments and generalizes it. It keeps the
 * generalized vertices and their predecessor indices in two fields, which the selection, azimuth
 * and cell-length helpers read, so those helpers work only while a build is running. Vertices are
 * picked at a spacing near Step along each reach between branching vertices and turned into
 * cross-sections that carry their segment, position and flow azimuth. The cross-sections are then
 * linked to the nearest cross-sections downstream by a distance-keyed search and given an offset
 * measured from their segment's start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Utilities;
using Cylevo.CS3.Model.Hydrology;
using System.Drawing;
using Cylevo.CS3.Engine.Common;

namespace Cylevo.CS3.Engine.Hydrology
{
    /// <summary>
    /// 建立河流断面分析数据
    /// </summary>
    public class RiverCrossSectionGraphBuilder
    {
        /// <summary>
        /// Vertices of the generalized graph for the build in progress, set in
        /// BuildRiverCrossSections and reset to null when it returns or throws. Next points to the
        /// following vertex or is -1. Branch links vertices into a chain that the helpers walk
        /// until it returns to the starting index or reaches -1.
        /// </summary>
        private RiverVertex[] _GeneralizedVertices = null;

        /// <summary>
        /// Predecessor index of each generalized vertex, parallel to _GeneralizedVertices, with -1
        /// where a vertex has none; it has the same per-call lifetime.
        /// </summary>
        private int[] _GeneralizedVerticesPrev = null;

        /// <summary>
        /// 获取或设置与河网段对应的分析字段绑定列表。
        /// </summary>
        public RiverCrossSectionSemanticFieldBindings RiverSegmentSemanticFieldBindings { get; set; } = new RiverCrossSectionSemanticFieldBindings();
        /// <summary>
        /// 获取或设置与数据点对应的分析字段绑定列表。
        /// </summary>
        public RiverCrossSectionSemanticFieldBindings PointSemanticFieldBindings { get; set; } = new RiverCrossSectionSemanticFieldBindings();

        /// <summary>
        /// 采集间隔(m)。
        /// </summary>
        public double Step { get; set; } = 1000;

        /// <summary>
        /// 对于支流较少的充分图样本，最少的可以识别的干河包含的汇流次数。
        /// </summary>
        public double MinSignificantConfluentLength { get; set; } = 10000;

        /// <summary>
        /// 数据点落在河流上的最大间距。
        /// </summary>
        public double PointSearchTolerance { get; set; } = 100;

        /// <summary>
        /// 默认的河流宽度，单位为米。
        /// </summary>
        public double DefaultRiverWidth { get; set; } = 10;
        
        /// <summary>
        /// 执行计算
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="dataPoints"></param>
        /// <param name="riverPolygons"></param>
        /// <param name="extent"></param>
        /// <returns></returns>
        public RiverCrossSection[] BuildRiverCrossSections(RiverNetSegment[] segments, MapObject[] dataPoints, MapObject[] riverPolygons, ExtentD extent)
        {
            // The finally block clears both graph fields, so the helpers that read them give
            // results only inside this call and the instance holds no graph between calls.
            try
            {
                if (dataPoints != null)
                {
                    _BindDataPoints(segments, dataPoints);
                }

                // The raw graph is built with a fixed Step of 500, independent of this builder's
                // Step property, which spaces the cross-sections.
                var calculator = new RiverGraphCalculator { Step = 500 };
                var graph = calculator.FromRiverNet(segments);

                // 更新图模型。
                // 合并过接近的汇流点，得到简化邻接图（缺省进河要多于出河）。
                var generalizer = new RiverGraphGeneralizer { MinSignificantConfluentLength = MinSignificantConfluentLength };
                _GeneralizedVertices = generalizer.Generalize(graph);

                // 计算 Prev 数组。
                _GeneralizedVerticesPrev = RiverGraphOperations.CalculatePrevVertices(_GeneralizedVertices, false);

                // 为原始邻接图计算 prev 数组。我们不在意它有循环。
                RiverGraphOperations.CalculatePrevVertices(graph, false);

                // 根据间距选取合适的点。
                int[] selectedVertices = _SelectVerticesForCrossSections(_GeneralizedVertices, _GeneralizedVerticesPrev, Step);

                // Segments are keyed by their map object id parsed as a long, keeping the first
                // segment for a duplicate id. long.Parse throws on an id that is not an integer,
                // and the lookup below throws KeyNotFoundException if a vertex's RiverId matches
                // no key.
                var segmentIdTable = segments.GroupBy(segment => long.Parse(segment.MapObject.Id)).ToDictionary(group => group.Key, group => group.First());

                // Select keeps the order of selectedVertices, so result[k] belongs to vertex
                // selectedVertices[k]; _ConnectCrossSections depends on that pairing.
                var result = selectedVertices.Select(i =>
                {
                    var vertex = _GeneralizedVertices[i];

                    return new RiverCrossSection
                    {
                        Location = vertex.Point,
                        Segment = segmentIdTable[vertex.RiverId],
                        PositionOnSegment = vertex.PositionOnSegment,
                        Azimuth = _CalculateFlowAzimuth(i),
                    };
                }).ToArray();

                // 将断面连接到网络中。
                _ConnectCrossSections(result, selectedVertices, _GeneralizedVertices);

                // 计算断面偏移。
                _CalculateCrossSectionOffsets(result);

                return result;
            }
            finally
            {
                _GeneralizedVertices = null;
                _GeneralizedVerticesPrev = null;
            }
        }

        /// <summary>
        /// Picks the vertex indices that become cross-sections. A vertex with no predecessor, or
        /// with a Branch, starts a reach that runs along Next until the next vertex that has a
        /// Branch or until the chain ends. Reaches longer than 1.5 times Step get evenly spaced
        /// interior vertices. The start is added when it has no Branch, or when it is the
        /// lowest-index member of its Branch chain with PositionOnSegment 0. The body reads the
        /// shared fields and the Step property, and returns a sorted array without duplicates.
        /// </summary>
        private int[] _SelectVerticesForCrossSections(RiverVertex[] vertices,int [] verticesPrev, double step)
        {
            HashSet<int> selectedVertices = new HashSet<int>();

            for (int i = 0; i < _GeneralizedVertices.Length; i++)
            {
                //考虑终端或是没有分支的分支路点
                bool vertixHasBrench = _GeneralizedVertices[i].Branch == -1 ? false : true;
                bool vertixPrevHasConnect = _GeneralizedVerticesPrev[i] == -1 ? false : true;
                if (vertixPrevHasConnect == false || vertixHasBrench == true)
                {
                    // The start's DistanceToNext is counted on the first pass of the loop.
                    double nextLength = 0;
                    //Branch=-1 的点关联下一个点中可能有 Branch不为-1的点，所以不应包含进计算路径
                    int j = i;
                    // Measures the reach by summing DistanceToNext from i up to, but not
                    // including, the next vertex that has a Branch, so a reach never runs through
                    // another branching vertex.
                    while (j != -1)
                    {
                        var vertex = _GeneralizedVertices[j];
                        if (vertex.Branch != -1 && j != i)
                            break;
                        nextLength += vertex.DistanceToNext;
                        j = vertex.Next;
                    }
                    // Only reaches longer than 1.5 times Step get interior points; this also keeps
                    // nextLength / Step above 1.5, so the rounded divisor is at least 2 and never
                    // zero.
                    if (nextLength > Step * 1.5)
                    {
                        //确认采集间距，在不大于step的前提下尽可能接近该值
                        double nstep = nextLength / Math.Round(nextLength / Step);
                        // nstep splits the reach into a whole number of equal parts. For a 3400
                        // reach with Step 1000, Math.Round(3.4) is 3 and nstep is about 1133.3;
                        // for 2600, Math.Round(2.6) is 3 and nstep is about 866.7. preVertice
                        // remembers the last pick so that j is not chosen again right after being
                        // added.
                        int preVertice = i;
                        j = i;
                        double distance = 0;
                        double nextThresholdToAdd = nstep;
                        
                        // Walks the reach again and stops once the distance walked reaches
                        // nextLength - nstep / 2, so no edge is examined in the last half step of
                        // the reach.
                        while (j != -1 && distance < nextLength - (nstep * 0.5))
                        {
                            var vertex = _GeneralizedVertices[j];
                            //Branch=-1 的点关联下一个点中可能有 Branch不为-1的点，所以不应包含进计算路径
                            if (vertex.Branch != -1 && j != i)
                                break;

                            //剩余长度为小的话丢失,是否加单位长度的一半
                            if (vertex.Next == -1)
                                break;
                            // When the edge from j to its Next crosses the current threshold, the
                            // endpoint nearer to the threshold is chosen. Example: distance 900,
                            // edge 300 and threshold 1133.3 give 233.3 before and 66.7 after, so
                            // Next is added. j is taken only when it is nearer and was not the
                            // last pick. The threshold then moves on by one nstep, so each edge
                            // adds at most one point.
                            if (distance + vertex.DistanceToNext >= nextThresholdToAdd)
                            {
                                //如果剩余长度在总长中太小，选靠近的一端
                                double nextDisIsLeft = distance + vertex.DistanceToNext - nextThresholdToAdd;
                                if (nextThresholdToAdd - distance < nextDisIsLeft && j != preVertice)
                                {
                                    selectedVertices.Add(j);
                                    preVertice = j;
                                }
                                else {

                                    selectedVertices.Add(vertex.Next);
                                    preVertice = vertex.Next;
                                }

                                nextThresholdToAdd += nstep;
                            }
                            distance += vertex.DistanceToNext;
                            j = vertex.Next;
                        }
                    }

                    //树状河某些点不可使用，只使用根河道的左边最后的点（避免重复使用）
                    if (_GeneralizedVertices[i].Branch == -1)
                        selectedVertices.Add(i);
                    else if (_GeneralizedVertices[i].PositionOnSegment == 0)
                    {
                        //检查是否为根的左边的点
                        bool isLeftestOne = true;
                        // Walks i's Branch chain. If any member with a smaller index also has
                        // PositionOnSegment 0, i is not added, so this path adds at most one
                        // vertex per chain. The do-while ends only when the walk returns to i, so
                        // the chain must close on itself.
                        j = i;
                        do
                        {
                            var vertex = _GeneralizedVertices[j];
                            if (j < i && vertex.PositionOnSegment == 0)
                            {
                                isLeftestOne = false;
                                break;
                            }
                            j = vertex.Branch;
                        } while (i != j);
                        if (isLeftestOne)
                            selectedVertices.Add(i);
                    }

                }
                else if (vertices[i].Next == -1 && vertices[i].Branch==-1)
                {
                    // A vertex with a predecessor but no Next and no Branch ends its chain and is
                    // kept as a cross-section.
                    selectedVertices.Add(i);
                }
            }

            // The HashSet drops vertices picked twice, and sorting by index gives the fixed order
            // that cross-sections are paired with.
            return selectedVertices.OrderBy(i=>i).ToArray();
        }

        /// <summary>
        /// 连接采集断面。
        /// </summary>
        /// <param name="crossSections"></param>
        /// <param name="selectedVertices">采集断面对应的图顶点数组。</param>
        /// <param name="vertices"></param>
        private void _ConnectCrossSections(RiverCrossSection[] crossSections, int[] selectedVertices, RiverVertex[] vertices)
        {
            int n = crossSections.Length;
            int m = vertices.Length;

            // Maps each graph vertex to the index of its cross-section, or to -1. It is built from
            // selectedVertices, so crossSections[k] must belong to selectedVertices[k].
            int[] vertexIdToCrossSectionIndex = new int[m];
            for (int i = 0; i < m; i++)
            {
                vertexIdToCrossSectionIndex[i] = -1;
            }

            for (int i = 0; i < n; i++)
            {
                vertexIdToCrossSectionIndex[selectedVertices[i]] = i;
            }

            HashSet<int> visited = new HashSet<int>();
            // For each cross-section, a search runs from its vertex along Next, with queue entries
            // keyed by the summed DistanceToNext. The visited set is cleared after each start, so
            // the searches from different cross-sections do not affect one another.
            PriorityQueue<double, int> queue = new PriorityQueue<double, int>();
            for (int i = 0; i < n; i++)
            {
                int start = selectedVertices[i];
                queue.Enqueue(0, start);
                while (queue.Count > 0)
                {
                    double distance;
                    int head;

                    queue.Dequeue(out distance, out head);
                    // A vertex is expanded once per search. Its whole Branch chain is checked, so
                    // a cross-section on any member of that chain counts as reached.
                    if (!visited.Contains(head))
                    {
                        visited.Add(head);
                        bool linked = false;
                        int j = head;
                        while (true)
                        {
                            var vertex = vertices[j];

                            // The start's own vertex is skipped, so a cross-section never links to
                            // itself; the link length is the distance summed along the path to
                            // this head.
                            if (vertexIdToCrossSectionIndex[j] != -1 && j != start) // 已排序的断面点。
                            {
                                _LinkCrossSections(crossSections[i], crossSections[vertexIdToCrossSectionIndex[j]], distance);
                                linked = true;
                            }

                            j = vertex.Branch;

                            if (j == head || j == -1)
                            {
                                break;
                            }
                        }

                        // Only paths that reached no cross-section are extended, so each section
                        // links to the first sections downstream on each path and not to those
                        // beyond. Example: sections A, B and C in a row on one chain give the
                        // links A to B and B to C, but no A to C.
                        if (!linked)
                        {
                            j = head;
                            while (true)
                            {
                                var vertex = vertices[j];
                                if (vertex.Next != -1)
                                {
                                    queue.Enqueue(distance + vertex.DistanceToNext, vertex.Next);
                                }
                                j = vertex.Branch;

                                if (j == head || j == -1)
                                {
                                    break;
                                }
                            }
                        }


                    }
                }

                visited.Clear();
            }
        }

        /// <summary>
        /// Creates one link object and appends it to prev's outflow list and next's inflow list, so
        /// both ends share the same link. Each append builds a new array.
        /// </summary>
        private void _LinkCrossSections(RiverCrossSection prev, RiverCrossSection next, double distance)
        {
            var link = new RiverCrossSectionLink { Start = prev, End = next, Length = distance };

            if (prev.OutflowLinks == null)
            {
                prev.OutflowLinks = new[] { link };
            }
            else
            {
                prev.OutflowLinks = prev.OutflowLinks.Append(link).ToArray();
            }

            if (next.InflowLinks == null)
            {
                next.InflowLinks = new[] { link };
            }
            else
            {
                next.InflowLinks = next.InflowLinks.Append(link).ToArray();
            }
        }

        /// <summary>
        /// A section whose segment has a start offset gets Offset set to that start offset plus the
        /// foot value DivideLine returns for its location on the points of the segment geometry's
        /// first part. Sections without a segment or start offset keep their Offset unchanged.
        /// </summary>
        private void _CalculateCrossSectionOffsets(RiverCrossSection[] crossSections)
        {
            var splitter = new PolylineSplitter();
            foreach (var crossSection in crossSections)
            {
                var segment = crossSection.Segment;
                if (segment?.Start?.Offset != null) // 可用于计算的（不为根）。
                {
                    float foot, x;
                    PointF footPoint;
                    splitter.DivideLine(out foot, out x, out footPoint, segment.MapObject.Geometry[0].Points, crossSection.Location.ToPointF());

                    crossSection.Offset = segment.Start.Offset.Value + foot;
                }
            }
        }


        /// <summary>
        /// Pairs a data point with the nearest segment within PointSearchTolerance and its
        /// along-line distance on that segment; Segment stays null and Offset 0 when no segment is
        /// near enough.
        /// </summary>
        private struct DataPointBinding
        {
            public PointD Point { get; set; }

            public MapObject MapObject { get; set; }

            public RiverNetSegment Segment { get; set; }

            public double Offset { get; set; }
        }

        /// <summary>
        /// Each segment's extent is first inflated by the tolerance, so exact distances are
        /// computed only for segments whose box contains the point. minDistance starts at the
        /// tolerance, so a segment is accepted only when strictly closer than that. The nearest
        /// segment wins, and on a tie the earlier one is kept. Offset is the head length from
        /// splitting that segment at the point.
        /// </summary>
        private DataPointBinding[] _BindDataPoints(RiverNetSegment[] segments, MapObject[] dataPoints)
        {
            int n = segments.Length;
            int m = dataPoints.Length;

            var segmentExpandedExtents = new ExtentD[n];
            for (int i = 0; i < n; i++)
            {
                segmentExpandedExtents[i] = ExtentD.Inflate((ExtentD)segments[i].MapObject.Geometry.Extent, PointSearchTolerance);
            }

            var points = new DataPointBinding[m];
            for (int i = 0; i < m; i++)
            {
                var point = dataPoints[i].Geometry.ToPointD();
                RiverNetSegment minDistanceSegment = null;
                double minDistance = PointSearchTolerance;
                for (int j = 0; j < n; j++)
                {
                    var segment = segments[j];
                    if (segmentExpandedExtents[j].Contains(point))
                    {
                        double distance = GeoOp.Distance(segment.Geometry, point);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceSegment = segment;
                        }
                    }
                }

                var binding = new DataPointBinding { MapObject = dataPoints[i], Point = point };

                if (minDistanceSegment != null)
                {
                    var splitInfo = GeoOp.SplitLine(minDistanceSegment.Geometry, point, false);
                    binding.Segment = minDistanceSegment;
                    binding.Offset = splitInfo.HeadLength;
                }

                points[i] = binding;
            }

            return points;
        }

        /// <summary>
        /// Estimates the edge length around vertex i. Over each member of its Branch chain, it
        /// averages the outgoing DistanceToNext values and, separately, each predecessor's
        /// DistanceToNext. It returns the mean of both averages, or the one that exists, or 2 *
        /// Step when there is neither. Example: outgoing 400 and 600 with one incoming 300 give
        /// (500 + 300) / 2 = 400. Null lists fall back to the shared fields.
        /// </summary>
        private double _CalculateCellLength(int i, IList<RiverVertex> vertices = null, IList<int> verticesPrev = null)
        {
            if (vertices == null)
            {
                vertices = _GeneralizedVertices;
            }
            if (verticesPrev == null)
            {
                verticesPrev = _GeneralizedVerticesPrev;
            }

            double outflow = 0;
            double outflowCount = 0;
            double inflow = 0;
            double inflowCount = 0;

            int j = i;
            do
            {
                var vertex = vertices[j];
                if (vertex.Next != -1)
                {
                    outflow += vertex.DistanceToNext;
                    outflowCount++;
                }

                int p = verticesPrev[j];
                if (p != -1)
                {
                    var prevVertex = vertices[p];
                    inflow += prevVertex.DistanceToNext;
                    inflowCount++;
                }

                j = vertex.Branch;
            }
            while (j != -1 && j != i);

            if (outflowCount > 0 && inflowCount > 0)
            {
                return (outflow / outflowCount + inflow / inflowCount) / 2;
            }
            if (outflowCount > 0)
            {
                return outflow / outflowCount;
            }
            if (inflowCount > 0)
            {
                return inflow / inflowCount;
            }
            return Step * 2;
        }

        /// <summary>
        /// Adds up the vector of every outgoing and incoming edge over i's Branch chain and returns
        /// the azimuth of the sum from the origin, rounded to a whole number. Longer edges weigh
        /// more because the vectors are not normalized. Example: an incoming edge (0, 100) and an
        /// outgoing edge (100, 0) sum to (100, 100). A vertex with no edges returns 0.
        /// </summary>
        private double _CalculateFlowAzimuth(int i)
        {
            double sx = 0;
            double sy = 0;
            double n = 0;

            int j = i;
            do
            {
                var vertex = _GeneralizedVertices[j];
                if (vertex.Next != -1)
                {
                    var next = _GeneralizedVertices[vertex.Next];
                    sx += next.Point.X - vertex.Point.X;
                    sy += next.Point.Y - vertex.Point.Y;
                    n++;
                }

                if (_GeneralizedVerticesPrev[j] != -1)
                {
                    var prev = _GeneralizedVertices[_GeneralizedVerticesPrev[j]];
                    sx += vertex.Point.X - prev.Point.X;
                    sy += vertex.Point.Y - prev.Point.Y;
                    n++;
                }

                j = vertex.Branch;
            }
            while (j != -1 && j != i);

            if (n == 0)
            {
                return 0;
            }

            return Math.Round(GeoOp.Azimuth(new PointD(0, 0), new PointD(sx, sy)));
        }

        // 从这里开始，我们不需要 generalized graph 了。 

        private double _EstimateRiverWidthByNeighbours(int i, IList<RiverVertex> vertices, IList<int> verticesPrev, IList<float> verticesRiverWidth)
        {
            // Returns the largest width found at the downstream and upstream neighbours of any
            // member of i's Branch chain, reading widths by vertex index from verticesRiverWidth.
            // It returns 0 when there are no neighbours.
            double outflow = 0;
            double outflowCount = 0;
            double inflow = 0;
            double inflowCount = 0;
            double maxWidth = 0;

            int j = i;
            do
            {
                var vertex = vertices[j];
                if (vertex.Next != -1)
                {
                    outflow += verticesRiverWidth[vertex.Next];
                    outflowCount++;
                    if(verticesRiverWidth[vertex.Next] > maxWidth)
                    {
                        maxWidth = verticesRiverWidth[vertex.Next];
                    }
                }

                int p = verticesPrev[j];
                if (p != -1)
                {
                    inflow += verticesRiverWidth[p];
                    inflowCount++;
                    if (verticesRiverWidth[p] > maxWidth)
                    {
                        maxWidth = verticesRiverWidth[p];
                    }
                }

                j = vertex.Branch;
            }
            while (j != -1 && j != i);

            return maxWidth;
        }
    }
}
