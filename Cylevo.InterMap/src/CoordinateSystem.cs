/*
 * Resolves coordinate systems from catalogue codes or PROJ.4 parameter strings, and sorts them
 * into geodetic or projected. The EPSG and ESRI catalogues are read from embedded resources on
 * first access and cached as dictionaries from code to system. Their entries hold only a name, a
 * code and an authority; the Proj4Net-backed subclasses build the real reference system by name
 * later. One lazily created Proj4Net factory does two jobs: it parses the definitions, and it is
 * the lock object for FromProj4, FromCode, catalogue loading and GeoTransform.Construct. C# locks
 * are re-entrant, so loading a catalogue inside FromCode's lock does not block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Описывает систему координат (СК), используемую для определения положения географических объектов.
    /// В себя включает следующие депаратменты: ось и отсчет координат по ней, единицу измерения координат.
    /// </summary>
    public abstract class CoordinateSystem : SpatialObject
    {
        static Proj4Net.CoordinateReferenceSystemFactory _CoordinateReferenceSystemFactory = null;

        /// <summary>
        /// The factory is created on first read and then shared. Callers lock on the returned
        /// instance, so it must stay the same object for the life of the process.
        /// </summary>
        protected internal static Proj4Net.CoordinateReferenceSystemFactory CoordinateReferenceSystemFactory
        {
            get
            {
                if (_CoordinateReferenceSystemFactory == null)
                {
                    _CoordinateReferenceSystemFactory = new Proj4Net.CoordinateReferenceSystemFactory();
                }
                return _CoordinateReferenceSystemFactory;
            }
        }

        /// <summary>
        /// A parsed reference system counts as geodetic only when its projection is Proj4Net's
        /// longitude/latitude projection. Any other projection is treated as projected.
        /// </summary>
        protected static bool IsGeodetic(Proj4Net.CoordinateReferenceSystem crs)
        {
            return crs.Projection is Proj4Net.Projection.LongLatProjection;
        }

        static Dictionary<int, CoordinateSystem> _EpsgDictionary;
        static Dictionary<int, CoordinateSystem> _EsriDictionary;

        /// <summary>
        /// The first read loads the whole EPSG catalogue, and later reads return the same
        /// dictionary. Any change a caller makes to it is seen by every later lookup.
        /// </summary>
        public static Dictionary<int, CoordinateSystem> EPSG
        {
            get
            {
                if (_EpsgDictionary == null)
                {
                    _EpsgDictionary = _LoadCatalogue(CoordinateSystemAuthority.EPSG);
                }
                return _EpsgDictionary;
            }
        }

        /// <summary>
        /// The ESRI catalogue is loaded separately on its first read. FromCode uses it for ESRI
        /// requests and also as the fallback for EPSG codes that are missing from the EPSG
        /// catalogue.
        /// </summary>
        public static Dictionary<int, CoordinateSystem> ESRI
        {
            get
            {
                if (_EsriDictionary == null)
                {
                    _EsriDictionary = _LoadCatalogue(CoordinateSystemAuthority.ESRI);
                }
                return _EsriDictionary;
            }
        }        

        /// <summary>
        /// Caches the Type for each code for IsGeodetic(int). If two threads race, they only
        /// compute the same value twice.
        /// </summary>
        private static ConcurrentDictionary<int, CoordinateSystemType> _EpsgCordinateSystemTypeCache = new ConcurrentDictionary<int, CoordinateSystemType>();

        /// <summary>
        /// The returned subclass follows the parsed projection: longlat gives a geodetic system and
        /// anything else gives a projected one. Both go through the name-only constructor, so Code
        /// is -1 and Authority is Custom. Parse errors from Proj4Net surface as
        /// ProjectionEngineException.
        /// </summary>
        public static CoordinateSystem FromProj4(string name, string proj4string)
        {
            lock (CoordinateReferenceSystemFactory)
            {
                try
                {
                    var crs = CoordinateReferenceSystemFactory.CreateFromParameters(name, proj4string);

                    if (IsGeodetic(crs))
                    {
                        return new Proj4NetGeodeticCoordinateSystem(
                            name,
                            crs);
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

        public static CoordinateSystem FromCode(int epsg)
        {
            return FromCode(epsg, CoordinateSystemAuthority.EPSG);
        }

        /// <summary>
        /// A code of zero or below fails before any catalogue is loaded. For an EPSG request, a
        /// code absent from the EPSG catalogue is looked up in ESRI next, so a code found only in
        /// ESRI still resolves. An ESRI request never consults EPSG. The returned entries are the
        /// shared catalogue instances.
        /// </summary>
        public static CoordinateSystem FromCode(int code, CoordinateSystemAuthority authority)
        {
            if (code <= 0)
            {
                throw new ArgumentOutOfRangeException("code");
            }

            lock (CoordinateReferenceSystemFactory)
            {
                try
                {
                    // Вначале пытаемся взять из каталога EPSG - он загружен всегда. ESRI загружается
                    // по требованию.
                    CoordinateSystem cs;
                    if (authority == CoordinateSystemAuthority.EPSG)
                    {
                        if (EPSG.TryGetValue(code, out cs))
                        {
                            return cs;
                        }
                        else if (ESRI.TryGetValue(code, out cs))
                        {
                            return cs;
                        }
                        else
                        {
                            throw new ProjectionEngineException($"В каталоге EPSG не найдена система координат с кодом {code}");
                        }
                    }
                    else if (authority == CoordinateSystemAuthority.ESRI)
                    {
                        if (ESRI.TryGetValue(code, out cs))
                        {
                            return cs;
                        }
                        else
                        {
                            throw new ProjectionEngineException($"В каталоге ESRI не найдена система координат с кодом {code}");
                        }
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
                catch (Exception e)
                {
                    if (e is NotImplementedException)
                        throw e;
                    throw new ProjectionEngineException(e);
                }
            }
        }

        /// <summary>
        /// Resolves through FromCode(int), so the code is read as EPSG with the ESRI fallback, and
        /// the type is cached for later calls. An unknown or non-positive code throws instead of
        /// returning false.
        /// </summary>
        public static bool IsGeodetic(int coordinateSystemCode)
        {
            CoordinateSystemType csType;
            if (!_EpsgCordinateSystemTypeCache.TryGetValue(coordinateSystemCode, out csType))
            {
                csType = CoordinateSystem.FromCode(coordinateSystemCode).Type;
                _EpsgCordinateSystemTypeCache[coordinateSystemCode] = csType;
            }

            return csType == CoordinateSystemType.Geodetic;
        }

        public static bool IsGeodetic(CoordinateSystem coordinateSystem)
        {
            return coordinateSystem.Type == CoordinateSystemType.Geodetic;
        }

        /// <summary>
        /// This is only the negation of IsGeodetic(int), so a system whose Type is Undefined counts
        /// as projected here. IsProjected(CoordinateSystem) returns false for the same system.
        /// </summary>
        public static bool IsProjected(int coordinateSystemCode)
        {
            return !IsGeodetic(coordinateSystemCode);
        }

        public static bool IsProjected(CoordinateSystem coordinateSystem)
        {
            return coordinateSystem.Type == CoordinateSystemType.Projected;
        }

        /// <summary>
        /// The resource name is the lowercased authority, so EPSG reads "epsg". Entries whose
        /// projection is longlat or latlong become geodetic systems; all others become projected
        /// ones that keep the projection name. A repeated code keeps the last entry read. An entry
        /// with a code of zero or below makes its constructor throw, which aborts the whole load.
        /// </summary>
        private static Dictionary<int, CoordinateSystem>
            _LoadCatalogue(CoordinateSystemAuthority authority)
        {
            lock(CoordinateReferenceSystemFactory)
            {
                var authorityFileName = authority.ToString().ToLower();
                var reader = new Proj4Net.Proj4CatalogueReader();

                var catalogueItems = reader.ReadCatalogueFromResource(authorityFileName);

                Dictionary<int, CoordinateSystem> dictionary =
                    new Dictionary<int, CoordinateSystem>();

                foreach (var catalogueItem in catalogueItems)
                {
                    if (catalogueItem.Projection == "longlat" || catalogueItem.Projection == "latlong")
                    {
                        dictionary[catalogueItem.Code] = 
                            new Proj4NetGeodeticCoordinateSystem(catalogueItem.Name, catalogueItem.Code, authority);
                    }
                    else
                    {
                        dictionary[catalogueItem.Code] = 
                            new Proj4NetProjectedCoordinateSystem(catalogueItem.Name, catalogueItem.Code, authority)
                            {
                                _Projection = catalogueItem.Projection
                            };
                    }
                }
                return dictionary;
            }
        }

        public CoordinateSystem() : base() { }

        public CoordinateSystem(string name) : base(name) { }

        public CoordinateSystem(string name, int code, CoordinateSystemAuthority authority)
            : base(name, code, authority)
        {
        }

        /// <summary>
        /// По умолчанию - ось X - East. Переопределить при необходимости.
        /// </summary>
        public virtual GeoAxis XAxis
        {
            get { return GeoAxis.East; }
        }

        /// <summary>
        /// По умолчанию - ось Y - North. Переопределить при необходимости.
        /// </summary>
        public virtual GeoAxis YAxis
        {
            get { return GeoAxis.North; }
        }

        /// <summary>
        /// Для разграничения географических и проекционных систем координат
        /// </summary>
        public virtual CoordinateSystemType Type
        {
            get
            {
                return CoordinateSystemType.Undefined;
            }
        }

        /// <summary>
        /// An unnamed system prints as authority and code, and a named one with a positive code
        /// prints its name; both forms add the axes. A named system with Code -1, such as one from
        /// FromProj4, prints "Unknown".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return $"{Authority}:{Code}; X: {XAxis}; Y: {YAxis}";

            if (Code > 0)
                return $"{Name}; X: {XAxis}; Y: {YAxis}";

            return "Unknown";
        }
    }
}
