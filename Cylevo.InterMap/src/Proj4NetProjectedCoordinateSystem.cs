namespace Cylevo.InterMap
{
    /// <summary>
    /// Проекционная система координат
    /// </summary>
    internal class Proj4NetProjectedCoordinateSystem : ProjectedCoordinateSystem, IProj4NetCoordinateSystem
    {
        /// <summary>
        /// Кэшируется ссылка на СК в терминологии Proj4Net
        /// </summary>
        private Proj4Net.CoordinateReferenceSystem _CoordinateReferenceSystem;
        private GeoAxis _XAxis;
        private GeoAxis _YAxis;

        internal string _Projection;

        /// <summary>
        /// Конструктор по готовой СК Proj4Net - с кэшированием значения _CoordinateReferenceSystem
        /// </summary>
        public Proj4NetProjectedCoordinateSystem(
            string name, Proj4Net.CoordinateReferenceSystem coordinateReferenceSystem)
            :
            base(name)
        {
            _CoordinateReferenceSystem = coordinateReferenceSystem;
        }

        /// <summary>
        /// Константный внутренний тип данных
        /// </summary>
        public Proj4Net.CoordinateReferenceSystem CoordinateReferenceSystem
        {
            get
            {
                if (_CoordinateReferenceSystem == null)
                {
                    // Для Proj4Net каждое ссылочное обращение параметризуется авторизующим источником,
                    // с которым оно ассоциировано.
                    string crsName = $"{this.Authority}:{this.Code}";
                    _CoordinateReferenceSystem = CoordinateReferenceSystemFactory.CreateFromName(crsName);
                }

                return _CoordinateReferenceSystem;
            }
        }

        /// <summary>
        /// Chains to the name-only base constructor and then sets Code and Authority directly, so
        /// both stay usable for the later name lookup.
        /// </summary>
        public Proj4NetProjectedCoordinateSystem(
            string name,
            int code,
            CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : base(name)
        {
            if (code <= 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(code));
            }

            Code = code;
            Authority = authority;
        }

        public override GeoAxis XAxis
        {
            get
            {
                // Undefined is used as the "not yet computed" marker. If there is no projection,
                // the value stays Undefined, and _InitAxes runs again on every access.
                if (_XAxis == GeoAxis.Undefined)
                {
                    _InitAxes();
                }

                return _XAxis;
            }
        }

        public override GeoAxis YAxis
        {
            get
            {
                if (_YAxis == GeoAxis.Undefined)
                {
                    _InitAxes();
                }

                return _YAxis;
            }
        }

        private void _InitAxes()
        {
            var projection = CoordinateReferenceSystem.Projection;

            if (projection == null)
            {
                return;
            }

            // For Transverse Mercator, X points north, or south in the southern hemisphere, and Y
            // points east. All other projections here get X east and Y north, as
            // Proj4NetAxes returns for them.
            if (projection is Proj4Net.Projection.TransverseMercatorProjection)
            {
                if (projection.SouthernHemisphere)
                {
                    _XAxis = GeoAxis.South;
                }
                else
                {
                    _XAxis = GeoAxis.North;
                }
                _YAxis = GeoAxis.East;
            }
            else
            {
                _XAxis = GeoAxis.East;
                _YAxis = GeoAxis.North;
            }
        }
    }
}
