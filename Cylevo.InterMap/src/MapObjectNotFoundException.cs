/*
 * Exception reporting that a map object was not found, with a fixed message.
 */
using System;

namespace Cylevo.InterMap
{
    public class MapObjectNotFoundException : Exception
    {
        public MapObjectNotFoundException() : base("Не найден картографический объект")
        {
        }
    }
}
