/*
 * Represents a stretch of the river network backed by a map object and bounded by start and end
 * joints. Its name comes from the map object's NAME semantic, falling back to the object's Id, and
 * its length is computed from the geometry on first read and then cached.
 */
namespace Cylevo.CS3.Model.Hydrology
{
	using InterMap;

	/// <summary>
	/// Отрезок речной сети.
	/// </summary>
	public class RiverNetSegment
    {
		#region Constants

		private const string RIVER_NAME_DEFAULT_SEMANTIC = "NAME";

		#endregion

		#region Fields

		private double? _Length;

		#endregion

		#region Properties

		public MapObject MapObject
		{
			get;
			set;
		}

		public Cylevo.InterMap.Geometry.Primitive Geometry => this.MapObject.Geometry;

		public RiverNetJoint Start
		{
			get;
			set;
		}

		public RiverNetJoint End
		{
			get;
			set;
		}

		public string RiverNameOrId
		{
			get
			{
				var name = this.MapObject.Semantics.TryGetValue<string>(RIVER_NAME_DEFAULT_SEMANTIC);
				return string.IsNullOrEmpty(name) ? this.MapObject.Id : name;
			}
		}

		public double Length
		{
			get
			{
				// Computed once; replacing MapObject later does not refresh the cached length.
				if (!this._Length.HasValue)
					this._Length = GeoOp.Length(this.Geometry);
				return this._Length.Value;
			}
        }

        #endregion

		#region Methods

		public override string ToString()
		{
			if (this.MapObject == null)
				return base.ToString();

			var name = this.RiverNameOrId;
			var sres = $"{name}; {this.Length:0} m";

			if (this.Start.Offset.HasValue)
			{
				// The offset range is added only when both joints have offsets, e.g. A; 1500 m;
				// 0..1500 m.
				if (this.End.Offset.HasValue)
					sres += $"; {this.Start.Offset:0}..{this.End.Offset:0} m";
			}

			return sres;
		}

		#endregion
	}
}
