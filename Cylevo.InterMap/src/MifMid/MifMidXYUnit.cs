/*
 * Unit and orientation enums for the MifMid settings: area, distance, paper and coordinate units,
 * compass directions, clipping, layer display, label lines and label placement.
 */
using System.ComponentModel;

namespace Cylevo.InterMap.MifMid
{
    internal enum AreaUnit
    {
        Acre = 0,
        Hectare = 1,
        SqCm = 2,
        SqFt = 3,
        SqIn = 4,
        SqKm = 5,
        SqM = 6,
        SqMi = 7,
        SqMm = 8,
        SqSurveyFt = 9,
        SqYd = 10,
    }

    internal enum CardinalPoint
    {
        North = 0,
        South = 1,
        West = 2,
        East = 3
    }

    internal enum ClippingType
    {
        DisplayAll = 0,
        DisplayPolyObj = 1,
        Overlay = 2
    }

    internal enum DisplayLayer
    {
        Off = 0,
        Graphic = 1,
        Global = 2
    }

    /// <summary>
    /// The TypeConverter attribute routes string conversion of this enum through MyTypeConverter.
    /// </summary>
    [TypeConverter(typeof(MyTypeConverter))]
    internal enum DistanceUnit
    {
        Cm = 0,
        Ft = 1,
        In = 2,
        Km = 3,
        M = 4,
        Mi = 5,
        Mm = 6,
        Nmi = 7,
        SurveyFt = 8,
        Yd = 9
    }

    internal enum HOrientation
    {
        Middle = 0,
        Left = 1,
        Right = 2
    }

    internal enum LabelLineType
    {
        None = 0,
        Simple = 1,
        Arrow = 2
    }

    internal enum PaperUnit
    {
        Cm = 0,
        In = 1,
        Mm = 2,
        Pt = 3,
        Pica = 4
    }

    /// <summary>
    /// No explicit values, so Scale, Position and Zoom are 0, 1 and 2.
    /// </summary>
    internal enum ShownUnit
    {
        Scale,
        Position,
        Zoom,
    }

    internal enum VOrientation
    {
        Middle = 0,
        Above = 1,
        Below = 2
    }

    /// <summary>
    /// Starts with Degree, so each unit it shares with DistanceUnit is one higher, e.g. Cm is 1
    /// here and 0 there; map by name, not by casting.
    /// </summary>
    internal enum XYUnit
    {
        Degree = 0,
        Cm = 1,
        Ft = 2,
        In = 3,
        Km = 4,
        M = 5,
        Mi = 6,
        Mm = 7,
        Nmi = 8,
        SurveyFt = 9,
        Yd = 10,
    }
}
