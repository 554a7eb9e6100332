/*
 * Caps the Level of each vertex's Next vertex and Branch ring members at that vertex's own Level.
 * Vertices are visited in reversed depth-first post-order, so a vertex comes before those it
 * reaches and a lowered level carries on along chains; cycles are ignored.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
	public class TopologyRiverLevelCorrector
	{
		public void Correct(IList<RiverVertex> vertices)
		{
			var topSorter = new RiverVertexTopologicalSorter() { IsIgnoreCycles = true };
			var indices = topSorter.CalculateSortIndex(vertices);
			Array.Reverse(indices);
			foreach (var index in indices)
			{
				var vert1 = vertices[index];
				if (vert1.Next != -1)
				{
					var vert2 = vertices[vert1.Next];
					// Example: Level 5 with Next at 7 sets Next to 5; a Next at 4 is left
					// unchanged.
					if (vert2.Level > vert1.Level)
					{
						vert2.Level = vert1.Level;
						vertices[vert1.Next] = vert2;
					}
				}

				if (vert1.Branch != -1)
				{
					var nextIndex = vertices[index].Branch;
					while (nextIndex != index)
					{
						var vert2 = vertices[nextIndex];
						if (vert2.Level > vert1.Level)
						{
							vert2.Level = vert1.Level;
							vertices[nextIndex] = vert2;
						}
						nextIndex = vertices[nextIndex].Branch;
					}
				}
			}
		}
	}
}
