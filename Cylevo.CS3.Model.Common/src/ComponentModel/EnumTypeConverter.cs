/*
 * Enum converter that works only with strings, going through Description attributes. Converting to
 * string hands the value to ReflectionHelper.GetEnumFieldDescription. Converting from string first
 * matches a field's description and then falls back to the member name. The enum type given to the
 * constructor is kept in _enumType and used by both directions.
 */
using Cylevo.CS3.Model.Common.Helpers;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Cylevo.CS3.Model.Common.ComponentModel
{
    /// <summary>
    /// Класс конвертера для enum параметров
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        protected Type _enumType;
        public EnumTypeConverter(Type type) : base(type)
        {
            _enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // Only string targets are supported, matching CanConvertTo; any other destination
            // throws ArgumentException.
            if (destType != typeof(string))
                throw new ArgumentException("destType");

            return ReflectionHelper.GetEnumFieldDescription(_enumType, value);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Matching is exact and case-sensitive, and the first field in reflection order wins.
            // For AtmosphereState, "Изотермия" matches Isothermal, Isothermy and Spring, which all
            // hold the same value.
            var fields = _enumType.GetFields();
            foreach (var field in fields)
            {
                var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null && (string)value == attribute.Description)
                {
                    return Enum.Parse(_enumType, field.Name);
                }
            }

            // No description matched, so the text is parsed as a member name; Enum.Parse throws on
            // an unknown name, and a non-string value fails at the cast.
            return Enum.Parse(_enumType, (string)value);
        }
    }
}
