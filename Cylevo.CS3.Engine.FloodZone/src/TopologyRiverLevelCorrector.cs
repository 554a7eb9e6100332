/*
 * Lowers river vertex levels so that water never rises downstream. Vertices are visited
 * upstream-first in the order given by RiverTopologicalSorter, and each one caps its Next vertex
 * and every vertex in its Branch ring at its own level. RiverVertex is a struct, so each changed
 * copy has to be written back into the list.
 */
using System;
using System.Collections.Generic;

namespace Cylevo.CS3.Engine.FloodZone;

/// <summary>
/// Топологическая обработка вершин графа реки.
/// </summary>
public class TopologyRiverLevelCorrector
{
    /// <summary>
    /// Выполняет корректировку уровней вершин так, чтобы уровень не возрастал вниз по течению.
    /// </summary>
    /// <param name="vertices">Вершины графа.</param>
    public void Correct(IList<RiverVertex> vertices)
    {
        int[] topologySortedVertices = new RiverTopologicalSorter { IsIgnoreCycles = true }.Sort(vertices);
        // Reversing the depth-first finish order puts each vertex ahead of its Next. A lowered
        // level then keeps moving downstream within this one pass.
        Array.Reverse(topologySortedVertices);
        foreach (int vertexIndex in topologySortedVertices)
        {
            RiverVertex vertex = vertices[vertexIndex];
            if (vertex.Next != -1)
            {
                //Пересахт уровня воды.
                RiverVertex nextVertex = vertices[vertex.Next];
                if (nextVertex.Level > vertex.Level)
                {
                    nextVertex.Level = vertex.Level;
                    // This writes the modified struct copy back. Without it, the change would be
                    // lost.
                    vertices[vertex.Next] = nextVertex;
                }
            }
            if (vertex.Branch != -1)
            {
                int mergingVertexIndex = vertices[vertexIndex].Branch;
                // This walks the closed confluence ring until it returns to the starting vertex.
                while (mergingVertexIndex != vertexIndex)
                {
                    //Пересахт уровня воды.
                    RiverVertex mergingVertex = vertices[mergingVertexIndex];
                    // For example, with a vertex at level 10 and a merging vertex at 12, the
                    // merging vertex is lowered to 10.
                    if (mergingVertex.Level > vertex.Level)
                    {
                        mergingVertex.Level = vertex.Level;
                        vertices[mergingVertexIndex] = mergingVertex;
                    }
                    mergingVertexIndex = vertices[mergingVertexIndex].Branch;
                }
            }
        }
    }
}
