/*
 * Keeps a flow network as per-vertex edge lists. Every added edge comes with a paired reverse edge
 * that has zero capacity and negated cost, and each edge of a pair stores its partner's position
 * in the partner's start-vertex list. AddEdge creates the pair and returns the forward edge, whose
 * Flow is its only settable value. GetReversedEdge follows the stored position and checks that the
 * link points back.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.Evacuation
{
    public class FlowGraph
    {
        public int NumVertices { get; }
        /// <summary>
        /// 始点を配列にとり、始点ごとの枝をListで表現。
        /// </summary>
        public List<FlowGraphEdge>[] Edges { get; }

        public FlowGraph(int numVertices)
        {
            NumVertices = numVertices;
            Edges = new List<FlowGraphEdge>[numVertices];
            for (int i = 0; i < numVertices; i++)
                Edges[i] = new List<FlowGraphEdge>();
        }

        /// <summary>
        /// Example: with 3 edges already on start and 1 on end, the forward edge goes to
        /// Edges[start][3] with ReversedEdge 1, and the reverse edge goes to Edges[end][1] with
        /// ReversedEdge 3.
        /// </summary>
        public FlowGraphEdge AddEdge(int start, int end, int capacity, int cost)
        {
            var originalIndex = Edges[start].Count;
            var reversedIndex = Edges[end].Count;
            var originalEdge = new FlowGraphEdge(start, end, reversedIndex, capacity, cost);
            var reversedEdge = new FlowGraphEdge(end, start, originalIndex, 0, -cost); // 最大流を求める際には、向きの反転したリンクを作る必要がある。
            Edges[start].Add(originalEdge);
            Edges[end].Add(reversedEdge);
            return originalEdge;
        }

        public FlowGraphEdge GetReversedEdge(FlowGraphEdge edge)
        {
            var reversedEdge = Edges[edge.End][edge.ReversedEdge];
            // Throws when the partner's stored position does not lead back to this same edge
            // object; the comparison is by reference.
            if (Edges[reversedEdge.End][reversedEdge.ReversedEdge] != edge) throw new Exception();
            return reversedEdge;
        }
    }

    public class FlowGraphEdge
    {
        public int Start { get; }
        public int End { get; }
        public int ReversedEdge { get; }
        public int Capacity { get;}
        public int Cost { get; }
        public int Flow { get; set; }

        public FlowGraphEdge(int start, int end, int reverseEdge, int capacity, int cost)
        {
            Start = start;
            End = end;
            ReversedEdge = reverseEdge;
            Capacity = capacity;
            Cost = cost;
        }
    }
}
