/*
 * Pairs a category and a map image with a set of zones; enumerating the group yields Zones
 * directly, so Zones must be set first.
 */
using Cylevo.CS3.Model.Common;
using System.Collections;
using System.Collections.Generic;
namespace Cylevo.CS3.Report.Common
{
	public class ZoneGroup : IEnumerable<ZoneInfo>
	{
		public string Category { get; set; }
		public IEnumerable<ZoneInfo> Zones { get; set; }
		public object MapImage { get; set; }

		public IEnumerator<ZoneInfo> GetEnumerator()
		{
			return Zones.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
