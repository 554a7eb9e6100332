namespace Cylevo.InterMap
{
    /// <summary>
    /// Отрисовщик, рисующий объект пером (линией или контуром).
    /// </summary>
    public interface IPen
    {
    }

    /// <summary>
    /// Отрисовщик, рисующий объект текстом.
    /// </summary>
    public interface IText
    {
    }
}
