using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Точка с географическими координатами.
    /// </summary>
    [DataContract]
    public struct GeoPoint
    {
        private const int WGS_84 = 4326;

        /// <summary>
        /// Широта
        /// </summary>
        [DataMember]
        public double Latitude { get; set; }

        /// <summary>
        /// Долгота
        /// </summary>
        [DataMember]
        public double Longitude { get; set; }

        /// <summary>
        /// Код системы координат
        /// </summary>
        [DataMember]
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Создаёт точку WGS 84, приводя широту к -90°...90°, а долготу к -180°...180°.
        /// </summary>
        public static GeoPoint Normalize(double latitude, double longitude)
        {
            longitude = (longitude + 180) % 360;
            if (longitude < 0)
            {
                longitude += 360;
            }

            return new GeoPoint
            {
                Latitude = Math.Max(-90, Math.Min(90, latitude)),
                Longitude = longitude - 180,
                CoordinateSystemCode = WGS_84
            };
        }

        /// <summary>
        /// Представление точки в формате WKT (X - долгота, Y - широта).
        /// </summary>
        public string ToWkt()
        {
            return string.Format(CultureInfo.InvariantCulture, "POINT ({0} {1})", Longitude, Latitude);
        }
    }
}
