/*
 * Describes a building for blast-damage estimates. The constructor clamps the floor count to at
 * least one and derives a rectangular length and width from the given area and perimeter. Height
 * returns an explicit value once set, and otherwise floors times floor height.
 */
using System;

namespace Cylevo.CS3.Model.Explosion
{
	public class Building
	{
		private double _length;
		private double _width;
		private double? _height;
		private readonly int _floors;
		private readonly double _floorHeight;

		public Building(double area, double perimeter, int levelCount = 1, double height = 3.0)
		{
			Area = area;
			Perimeter = perimeter;
			NumberOfProtectiveStructures = 1;
			_floors = levelCount < 1 ? 1 : levelCount;
			_floorHeight = height;
			CalculateLengthAndWidth(perimeter, area, out _length, out _width);
		}

		private void CalculateLengthAndWidth(double perimeter, double area, out double length, out double width)
		{
			// Length and width are the roots of x² - (P/2)x + A = 0: area 200 and perimeter 60
			// give discriminant 100, width 10 and length 20.
			var discriminant = Math.Pow(perimeter/2, 2) - 4*area;

			// A perimeter too short for the area has no real rectangle, so a square of equal area
			// is used instead.
			if (discriminant < 0)
			{
				width = length = Math.Sqrt(area);
				return;
			}

			width = (perimeter/2 - Math.Sqrt(discriminant))/2;
			length = (perimeter/2 + Math.Sqrt(discriminant))/2;
		}

		public double Area { get; set; }
		public double Perimeter { get; set; }
		public double Length
		{
			get { return _length; }
			set { _length = value; }
		}
		public double Width
		{
			get { return _width; }
			set { _width = value; }
		}
		public double Height
		{
			get { return _height ?? _floors*_floorHeight; }
			set { _height = value; }
		}
		public BuildingType Type { get; set; }
		public MaterialType Material { get; set; }
		public int NumberOfProtectiveStructures { get; set; }
	}

	public enum BuildingType
	{
		Unknown,
		Residential,
		Industrial,
		Type1 = Residential, Type2 = Industrial
	}
	public enum  MaterialType
	{
		Unknown,
		Local,
		Bricks,
		Panel,
		Type1 = Local, Type2 = Bricks
	}
}
