using System;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Описание типа по имени, полному имени типа и сборке.
    /// </summary>
    public interface ITypeDescription
    {
        string AssemblyFullName { get; }

        string TypeFullName { get; }

        string Name { get; }

        Type Type { get; }
    }
}
