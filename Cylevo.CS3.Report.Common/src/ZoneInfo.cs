/*
 * Wraps a zone for reporting and fills in its area on first read by parsing the zone's WKT
 * geometry, unless a value was assigned.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Report.Common
{
	public class ZoneInfo
	{
		public Zone Zone { get; set; }

		public string Title
		{
			get
			{
				return Zone.Title;
			}
		}


		private double? _Area = null;
		private double? _Radius = null;
		public double? Radius
		{
			get
			{
				if(_Radius == null)
				{
					_UpdateAreaAndRadius();
				}
				return _Radius;
			}
			set { _Radius = value; }
		}
		public double? Area
		{
			get
			{
				if (_Area == null)
				{
					_UpdateAreaAndRadius();
				}
				return _Area;
			}
			set { _Area = value; }
		}
		public override string ToString()
		{
			// Falls back to the default type name when no zone is set.
			return Zone?.ToString() ?? base.ToString();
		}

		private void _UpdateAreaAndRadius()
		{
			// Without geometry there is nothing to measure, so the value stays null and is retried
			// on the next read.
			if(Zone.Wkt == null)
			{
				return;
			}
			var primitive = Primitive.FromWkt(Zone.Wkt, 0);
			if(_Area == null)
			{
				_Area = primitive.GetArea();
			}
		}
	}
}
