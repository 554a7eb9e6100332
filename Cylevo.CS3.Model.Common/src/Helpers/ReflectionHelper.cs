namespace Cylevo.CS3.Model.Common.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Вспомогательные методы для работы с рефлексией.
    /// </summary>
    public static class ReflectionHelper
    {
        #region Methods

        /// <summary>
        /// Gets the enum field description.
        /// </summary>
        [Obsolete("Заменить на метод расширения ReflectionHelper.GetDescription() перечисления")]
        public static string GetEnumFieldDescription(Type enumType, object value)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (!enumType.IsEnum)
            {
                throw new ArgumentException("enumType");
            }

            string description = value.ToString();
            var attribute =
                (DescriptionAttribute)
                Attribute.GetCustomAttribute(
                    enumType.GetField(Enum.GetName(enumType, value)), 
                    typeof(DescriptionAttribute));
            // Falls back to the member name when no DescriptionAttribute is present.
            if (attribute != null)
            {
                description = attribute.Description;
            }
            else
            {
                description = Enum.GetName(enumType, value);
            }

            return description;
        }

        /// <summary>
        /// Gets the enum field description.
        /// </summary>
        [Obsolete("Заменить на метод расширения ReflectionHelper.GetDescription() перечисления")]
        public static string GetEnumFieldDescription<T>(object value)
        {
            return GetEnumFieldDescription(typeof(T), value);
        }

        /// <summary>
        /// Статический метод расширения для получения <see cref="DescriptionAttribute"/>  
        /// перечисления типа <typeparamref name="TEnum"/>.
        /// </summary>
        /// <param name="enumValue">Значение перечисления типа <typeparamref name="TEnum"/></param>
        /// <typeparam name="TEnum">Тип перечисления</typeparam>
        /// <returns>Значение атрибута перечисления или строковое представление перечисления, если атрибут не задан.</returns>
        public static string GetDescription<TEnum>(this TEnum enumValue)
            where TEnum : struct, IConvertible
        {
            var enumType = typeof(TEnum);

            if (!enumType.IsEnum)
                throw new ArgumentException("Тип параметра шаблона TEnum должен быть перечислением");

            // For a value with no named member, GetName returns null and GetField then throws.
            var desc = Attribute.GetCustomAttribute(enumType.GetField(Enum.GetName(enumType, enumValue)), typeof(DescriptionAttribute)) as DescriptionAttribute;

            // Uses the member name when the member has no DescriptionAttribute.
            return desc == null ? enumValue.ToString() : desc.Description;
        }

        /// <summary>
        /// Gets the enum fields.
        /// </summary>
        public static object[] GetEnumFields(Type enumType)
        {
            var list = new List<object>();
            object instance = Activator.CreateInstance(enumType);

            foreach (FieldInfo field in enumType.GetFields())
            {
                list.Add(field.GetValue(instance));
            }

            // Drops the first field returned by GetFields, the hidden value__ field, as the generic
            // overload does.
            list.RemoveAt(0);

            return list.ToArray();
        }

        /// <summary>
        /// Gets the enum fields.
        /// </summary>
        public static T[] GetEnumFields<T>()
        {
            var enumType = typeof(T);

            if (!enumType.IsEnum)
            {
                throw new ArgumentException("enumType");
            }

            FieldInfo[] fields = enumType.GetFields();

            // Any target works for reading constant fields; a boxed default is passed as the
            // instance.
            object instance = default(T);

            var list = new List<T>();

            foreach (FieldInfo field in fields)
            {
                list.Add((T)field.GetValue(instance));
            }

            // Drops the first field returned by GetFields, so the result depends on reflection's
            // field order.
            list.RemoveAt(0);

            return list.ToArray();
        }

        /// <summary>
        /// Gets the enum value.
        /// </summary>
        public static T GetEnumValue<T>(string name)
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("enumType");
            }

            // Matches the member name exactly and case-sensitively. A miss returns default(T).
            // Because the first entry was removed, that member can never be found.
            return GetEnumFields<T>().FirstOrDefault(v => v.ToString() == name);
        }

        /// <summary>
        /// Gets the type display name.
        /// </summary>
        public static string GetDisplayName(Type type)
        {
            // Falls back to the full type name when there is no DisplayName.
            var name = type.FullName;

            var attrs = type.GetCustomAttributes(typeof(DisplayNameAttribute), false);

            if (attrs.Length > 0)
            {
                name = ((DisplayNameAttribute)(attrs[0])).DisplayName;
            }

            return name;
        }

        /// <summary>
        /// Gets the type description.
        /// </summary>
        public static string GetDescription(Type type)
        {
            // Falls back to an empty string, not the type name, when there is no Description.
            string descr = string.Empty;

            var attrs = type.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrs.Length > 0)
            {
                descr = ((DescriptionAttribute)(attrs[0])).Description;
            }

            return descr;
        }

        /// <summary>
        /// Gets the assembly display name.
        /// </summary>
        public static string GetDisplayName(Assembly assembly)
        {
            // Falls back to the full assembly name when there is no AssemblyTitle.
            var name = assembly.FullName;

            var attrs = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

            if (attrs.Length > 0)
            {
                name = ((AssemblyTitleAttribute)(attrs[0])).Title;
            }

            return name;
        }

        /// <summary>
        /// Gets the assembly description.
        /// </summary>
        public static string GetDescription(Assembly assembly)
        {
            string descr = string.Empty;

            var attrs = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

            if (attrs.Length > 0)
            {
                descr = ((AssemblyDescriptionAttribute)(attrs[0])).Description;
            }

            return descr;
        }
        
        /// <summary>
        /// Создание объекта через сборку и название типа.
        /// </summary>
        public static object Create(string assemblyName, string typeName)
        {
            // Loads by assembly display name and unwraps the ObjectHandle. The type needs a public
            // parameterless constructor.
            return Activator.CreateInstance(assemblyName, typeName).Unwrap();
        }

        /// <summary>
        /// Создание экземпляра объекта через название типа. Тип может быть расположен в любой загруженной сборке.
        /// </summary>
        /// <returns>Созданный экземпляр объекта.</returns>
        public static object Create(string typeName)
        {
            // The type name follows Type.GetType rules. An unresolved name gives null, which
            // CreateInstance rejects.
            return Activator.CreateInstance(Type.GetType(typeName));
        }

        /// <summary>
        /// Gets the property description.
        /// </summary>
        public static string GetPropertyDescription(this PropertyInfo property)
        {
            // Inherited attributes count, and the first one found wins. Returns null when there is
            // none.
            var attribute = property.GetCustomAttributes(typeof(DescriptionAttribute), true).FirstOrDefault();

            return attribute == null ? null : ((DescriptionAttribute)attribute).Description;
        }

        #endregion
    }
}
