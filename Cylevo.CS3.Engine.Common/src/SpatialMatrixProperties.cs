/*
 * Describes a matrix's extent, cell counts and cell size. StepX and StepY are derived values: the
 * SizeX and SizeY setters divide the extent's width and height by the count. With a width of 12800
 * and SizeX 256, StepX is 50.
 */
using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common
{
    [Serializable]
    public class SpatialMatrixProperties
    {
        public SpatialMatrixProperties(): this(new ExtentD(), 0, 0) {}

        public SpatialMatrixProperties(ExtentD extent, int sizeX, int sizeY)
        {
            Extent = extent;
            SizeX = sizeX;
            SizeY = sizeY;
            StepX = Extent.Width / this.SizeX;
            StepY = Extent.Height / this.SizeY;
        }

        public SpatialMatrixProperties(double xmin, double ymin, double xmax, double ymax, int sizeX, int sizeY): this(new ExtentD(xmin, ymin, xmax, ymax, 0), sizeX, sizeY)
        {
            // MinX, MaxX, MinY and MaxY are filled only by this constructor; the other
            // constructors leave them 0, and they do not follow later changes to Extent.
            MinX = xmin;
            MaxX = xmax;
            MaxY = ymax;
            MinY = ymin;
        }
        
        /// <summary>
        /// Setting Extent does not update StepX or StepY, so callers set Extent before SizeX and
        /// SizeY.
        /// </summary>
        public ExtentD Extent { get; set; }
        
        public double MinX { get; private set; }
        public double MaxX { get; private set; }
        public double MinY { get; private set; }
        public double MaxY { get; private set; }
        public double StepX { get; private set; }
        public double StepY { get; private set; }

        private int _sizeX;

        public int SizeX
        {
            get { return _sizeX; }
            set
            {
                _sizeX = value;
                StepX = Extent.Width / _sizeX;    
            }
        }

        private int _sizeY;
        
        public int SizeY
        {
            get { return _sizeY; }
            set
            {
                _sizeY = value;
                StepY = Extent.Height / _sizeY;
            }
        }

        public int CoordSystemCode { get; set; }
    }
}
