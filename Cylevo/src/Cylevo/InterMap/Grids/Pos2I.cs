/*
 * Mutable row and column pair addressing a grid cell, with an offset helper and componentwise
 * addition and subtraction that return new positions.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Grids
{
	/// <summary>
	/// Позиция на сетке
	/// </summary>
	public struct Pos2I
	{
		/// <summary>
		/// Chaining to this() zeroes the auto-property backing fields first, so the setters below
		/// may be called inside a struct constructor.
		/// </summary>
		public Pos2I(int row, int col)
			: this()
		{
			Row = row;
			Col = col;
		}
		public int Row { get; set; }
		public int Col { get; set; }
		public override string ToString()
		{
			return string.Format("Row: {0}; Col: {1}", Row, Col);
		}
		/// <summary>
		/// Returns a shifted copy; source is passed by value, so the caller's position stays
		/// unchanged.
		/// </summary>
		public static Pos2I Offset(Pos2I source, int rowOffset, int colOffset)
		{
			return new Pos2I(source.Row + rowOffset, source.Col + colOffset);
		}
		public static Pos2I operator +(Pos2I first, Pos2I second)
		{
			return new Pos2I(first.Row + second.Row, first.Col + second.Col);
		}
		public static Pos2I operator -(Pos2I first, Pos2I second)
		{
			return new Pos2I(first.Row - second.Row, first.Col - second.Col);
		}
	}
}
