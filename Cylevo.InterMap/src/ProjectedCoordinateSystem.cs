/*
 * A projected coordinate system described by a base geodetic system, a projection method and
 * parameters, plus factories that narrow the general lookups to this type. FromProj4 rejects
 * longitude/latitude definitions. FromCode returns the shared catalogue object, or null for a
 * geodetic code. The WebMercator field is filled from the catalogue when the type's statics
 * initialise, so a failed lookup at that point surfaces as a TypeInitializationException.
 */
using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Проекционная система координат
    /// </summary>
    public class ProjectedCoordinateSystem : CoordinateSystem
    {
        /// <summary>
        /// Follows the same flow as GeodeticCoordinateSystem.FromProj4 with the test inverted. The
        /// result keeps the base defaults of Code -1 and Custom authority.
        /// </summary>
        public static ProjectedCoordinateSystem FromProj4(string name, string proj4string)
        {
            lock (CoordinateReferenceSystemFactory)
            {
                try
                {
                    var crs = CoordinateReferenceSystemFactory.CreateFromParameters(name, proj4string);

                    if (IsGeodetic(crs))
                    {
                        throw new ArgumentException(
                            "Заданная система координат не является проекционной",
                            "proj4string");
                    }

                    return new Proj4NetProjectedCoordinateSystem(
                        name,
                        crs);
                }
                catch (Proj4Net.Proj4NetException pe)
                {
                    throw new ProjectionEngineException(pe);
                }
            }
        }

        /// <summary>
        /// Returns null, not an exception, when the code names a geodetic system.
        /// </summary>
        public static new ProjectedCoordinateSystem FromCode(int epsg)
        {
            CoordinateSystem cs = CoordinateSystem.FromCode(epsg);
            try
            {
                return cs as ProjectedCoordinateSystem;
            }
            catch
            {
                throw new ArgumentException(
                    "Заданная система координат не является проекционной");
            }
        }

        public static new ProjectedCoordinateSystem 
            FromCode(int code, CoordinateSystemAuthority authority)
        {
            CoordinateSystem cs = CoordinateSystem.FromCode(code, authority);
            try
            {
                return cs as ProjectedCoordinateSystem;
            }
            catch
            {
                throw new ArgumentException(
                    "Заданная система координат не является проекционной");
            }
        }

        public ProjectedCoordinateSystem() : base() { }

        public ProjectedCoordinateSystem(string name) : base(name) { }

        public ProjectedCoordinateSystem(string name, int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : base(name, code, authority)
        {
        }

        /// <summary>
        /// GeodeticCS and ProjectParameters must be non-null. Array.Clone makes a shallow copy, so
        /// the parameter objects are shared with the original, and ProjectionMethod is shared
        /// outright. The copy loses Proj4Net backing and falls back to the default East/North axes.
        /// </summary>
        public override object Clone()
        {
            ProjectedCoordinateSystem result = new ProjectedCoordinateSystem(Name) 
            {
                Code = this.Code,
                Authority = this.Authority,
                Description = Description,
                GeodeticCS = this.GeodeticCS.Clone() as GeodeticCoordinateSystem,
                ProjectionMethod = ProjectionMethod,
                ProjectParameters = ProjectParameters.Clone() as object[]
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
                return CoordinateSystemType.Projected;
            }
        }

        /// <summary>
        /// Экземпляр СК WebMercator
        /// </summary>
        public static ProjectedCoordinateSystem WebMercator = FromCode(3857);

        /// <summary>
        /// Параметры проекции
        /// </summary>
        public object[] ProjectParameters { get; set; }
        /// <summary>
        /// Геодезическая СК, на основе которой строится проекционная СК
        /// </summary>
        public GeodeticCoordinateSystem GeodeticCS { get; set; }
        /// <summary>
        /// Проекционный метод
        /// </summary>
        public IProjectionMethod ProjectionMethod { get; set; }
    }
}
