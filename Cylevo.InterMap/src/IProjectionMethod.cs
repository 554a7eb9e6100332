namespace Cylevo.InterMap
{
    /// <summary>
    /// Метод проецирования проекционной системы координат (реализации - в пространстве имён
    /// <see cref="N:Cylevo.InterMap.ProjectionEngine"/>, по полному имени типа из ProjectedCS.dat)
    /// </summary>
    public interface IProjectionMethod
    {
        /// <summary>
        /// Настраивает проекцию на датум и параметры проекционной системы координат
        /// </summary>
        /// <param name="datum">Датум геодезической системы координат</param>
        /// <param name="parameters">Параметры проекции</param>
        void Init(Datum datum, object[] parameters);

        /// <summary>
        /// Из геодезических координат (долгота, широта в градусах) в проекционные
        /// </summary>
        void FromLL(double longitude, double latitude, out double x, out double y);

        /// <summary>
        /// Из проекционных координат в геодезические (долгота, широта в градусах)
        /// </summary>
        void ToLL(double x, double y, out double longitude, out double latitude);
    }
}
