namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// CodeFrom and CodeTo identify the source and target coordinate systems of one fixed
    /// direction.
    /// </summary>
    public interface IGeoTransform
    {
        /// <summary>
        /// Преобразует точку из первой системы координат во вторую
        /// </summary>
        PointD Transform(PointD pointFrom);

        /// <summary>
        /// Преобразует массив точек из первой системы координат во вторую
        /// </summary>
        /// <param name="start"> Начальный индекс в буфере</param>
        /// <param name="size"> Кол-во элементов для преобразования, Отрицательное значение - все элементы </param>
        void Transform(PointD[] points, int start = 0, int size = -1);

        /// <summary>
        /// Код системы координат, из которой преобразуем
        /// </summary>
        int CodeFrom { get; }

        /// <summary>
        /// Код системы координат, в которую преобразуем
        /// </summary>
        int CodeTo { get; }
    }
}
