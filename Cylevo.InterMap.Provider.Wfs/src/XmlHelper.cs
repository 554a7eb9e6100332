/*
 * Helpers for the XML used by the WFS provider. They hold namespace constants, split prefixed
 * names such as "gml:Point", map a WFS version to its namespace, and build XmlAttributeOverrides
 * that move a graph of serializable types into another namespace. ChangeNamespace walks a type's
 * properties by reflection. Through ChangeXmlAttribute it re-registers each reached type's XmlRoot
 * and XmlType attributes with the new namespace, so an XmlSerializer built with those overrides
 * handles the same classes under that namespace.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs {
    internal static class XmlHelper {
        public static XNamespace WFS = "http://www.opengis.net/wfs";
        public static XNamespace WFS2 = "http://www.opengis.net/wfs/2.0";
        public static XNamespace XSD = "http://www.w3.org/2001/XMLSchema";
        public static XNamespace GML = "http://www.opengis.net/gml";

        /// <summary>
        /// Убирает из строки источника префикс пространства имён
        /// </summary>
        /// <param name="source">строка источник</param>
        /// <returns>назнание тэга без представления пространства имён элемента</returns>
		public static string ElementNameWithoutNamespace(string source) {
            // For "gml:Point", idx is 3. The first argument is evaluated before ++idx, so the call
            // becomes Substring(4, 5) and returns "Point". Only the first colon splits the name,
            // and a name with no colon comes back unchanged.
            var idx = source.IndexOf(':');
            //убираем пространство имён если оно есть
            if (idx != -1)
                return source.Substring(idx + 1, source.Length - ++idx);
            return source;
        }

        /// <summary>
        /// Извлекает из строки источника префикс пространства имён
        /// </summary>
        /// <param name="source">строка источник</param>
        /// <returns>префикс пространства имён</returns>
		public static string ElementNamespaceWithoutName(string source) {
            // The colon is kept: "gml:Point" gives "gml:", and a name with no prefix gives an
            // empty string.
            var idx = source.IndexOf(':');
            //убираем пространство имён если оно есть
            if (idx != -1)
                return source.Substring(0, idx + 1);
            return string.Empty;
        }

        /// <summary>
        /// Only WFS_2_0_0 maps to the 2.0 namespace; WFS_1_1_0 and any other value use the 1.x WFS
        /// namespace.
        /// </summary>
        public static XNamespace NamespaceByVersion(WfsVersion version) {
            switch (version) {
                case WfsVersion.WFS_1_1_0:
                    return WFS;
                case WfsVersion.WFS_2_0_0:
                    return WFS2;
                default:
                    return WFS;
            }
        }

        /// <summary>
        /// Compares the element's local name with the given name stripped of its prefix, so neither
        /// namespace takes part in the match.
        /// </summary>
        public static bool IsEqualNameWithoutNamespace(this XElement element, string name)
            => element.Name.LocalName.Equals(ElementNameWithoutNamespace(name));

        public static void ChangeNamespace(XmlAttributeOverrides overrides, System.Type type, string ns, bool isRoot = false)
            => ChangeNamespace(overrides, type, ns, isRoot, new System.Collections.Generic.HashSet<System.Type>());

        /// <summary>
        /// The root type keeps its own attributes and is not marked as visited; only the types
        /// reached from it are overridden. The visited set stops cycles and keeps each type from
        /// being handled twice.
        /// </summary>
        private static void ChangeNamespace(XmlAttributeOverrides overrides, System.Type type, string ns, bool isRoot, System.Collections.Generic.HashSet<System.Type> visited) {
            if (!isRoot && !visited.Add(type))
                return;
            if (!isRoot) {
                //атрибут объекта "Корня"
                ChangeXmlAttribute<XmlRootAttribute>(overrides, type,
                    (attributes, att) => {
                        // The element name, data type and nullability are copied over; only the
                        // namespace changes.
                        if (att != null)
                            attributes.XmlRoot = new XmlRootAttribute(att.ElementName) {
                                Namespace = ns,
                                DataType = att.DataType,
                                IsNullable = att.IsNullable
                            };
                    });

                ChangeXmlAttribute<XmlTypeAttribute>(overrides, type,
                    (attributes, att) => {
                        // Only the type name is carried over, together with the new namespace.
                        if (att != null)
                            attributes.XmlType = new XmlTypeAttribute {
                                Namespace = ns,
                                TypeName = att.TypeName
                            };
                    });
            }

            // Only property types that have no override yet are followed. Types named in
            // XmlElement attributes are followed as well, which reaches the alternative types
            // listed for an element.
            foreach (var prop in type.GetProperties())
                if (overrides[prop.PropertyType] == null) {
                    ChangeNamespace(overrides, prop.PropertyType, ns, false, visited);
                    //также лазаем по атрибутам для добавления возможности описания вложенных элементов
                    foreach (var att in System.Reflection.CustomAttributeExtensions.GetCustomAttributes<XmlElementAttribute>(prop))
                        if (att.Type != null)
                            ChangeNamespace(overrides, att.Type, ns, false, visited);
                }
        }
        public static void ChangeXmlAttribute<T>(XmlAttributeOverrides overrides, System.Type type, System.Action<XmlAttributes, T> action) where T : System.Attribute {
            var attr = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<T>(type);
            // A type without attribute T gets no entry at all. An existing entry for the type is
            // reused, so its root and type overrides share one XmlAttributes. That object is
            // registered before action runs, so the changes action makes still show through the
            // overrides.
            if (attr != null) {
                var attributes = overrides[type] ?? new XmlAttributes();
                if (overrides[type] == null)
                    overrides.Add(type, attributes);
                action(attributes, attr);
            }
        }
    }
}
