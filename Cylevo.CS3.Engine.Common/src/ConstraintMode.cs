namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Режим работы с пересечением координат пикетов с линиями коридора
    /// </summary>
    public enum ConstraintMode
    {
        /// <summary>
        /// Обрезка коридора по максимальному/минимальному x/y координат пикетов
        /// </summary>
        Clip,

        /// <summary>
        /// Продление коридора до максимального/минимального x/y координат пикетов
        /// </summary>
        Extend,

        /// <summary>
        /// Вывод ошибки о выходе пикетов за границы коридора
        /// </summary>
        Error
    }
}
