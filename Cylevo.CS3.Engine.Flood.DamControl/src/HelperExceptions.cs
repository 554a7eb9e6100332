/*
 * Two internal exception types whose parameterless constructors supply a default Russian message;
 * TableFormatException is what the table loaders throw on malformed data, and InvalidCaseException
 * reports a condition that should never hold.
 */
using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    [Serializable]
    internal class InvalidCaseException : Exception
    {
        public InvalidCaseException()
            : this("Выполнено условие, которое не должно выполняться никогда")
        {
        }

        public InvalidCaseException(string message)
            : base(message)
        {
        }
    }

    [Serializable]
    internal class TableFormatException : Exception
    {
        public TableFormatException()
            : this("Ошибка в данных таблицы")
        {
        }

        public TableFormatException(string message)
            : base(message)
        {
        }
    }
}
