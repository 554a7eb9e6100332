/*
 * Maps enum members to and from the text of their DescriptionAttribute by reflecting over the
 * enum's fields. GetEnumDescription goes from value to field to attribute. The two generic methods
 * build the same field–attribute query in the reverse direction; one returns the matched value,
 * the other only whether a match exists.
 */
namespace Cylevo.CS3.Model.Common.Helpers
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Класс вспомогательных методов по получению атрибутов описаний перечислений.
    /// </summary>
    public static class DescriptionHelper
    {
        #region Methods

        /// <summary>
        /// Gets the enum description.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes =
                (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(
                    typeof(DescriptionAttribute), false);
            // A member without the attribute falls back to its own name.
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// Gets the enum value from description.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description)
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException();
            }

            // Fields without a DescriptionAttribute drop out of this join, so undescribed members
            // can never be matched.
            var query = from field in type.GetFields()
                        from att in field.GetCustomAttributes(typeof(DescriptionAttribute), false)
                        select new { Field = field, Att = att };

            // SingleOrDefault throws if two members share the text, so descriptions must be
            // unique; the comparison is ordinal and case-sensitive.
            var seekedValue = query.SingleOrDefault(a => ((DescriptionAttribute)a.Att).Description == description);

            // No match yields default(T), the zero value, which cannot be told apart from a member
            // whose value is zero.
            return seekedValue == null ? default : (T)seekedValue.Field.GetRawConstantValue();
        }

        /// <summary>
        /// Exists the enum value from description.
        /// </summary>
        public static bool ExistEnumValueFromDescription<T>(string description)
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException();
            }

            var query = from field in type.GetFields()
                        from att in field.GetCustomAttributes(typeof(DescriptionAttribute), false)
                        select new { Field = field, Att = att };
            var seekedValue = query.SingleOrDefault(a => ((DescriptionAttribute)a.Att).Description == description);

            return seekedValue != null;
        }

        #endregion
    }
}
