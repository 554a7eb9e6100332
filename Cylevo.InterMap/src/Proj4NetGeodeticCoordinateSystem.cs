using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Геодезическая система координат
    /// </summary>
    internal class Proj4NetGeodeticCoordinateSystem : GeodeticCoordinateSystem, IProj4NetCoordinateSystem
    {
        /// <summary>
        /// Кэшируется ссылка на СК в терминологии Proj4Net
        /// </summary>
        private Proj4Net.CoordinateReferenceSystem _CoordinateReferenceSystem;

        /// <summary>
        /// Конструктор по готовой СК Proj4Net - с кэшированием значения _CoordinateReferenceSystem
        /// </summary>
        public Proj4NetGeodeticCoordinateSystem(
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
                    // This call is not under the factory lock, unlike the static builders.
                    _CoordinateReferenceSystem = CoordinateReferenceSystemFactory.CreateFromName(crsName);
                }

                return _CoordinateReferenceSystem;
            }
        }

        public Proj4NetGeodeticCoordinateSystem(string name, int code, CoordinateSystemAuthority authority = CoordinateSystemAuthority.EPSG)
            : base(name, code, authority)
        {
            // Repeats the base class check on the code.
            if (code <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(code));
            }
        }
    }
}
