// Заменитель библиотеки Proj4Net: система координат, построенная фабрикой CoordinateReferenceSystemFactory.
// Внутри хранит систему координат пакета ProjNET, которой пользуется CoordinateTransformFactory.
namespace Proj4Net
{
    /// <summary>
    /// Система координат
    /// </summary>
    public class CoordinateReferenceSystem
    {
        internal CoordinateReferenceSystem(string name, Projection.Projection projection,
            ProjNet.CoordinateSystems.CoordinateSystem coordinateSystem)
        {
            Name = name;
            Projection = projection;
            CoordinateSystem = coordinateSystem;
        }

        internal string Name { get; private set; }

        public Projection.Projection Projection { get; private set; }

        internal ProjNet.CoordinateSystems.CoordinateSystem CoordinateSystem { get; private set; }
    }
}
