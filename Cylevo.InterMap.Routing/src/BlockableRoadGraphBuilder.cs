/*
 * Builds road graphs like RoadGraphBuilder but constructs BlockableRoadGraph instances, so End can
 * return the derived type directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.InterMap.Routing
{
	public class BlockableRoadGraphBuilder : RoadGraphBuilder
	{
		public new BlockableRoadGraph End() => (BlockableRoadGraph)base.End();

		protected override RoadGraph ConstructRoadGraph(
			Digraph digraph, IList<RoadGraph.RoadEdge> roadEdges)
		{
			return new BlockableRoadGraph(digraph, roadEdges.ToArray());
		}
	}
}
