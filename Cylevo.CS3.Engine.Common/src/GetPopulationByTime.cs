/*
 * Gets a map object's population at a given moment; the result may be null.
 */
using Cylevo.InterMap;
using System;

namespace Cylevo.CS3.Engine.Common
{
    public delegate int? GetPopulationByTime(MapObject maoObject,DateTime dateTime);
}
