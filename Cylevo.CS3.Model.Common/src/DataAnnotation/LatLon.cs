/*
 * Validation attribute that range-checks a latitude or longitude chosen in the constructor. It
 * returns a fixed Russian message for the selected coordinate kind.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common.DataAnnotation
{
    public class LatLon : ValidationAttribute
    {
        public enum CoordType
        {
            Latitude,
            Longitude,
            LATITUDE = Latitude, LONGITUDE = Longitude
        }

        private readonly CoordType _coordType;

        public LatLon(CoordType coordType)
        {
            _coordType = coordType;
        }

        public override string FormatErrorMessage(string name)
        {
            switch (_coordType)
            {
                case CoordType.Latitude:
                    return "Широта должна находиться в пределах -90°...90°";
                case CoordType.Longitude:
                    return "Долгота должна находиться в пределах -180°...180°";
                default:
                    return base.FormatErrorMessage(name);
            }
        }

        public override bool IsValid(object value)
        {
            var val = Convert.ToDouble(value);
            switch (_coordType)
            {
                case CoordType.Latitude:
                    // The bounds are strict, so exactly 90 or -90 (and ±180 for longitude) fail,
                    // while 89.999 passes.
                    return val > -90 && val < 90;
                case CoordType.Longitude:
                    return val > -180 && val < 180;
                default:
                    return false;
            }
        }
    }
}
