using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.FloodZone;

/// <summary>
/// Вершина графа реки.
/// </summary>
public struct RiverVertex
{
    /// <summary>
    /// Идентификатор участка реки.
    /// </summary>
    public long RiverId { get; set; }
    /// <summary>
    /// Точка вершины реки.
    /// </summary>
    public PointD Point { get; set; }
    /// <summary>
    /// Высота точки вершины реки.
    /// </summary>
    public double Level { get; set; }
    /// <summary>
    /// Номер следующей вершины в графе.
    /// </summary>
    /// <remarks>Равно -1, если вершин нет.</remarks>
    public int Next { get; set; }
    /// <summary>
    /// Номер следующей для разветвлённого потока.
    /// </summary>
    /// <remarks>Если вершин нет равно -1.</remarks>
    public int Branch { get; set; }
    /// <summary>
    /// Дистанция к следующей вершине.
    /// </summary>
    public double DistanceToNext { get; set; }
    /// <summary>
    /// Возвращает <see cref="String"/> - представление <see cref="RiverVertex"/>.
    /// </summary>
    /// <returns>Строка - представление <see cref="RiverVertex"/>.</returns>
    public override string ToString()
    {
        // Coordinates within longitude and latitude ranges are printed in full, while projected
        // ones are rounded to whole units.
        string result = Point.X >= -180 && Point.X <= 180 && Point.Y >= -90 && Point.Y < 90
            ? $"X: {Point.X}; Y: {Point.Y}"
            : $"X: {Point.X:0}; Y: {Point.Y:0}";
        if (double.IsNaN(Level))
            result += "; H: -";
        else
            result += $"; H: {Level:0.00}m; ";
        if (Next == -1)
            result += "; End";
        else
            result += $"; Next: {Next} ({DistanceToNext:0.0}m)";
        if (Branch != -1)
            result += $"; Branch: {Branch}";
        // Zero RiverId is treated as unset and left out of the text.
        if (RiverId != 0)
            result += $"; RiverId: {RiverId})";
        return result;
    }
}
