/*
 * Splits hotspots into groups. Two hotspots join when both their latitude and longitude differ by
 * less than the tolerances, and joins chain transitively. Each index maps to a shared list object,
 * and joining repoints every member of the smaller list to the larger one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Model.ForestFire;

namespace Cylevo.CS3.Engine.ForestFire
{
	public class HotspotSegmentator
	{
		private Hotspot[] _hotspots;
		private List<int>[] _segments;

		public HotspotSegmentator()
		{
			// The defaults apply to both coordinates. Comparisons are strict, so a difference of
			// exactly 0.02 does not link two hotspots.
			this.LatitudeTolerance = 0.02;
			this.LongitudeTolerance = 0.02;
		}

		public Hotspot[][] Segmentate(IEnumerable<Hotspot> hotspots)
		{
			_hotspots = hotspots.ToArray();
			int count = _hotspots.Length;

			_segments = new List<int>[count];
			for (int i = 0; i < count; i++)
			{
				_segments[i] = new List<int>() { i };
			}
			
			for (int first = 0; first < count; first++)
			{
				for (int second = first + 1; second < count; second++)
				{
					// The same list reference means the two hotspots are already in one group.
					// Example: A near B and B near C puts A, B and C together even when A and C
					// are far apart.
					if (this.CheckCoincidence(_hotspots[first], _hotspots[second]) &&
						_segments[first] != _segments[second])
					{
						this.JoinSegments(first, second);
					}
				}
			}

			// Distinct compares list references, so each group is returned once.
			return _segments.Where(list => list != null)
				.Distinct()
				.Select(list => list.Select(index => _hotspots[index]).ToArray())
				.ToArray();
		}

		private bool CheckCoincidence(Hotspot first, Hotspot second)
		{
			return Math.Abs(first.Latitude - second.Latitude) < this.LatitudeTolerance &&
						 Math.Abs(first.Longitude - second.Longitude) < this.LongitudeTolerance;
		}

		private void JoinSegments(int firstIndex, int secondIndex)
		{
			List<int> destination, source;
			// When the sizes are equal, the first index's list is merged into the second's.
			if (_segments[firstIndex].Count > _segments[secondIndex].Count)
			{
				destination = _segments[firstIndex];
				source = _segments[secondIndex];
			}
			else
			{
				destination = _segments[secondIndex];
				source = _segments[firstIndex];
			}
			destination.AddRange(source);
			foreach (var item in source)
			{
				_segments[item] = destination;
			}
		}

		public double LatitudeTolerance { get; set; }
		public double LongitudeTolerance { get; set; }
	}
}
