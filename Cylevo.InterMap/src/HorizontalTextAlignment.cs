namespace Cylevo.InterMap
{
    /// <summary>
    /// Горизонтальное выравнивание строк текста.
    /// </summary>
    public enum HorizontalTextAlignment
    {
        Left,
        Center,
        Right
    }
}
