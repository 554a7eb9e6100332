using System;
using System.Collections.Generic;

namespace Cylevo.InterMap.Routing
{
    /// <summary>
    /// Successive shortest paths with Johnson potentials. Each round runs Dijkstra on reduced costs
    /// and pushes the bottleneck amount along the shortest augmenting path to end.
    /// </summary>
    public class MinCostMaxFlow
    {
        public FlowResult FindMinCostMaxFlow(FlowGraph graph, int start, int end)
        {
            // The graph may come with a nonzero flow. That flow must respect capacities, be
            // antisymmetric with each reverse edge, be conserved at every vertex except start
            // and end and leave no negative-cost cycle in the residual graph.
            if (!_CheckInitialFlow(graph, start, end) || _HasNegativeCycle(graph))
                throw new Exception();

            int flow;
            int flowCost;
            _CalcInitialFlowAndFlowCost(out flow, out flowCost, graph, start);

            int numVertices = graph.NumVertices;
            int[] potential = new int[numVertices];

            FlowGraphEdge[] incomingEdge = new FlowGraphEdge[numVertices];
            int[] dist = new int[numVertices];

            PriorityQueue<int, int> q = new PriorityQueue<int, int>();

            int iter = 0;
            while (true)
            {
                // Stale queue entries are skipped when dequeued (priority != dist) rather than
                // being removed.
                q.Enqueue(0, start);
                for (int i = 0; i < numVertices; i++)
                {
                    dist[i] = int.MaxValue;
                    incomingEdge[i] = null;
                }

                dist[start] = 0;
                while (q.Count > 0)
                {
                    PriorityQueue<int, int>.Item item = q.Dequeue();
                    if (item.Priority == dist[item.Value])
                    {
                        int u = item.Value;
                        foreach (FlowGraphEdge edge in graph.Edges[u])
                        {
                            // Reduced cost is cost + potential[u] - potential[end]. It stays
                            // non-negative on residual edges because, after each round, potentials
                            // are increased by the distances found.
                            int newDist = dist[u] + edge.Cost + potential[u] - potential[edge.End];
                            if ((edge.Capacity > edge.Flow) && (newDist < dist[edge.End]))
                            {
                                dist[edge.End] = newDist;
                                incomingEdge[edge.End] = edge;
                                q.Enqueue(newDist, edge.End);
                            }
                        }
                    }
                }

                if (incomingEdge[end] == null)
                    break;

                // Only reached vertices get their potential raised. An unreached vertex keeps its
                // old potential because its dist is still int.MaxValue.
                for (int i = 0; i < numVertices; ++i)
                {
                    if (incomingEdge[i] != null)
                        potential[i] += dist[i];
                }

                Path path = _GetPath(incomingEdge, start, end);

                foreach (FlowGraphEdge edge in path.Edges)
                {
                    FlowGraphEdge back = graph.GetReversedEdge(edge);
                    // Flow on the reverse edge goes down by the same amount, so the reverse edge
                    // gains residual capacity that lets later paths cancel this flow.
                    edge.Flow += path.Flow;
                    back.Flow -= path.Flow;
                    // Reverse edges are expected to carry the negated cost, so pushing flow back
                    // through them lowers the total cost.
                    flowCost += path.Flow * edge.Cost;
                }
                flow += path.Flow;
                iter++;
            }

            return new FlowResult()
            {
                Flow = flow,
                FlowCost = flowCost
            };
        }

        /// <summary>
        /// Walks incomingEdge back from end to start, so the edges are listed in reverse order. The
        /// path flow is the smallest residual capacity along the path.
        /// </summary>
        private Path _GetPath(FlowGraphEdge[] edges, int start, int end)
        {
            Path path = new Path();

            path.Flow = int.MaxValue;
            int current = end;
            while (current != start)
            {
                FlowGraphEdge edge = edges[current];
                path.Edges.Add(edge);
                path.Flow = Math.Min(path.Flow, (edge.Capacity - edge.Flow));
                current = edge.Start;
            }

            return path;
        }

        private bool _CheckInitialFlow(FlowGraph graph, int start, int end)
        {
            int numVertices = graph.NumVertices;
            for (int j = 0; j < numVertices; j++)
            {
                int qcheck = 0;
                List<FlowGraphEdge> edges = graph.Edges[j];
                for (int i = 0; i < edges.Count; i++)
                {
                    FlowGraphEdge edge = edges[i];
                    // ReversedEdge is an index into the edge list of edge.End.
                    FlowGraphEdge edgeTranspose = graph.Edges[edge.End][edge.ReversedEdge];
                    if ((edge.Flow > edge.Capacity) || (edgeTranspose.Flow != -edge.Flow))
                        return false;
                    // Outgoing flows sum to net outflow, since reverse edges hold negated flow.
                    // For any vertex other than start and end this sum must be 0.
                    qcheck += edge.Flow;
                }
                if ((j != start) && (j != end) && (qcheck != 0))
                    return false;
            }

            return true;
        }

        private bool _HasNegativeCycle(FlowGraph graph)
        {
            int numVertices = graph.NumVertices;
            int[] d = new int[numVertices];
            for (int round = 0; round <= numVertices; round++)
            {
                bool changed = false;
                for (int u = 0; u < numVertices; u++)
                {
                    foreach (FlowGraphEdge edge in graph.Edges[u])
                    {
                        if ((edge.Capacity > edge.Flow) && (d[u] + edge.Cost < d[edge.End]))
                        {
                            d[edge.End] = d[u] + edge.Cost;
                            changed = true;
                        }
                    }
                }
                if (!changed)
                    return false;
            }

            return true;
        }

        private void _CalcInitialFlowAndFlowCost(out int flow, out int flowCost,
                                                 FlowGraph graph, int start)
        {
            flow = 0;
            flowCost = 0;

            int numVertices = graph.NumVertices;
            // The initial flow value is the net outflow of start.
            for (int i = 0; i < graph.Edges[start].Count; ++i)
                flow += graph.Edges[start][i].Flow;

            for (int j = 0; j < numVertices; j++)
            {
                List<FlowGraphEdge> edges = graph.Edges[j];
                for (int i = 0; i < edges.Count; i++)
                {
                    FlowGraphEdge edge = edges[i];
                    // Only positive flows are counted, so each forward and reverse pair adds its
                    // cost once.
                    if (edge.Flow > 0)
                        flowCost += edge.Flow * edge.Cost;
                }
            }
        }

        private class Path
        {
            public int Flow;
            public List<FlowGraphEdge> Edges = new List<FlowGraphEdge>();
        }
    }
}
