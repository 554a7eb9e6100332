/*
 * Plain holders for a found path: SimplePath keeps the segment and node arrays and the float total
 * weight it is given, without copying or checking them.
 */
namespace Cylevo.InterMap.Routing {
  public struct SimplePathNode {
    public int Vertex;
    /// <summary>
    /// The constructor is internal, so code outside this assembly can only get a node with the
    /// default Vertex of 0.
    /// </summary>
    internal SimplePathNode(int vertex) {
      Vertex = vertex;
    }
  }

  public struct SimplePathSegment {
    public int ArcKey { get; set; }

    /// <summary>
    /// Исходный пункт сегмента маршрута.
    /// </summary>
    public int FromVertex { get; set; }

    /// <summary>
    /// Конечный пункт сегмента маршрута.
    /// </summary>
    public int ToVertex { get; set; }

    /// <summary>
    /// The values are stored exactly as given, with no checks.
    /// </summary>
    public SimplePathSegment(int arcKey, int fromVertex, int toVertex) {
      ArcKey = arcKey;
      FromVertex = fromVertex;
      ToVertex = toVertex;
    }
  }

  public class SimplePath {
    public SimplePath(SimplePathSegment[] segments, SimplePathNode[] nodes, float sumWeight) {
      Segments = segments;
      Nodes = nodes;
      SumWeight = sumWeight;
    }

    public SimplePathSegment[] Segments { get; private set; }

    public SimplePathNode[] Nodes { get; private set; }

    public float SumWeight { get; private set; }
  }
}
