/*
 * Declares the numeric codes for GeoTIFF model types, linear units and TIFF sample formats, each
 * set explicitly so casts to and from stored integers keep these exact values.
 */
namespace Cylevo.InterMap.GeoTiff
{
    internal enum GeoTiffModelType
    {
        Projected = 1,
        Geographic = 2,
        Geocentric = 3
    }

    public enum LinearUnit
    {
        Centimeter = 1033,
        Decimeter = 109005,
        Foot = 9002,
        Inch = 109008,
        Inch_US = 109000,
        Kilometer = 9036,
        Meter = 9001,
        Yard = 9096
    }

    /// <summary>
    /// Values run from 0 to 6 without gaps, and Undefined is 0, the type's default.
    /// </summary>
    internal enum TiffSampleFormat
    {
        Undefined = 0,
        Uint = 1,
        Int = 2,
        IEEEFP = 3,
        Void = 4,
        ComplexInt = 5,
        ComplexIEEEFP = 6
    }
}
