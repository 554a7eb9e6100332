/*
 * One rubble heap's dimensions and coefficients. Obelisk derives a volume from the heap's base and
 * top.
 */
namespace Cylevo.CS3.Model.Explosion
{
	public class Rubble
	{
		public double L { get; set; }
		public double Length { get; set; }
		public double Width { get; set; }
		public double LengthOfUpperBound { get; set; } //Длина верхней части 
		public double WidthOfUpperBound { get; set; } //Ширина верхней части
		public double Height { get; set; }
		public double StructureCoefficient { get; set; }
		public int ForcesRatioCoeff { get; set; }
		public double Obelisk
		{
			get
			{
				// Prismoidal formula for an obelisk: a 10x6 base, a 4x2 top and height 3 give
				// 3/6*(8+14*8+60) = 90.
				return Height/6*(LengthOfUpperBound*WidthOfUpperBound + (LengthOfUpperBound + Length)*(WidthOfUpperBound + Width) + Length*Width);
			}
		}
		/// <summary>
		/// Volume is stored separately and is never computed from Obelisk.
		/// </summary>
		public double Volume { get; set; }
	}
}
