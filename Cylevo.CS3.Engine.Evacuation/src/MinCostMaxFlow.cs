/*
 * Computes a minimum-cost maximum flow by successive shortest paths. After checking that the
 * graph's existing flow is valid, it repeatedly runs Dijkstra over arcs with spare capacity, using
 * costs adjusted by vertex potentials. It pushes the bottleneck amount along the cheapest
 * source-to-sink path and updates each arc together with its reverse arc. Results stay in the
 * arcs' Flow fields; the returned totals include any flow present at the start.
 */
using Cylevo.CS3.Engine.Common;
using System;
using System.Collections.Generic;

using System.Linq;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class MinCostMaxFlow
    {
        private class Path
        {
            public int Flow;
            public List<FlowGraphEdge> Edges = new List<FlowGraphEdge>();
        }

        public FlowResult FindMinCostMaxFlow(FlowGraph graph, int start, int end)
        {

            // The graph must hold a valid flow: within capacity, antisymmetric with reverse arcs,
            // conserved at inner vertices, with no negative-cost cycle in the residual graph.
            if (!_CheckInitialFlow(graph, start, end) || _HasNegativeCycle(graph))
                throw new Exception();

            int flow;
            int flowCost;
            // The starting totals come from flows already in the graph, so a graph with no flow
            // starts at 0 and 0.
            _CalcInitialFlowAndFlowCost(out flow, out flowCost, graph, start);

            // Количество вершин в графе
            int numVertices = graph.NumVertices;

            // Маасив модификаторов весов дуг
            int[] potentials = new int[numVertices];

            // Массив дуг, обнаруженных в ходе алгоритма Дейкстры
            FlowGraphEdge[] arrIncomeEdge = new FlowGraphEdge[numVertices];

            // Массив расстояний до вершин
            int[] arrDistances = new int[numVertices];

            //Priority queue
            PriorityQueue<int, int> queue = new PriorityQueue<int, int>();
            int iter = 0;
            while (true)
            {
                // The queue is empty at this point in every round, and the start is seeded with
                // distance 0.
                queue.Enqueue(0, start);

                //Инициализация матрицы потоков и стоимостей
                for (int i = 0; i < numVertices; i++)
                {
                    arrDistances[i] = int.MaxValue;
                    arrIncomeEdge[i] = null;
                }

                // Решетка расстояний
                arrDistances[start] = 0;

                while (queue.Count > 0)
                {
                    var item = queue.Dequeue();
                    // Entries carry the negated distance. An entry whose value no longer matches
                    // the recorded distance has been replaced by a shorter one and is skipped.
                    if (-item.Priority != arrDistances[item.Value])
                        continue;
                    var start0 = item.Value;
                    var outEdges = graph.Edges[start0];
                    for (int i = 0; i < outEdges.Count; i++)
                    {
                        var outEdge = outEdges[i];
                        // Reduced cost: the arc cost plus the potential of its start minus the
                        // potential of its end.
                        var newDist = arrDistances[start0] + outEdge.Cost + potentials[start0] - potentials[outEdge.End];
                        if (outEdge.Capacity > outEdge.Flow && arrDistances[outEdge.End] > newDist)
                        {
                            arrDistances[outEdge.End] = newDist;
                            arrIncomeEdge[outEdge.End] =  outEdge;
                            queue.Enqueue(-newDist, outEdge.End);
                        }
                    }
                }
                // Решетка не имеет пути от истока в сток
                if (arrIncomeEdge[end] == null)
                    break;

                // Изменение весов дуг
                for (int i = 0; i < numVertices; i++)
                {
                    // Shifts the potentials by this round's distances, as in Johnson's
                    // reweighting, so arcs on shortest paths have reduced cost 0 in the next
                    // round; unreached vertices keep their potential.
                    if (arrIncomeEdge[i] != null)
                        potentials[i] = potentials[i] + arrDistances[i];
                }

                // Вычисление максимального возможного потока
                var alt = _GetPath(arrIncomeEdge, start, end);
                //Изменение остаточных весов и стоимости
                foreach (FlowGraphEdge edge in alt.Edges)
                {
                    edge.Flow += alt.Flow;
                    // ReversedEdge indexes the paired arc in the end vertex's list, and the paired
                    // arc's flow is kept as the negative of this one.
                    graph.Edges[edge.End][edge.ReversedEdge].Flow -= alt.Flow;
                    // Adds the real arc cost, not the reduced one.
                    flowCost += alt.Flow * edge.Cost;
                }
                flow += alt.Flow;
                iter++;
            }
            return new FlowResult() { Flow = flow, FlowCost = flowCost };


        }

        /// <summary>
        /// Follows incoming arcs from end back to start, so Edges is in reverse path order. Flow is
        /// the smallest spare capacity along the path.
        /// </summary>
        private Path _GetPath(FlowGraphEdge[] arr, int start, int end)
        {
            Path path = new Path();
            path.Flow = int.MaxValue;
            for (int v = end; v != start; v = arr[v].Start)
            {
                path.Edges.Add(arr[v]);
                path.Flow = Math.Min(path.Flow, arr[v].Capacity - arr[v].Flow);
            }
            return path;
        }

        /// <summary>
        /// The sum also counts reverse arcs, whose flow is negative, so it is the net outflow; it
        /// must be 0 everywhere except at start and end.
        /// </summary>
        private bool _CheckInitialFlow(FlowGraph graph, int start, int end)
        {
            int n = graph.NumVertices;
            for (int i = 0; i < n; ++i)
            {
                int sum = 0;
                var edges = graph.Edges[i];
                for (int j = 0; j < edges.Count; j++)
                {
                    FlowGraphEdge outEdge = edges[j];
                    FlowGraphEdge inEdge = graph.Edges[outEdge.End][outEdge.ReversedEdge];

                    if (outEdge.Flow > outEdge.Capacity || inEdge.Flow != -outEdge.Flow)
                        return false;
                    sum += outEdge.Flow;
                }
                if (i != start && i != end && sum != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Bellman-Ford over arcs with spare capacity, with every distance starting at 0, as if
        /// from a virtual source joined to all vertices. A round with no change means no negative
        /// cycle; still changing after n + 1 rounds is reported as one.
        /// </summary>
        private bool _HasNegativeCycle(FlowGraph graph)
        {
            int n = graph.NumVertices;
            int[] d = new int[n];
            for (int round = 0; round <= n; round++)
            {
                bool changed = false;
                for (int i = 0; i < n; i++)
                {
                    foreach (var edge in graph.Edges[i])
                    {
                        if (edge.Capacity > edge.Flow && d[i] + edge.Cost < d[edge.End])
                        {
                            d[edge.End] = d[i] + edge.Cost;
                            changed = true;
                        }
                    }
                }
                if (!changed)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// flow is the net outflow of start. flowCost counts only arcs with positive flow, so an
        /// arc and its reverse are not both counted.
        /// </summary>
        private void _CalcInitialFlowAndFlowCost(out int flow, out int flowCost, FlowGraph graph, int start)
        {
            flow = 0;
            flowCost = 0;

            int numVertices = graph.NumVertices;
            for (int k = 0; k < graph.Edges[start].Count; k++)
            {
                flow += graph.Edges[start][k].Flow;
            }
            for (int i = 0; i < numVertices; i++)
            {
                var edges = graph.Edges[i];
                for (int j = 0; j < edges.Count; j++)
                {
                    var outEdge = edges[j];
                    if (outEdge.Flow > 0)
                        flowCost += outEdge.Flow * outEdge.Cost;
                }
            }
        }

    }
}
