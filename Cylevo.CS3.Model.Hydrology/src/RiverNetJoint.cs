/*
 * Represents a junction in the river network with an index, a position, an optional offset and
 * arrays of segments flowing in and out. ToString labels the junction by its offset and the river
 * names of its adjacent segments, which _FormatSegments joins into one string.
 */
namespace Cylevo.CS3.Model.Hydrology
{
	using InterMap.Geometry;

	/// <summary>
	/// Соединить сегментов в речной сети.
	/// </summary>
	public class RiverNetJoint
    {
		#region Properties

		/// <summary>
		/// Координаты соединения.
		/// </summary>
		public PointD Point
		{
			get;
			set;
		}

		/// <summary>
		/// Индекс.
		/// </summary>
		public int Index
		{
			get;
			set;
		}

		/// <summary>
		/// Смещение относительно начала речной сети.
		/// </summary>
		public double? Offset
		{
			get;
			set;
		}

		public RiverNetSegment[] InflowSegments
		{
			get;
			set;
		}

		public RiverNetSegment[] OutflowSegments
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			// Rounded to whole metres, e.g. an offset of 1234.6 gives "1235 m; ".
			var offsettext = this.Offset.HasValue ? $"{this.Offset:0} m; " : "";

			if (this.InflowSegments == null || this.InflowSegments.Length == 0)
			{
				if (this.OutflowSegments != null && this.OutflowSegments.Length > 0)
					return offsettext + _FormatSegments(this.OutflowSegments);

				// With no segments on either side, falls back to the offset or, without it, to the
				// type name.
				return offsettext == "" ? base.ToString() : offsettext;
			}

			if (this.OutflowSegments == null || this.OutflowSegments.Length == 0)
				return offsettext + _FormatSegments(this.InflowSegments);

			var inflownames = _FormatSegments(this.InflowSegments);
			var outflownames = _FormatSegments(this.OutflowSegments);

			// A single inflow and a single outflow of the same river print the name once;
			// otherwise the result looks like A -> (B, C).
			return offsettext +
					(inflownames == outflownames && this.InflowSegments.Length == 1 &&
					this.OutflowSegments.Length == 1 ?
					inflownames :
					(inflownames + " -> " + outflownames));
		}

		private string _FormatSegments(RiverNetSegment[] segments)
		{
			var sb = "";

			foreach (var riverSegment in segments)
			{
				var name = riverSegment.RiverNameOrId;

				if (sb != "")
					sb += ", ";
				sb += name;
			}

			// Parentheses are added only for two or more segments.
			return segments.Length < 2 ? sb : $"({sb})";
		}

		#endregion
	}
}
