/*
 * Byte-backed precipitation kind; NoPrecipitation is an alias for None.
 */
using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common
{
    public enum PrecipitationType : byte
    {
        None,
        NoPrecipitation = None,
        Rain,
        Snow
    }
}
