/*
 * Converts DistanceUnit values to and from the unit names stored in the MapInfoUnitNames
 * resources, as a TypeConverter. ConvertTo maps a unit to its resource name through a switch, and
 * ConvertFrom compares the input string against each resource name in turn. Whatever neither
 * method matches is passed to the base TypeConverter.
 */
namespace Cylevo.InterMap.MifMid
{
    using System;

    using Geometry;

    using Cylevo.InterMap.Resources;

    /// <summary>
    /// Класс конвертации единиц измерения.
    /// </summary>
    internal class MyTypeConverter : System.ComponentModel.TypeConverter
    {
        /// <inheritdoc />
        public override object ConvertTo(
            System.ComponentModel.ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value,
            Type destinationType)
        {
            // A unit is handled here only when the value is a DistanceUnit and the target type is
            // string. A unit missing from the switch, or any other target type, falls through to
            // the base call below.
            if (value is DistanceUnit)
            {
                var distUnit = (DistanceUnit)value;

                if (destinationType == typeof(string))
                {
                    switch (distUnit)
                    {
                        case DistanceUnit.Ft:
                            return MapInfoUnitNames.Ft;

                        case DistanceUnit.In:
                            return MapInfoUnitNames.In;

                        case DistanceUnit.Km:
                            return MapInfoUnitNames.Km;

                        case DistanceUnit.M:
                            return MapInfoUnitNames.M;

                        case DistanceUnit.Mi:
                            return MapInfoUnitNames.Mi;

                        case DistanceUnit.Mm:
                            return MapInfoUnitNames.Mm;

                        case DistanceUnit.Nmi:
                            return MapInfoUnitNames.Nmi;

                        case DistanceUnit.SurveyFt:
                            return MapInfoUnitNames.SurveyFt;

                        case DistanceUnit.Yd:
                            return MapInfoUnitNames.Yd;

                        case DistanceUnit.Cm:
                            return MapInfoUnitNames.Cm;
                    }
                }
            }

            // For a string target, the base converter returns the value's ToString text. So an
            // unlisted unit comes back as that text rather than a resource name. For other target
            // types the base converter throws NotSupportedException.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <inheritdoc />
        public override object ConvertFrom(
            System.ComponentModel.ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value)
        {
            var strValue = value as string;

            // A non-string input, including null, skips every comparison and goes straight to the
            // base converter.
            if (strValue != null)
            {
                // Comparisons use string ==, which is ordinal and case-sensitive. A name that
                // differs only in letter case, or has extra spaces, matches nothing. If two
                // resource names were equal, the earlier check would win.
                if (strValue == MapInfoUnitNames.Ft)
                {
                    return DistanceUnit.Ft;
                }

                if (strValue == MapInfoUnitNames.In)
                {
                    return DistanceUnit.In;
                }

                if (strValue == MapInfoUnitNames.Km)
                {
                    return DistanceUnit.Km;
                }

                if (strValue == MapInfoUnitNames.M)
                {
                    return DistanceUnit.M;
                }

                if (strValue == MapInfoUnitNames.Mi)
                {
                    return DistanceUnit.Mi;
                }

                if (strValue == MapInfoUnitNames.Mm)
                {
                    return DistanceUnit.Mm;
                }

                if (strValue == MapInfoUnitNames.Nmi)
                {
                    return DistanceUnit.Nmi;
                }

                if (strValue == MapInfoUnitNames.SurveyFt)
                {
                    return DistanceUnit.SurveyFt;
                }

                if (strValue == MapInfoUnitNames.Yd)
                {
                    return DistanceUnit.Yd;
                }

                if (strValue == MapInfoUnitNames.Cm)
                {
                    return DistanceUnit.Cm;
                }
            }

            // An unmatched string or a non-string value ends here, and the base TypeConverter
            // throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
