using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Помечает отрисовщик, рисующий аннотацию (подпись) объекта.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AnnoAttribute : Attribute
    {
    }

    /// <summary>
    /// Помечает отрисовщик динамической аннотации, размещаемой расстановщиком подписей.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DynamicAnnoAttribute : Attribute
    {
    }
}
