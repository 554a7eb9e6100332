using System;

namespace Cylevo.InterMap.Geometry.Exceptions
{
    /// <summary>
    /// Геометрическая операция не выполнена ни с одной попытки.
    /// </summary>
    [Serializable]
    public class GeometryOperationFailedException : Exception
    {
        public GeometryOperationFailedException(Exception innerException, string operationName, params object[] operands)
            : base(string.Format("Не удалось выполнить геометрическую операцию {0}", operationName), innerException)
        {
        }
    }
}
