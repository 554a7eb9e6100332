/*
 * Describes one river cross-section: its map position, channel edge points, the hydraulic values
 * at the section (flow, area, wetted perimeter, velocity, depths, slope, level), its elevation
 * profile and roughness, and links to neighbouring sections. RiverCrossSectionLink joins a start
 * section and an end section with a length, and the section keeps arrays of such links for inflow
 * and outflow. Clone makes a shallow copy, and ToString gives an invariant-culture summary of only
 * the values that are set.
 */
using System;
using System.Globalization;
using System.Text;

using Cylevo.InterMap.Geometry;
namespace Cylevo.CS3.Model.Hydrology
{
	public class RiverCrossSection : ICloneable
	{
		public int Id
		{
			get;
			set;
		}

		public int Number
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public double? Offset
		{
			get;
			set;
		}

		public PointD Location
		{
			get;
			set;
		}

		/// <summary>
		/// Положение левого бровке русла у водостока.
		/// </summary>
		public PointD? LeftPoint
		{
			get;
			set;
		}

		/// <summary>
		/// Положение правого бровке русла у водостока.
		/// </summary>
		public PointD? RightPoint
		{
			get;
			set;
		}

		/// <summary>
		/// Код системы координат.
		/// </summary>
		public int CoordinateSystemCode
		{
			get;
			set;
		}

		public RiverNetSegment Segment
		{
			get;
			set;
		}

		/// <summary>
		/// Положение поперечника в пределах сегмента.
		/// </summary>
		public double? PositionOnSegment
		{
			get;
			set;
		}

		public double? Azimuth
		{
			get;
			set;
		}

		public double? Flow
		{
			get;
			set;
		}

		public double? SectionArea
		{
			get;
			set;
		}

		public double? WettedPerimeter
		{
			get;
			set;
		}

		public double? Velocity
		{
			get;
			set;
		}

		public double? Width
		{
			get;
			set;
		}

		public double? LeftCoastDistance
		{
			get;
			set;
		}

		public double? RightCoastDistance
		{
			get;
			set;
		}

		/// <summary>
		/// Not nullable, so zero also serves as the unset value: ToString omits it when it is zero,
		/// and RiverCrossSectionState.LevelDelta subtracts it as the reference level.
		/// </summary>
		public double Level
		{
			get;
			set;
		}

		public double? AverageDepth
		{
			get;
			set;
		}

		public double? MaxDepth
		{
			get;
			set;
		}

		/// <summary>
		/// Уклон свободной поверхности.
		/// </summary>
		public double? Slope
		{
			get;
			set;
		}

		public double? Temperature
		{
			get;
			set;
		}

		public double? LeftIsolineDistance
		{
			get;
			set;
		}

		public double? LeftIsolineLevel
		{
			get;
			set;
		}

		public double? RightIsolineDistance
		{
			get;
			set;
		}

		public double? RightIsolineLevel
		{
			get;
			set;
		}

		/// <summary>
		/// Высотные отметки по профилю поперечника, м.
		/// </summary>
		public double[] Profile
		{
			get;
			set;
		}

		/// <summary>
		/// Коэффициент шероховатости (n).
		/// </summary>
		public double? Roughness
		{
			get;
			set;
		}

		/// <summary>
		/// Коэффициент шероховатости левой поймы (nl),
		/// (не применяется пока).
		/// </summary>
		public double? LeftCoastRoughness
		{
			get;
			set;
		}

		/// <summary>
		/// Коэффициент шероховатости правой поймы (nr),
		/// (не применяется пока).
		/// </summary>
		public double? RightCoastRoughness
		{
			get;
			set;
		}

		/// <summary>
		/// Связи с входящими в расчетное сечение потоками.
		/// </summary>
		public RiverCrossSectionLink[] InflowLinks
		{
			get;
			set;
		}

		/// <summary>
		/// Связи с исходящими потоками.
		/// </summary>
		public RiverCrossSectionLink[] OutflowLinks
		{
			get;
			set;
		}

