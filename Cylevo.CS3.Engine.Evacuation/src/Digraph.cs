/*
 * Stores a directed multigraph as vertex and arc arrays and answers queries over it: shortest
 * paths, distance matrices, reachability labels and outgoing arc keys. Each vertex's outgoing arcs
 * form a singly linked list threaded through the arc array by index. Removed arcs are pushed onto
 * a free list that later additions reuse, and Optimize compacts the arc array and empties that
 * list. The searches write distances and predecessor arcs into the shared vertex records, and the
 * path builder reads the state that the most recent search left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class Digraph
    {
        /// <summary>
        /// Sentinel index meaning "no arc". It is used for list heads, Next links and PrevArc.
        /// </summary>
        private const int NIL = -1;
        /// <summary>
        /// Starting length of the arc array, and the minimum length for a new vertex array and for
        /// the array Optimize builds.
        /// </summary>
        private const int INITIAL_CAPACITY = 32;
        /// <summary>
        /// Headroom factor for Optimize: 80 live arcs get an array of 100 slots, though never fewer
        /// than INITIAL_CAPACITY.
        /// </summary>
        private const float OPTIMIZE_RESERVE_ARCS = 1.25f;

        /// <summary>
        /// The length can exceed _VerticesCount after growth; only the first _VerticesCount entries
        /// are initialized and valid.
        /// </summary>
        private Vertex[] _Vertices;
        private int _VerticesCount;
        /// <summary>
        /// Slots 0 to _ArcsCount-1 have been used; each such slot sits either in some vertex's
        /// outgoing list or in the removed list, linked through Next.
        /// </summary>
        private Arc[] _Arcs;
        private int _ArcsCount;
        private int _RemovedArcsListHead; // 削除済みArcの単方向リストの先頭index。リストはArc内部のNextで保持
        /// <summary>
        /// Counts free-list entries so that Optimize can size the compacted array from the live
        /// arcs (_ArcsCount minus this).
        /// </summary>
        private int _RemovedArcsCount;
        /// <summary>
        /// Shared by every search and cleared at the start of each one.
        /// </summary>
        private PriorityQueue<float, int> _PriorityQueue;
        /// <summary>
        /// Scratch lists reused by _BuildSimplePath; the returned path gets array copies of them.
        /// </summary>
        private List<SimplePathSegment> _SimplePathSegments;
        private List<SimplePathNode> _SimplePathNodes;


        public int VerticesCount { get { return _VerticesCount; } }
        /// <summary>
        /// False after the sized constructor and true after the parameterless one. When true, a
        /// vertex index at or above VerticesCount grows the graph instead of throwing; negative
        /// indices still throw.
        /// </summary>
        public bool IsAutoExpand { get; set; }

        /// <summary>
        /// Creates vertices 0 to verticesCount-1 with no arcs; IsAutoExpand stays false, so
        /// out-of-range indices throw until it is set.
        /// </summary>
        public Digraph(int verticesCount)
        {
            _PriorityQueue = new PriorityQueue<float, int>();
            _VerticesCount = verticesCount;
            _Vertices = new Vertex[verticesCount];
            _Arcs = new Arc[INITIAL_CAPACITY];
            _ArcsCount = 0;
            _RemovedArcsListHead = NIL;
            _RemovedArcsCount = 0;

            _SimplePathSegments = new List<SimplePathSegment>();
            _SimplePathNodes = new List<SimplePathNode>();

            for (int vertexNo = 0; vertexNo < _VerticesCount; vertexNo++)
            {
                _Vertices[vertexNo].Init();
            }
        }

        /// <summary>
        /// Starts with no vertices and a null vertex array, which the first _ExpandVertices call
        /// creates; the loop below runs zero times.
        /// </summary>
        public Digraph()
        {
            IsAutoExpand = true;
            _PriorityQueue = new PriorityQueue<float, int>();
            _VerticesCount = 0;
            _Arcs = new Arc[INITIAL_CAPACITY];
            _ArcsCount = 0;
            _RemovedArcsListHead = NIL;
            _RemovedArcsCount = 0;

            _SimplePathSegments = new List<SimplePathSegment>();
            _SimplePathNodes = new List<SimplePathNode>();

            for (int vertexNo = 0; vertexNo < _VerticesCount; vertexNo++)
            {
                _Vertices[vertexNo].Init();
            }
        }

        /// <summary>
        /// Links an arc tagged with arcKey from startVertex to endVertex without checking for
        /// duplicates, so the same key and endpoints can be added more than once. Example: on an
        /// empty auto-expanding graph, AddArc(7, 5, 2) grows the graph to six vertices (0 to 5)
        /// before linking the arc.
        /// </summary>
        public void AddArc(int arcKey, int startVertex, int endVertex)
        {
            // 頂点数変更
            if (startVertex >= _VerticesCount && IsAutoExpand)
            {
                _ExpandVertices(startVertex + 1);
            }
            else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(startVertex));
            if (endVertex >= _VerticesCount && IsAutoExpand)
            {
                _ExpandVertices(endVertex + 1);
            }
            else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(endVertex));

            _AddForwardArc(arcKey, startVertex, endVertex);
        }

        /// <summary>
        /// Removes one arc matching arcKey and endVertex from startVertex's list. With auto-expand
        /// on, an index at or above VerticesCount means no such arc can exist, so it returns
        /// without growing the graph.
        /// </summary>
        public void RemoveArc(int arcKey, int startVertex, int endVertex)
        {
            if (startVertex >= _VerticesCount && IsAutoExpand)
            {
                return; // そもそもVertexが無いので、該当Vertexに対するArcも無い
            }
            else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(startVertex));
            if (endVertex >= _VerticesCount && IsAutoExpand)
            {
                return; // そもそもVertexが無いので、該当Vertexに対するArcも無い
            }
            else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(endVertex));

            _RemoveForwardArc(arcKey, startVertex, endVertex);
        }

        /// <summary>
        /// Rebuilds the arc array so that each vertex's outgoing arcs sit in consecutive slots,
        /// vertex by vertex in list order, and free slots are dropped. PrevArc values written by
        /// earlier searches no longer point to the same arcs afterwards.
        /// </summary>
        public void Optimize()
        {
            // Example: 100 used slots with 20 on the free list give 80 × 1.25 = 100 slots; 10 live
            // arcs give max(12, 32) = 32.
            var arcs = new Arc[Math.Max((int)((_ArcsCount - _RemovedArcsCount) * OPTIMIZE_RESERVE_ARCS), INITIAL_CAPACITY)];
            var arcsCount = 0;
            for (int vertexNo = 0; vertexNo < _VerticesCount; vertexNo++)
            {
                var arcNo = _Vertices[vertexNo].ForvardArcsHead;
                if (arcNo == NIL) continue; // Vertexから出る枝が無い
                // The head now points at the new slot of the vertex's first arc.
                _Vertices[vertexNo].ForvardArcsHead = arcsCount;
                arcs[arcsCount] = _Arcs[arcNo];
                arcsCount++;

                arcNo = _Arcs[arcNo].Next;
                while (arcNo != NIL)
                {
                    arcs[arcsCount] = _Arcs[arcNo];
                    // Links the previous copy to this one; the last copy keeps its old Next, which
                    // is NIL because the walk ended there.
                    arcs[arcsCount - 1].Next = arcsCount;

                    arcNo = _Arcs[arcNo].Next;
                    arcsCount++;
                }
            }
            _Arcs = arcs;
            _ArcsCount = arcsCount;
            // Free slots were not copied, so the free list starts empty.
            _RemovedArcsListHead = NIL;
            _RemovedArcsCount = 0;
        }
        


        /// <summary>
        /// Runs a Dijkstra-style search from startVertex that stops once endVertex is dequeued,
        /// then rebuilds the path from PrevArc links. arcWeightFunction maps an arc key to its
        /// weight; without one every arc weighs 1, so the path's distance is its number of arcs.
        /// Returns null when endVertex is unreachable.
        /// </summary>
        public SimplePath FindSimplePath(int startVertex, int endVertex, Func<int, double> arcWeightFunction = null)
        {
            if (arcWeightFunction == null) return FindSimplePath(startVertex, endVertex, (arc) => 1);

            // 頂点数変更 or プライオリティキューバッファ変更
            if (startVertex >= _VerticesCount && IsAutoExpand)
            {
                _ExpandVertices(startVertex + 1);
            }
            else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(startVertex));
            if (endVertex >= _VerticesCount && IsAutoExpand)
            {
                _ExpandVertices(endVertex + 1);
            }
            else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(endVertex));

            // Only T is reset. PrevArc keeps old values but is overwritten for every vertex whose
            // T drops in this search, and that covers every vertex on the rebuilt path.
            for (int vertexNo = 0; vertexNo < _VerticesCount; vertexNo++)
            {
                _Vertices[vertexNo].T = float.PositiveInfinity;
            }
            _PriorityQueue.Clear();

            _Vertices[startVertex].T = 0;
            // The queue is keyed by tentative distance, and the search relies on the smallest key
            // being dequeued first.
            _PriorityQueue.Enqueue(0, startVertex);

            while (_PriorityQueue.Count > 0)
            {
                var kvp = _PriorityQueue.Dequeue();
                var vertexNo = kvp.Value;
                // Reads the stored T, not the queued key, so a vertex queued twice is expanded
                // again with its best distance and only repeats relaxations already made.
                var t = _Vertices[vertexNo].T;
                // When the loop stops here, vertices other than the end may still hold T values
                // that are not final.
                if (vertexNo == endVertex) break; // 終端まで最短路求まった。

                var arcNo = _Vertices[vertexNo].ForvardArcsHead;
                while (arcNo != NIL)
                {
                    var arc = _Arcs[arcNo];
                    // Weights are computed in double and summed in float. Example: at T = 2 with
                    // weight 1.5, nextT is 3.5; if that is lower than End's T, End is queued again
                    // rather than having its old entry updated.
                    var nextT = t + (float)arcWeightFunction(arc.Key);
                    if (nextT < _Vertices[arc.End].T)
                    {
                        _Vertices[arc.End].PrevArc = arcNo;
                        _Vertices[arc.End].T = nextT;

                        _PriorityQueue.Enqueue(nextT, arc.End);
                    }

                    arcNo = arc.Next;
                }
            }


            // T stays +Infinity only when no chain of arcs from startVertex reached the end
            // vertex.
            if (_Vertices[endVertex].T == float.PositiveInfinity) return null; // 経路無し

            return _BuildSimplePath(startVertex, endVertex);
        }

        /// <summary>
        /// Entry [i, j] is the shortest distance from startVertices[i] to endVertices[j], or
        /// +Infinity when unreachable. It runs one search per start, and each search ends when
        /// every end vertex has been dequeued or the queue empties.
        /// </summary>
        public double[,] CalcPathDistanceMatrix(IList<int> startVertices, IList<int> endVertices, Func<int, double> arcWeightFunction = null)
        {
            if (arcWeightFunction == null) return CalcPathDistanceMatrix(startVertices, endVertices, (arc) => 1);

            // Every index is validated, or the graph grown, before any search runs, so a bad index
            // throws before any work is done.
            foreach (var startVertex in startVertices)
            {
                // 頂点数変更 or プライオリティキューバッファ変更
                if (startVertex >= _VerticesCount && IsAutoExpand)
                {
                    _ExpandVertices(startVertex + 1);
                }
                else if (startVertex < 0 || startVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(startVertices));
            }
            foreach (var endVertex in endVertices)
            {
                if (endVertex >= _VerticesCount && IsAutoExpand)
                {
                    _ExpandVertices(endVertex + 1);
                }
                else if (endVertex < 0 || endVertex >= _VerticesCount) throw new ArgumentOutOfRangeException(nameof(endVertices));
            }

            // Holds the end vertices not yet dequeued in the current search.
            var targetVertexSet = new HashSet<int>();
            var pathDistanceMatrix = new double[startVertices.Count, endVertices.Count];

            for (int startVertexIndex = 0; startVertexIndex < startVertices.Count; startVertexIndex++)
            {
                // Refilling the set each round restores the ends the previous search removed; ends
                // left over from an unreachable vertex are already members.
                var startVertex = startVertices[startVertexIndex];

                // 終端の初期化
                targetVertexSet.UnionWith(endVertices);

                // 最短路の初期化
                for (int vertexNo = 0; vertexNo < _VerticesCount; vertexNo++)
                {
                    _Vertices[vertexNo].T = float.PositiveInfinity;
                }
                _PriorityQueue.Clear();

                _Vertices[startVertex].T = 0;
                _PriorityQueue.Enqueue(0, startVertex);

                // 最短路探索
                while (_PriorityQueue.Count > 0)
                {
                    var kvp = _PriorityQueue.Dequeue();
                    var vertexNo = kvp.Value;
                    var t = _Vertices[vertexNo].T;
                    // Remove is evaluated first, so it runs on every dequeue, and duplicate ends
                    // collapse in the set. With an empty endVertices nothing is ever removed, so
                    // the search runs until the queue empties. A start that is also an end is
                    // removed at its first dequeue with distance 0.
                    if (targetVertexSet.Remove(vertexNo) && targetVertexSet.Count == 0) break; // 終端まで最短路求まった。

                    var arcNo = _Vertices[vertexNo].ForvardArcsHead;
                    while (arcNo != NIL)
                    {
                        var arc = _Arcs[arcNo];
                        var nextT = t + (float)arcWeightFunction(arc.Key);
                        if (nextT < _Vertices[arc.End].T)
                        {
                            _Vertices[arc.End].PrevArc = arcNo;
                            _Vertices[arc.End].T = nextT;

                            _PriorityQueue.Enqueue(nextT, arc.End);
                        }

                        arcNo = arc.Next;
                    }
                }

                for (int endVertexIndex = 0; endVertexIndex < endVertices.Count; endVertexIndex++)
                {
                    // The float T is widened to double, and +Infinity stays +Infinity.
                    pathDistanceMatrix[startVertexIndex, endVertexIndex] = _Vertices[endVertices[endVertexIndex]].T;
                }
            }

            return pathDistanceMatrix;
        }


        /// <summary>
        /// 各Vertexに対して、Graphの中で連結になっているコンポーネントを割り当て、各VertexのcomponentIndexを返します。
        /// Vertexindex ---[Return]---> componentIndex
        /// </summary>
        /// <returns></returns>
        public int[] GetComponentsIndex()
        {
            var componentsIndex = new int[this.VerticesCount];
            for (int vertexIndex = 0; vertexIndex < this.VerticesCount; vertexIndex++)
            {
                componentsIndex[vertexIndex] = -1;
            }
            // Runs a depth-first walk along outgoing arcs only, and each unlabeled vertex, in
            // index order, starts a new label. Everything reachable from that root takes its
            // label, including vertices labeled by earlier roots, which are relabeled and walked
            // again. Example: with the single arc 1→0, vertex 0 first gets 0, then root 1 gets 1
            // and relabels 0, giving [1, 1], so labels can have gaps.
            var stack = new Stack<int>();
            var componentIndex = 0;
            for (int vertexIndex = 0; vertexIndex < this.VerticesCount; vertexIndex++)
            {
                if (componentsIndex[vertexIndex] != -1) continue; // Visited

                componentsIndex[vertexIndex] = componentIndex;
                stack.Push(vertexIndex);

                while (stack.Count > 0)
                {
                    var arcNo = _Vertices[stack.Pop()].ForvardArcsHead;
                    while (arcNo != NIL)
                    {
                        var arc = _Arcs[arcNo];
                        // Comparing with the current label also keeps a cycle from pushing the
                        // same vertex twice in one walk.
                        if (componentsIndex[arc.End] != componentIndex)
                        {
                            componentsIndex[arc.End] = componentIndex;
                            stack.Push(arc.End);
                        }

                        arcNo = arc.Next;
                    }
                }
                componentIndex++;
            }
            return componentsIndex;
        }

        /// <summary>
        /// 指定したVertexから発せられる枝を取得します
        /// </summary>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public int[] GetArcs(int vertex)
        {
            // Keys are gathered in a HashSet, so a key used by several arcs appears once and the
            // array follows set order, not list order; vertex is not range-checked.
            var arcKeySet = new HashSet<int>();
            var arcNo = _Vertices[vertex].ForvardArcsHead;
            while (arcNo != NIL)
            {
                var arc = _Arcs[arcNo];
                arcKeySet.Add(arc.Key);
                arcNo = arc.Next;
            }
            return arcKeySet.ToArray();
        }

        /// <summary>
        /// 指定したVertexから発せられる枝を取得します
        /// </summary>
        /// <param name="vertices"></param>
        /// <returns></returns>
        public int[] GetArcs(IEnumerable<int> vertices)
        {
            // Keys from all the given vertices are merged, so a key shared across vertices appears
            // once.
            var arcKeySet = new HashSet<int>();
            foreach (var vertex in vertices)
            {
                var arcNo = _Vertices[vertex].ForvardArcsHead;
                while (arcNo != NIL)
                {
                    var arc = _Arcs[arcNo];
                    arcKeySet.Add(arc.Key);
                    arcNo = arc.Next;
                }
            }
            return arcKeySet.ToArray();
        }

        /// <summary>
        /// Takes a free slot first, otherwise the next unused slot, doubling the array when it is
        /// full. Example: with 32 slots used and none free, the array grows to 64 and the arc goes
        /// into slot 32.
        /// </summary>
        private void _AddForwardArc(int arcKey, int startVertex, int endVertex)
        {
            var freeArcNo = _RemovedArcsListHead;
            if (freeArcNo != NIL)
            {
                _RemovedArcsListHead = _Arcs[freeArcNo].Next;
                _RemovedArcsCount--;
            }
            else
            {
                if (_ArcsCount + 1 > _Arcs.Length)
                {
                    var buffer = _Arcs;
                    _Arcs = new Arc[_Arcs.Length * 2];
                    Array.Copy(buffer, _Arcs, _ArcsCount);
                }
                freeArcNo = _ArcsCount++;
            }

            // The arc is pushed at the head and its Next holds the old head, so each vertex's list
            // runs newest first.
            _Arcs[freeArcNo] = new Arc(arcKey, startVertex, endVertex, _Vertices[startVertex].ForvardArcsHead);
            _Vertices[startVertex].ForvardArcsHead = freeArcNo;
        }

        /// <summary>
        /// Walks startVertex's list with arcNo trailing one step behind nextArcNo, unlinks the
        /// first arc whose Key and End match, and pushes its slot onto the free list. When no arc
        /// matches, nothing changes.
        /// </summary>
        private void _RemoveForwardArc(int arcKey, int startVertex, int endVertex)
        {
            var arcNo = _Vertices[startVertex].ForvardArcsHead;
            if (arcNo == NIL)
            {
                return;
            }

            // Arc is a struct, so arc is a copy; links are changed through _Arcs[...] so that the
            // stored arc is affected.
            var arc = _Arcs[arcNo];
            if (arc.Key == arcKey && arc.End == endVertex) // 削除対象が最初のArc
            {
                _Vertices[startVertex].ForvardArcsHead = arc.Next;
                // The freed slot's Next now serves as the free-list link.
                _Arcs[arcNo].Next = _RemovedArcsListHead;
                _RemovedArcsListHead = arcNo;
                _RemovedArcsCount++;
            }
            else // 削除対象が最初以外
            {
                var nextArcNo = arc.Next;
                while (nextArcNo != NIL)
                {
                    arc = _Arcs[nextArcNo];
                    if (arc.Key == arcKey && arc.End == endVertex) // 削除対象が見つかった場合
                    {
                        _Arcs[arcNo].Next = arc.Next;
                        _Arcs[nextArcNo].Next = _RemovedArcsListHead;
                        _RemovedArcsListHead = nextArcNo;
                        _RemovedArcsCount++;
                        break;
                    }
                    else
                    {
                        arcNo = nextArcNo;
                        nextArcNo = arc.Next;
                    }
                }
            }
        }

        /// <summary>
        /// Walks PrevArc from endVertex back to startVertex, then reverses both lists. Example: for
        /// the path 0→3→5, nodes collect as 5, 3, then 0 and reverse to 0, 3, 5; segments collect
        /// as (3→5), (0→3) and reverse to (0→3), (3→5).
        /// </summary>
        private SimplePath _BuildSimplePath(int startVertex, int endVertex)
        {
            var vertexNo = endVertex;
            _SimplePathNodes.Clear();
            _SimplePathSegments.Clear();
            while (vertexNo != startVertex)
            {
                var arcNo = _Vertices[vertexNo].PrevArc;
                var arc = _Arcs[arcNo];
                var nextVertexNo = arc.Start;
                _SimplePathNodes.Add(new SimplePathNode(vertexNo));
                _SimplePathSegments.Add(new SimplePathSegment(arc.Key, nextVertexNo, vertexNo));
                vertexNo = nextVertexNo;
            }
            _SimplePathNodes.Add(new SimplePathNode(vertexNo));

            _SimplePathNodes.Reverse();
            _SimplePathSegments.Reverse();

            // ToArray copies the lists, so later calls that reuse them leave the returned path
            // unchanged.
            return new SimplePath(_SimplePathSegments.ToArray(), _SimplePathNodes.ToArray(), _Vertices[endVertex].T);
        }

        /// <summary>
        /// Raises VerticesCount to minCapacity and never shrinks it; the array grows to at least
        /// double its length, and only the newly counted vertices are initialized. Example: count
        /// 6, length 32 and minCapacity 40 give length 64 and count 40, with vertices 6 to 39
        /// initialized.
        /// </summary>
        private void _ExpandVertices(int minCapacity)
        {
            if (minCapacity <= _VerticesCount) return;

            if (_Vertices == null)
            {
                _Vertices = new Vertex[Math.Max(minCapacity, INITIAL_CAPACITY)];
            }
            else if (_Vertices.Length < minCapacity)
            {
                Array.Resize(ref _Vertices, Math.Max(minCapacity, _Vertices.Length * 2));
            }

            for (int vartexNo = _VerticesCount; vartexNo < minCapacity; vartexNo++)
            {
                _Vertices[vartexNo].Init();
            }

            _VerticesCount = minCapacity;
        }

        /// <summary>
        /// T and PrevArc are search state: the tentative distance and the arc that last lowered it.
        /// ForvardArcsHead is the first outgoing arc's index, or NIL. The records live in an array
        /// of structs, so fields are updated in place through _Vertices[i].
        /// </summary>
        private struct Vertex
        {
            public float T;
            public int PrevArc;
            public int ForvardArcsHead;

            public void Init()
            {
                T = float.PositiveInfinity;
                PrevArc = NIL;
                ForvardArcsHead = NIL;
            }
        }

        /// <summary>
        /// Key is the caller's identifier, not the slot index, and several arcs may share it. Next
        /// links to the same start vertex's next arc or, for a removed arc, to the next free slot.
        /// </summary>
        private struct Arc
        {
            public int Key;
            public int Start;
            public int End;
            public int Next;

            public Arc(int key, int start, int end, int next)
            {
                Key = key;
                Start = start;
                End = end;
                Next = next;
            }
        }
    }
}
