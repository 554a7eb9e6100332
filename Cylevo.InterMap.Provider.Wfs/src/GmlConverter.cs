using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cylevo.InterMap.Provider.Wfs.GML;

namespace Cylevo.InterMap.Provider.Wfs
{
    /// <summary>
    /// Сопоставление типов схемы XSD/GML с типами .NET и чтение значений полей объектов из GML.
    /// </summary>
    internal static class GmlConverter
    {
        /// <summary>
        /// Формат чисел в запросах и ответах WFS (точка как разделитель дробной части).
        /// </summary>
        public static readonly IFormatProvider FloatFormat = CultureInfo.InvariantCulture;

        /// <summary>
        /// Геометрия - классы GML (точки, линии, полигоны, их свойства и наборы).
        /// </summary>
        public static bool IsGeometryType(Type type)
        {
            return type != null && type.Namespace == typeof(GeometryPropertyType).Namespace;
        }

        public static bool IsGeometryType(string xsdType)
        {
            return IsGeometryType(GetTypeByTypeName(xsdType));
        }

        /// <summary>
        /// Тип поля по имени типа из DescribeFeatureType: "xsd:string", "integer", "gml:PointPropertyType"...
        /// Неизвестные типы читаются как строки.
        /// </summary>
        public static Type GetTypeByTypeName(string xsdType)
        {
            string prefix = XmlHelper.ElementNamespaceWithoutName(xsdType);
            string name = XmlHelper.ElementNameWithoutNamespace(xsdType);
            if (prefix.Equals("gml:", StringComparison.OrdinalIgnoreCase) && name.EndsWith("PropertyType"))
            {
                return typeof(GeometryPropertyType).Assembly.GetType(typeof(GeometryPropertyType).Namespace + "." + name) ?? typeof(GeometryPropertyType);
            }
            switch (name)
            {
                case "int":
                    return typeof(int);
                case "integer":
                case "long":
                    return typeof(long);
                case "short":
                    return typeof(short);
                case "double":
                    return typeof(double);
                case "float":
                    return typeof(float);
                case "decimal":
                    return typeof(decimal);
                case "boolean":
                    return typeof(bool);
                case "date":
                case "dateTime":
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Читает значение поля из элемента: геометрию - сериализатором GML, остальное - переводом текста в тип поля.
        /// </summary>
        public static object LoadObjectFromXML(XElement element, Type type, XmlSerializer serializer)
        {
            if (IsGeometryType(type))
            {
                using (XmlReader reader = element.CreateReader())
                {
                    return serializer.Deserialize(reader);
                }
            }
            if (string.IsNullOrEmpty(element.Value))
            {
                return DBNull.Value;
            }
            if (type == typeof(DateTime))
            {
                return XmlConvert.ToDateTime(element.Value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (type == typeof(bool))
            {
                return XmlConvert.ToBoolean(element.Value);
            }
            return Convert.ChangeType(element.Value, type, FloatFormat);
        }
    }
}