		/// <summary>
		/// Both obsolete names read and write InflowLinks and OutflowLinks directly, so old and new
		/// callers always see the same array.
		/// </summary>
		[Obsolete("Заменить на InflowLinks")]
		public RiverCrossSectionLink[] InflowCrossSectionLinks
		{
			get { return this.InflowLinks; }
			set { this.InflowLinks = value; }
		}

		[Obsolete("Заменить на OutflowLinks")]
		public RiverCrossSectionLink[] OutflowCrossSectionLinks
		{
			get { return this.OutflowLinks; }
			set { this.OutflowLinks = value; }
		}

		/// <summary>
		/// MemberwiseClone copies field by field, so the copy shares the Segment, the Profile array
		/// and both link arrays with the original; it also keeps the runtime type of a derived
		/// class.
		/// </summary>
		public virtual RiverCrossSection Clone()
		{
			return (RiverCrossSection) this.MemberwiseClone();
		}

		/// <summary>
		/// Forwards to the virtual Clone so ICloneable callers get the same copy as typed callers.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			var culture = CultureInfo.InvariantCulture;

			if (!string.IsNullOrEmpty(this.Name))
				sb.Append(this.Name + "; ");

			if (this.Segment != null)
				sb.Append(this.Segment.RiverNameOrId + "; ");

			// Location is a non-nullable value, so x and y are always written, rounded to whole
			// metres, e.g. 1234.6 gives x=1235m.
			sb.AppendFormat(culture, "x={0:0}m; ", this.Location.X);
			sb.AppendFormat(culture, "y={0:0}m; ", this.Location.Y);

			if (this.Offset.HasValue)
				sb.AppendFormat(culture, "offset={0:0}m; ", this.Offset);
			if (this.Level != 0)
				sb.AppendFormat(culture, "z={0:0.00}m; ", this.Level);
			if (this.MaxDepth.HasValue)
				sb.AppendFormat(culture, "h={0:0.00}m; ", this.MaxDepth);
			// The 0.## pattern drops trailing zeros: 12.345 prints as Q=12.35m3/s and 12 as
			// Q=12m3/s.
			if (this.Flow.HasValue)
				sb.AppendFormat(culture, "Q={0:0.##}m3/s; ", this.Flow);
			if (this.Velocity.HasValue)
				sb.AppendFormat(culture, "u={0:0.##}m/s; ", this.Velocity);
			if (this.Width.HasValue)
				sb.AppendFormat(culture, "B={0:0.#}m; ", this.Width);
			if (this.SectionArea.HasValue)
				sb.AppendFormat(culture, "A={0:0.#}m2; ", this.SectionArea);
			if (this.WettedPerimeter.HasValue)
				sb.AppendFormat(culture, "P={0:0.#}m; ", this.WettedPerimeter);
			if (this.Slope.HasValue)
				sb.AppendFormat(culture, "I={0:0.###}m/km; ", this.Slope);
			if (this.Roughness.HasValue)
				sb.AppendFormat(culture, "n={0:0.###}; ", this.Roughness);
			if (this.LeftCoastRoughness.HasValue)
				sb.AppendFormat(culture, "nl={0:0.###}; ", this.LeftCoastRoughness);
			if (this.RightCoastRoughness.HasValue)
				sb.AppendFormat(culture, "nr={0:0.###}; ", this.RightCoastRoughness);

			// Every part ends with a separator, so the last two characters are cut; since x and y
			// are always written the result is never empty, e.g. Gauge; x=10m; y=20m.
			if (sb.Length > 2)
				sb.Remove(sb.Length - 2, 2);

			return sb.ToString();
		}
    }

	/// <summary>
	/// Directed pair of sections with a length between them, the element type of the InflowLinks
	/// and OutflowLinks arrays.
	/// </summary>
	public class RiverCrossSectionLink
	{
		public RiverCrossSection Start
		{
			get;
			set;
		}

		public RiverCrossSection End
		{
			get;
			set;
		}

		public double Length
		{
			get;
			set;
		}
	}
}
