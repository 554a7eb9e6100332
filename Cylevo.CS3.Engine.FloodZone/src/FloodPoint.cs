/*
 * Holds one water-level measurement: a planar point, a level, the height system it is given in and
 * an optional search radius. Each setter raises a property-change notification only when the value
 * actually changes.
 */
using Cylevo.CS3.Model.Common;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.FloodZone
{
    public class FloodPoint : NotifyPropertyChangedBase
    {
        private PointD _Point;

        public PointD Point
        {
            get { return _Point; }
            set
            {
                if (value == _Point)
                    return;
                _Point = value;
                OnPropertyChanged(nameof(Point));
            }
        }

        private double _FloodLevel;

        public double FloodLevel
        {
            get { return _FloodLevel; }
            set
            {
                if (value == _FloodLevel)
                    return;
                _FloodLevel = value;
                OnPropertyChanged(nameof(FloodLevel));
            }
        }

        private HeightSystem _HeightSystem;

        public HeightSystem HeightSystem
        {
            get { return _HeightSystem; }
            set
            {
                if (value == _HeightSystem)
                    return;
                _HeightSystem = value;
                OnPropertyChanged(nameof(HeightSystem));
            }
        }

        private double? _MaxRadius;

        public double? MaxRadius
        {
            get { return _MaxRadius; }
            set
            {
                if (value == _MaxRadius)
                    return;
                _MaxRadius = value;
                OnPropertyChanged(nameof(MaxRadius));
            }
        }

        /// <summary>
        /// Sets the backing fields directly, so construction raises no notifications; the height
        /// system defaults to Baltic and the radius to none.
        /// </summary>
        public FloodPoint(double x, double y, double floodLevel, HeightSystem heightSystem = HeightSystem.Baltic, double? maxRadius = default(double?))
        {
            _Point = new PointD(x,y);
            _FloodLevel = floodLevel;
            _HeightSystem = heightSystem;
            _MaxRadius = maxRadius;
        }

        /// <summary>
        /// Leaves every field at its default, so HeightSystem holds the enum's zero value.
        /// </summary>
        public FloodPoint()
        {
            
        }

        public override string ToString()
        {
            // Coordinates within longitude and latitude ranges are printed at full precision;
            // others are rounded to whole units, so (412345.6, 6170000.2) prints as X: 412346; Y:
            // 6170000.
            string result = Point.X >= -180.0 && Point.X <= 180.0 && Point.Y >= -90.0 && Point.Y < 90.0
                ? $"X: {Point.X}; Y: {Point.Y}"
                : $"X: {Point.X:0}; Y: {Point.Y:0}";

            result += $"; H: {FloodLevel:0.00}m ({HeightSystem})";

            // The radius part appears only when a radius is set.
            if (MaxRadius != null)
                result += $"; MaxRadius: {MaxRadius:0}m";

            return result;
        }
    }
}
