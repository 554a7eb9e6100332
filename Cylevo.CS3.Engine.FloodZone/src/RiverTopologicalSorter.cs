using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.FloodZone;

/// <summary>
/// Топологическая сортировка вершин графа реки.
/// </summary>
public class RiverTopologicalSorter
{
    /// <summary>
    /// Вершины реки.
    /// </summary>
    private RiverVertex[] _Vertices;
    /// <summary>
    /// Состояния вершин.
    /// </summary>
    private VertexStates[] _VertexStates;
    /// <summary>
    /// Обработанные вершины.
    /// </summary>
    private List<int> _Buffer = new List<int>();
    /// <summary>
    /// Стек при обработке графа.
    /// </summary>
    private Stack<VertexVisit> _Stack = new Stack<VertexVisit>();
    /// <summary>
    /// Проигнорировать циклы в графе.
    /// </summary>
    public bool IsIgnoreCycles { get; set; }
    /// <summary>
    /// Выполняет топологическую сортировку графа.
    /// </summary>
    /// <param name="vertices">Вершины графа.</param>
    /// <returns>Топологически отсортированные вершины.</returns>
    public int[] Sort(IList<RiverVertex> vertices)
    {
        // The input is copied, so sorting never changes the caller's list.
        _Vertices = vertices.ToArray();
        int count = _Vertices.Length;
        _VertexStates = new VertexStates[count];
        _Buffer.Clear();
        for (int i = 0; i < count; i++)
        {
            // Each unvisited vertex starts a new depth-first search, so disconnected parts of the
            // network are covered too.
            if (_VertexStates[i] == VertexStates.White)
                _DepthFirstSearch(i);
        }
        return _Buffer.ToArray();
    }
    /// <summary>
    /// Вершина графа.
    /// </summary>
    private enum VertexStates : byte
    {
        White,
        Gray,
        Black
    }
    /// <summary>
    /// Состояние вершины графа, используемое в стеке.
    /// </summary>
    private struct VertexVisit
    {
        public int VertexIndex;
        public bool IsVisited;
    }
    /// <summary>
    /// Сортирует граф.
    /// </summary>
    /// <param name="start">Оиндекс стартовой вершины.</param>
    /// <remarks><see href="http://algolist.manual.ru/graphs/dfs.php"/></remarks>
    private void _DepthFirstSearch(int start)
    {
        _Stack.Clear();
        _Stack.Push(new VertexVisit { VertexIndex = start });
        while (_Stack.Count > 0)
        {
            VertexVisit visit = _Stack.Pop();
            int vertexIndex = visit.VertexIndex;
            VertexStates vertexState = _VertexStates[vertexIndex];
            // Second pop of a vertex: all its descendants are done, so it goes into the post-order
            // buffer.
            if (visit.IsVisited)
            {
                _Buffer.Add(vertexIndex);
                _VertexStates[vertexIndex] = VertexStates.Black;
            }
            else if (vertexState == VertexStates.White)
            {
                // The vertex is pushed again, marked as visited, under its children so that it is
                // emitted after them.
                visit.IsVisited = true;
                _Stack.Push(visit);
                _VertexStates[vertexIndex] = VertexStates.Gray;
                if (_Vertices[vertexIndex].Next != -1)
                    _Stack.Push(new VertexVisit { VertexIndex = _Vertices[vertexIndex].Next });
                if (_Vertices[vertexIndex].Branch != -1)
                {
                    int bVertexIndex = _Vertices[vertexIndex].Branch;
                    // The Branch ring is assumed to return to this vertex; a branch chain ending
                    // in -1 would index out of range here.
                    while (bVertexIndex != vertexIndex)
                    {
                        _Stack.Push(new VertexVisit { VertexIndex = bVertexIndex });
                        bVertexIndex = _Vertices[bVertexIndex].Branch;
                    }
                }
            }
            else if (vertexState == VertexStates.Black)
            { }
            else if (vertexState == VertexStates.Gray)
            {
                if (!IsIgnoreCycles)
                    throw new Exception("Граф содержит цикл");
            }
            else
                throw new Exception();
        }
    }
}
