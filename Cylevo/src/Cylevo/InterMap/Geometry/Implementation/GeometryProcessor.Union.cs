/*
 * Union operations on vertex, cross and contour arrays that the surrounding processor shares
 * between calls. Each entry point follows one order: Init resets state, operands are loaded,
 * crosses or a vertex index are built, a selection pass marks what to keep, and a builder or a
 * scan produces the result primitive. SelectUnionPolygons decides for each active forward cross
 * whether to keep, disable or flip it. It bases this on the parity of two counts from GroupCrosses
 * and on whether the cross lies in each operand. NormalizePolygonPartsOrder reorders polygon parts
 * by signed area so that each outer ring is followed by the holes it contains.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

#endregion

namespace Cylevo.InterMap.Geometry.Implementation
{
    internal partial class GeometryProcessor
    {
        private enum Operand
        {
            First,
            Second
        }

        [Flags]
        private enum CrossFlags
        {
            ForwardActive = 1,
            BackwardActive = 2,
            ForwardDirection = 4,
            BackwardDirection = 8,
            Reversed = 16,
            GroupLeft = 32,
            GroupRight = 64,
            Group = GroupRight|GroupLeft,
            ForwardFlipped = 4096,
            BackwardFlipped = 8192,
            CrossActive = 16384
        }

        [Flags]
        private enum VertexFlags : byte
        {
            None = 0,
            FirstOperand = 1,
            SecondOperand = 2,
            IsReversed = 4
        }

        private enum FillRules
        {
            Xor,
            Positive
        }

        /// <summary>
        /// ForwardCross and BackwardCross hold cross indexes, with -1 meaning none. UnionPointList
        /// also reads ForwardCross as a 0 marker.
        /// </summary>
        private struct Vertex
        {
            public float X;
            public float Y;
            public int ForwardCross;
            public int BackwardCross;
            public VertexFlags Flags;

            public Vertex(float x, float y)
            {
                X = x;
                Y = y;
                ForwardCross = -1;
                BackwardCross = -1;
                Flags = VertexFlags.None;
            }
        }

        private struct Cross
        {
            public CrossFlags Flags;
            public int Vertex;
            public int Next;
            public int Prev;
            public int Left;
            public int Right;
            public float U;
            public Operand Operand;

            /// <summary>
            /// u is the position along the edge. A u of 0 activates only the forward half, a u of 1
            /// only the backward half, and any other value both. All links start at -1.
            /// </summary>
            public Cross(float u, int vertex, Operand operand)
            {
                if (u == 0f)
                {
                    Flags = CrossFlags.ForwardActive|CrossFlags.ForwardDirection;
                }
                else if (u == 1f)
                {
                    Flags = CrossFlags.BackwardActive|CrossFlags.BackwardDirection;
                }
                else
                {
                    Flags = CrossFlags.ForwardActive|CrossFlags.BackwardActive|CrossFlags.ForwardDirection|CrossFlags.BackwardDirection;
                }
                Vertex = vertex;
                Next = -1;
                Prev = -1;
                Left = -1;
                Right = -1;
                U = u;
                Operand = operand;
            }
        }

        private struct Contour
        {
            public int S;
            public int E;
            public Operand Operand;
            public ExtentF Extent;

            public Contour(int s, int e, float minX, float minY, float maxX, float maxY, Operand operand)
            {
                S = s;
                E = e;
                Extent = new ExtentF(minX, minY, maxX, maxY, 0);
                Operand = operand;
            }
        }

        private enum SplitDirection
        {
            None,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// These are not independent bits. Left to Inside are codes 1 to 5 in the low bits, End is
        /// a separate 16 bit, and None, Visited and Start all equal 0.
        /// </summary>
        [Flags]
        private enum ClipCrossFlags
        {
            None = 0,
            Visited = 0,
            Left = 1,
            Top = 2,
            Right = 3,
            Bottom = 4,
            Inside = 5,
            Start = 0,
            End = 16
        }

        private struct ClipCross
        {
            public ClipCrossFlags Flags;
            public float Pos;
            public float X;
            public float Y;
            public int ClipVertex;
            public int Next;

            public ClipCross(
                ClipCrossFlags flags,
                float pos,
                float x,
                float y,
                int clipVertex)
            {
                Flags = flags;
                Pos = pos;
                X = x;
                Y = y;
                ClipVertex = clipVertex;
                Next = -1;
            }
        }

        /// <summary>
        /// Every part of every operand is loaded as a line contour of the First operand, so the
        /// inputs are not told apart. The selection pass only groups crosses before
        /// BuildPolylinePrimitive assembles the result.
        /// </summary>
        public Primitive UnionPolylineList(List<Primitive> operands)
        {
            Init();

            foreach (Primitive p in operands)
            {
                for (int i = 0; i < p.Count; i++)
                {
                    AddLineContour(p[i].Points, Operand.First);
                }
            }
            FindCrosses();
            SelectUnionPolylines();
            return BuildPolylinePrimitive();
        }

        public Primitive UnionPointList(List<Primitive> operands)
        {
            Init();
            foreach (Primitive p in operands)
            {
                for (int i = 0; i < p.Count; i++)
                {
                    foreach (PointF ptf in p[i].Points)
                    {
                        AddVertex(ptf.X, ptf.Y);
                    }
                }
            }
            // After SelectUniqueVertices, the loop below keeps only vertices whose ForwardCross is
            // 0. It reads that field as a marker, not as a cross index.
            IndexVertices();
            SelectUniqueVertices();
            Primitive primitive = new Primitive(GeometryType.Point, _CoordinateSystemCode);
            for (int i = 0; i < _VerticesCount; i++)
            {
                if (_Vertices[i].ForwardCross == 0)
                {
                    primitive.AddPart(new Part(_Vertices[i].X, _Vertices[i].Y));
                }
            }
            return primitive;
        }

        private void SelectUnionPolygons()
        {
            _FillCrossSelectionElements();
            int vertexCount;
            int[] vertexIndex = _BuildVertexIndexForBothOperands(out vertexCount);
            FillIsReversedVertexFlags();
            // Counts use the Xor fill rule over the whole cross range [0, _CrossesCount) and
            // vertex range [0, vertexCount). The selection elements, vertex index and IsReversed
            // flags must already be filled.
            CalculateCrossSelectionCount(
                _CrossSelection,
                0,
                _CrossesCount,
                vertexIndex,
                0,
                vertexCount,
                FillRules.Xor);
            // The loop below reads IsInFirstOperand and IsInSecondOperand, so every pending
            // counting task has to finish first.
            _WaitForAllTasks();
            for (int i = 0; i < _CrossesCount; i++)
            {
                // Crosses are visited in _CrossSelection order, not in cross index order.
                CrossSelectionElement element = _CrossSelection[i];
                int crossIndex = element.CrossIndex;
                if ((_Crosses[crossIndex].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int countA, countB;
                    GroupCrosses(out countA, out countB, crossIndex);
                    bool isReversed = (_Crosses[crossIndex].Flags&CrossFlags.Reversed) != 0;
                    // Odd A and odd B: a cross inside exactly one operand is disabled. One inside
                    // both is flipped unless Reversed, and one inside neither is flipped only if
                    // Reversed.
                    if ((countA&1) != 0)
                    {
                        if ((countB&1) != 0)
                        {
                            if (element.IsInFirstOperand)
                            {
                                if (!element.IsInSecondOperand)
                                {
                                    CrossDisableForward(crossIndex);
                                }
                                else if (!isReversed)
                                {
                                    CrossFlipForward(crossIndex);
                                }
                            }
                            else
                            {
                                if (element.IsInSecondOperand)
                                {
                                    CrossDisableForward(crossIndex);
                                }
                                else if (isReversed)
                                {
                                    CrossFlipForward(crossIndex);
                                }
                            }
                        }
                        else
                        {
                            // Odd A only: disabled when inside the second operand. Otherwise it is
                            // flipped when inside-first and Reversed differ, e.g. in neither
                            // operand and Reversed gives a flip.
                            if (element.IsInSecondOperand)
                            {
                                CrossDisableForward(crossIndex);
                            }
                            else if (element.IsInFirstOperand ^ isReversed)
                            {
                                CrossFlipForward(crossIndex);
                            }
                        }
                    }
                    else if ((countB&1) != 0)
                    {
                        // Odd B only: the mirror case, disabled when inside the first operand.
                        if (element.IsInFirstOperand)
                        {
                            CrossDisableForward(crossIndex);
                        }
                        else if (element.IsInSecondOperand ^ isReversed)
                        {
                            CrossFlipForward(crossIndex);
                        }
                    }
                    else
                    {
                        // Both counts even: the forward half is always disabled.
                        CrossDisableForward(crossIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Only the side effects of GroupCrosses matter here. The counts are discarded and no cross
        /// is disabled.
        /// </summary>
        private void SelectUnionPolylines()
        {
            for (int i = 0; i < _CrossesCount; i++)
            {
                if ((_Crosses[i].Flags & CrossFlags.ForwardActive) != 0)
                {
                    int countA, countB;
                    GroupCrosses(out countA, out countB, i);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException for non-polygon input. Non-positive parts act as holes, and a
        /// polygon without any positive part is emptied.
        /// </summary>
        public void NormalizePolygonPartsOrder(Primitive polygon)
        {
            if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException();

            int n = polygon.Count;
            if (n == 0) return;
            // A single part is kept only when its area is positive.
            if (n == 1)
            {
                if (GetContourArea(polygon[0].Points) <= 0)
                {
                    polygon.Clear();
                }
                return;
            }

            float[] areas = new float[n];

            for (int i = 0; i < n; i++)
            {
                PointF[] pts = polygon[i].Points;
                // Parts with fewer than three points get area 0 and count as zero-area.
                areas[i] = pts.Length >= 3 ? (float) GetContourArea(pts) : 0;
            }

            int nPositive = 0, nZero = 0;
            for (int i = 0; i < n; i++)
            {
                double area = areas[i];
                if (area > 0) nPositive++;
                else if (area == 0) nZero++;
            }

            if (nPositive == 0)
            {
                polygon.Clear();
                return;
            }

            // With one positive part and no zero-area parts, that part is only moved to the front.
            // Holes keep their order and are not tested for containment.
            if (nPositive == 1 && nZero == 0)
            {
                if (areas[0] <= 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        if (areas[i] > 0)
                        {
                            Part p = polygon[i];
                            polygon.RemovePart(i);
                            polygon.InsertPart(0, p);
                        }
                    }
                }
            }
            else
            {
                Part[] parts = new Part[n];
                ((ICollection<Part>)polygon).CopyTo(parts, 0);
                polygon.Clear();

                // Sorting parts by area puts negative parts first, then zero-area ones, then
                // positive ones with the largest last. Zero-area parts are dropped in this branch.
                Array.Sort(areas, parts);

                List<Part> positiveParts = new List<Part>(n);
                // positiveCount is the number of negative-area parts, which occupy indexes 0 to
                // positiveCount-1 after sorting.
                int positiveCount = n - nPositive - nZero;
                for (int i = positiveCount + nZero; i < n; i++)      // iterate positive parts
                {
                    Part positivePart = parts[i];
                    // Positive parts go smallest first, so a hole goes to the smallest ring that
                    // contains or touches its first point. A hole that no ring claims is dropped.
                    for (int j = 0; j < positiveCount; j++)
                    {
                        Part negativePart = parts[j];
                        if (negativePart != null)
                        {
                            bool isOnContour;
                            if (IsPtInContour(out isOnContour, negativePart[0].X, negativePart[0].Y, positivePart.Points) | isOnContour)
                            {
                                parts[j] = null;
                                positiveParts.Add(negativePart);
                            }
                        }
                    }
                    positiveParts.Add(positivePart);
                }

                // Add parts to polygon
                for (int i = positiveParts.Count-1; i >= 0; i--)
                {
                    // Reversing puts the largest ring first, each followed by its holes. Example:
                    // areas -2, 5, 10, -1 sort to -2, -1, 5, 10. If -2 lies in 5 and -1 only in
                    // 10, the list is [-2, 5, -1, 10] and the result is 10, -1, 5, -2.
                    polygon.AddPart(positiveParts[i]);
                }
            }
        }
    }
}
