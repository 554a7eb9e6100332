/*
 * A geodetic coordinate system with an optional datum, plus factories that narrow the general
 * lookups to this type. FromProj4 and FromCode mirror the CoordinateSystem factories and return
 * the same Proj4Net-backed objects. Wgs84 caches the catalogue system for EPSG code 4326 after its
 * first read.
 */
using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Географическая система координат
    /// </summary>
    public class GeodeticCoordinateSystem : CoordinateSystem
    {
        static GeodeticCoordinateSystem _Wgs84;

        /// <summary>
        /// If the lookup yields null, the field stays null and the lookup repeats on the next read.
        /// </summary>
        public static GeodeticCoordinateSystem Wgs84
        {
            get
            {
                if (_Wgs84 == null)
                {
                    _Wgs84 = GeodeticCoordinateSystem.FromCode(4326);
                }

                return _Wgs84;
            }
        }

        /// <summary>
        /// Shares the factory lock with the other factories. A projected definition throws
        /// ArgumentException, which passes through the catch unchanged. The result is tagged Custom
        /// and keeps Code -1.
        /// </summary>
        public static GeodeticCoordinateSystem FromProj4(string name, string proj4string)
        {
            lock (CoordinateReferenceSystemFactory)
            {
                try
                {
                    var crs = CoordinateReferenceSystemFactory.CreateFromParameters(name, proj4string);

                    if (!IsGeodetic(crs))
                    {
                        throw new ArgumentException(
                            "Заданная система координат не является геодезической",
                            "proj4string");
                    }

                    return new Proj4NetGeodeticCoordinateSystem(
                        name,
                        crs)
                    {
                        Authority = CoordinateSystemAuthority.Custom
                    };
                }
                catch (Proj4Net.Proj4NetException pe)
                {
                    throw new ProjectionEngineException(pe);
                }
            }
        }

        /// <summary>
        /// The as cast yields null rather than an exception when the code resolves to a projected
        /// system. Lookup failures propagate from CoordinateSystem.FromCode.
        /// </summary>
        public static new GeodeticCoordinateSystem FromCode(int epsg)
        {
            CoordinateSystem cs = CoordinateSystem.FromCode(epsg);
            try
            {
                return cs as GeodeticCoordinateSystem;
            }
            catch
            {
                throw new ArgumentException(
                    "Заданная система координат не является геодезической");
            }
        }

        public static new GeodeticCoordinateSystem
            FromCode(int code, CoordinateSystemAuthority authority)
        {
            CoordinateSystem cs = CoordinateSystem.FromCode(code, authority);
            try
            {
                return cs as GeodeticCoordinateSystem;
            }
            catch
            {
                throw new ArgumentException(
                    "Заданная система координат не является геодезической");
            }
        }

        public GeodeticCoordinateSystem() : base() { }

        public GeodeticCoordinateSystem(string name) : base(name) { }

        public GeodeticCoordinateSystem(string name, int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : base(name, code, authority)
        {
        }

        public Datum Datum { get; set; }

        /// <summary>
        /// Datum must be set, since it is cloned. The copy is a plain GeodeticCoordinateSystem
        /// without Proj4Net backing, so GeoTransform.Construct routes it to OldGeoTransform.
        /// </summary>
        public override object Clone()
        {
            GeodeticCoordinateSystem result = new GeodeticCoordinateSystem(Name)
            {
                Code = this.Code,
                Authority = this.Authority,
                Datum = this.Datum.Clone() as Datum,
                Description = Description
            };

            return result;
        }

        /// <summary>
        /// Для разграничения географических и проекционных систем координат
        /// </summary>
        public override CoordinateSystemType Type
        {
            get
            {
                return CoordinateSystemType.Geodetic;
            }
        }
    }
}
