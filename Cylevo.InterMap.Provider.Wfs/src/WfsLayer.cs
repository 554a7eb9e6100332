/*
 * Turns WFS responses into ADO.NET tables for one feature type. LoadFields reads an XML schema
 * response and fills NestedFields with a map from column name to .NET type. The map starts with
 * the WFS_ID column, and a geometry field is recorded as SpatialField. LoadData then builds a
 * DataTable named after Feature.Name from that map, with one row per feature element. Feature must
 * be set and LoadFields run before LoadData, because every requested field is looked up in
 * NestedFields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Cylevo.InterMap.Provider.Wfs
{
    internal sealed class WfsLayer
    {
        /// <summary>
        /// Pseudo-field that LoadFields puts first in NestedFields. LoadData fills it from the
        /// feature's gml:id attribute rather than from a child element.
        /// </summary>
        public const string COLUMN_ID = "WFS_ID";
        public const string ERROR_FEATURE_NOT_READY = "Слой не готов. Необходимо вызвать LoadFeature().";
        public const string ERROR_FIELDS_NOT_READY = "Список полей пуст. Необходимо вызвать LoadFields().";

        private readonly WfsVersion _version;
        /// <summary>
        /// Backing store for NestedFields, created on first read.
        /// </summary>
        private Dictionary<string, Type> _nestedFields;

        /// <summary>
        /// Класс-контейнер для WFS-слоя
        /// </summary>
        public WfsLayer(WfsVersion version)
        {
            _version = version;
        }

        /// <summary>
        /// Читает XML-ответ от сервера и пытается наполить данными DataTable, перек этого проинициализировав поля класс
        /// </summary>
        public DataTable LoadData(XDocument xml, IEnumerable<string> fields)
        {
            DataTable result = new DataTable(Feature.Name);
            // Columns follow the order of fields. A name missing from NestedFields throws
            // KeyNotFoundException, so LoadFields must have run first.
            foreach (string field in fields)
            {
                result.Columns.Add(field, NestedFields[field]);
            }

            XElement result_collection;
            if (_version == WfsVersion.WFS_2_0_0)
            {
                //когда не найдено ни одног объекта ответ очень похож на сообщение об ошибке и порой вносит в заблуждение программиста
                result_collection = xml.Descendants(XNamespace.Get("http://www.opengis.net/wfs/2.0") + "FeatureCollection").FirstOrDefault();
            }
            else // _version == WfsVersion.WFS_1_1_0
            {
                // Объекты приходят в одном gml:featureMembers или каждый в своём gml:featureMember
                result_collection = xml.Descendants(XmlHelper.GML + "featureMembers").FirstOrDefault() ?? xml.Descendants(XmlHelper.WFS + "FeatureCollection").FirstOrDefault();
            }

            // With no collection element, the table is returned with its columns but no rows.
            if (result_collection == null)
            {
                return result;
            }

            // Load mode suspends notifications, index maintenance and constraint checks. The
            // finally block ends it even if a row throws.
            result.BeginLoadData();
            try
            {
                //передаём этот объект в каждый обрабатываемый тэг для того, чтобы не создавать десериализатор для каждого отдельно
                XmlSerializer geomSerializer = null;
                // Takes every descendant whose local name equals the feature type's name, whatever
                // its namespace. This finds features whether they sit in one featureMembers
                // element or each in its own featureMember.
                List<XElement> features = result_collection.Descendants().Where(e => XmlHelper.IsEqualNameWithoutNamespace(e, Feature.Name)).ToList();

                foreach (XElement feature in features)
                {
                    // Called before NewRow so that a name column it adds to the table already
                    // exists on the new row.
                    object name = GetNotFeatureProperty(feature, "gml:name", result);
                    var row = result.NewRow();
                    if (name != null)
                    {
                        row["name"] = name;
                    }

                    foreach (string field in fields)
                    {
                        if (field.Equals(COLUMN_ID))
                        {
                            row[field] = feature.Attribute(feature.GetNamespaceOfPrefix("gml") + "id")?.Value;
                            continue;
                        }

                        //выбираем XML-элемент по имени поля
                        XElement element = feature.Descendants().FirstOrDefault(e => e.Name.LocalName.Equals(field));
                        // Only the first descendant with exactly this local name is used, compared
                        // case-sensitively. If there is none, the cell keeps its default value.
                        if (element != null)
                        {
                            //если такой элемент есть и его тип - геометрия, то определяем его схему по имени,
                            //меняем ей пространство имён и превращаем в сериализатор
                            Type fieldType = NestedFields[field];
                            if (GmlConverter.IsGeometryType(fieldType))
                            {
                                // The serializer is built from the first geometry element met. It
                                // is then reused for every later geometry cell, in this row and in
                                // the following ones.
                                if (geomSerializer == null)
                                {

                                    XmlRootAttribute xRoot = new XmlRootAttribute()
                                    {
                                        ElementName = element.Name.LocalName,
                                        Namespace = element.Name.Namespace.NamespaceName
                                    };
                                    // The overrides point the root at this element's name and
                                    // namespace, and the geometry type at the namespace bound to
                                    // the gml prefix here. This lets the serializer read whichever
                                    // GML namespace the response uses.
                                    XmlAttributeOverrides xOver = new XmlAttributeOverrides();
                                    xOver.Add(fieldType, new XmlAttributes()
                                    {
                                        XmlRoot = xRoot,
                                        XmlType = new XmlTypeAttribute()
                                        {
                                            Namespace = element.GetNamespaceOfPrefix("gml").NamespaceName
                                        }
                                    });
                                    XmlHelper.ChangeNamespace(xOver, fieldType, element.GetNamespaceOfPrefix("gml").NamespaceName, true);

                                    geomSerializer = new XmlSerializer(fieldType, xOver);
                                }
                            }

                            // Non-geometry fields also receive the serializer, which is still null
                            // until a geometry field has been met.
                            row[field] = GmlConverter.LoadObjectFromXML(element, fieldType, geomSerializer);
                        }
                    }

                    result.Rows.Add(row);
                }
            }
            finally
            {
                result.EndLoadData();
            }
            return result;
        }

        /// <summary>
        /// For "gml:name", the split gives prefix "gml" and local name "name"; a value without a
        /// colon keeps the default gml prefix. It takes the first descendant whose local name
        /// matches ignoring case and whose namespace is the one bound to the prefix in the
        /// feature's scope. On a hit it adds a string column to the table and a NestedFields entry
        /// if either is absent, and returns the element's text. Otherwise it returns null.
        /// </summary>
        private object GetNotFeatureProperty(XElement element, string propName, DataTable table)
        {
            string[] fields = propName.Split(':');
            string prefix = "gml";
            string prop = fields.Last();
            if (fields.Length == 2)
            {
                prefix = fields.First();
            }
            var candidates = from e in element.Descendants()
                     where e.Name.LocalName.Equals(prop, StringComparison.InvariantCultureIgnoreCase) &&
                     e.Name.NamespaceName.Equals(element.GetNamespaceOfPrefix(prefix)?.NamespaceName, StringComparison.InvariantCultureIgnoreCase)
                     select e;

            XElement prop_element = candidates.FirstOrDefault();
            if (prop_element != null)
            {
                if (!table.Columns.Contains(prop_element.Name.LocalName))
                {
                    table.Columns.Add(prop_element.Name.LocalName, typeof(string));
                }
                if (!this.NestedFields.ContainsKey(prop_element.Name.LocalName))
                {
                    this.NestedFields.Add(prop_element.Name.LocalName, typeof(string));
                }
                return prop_element.Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Читает XML-ответ от сервера и пытается инициализировать поля класса
        /// </summary>
        public void LoadFields(XDocument xml)
        {
            // Cleared first, so if the schema lookup below fails the map stays empty.
            NestedFields.Clear();

            string mainFieldName = XmlHelper.ElementNameWithoutNamespace(Feature.Name);
            // The feature's top-level declaration is the xsd:element named like the feature type
            // without its prefix and carrying a substitutionGroup attribute.
            var xElements = from e in xml.Descendants(XmlHelper.XSD + "element")
                            where e.Attribute("name").Value.Equals(mainFieldName) && e.Attribute("substitutionGroup") != null
                            select e;
            XElement mainElement = xElements.FirstOrDefault();
            if (mainElement == null)
            {
                return;
            }

            string mainFieldType = XmlHelper.ElementNameWithoutNamespace(mainElement.Attribute("type").Value);
            // The declared type, with its prefix removed, names the complexType whose nested
            // xsd:element entries become the fields. First throws if no such complexType exists.
            XElement complexType = xml.Descendants(XmlHelper.XSD + "complexType").First(e => e.Attribute("name").Value.Equals(mainFieldType));
            // Added before the schema fields, so a schema field also named WFS_ID is skipped by
            // the duplicate check below.
            NestedFields.Add(COLUMN_ID, typeof(string));
            foreach (XElement element in complexType.Descendants(XmlHelper.XSD + "element"))
            {
                string name = element.Attribute("name").Value;
                // A field without a type attribute defines its type inline, by a restriction base.
                string type = element.Attribute("type")?.Value ?? element.Descendants(XmlHelper.XSD + "restriction").First().Attribute("base").Value;
                // A duplicated name keeps its first type. When several geometry fields exist,
                // SpatialField ends up as the last one.
                if (!NestedFields.ContainsKey(name))
                {
                    NestedFields.Add(name, GmlConverter.GetTypeByTypeName(type));
                    if (GmlConverter.IsGeometryType(type))
                    {
                        SpatialField = name;
                    }
                }
            }

            // Set only on this path; the early return above leaves the flag unchanged.
            IsFieldsReady = true;
        }

        public int EpsgCode {
            get {
                int EpsgCode = 0;
                // The code is the text after the last colon. Both "EPSG:4326" and
                // "urn:ogc:def:crs:EPSG::4326" give 4326, and text that is not an integer gives 0.
                string[] defCRS = Feature.DefaultSRS.Split(':');
                int length = defCRS.Length;

                if (length > 0)
                {
                    int.TryParse(defCRS[length - 1], out EpsgCode);
                }
                return EpsgCode;
            }
        }
        public FeatureTypeType Feature { get; internal set; }
        public bool IsFeatureReady { get; internal set; }
        public bool IsFieldsReady { get; private set; }
        public Dictionary<string, Type> NestedFields {
            get
            {
                // A null stored through the setter is replaced by a new empty map on the next
                // read.
                return _nestedFields ?? (_nestedFields = new Dictionary<string, Type>());
            }
            set { _nestedFields = value; }
        }
        /// <summary>
        /// Set by LoadFields to the name of a geometry field in the schema.
        /// </summary>
        public string SpatialField { get; set; }
    }
}
