using Cylevo.InterMap.Resources;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Cylevo.InterMap.Geometry
{
    /// <summary>
    /// Преобразователь <see cref="GeometryType"/> для отображения в редакторе свойтсв.
    /// </summary>
    public class GeometryTypeConverter : TypeConverter
    {
        /// <summary>
        /// Возвращает значение, указывающее, можно ли выполнить преобразование
        /// из указанного типа, используя заданный контекст.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Lets property editors convert from a localized display name or from the numeric enum
            // value.
            return sourceType == typeof(string) || sourceType == typeof(int);
        }

        /// <summary>
        /// Возвращает значение, указывающее, можно ли выполнить преобразование данного
        /// объекта в указанный тип, используя заданный контекст.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(int);
        }

        /// <summary>
        /// Преобразует указанное значение<see cref="GeometryType"/> в указанный тип.
        /// </summary>
        public override object ConvertTo(
            ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Converts a boxed int or a GeometryType of any underlying type to int.
            if (destinationType == typeof(int))
                return Convert.ToInt32(value);

            if (destinationType == typeof(string))
            {
                switch ((GeometryType)value)
                {
                    case GeometryType.Point:
                        return Strings.GeometryType_Point;

                    case GeometryType.Polyline:
                        return Strings.GeometryType_Polyline;

                    case GeometryType.Polygon:
                        return Strings.GeometryType_Polygon;

                    case GeometryType.Complex:
                        return Strings.GeometryType_Complex;

                    case GeometryType.Grid:
                        return Strings.GeometryType_Grid;

                    case GeometryType.Raster:
                        return Strings.GeometryType_Raster;

                    // None can be converted to text, but ConvertFrom has no case for Strings.None,
                    // so that text cannot be converted back.
                    case GeometryType.None:
                        return Strings.None;
                }
            }

            // Any unlisted enum value or other target type ends here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Преобразует данное значение в значение <see cref="GeometryType"/>
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is int)
                return (GeometryType)(int)value;

            if (value is string)
            {
                string stringValue = (string)value;

                // Compares against the current localized strings, so text produced under a
                // different UI culture will not match.
                if (stringValue == Strings.GeometryType_Point)
                    return GeometryType.Point;

                if (stringValue == Strings.GeometryType_Polyline)
                    return GeometryType.Polyline;

                if (stringValue == Strings.GeometryType_Polygon)
                    return GeometryType.Polygon;

                if (stringValue == Strings.GeometryType_Complex)
                    return GeometryType.Complex;

                if (stringValue == Strings.GeometryType_Grid)
                    return GeometryType.Grid;

                if (stringValue == Strings.GeometryType_Raster)
                    return GeometryType.Raster;
            }

            throw new NotSupportedException();
        }
    }
}
