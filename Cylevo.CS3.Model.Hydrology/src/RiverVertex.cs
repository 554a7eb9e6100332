namespace Cylevo.CS3.Model.Hydrology
{
	using InterMap.Geometry;

	/// <summary>
	/// Вершина русла (поперечник или поворот).
	/// </summary>
	public struct RiverVertex
    {
		#region Properties

		/// <summary>
		/// Id данной ветки в зацепленной геометрии в целом.
		/// </summary>
		public long RiverId
		{
			get;
			set;
		}

		/// <summary>
		/// Координаты.
		/// </summary>
		public PointD Point
		{
			get;
			set;
		}

		/// <summary>
		/// Отметки.
		/// </summary>
		public float Level
		{
			get;
			set;
		}

		/// <summary>
		/// Следующая вершина (-1 если это конечная вершина).
		/// </summary>
		public int Next
		{
			get;
			set;
		}

		/// <summary>
		/// Индекс следующей зацепленной вершины (-1 если это конечная вершина).
		/// </summary>
		public int Branch
		{
			get;
			set;
		}

		/// <summary>
		/// Расстояние до следующей вершины.
		/// </summary>
		public float DistanceToNext
		{
			get;
			set;
		}

		/// <summary>
		/// Текущее смещение относительно начала трассы воды.
		/// </summary>
		public float PositionOnSegment
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			// Points inside the longitude and latitude range are treated as degrees and printed in
			// full; other points are rounded to whole units.
			var twoDigitsForLatLongs = this.Point.X >= -180 && this.Point.X <= 180 && this.Point.Y >= -90 && this.Point.Y < 90;
			string sres = twoDigitsForLatLongs ?
				$"X: {this.Point.X}; Y: {this.Point.Y}" :
				string.Format("X: {0:0}; Y: {1:0}", this.Point.X, this.Point.Y);
			// A NaN level means no level is known.
			if (double.IsNaN(this.Level))
				sres += $"; H: -";
			else
				sres += $"; H: {this.Level:0.00}m";

			// -1 in Next and Branch means there is no next vertex or branch.
			if (this.Next == -1)
				sres += $"; End";
			else
				sres += $"; Next: {this.Next} ({this.DistanceToNext:0.0}m)";

			if (this.Branch != -1)
				sres += $"; Branch: {this.Branch}";

			// A RiverId of zero is left out of the text.
			if (this.RiverId != 0)
				sres += $"; RiverId: {this.RiverId}";

			return sres;
		}

		#endregion Methods
	}
}
