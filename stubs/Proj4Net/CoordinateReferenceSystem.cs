// Заменитель библиотеки Proj4Net: система координат, построенная фабрикой CoordinateReferenceSystemFactory.
// Внутри хранит систему координат пакета ProjNET, которой пользуется CoordinateTransformFactory.
namespace Proj4Net
{
    /// <summary>
    /// Система координат
    /// </summary>
    public class CoordinateReferenceSystem
    {
        internal CoordinateReferenceSystem(string name, string parameters, Projection.Projection projection,
            ProjNet.CoordinateSystems.CoordinateSystem coordinateSystem)
        {
            Name = name;
            Parameters = parameters;
            Projection = projection;
            CoordinateSystem = coordinateSystem;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Строка параметров proj4
        /// </summary>
        public string Parameters { get; private set; }

        public Projection.Projection Projection { get; private set; }

        internal ProjNet.CoordinateSystems.CoordinateSystem CoordinateSystem { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
