namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Тип части примитива <see cref="PrimitiveD"/>.
    /// </summary>
    public enum PartType
    {
        Path,
        Point,
    }
}
