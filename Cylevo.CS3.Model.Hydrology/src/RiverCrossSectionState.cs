/*
 * Holds the computed state of one cross-section at a given time: flow, area, velocity, water
 * level, depths and slope, next to a reference to the static section it belongs to. LevelDelta is
 * derived from both, Clone makes a shallow copy that shares the section reference, and ToString
 * writes an invariant-culture summary.
 */
using System;
using System.Globalization;
using System.Text;

namespace Cylevo.CS3.Model.Hydrology
{
	/// <summary>
	/// Данные о состоянии расчетного сечения.
	/// </summary>
    public class RiverCrossSectionState : ICloneable
    {
		public RiverCrossSection RiverCrossSection
		{
			get;
			set;
		}

		public DateTime? Time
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

		public double? Velocity
		{
			get;
			set;
		}

		public double? Level
		{
			get;
			set;
		}

		/// <summary>
		/// Значение изменения уровня воды относительно некоторого нулевого положения (Level минус RiverCrossSection.Level).
		/// </summary>
		public double? LevelDelta
		{
			// Null unless both the level and the section are set, e.g. Level 102.5 with a section
			// Level of 100 gives 2.5.
			get
			{
				if (Level.HasValue && RiverCrossSection != null)
					return Level.Value - RiverCrossSection.Level;
				else
					return null;
			}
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

		public virtual RiverCrossSectionState Clone()
		{
			return (RiverCrossSectionState) this.MemberwiseClone();
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			var culture = CultureInfo.InvariantCulture;

			if (this.Time.HasValue)
				sb.Append(string.Format("{0:t}; ", this.Time));

			if (this.RiverCrossSection?.Segment != null)
				sb.Append(this.RiverCrossSection.Segment.RiverNameOrId + "; ");

			if (this.RiverCrossSection != null && this.RiverCrossSection.Offset.HasValue)
				sb.AppendFormat(culture, "x={0:0}m; ", this.RiverCrossSection.Offset);

			// Written even when Level is null, in which case the number after y= is empty.
			sb.AppendFormat(culture, "y={0:0.00}m; ", this.Level);

			if (this.LevelDelta.HasValue)
				sb.AppendFormat(culture, "dy={0:+0.00;-0.00}m; ", this.LevelDelta);
			if (this.MaxDepth.HasValue)
				sb.AppendFormat(culture, "h={0:0.00}m; ", this.MaxDepth);
			if (this.Flow.HasValue)
				sb.AppendFormat(culture, "Q={0:0.##}m3/s; ", this.Flow);
			if (this.Velocity.HasValue)
				sb.AppendFormat(culture, "u={0:0.##}m/s; ", this.Velocity);
			if (this.SectionArea.HasValue)
				sb.AppendFormat(culture, "A={0:0.#}m2; ", this.SectionArea);
			if (this.Slope.HasValue)
				sb.AppendFormat(culture, "I={0:0.###}m/km; ", this.Slope);

			if (sb.Length > 2)
				sb.Remove(sb.Length - 2, 2);

			return sb.ToString();
		}
	}
}
