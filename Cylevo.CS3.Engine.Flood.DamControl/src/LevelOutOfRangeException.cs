/*
 * Exception type whose only constructor passes its message to Exception.
 */
using System;

namespace Cylevo.CS3.Engine.Flood.DamControl
{
    public class LevelOutOfRangeException : Exception
    {
        public LevelOutOfRangeException(string message)
            : base(message)
        {
        }
    }
}
