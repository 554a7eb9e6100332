/*
 * Describes one path result as parallel arrays of segments and nodes plus a total weight, all set
 * once in the constructor.
 */
namespace Cylevo.CS3.Engine.Evacuation
{
	public class SimplePath
	{
		public SimplePath(SimplePathSegment[] segments, SimplePathNode[] nodes, float sumWeight)
		{
			this.Segments = segments;
			this.Nodes = nodes;
			this.SumWeight = sumWeight;
		}

		public SimplePathSegment[] Segments { get; private set; }
		public SimplePathNode[] Nodes { get; private set; }
		public float SumWeight { get; private set; }
	}

	/// <summary>
	/// Wraps a vertex index visited by the path.
	/// </summary>
	public struct SimplePathNode
	{
		public int Vertex;

		internal SimplePathNode(int vertex)
		{
			this.Vertex = vertex;
		}
	}

	/// <summary>
	/// One step of the path: the arc's key and the vertices it goes from and to.
	/// </summary>
	public struct SimplePathSegment
	{
		public int ArcKey;
		public int FromVertex;
		public int ToVertex;

		internal SimplePathSegment(int arcKey, int fromVertex, int toVertex)
		{
			this.ArcKey = arcKey;
			this.FromVertex = fromVertex;
			this.ToVertex = toVertex;
		}
	}

}
