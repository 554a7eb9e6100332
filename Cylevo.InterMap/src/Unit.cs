/*
 * Length unit, meter or foot, with display names and conversion through UnitConverter.
 */
using System.ComponentModel;
using Cylevo.InterMap.Annotation;

namespace Cylevo.InterMap
{
    [TypeConverter(typeof(UnitConverter))]
    public enum Unit
    {
        [Name("Метры")]
        Meter = 0,

        [Name("Футы")]
        Feet = 1
    }
}
