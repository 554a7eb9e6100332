/*
 * Holds the settings shared by spatial queries and the helpers they need: splitting a filter
 * geometry into parts, copying and mapping an object's fields, reading its ID and moving geometry
 * between coordinate systems. Field rules are registered beforehand with AddMapping and
 * AddCalculatedFieldMapping. CopyAndMapSemantics then applies them to each object, using
 * TryParseFormatedString for templated values. Subclasses such as the intersection query set
 * DataProvider, Source and GeometryFilter, then call these helpers while filling their own results
 * under the Sync lock.
 */
using Cylevo.CS3.Common;
using Cylevo.CS3.Configurations.ValueConverters;
using Cylevo.Diagnostics;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;

namespace Cylevo.CS3.Provider.Geo.InterMap
{
    class SpatialQuery
    {
        public IDataProvider DataProvider { get; set; }
        public Source Source { get; set; }
        /// <summary>
        /// Геометрия - фильтр запроса
        /// </summary>
        public Primitive GeometryFilter { get; set; }
        public string SemanticFilter { get; set; }
        /// <summary>
        /// Names the semantic field used as the object ID; when it is empty, MapObject.Id is used
        /// instead.
        /// </summary>
        public string IdFieldName { get; set; }

        /// <summary>
        /// Code of the coordinate system in which GeometryFilter is given and results are returned;
        /// the default is 4326.
        /// </summary>
        public int CoordinateSystemCode { get; set; } = 4326;

        /// <summary>
        /// One field rule: the source value is written to ToFieldName after at most one of
        /// StringFormat, ValueConverter or ResultType is applied, in that order of precedence.
        /// </summary>
        protected class Mapping
        {
            public string FromFieldName { get; set; }
            public string ToFieldName { get; set; }
            public ValueConverter ValueConverter { get; set; }
            public Type ResultType { get; set; }
            public string StringFormat { get; set; }
        }

        /// <summary>
        /// Минимальное количество вершин для разбиения
        /// </summary>
        public int MinVerticesToSplit { get; set; } = 200;

        /// <summary>
        /// Минимальный размер куска разбиения
        /// </summary>
        public double MinSplitSize { get; set; } = 1000;

        /// <summary>
        /// Максимальная глубина разбиения
        /// </summary>
        public int MaxSplitDepth { get; set; } = 6;

        /// <summary>
        /// Used only when a subclass stores the original geometry, and normalization then changes
        /// that geometry in place.
        /// </summary>
        public bool IsNormalizeOriginalGeometry { get; set; } = true;

        /// <summary>
        /// Because this is a struct, a copy read from a dictionary is independent and must be
        /// stored back after a field changes.
        /// </summary>
        protected struct MapObjectItem
        {
            public MapObject MapObject;
            public Primitive Intersection;
            public int IntersectingPartsCount;
        }

        /// <summary>
        /// Rough length of one degree in meters, used to turn sizes in meters into degrees; 1000 m
        /// becomes about 0.009 degrees.
        /// </summary>
        protected const double METERS_PER_DEGREE = 111000.0;
        private static Logger Log = InterMapGeoService.Log;

        /// <summary>
        /// Таблица маппингов
        /// </summary>
        protected Dictionary<string, Mapping> MappingTable = new Dictionary<string, Mapping>();

        /// <summary>
        /// Keys are lower-cased so that CopyAndMapSemantics, which lower-cases each source field
        /// name, matches them regardless of case; adding the same source field again replaces its
        /// rule.
        /// </summary>
        public void AddMapping(string fromFieldName, string toFieldName, ValueConverter valueConverter, Type resultType, string stringFormat)
        {
            MappingTable[fromFieldName.ToLower()] = new Mapping()
            {
                FromFieldName = fromFieldName,
                ToFieldName = toFieldName,
                ValueConverter = valueConverter,
                ResultType = resultType,
                StringFormat = stringFormat
            };
        }

        /// <summary>
        /// Lock object that subclasses use around their shared result state during parallel
        /// processing.
        /// </summary>
        protected object Sync = new object();

        /// <summary>
        /// Calculated fields by name; the delegates are not called here but are set as field values
        /// on each new result object.
        /// </summary>
        protected Dictionary<string, Delegate> CalculatedFieldMappingTable = new Dictionary<string, Delegate>();

        /// <summary>
        /// Добавление маппинга на вычисляемое поле
        /// </summary>
        /// <param name="delegateName">Имя вычисляемого поля</param>
        /// <param name="delegateType">Тип делегата</param>
        /// <param name="type">Тип содержащий метод</param>
        /// <param name="methodName">Имя метода</param>
        [SuppressMessage("Microsoft.Performance", "CA1807:AvoidUnnecessaryStringCreation", MessageId = "delegateName")]
        public void AddCalculatedFieldMapping(string delegateName, Type delegateType, Type type, string methodName)
        {
            // Configuration errors are only traced and the entry is skipped, so a bad entry leaves
            // that field absent instead of failing.
            if (typeof(Delegate).IsAssignableFrom(delegateType))
            {
                // GetMethod finds public methods only and throws AmbiguousMatchException when
                // several public overloads share the name. CreateDelegate without a target binds a
                // static method and throws if the signature does not fit delegateType.
                var methodInfo = type.GetMethod(methodName);
                if (methodInfo != null)
                {
                    // Creates a delegate of passed type for the method found by passed name
                    var aggregateFunction = Delegate.CreateDelegate(delegateType, methodInfo);

                    CalculatedFieldMappingTable[delegateName] = aggregateFunction;
                }
                else
                {
                    Trace.TraceError($"Ошибка конфигурации. Не удалось найти метод: {methodName} ({delegateName})");
                }
            }
            else
            {
                Trace.TraceError($"Ошибка конфигурации. Неверно указан делегата: {delegateType} ({delegateName})");
            }
        }

        public void ClearMappings()
        {
            MappingTable.Clear();
            CalculatedFieldMappingTable.Clear();
        }

        /// <summary>
        /// Recursively halves the primitive's extent along its longer side and collects the clipped
        /// pieces into parts. At each level one half runs on a pool task and the other on the
        /// current thread, so parts fills concurrently in no fixed order. With numSplitsLeft n
        /// there are at most 2^n parts, for example 64 at the default depth of 6.
        /// </summary>
        protected void SplitPrimitive(Primitive primitive, List<Primitive> parts, int minVerticesToSplit, double minSplitSize, int numSplitsLeft)
        {
            // Узнаем количество вершин у примитива
            int verticesCount = primitive.Sum(part => part.Count);

            ExtentF extent = primitive.Extent;
            // && binds tighter than ||, so a piece stops when the depth is used up, when it has
            // too few vertices, or when both sides are below minSplitSize; a 1500 by 800 piece
            // with size 1000 is still split.
            if (numSplitsLeft <= 0 || verticesCount < minVerticesToSplit || extent.Width < minSplitSize && extent.Height < minSplitSize)
            {
                // Locked because the other half's recursion may be adding at the same time.
                lock (parts)
                {
                    parts.Add(primitive);
                }
                return;
            }

            // Введем расширение на 10% - на случай если максимальная широта или долгота попадет в искомый экстент
            // поэтом сделаем экстент чуть больше, чтобы попала
            ExtentF extent1 = ExtentF.Scale(extent, 1.1f, 1.1f);
            ExtentF extent2 = extent1;

            // Делим охватывающий экстент по разделительной оси пополам
            if (extent.Width > extent.Height)
            {
                // The cut is at the midpoint of the unscaled extent, so X 0..100 is cut at 50;
                // each half keeps the enlarged bounds on its other sides.
                float center = (extent.XMin + extent.XMax) * 0.5f;
                extent1.XMax = center;
                extent2.XMin = center;
            }
            else
            {
                float center = (extent.YMin + extent.YMax) * 0.5f;
                extent1.YMax = center;
                extent2.YMin = center;
            }

            // Запускаем рекурсивное разбиение в параллельном потоке
            var task1 = Task.Run(() =>
            {
                // Строим пересечение примитива с половиной экстента
                Primitive intersection = PrimitiveOp.Intersection(primitive, PrimitiveFactory.Rectangle(extent1));

                // Внутри себя запускаем следующую рекурсию
                SplitPrimitive(intersection, parts, minVerticesToSplit, minSplitSize, numSplitsLeft - 1);
            });

            // Строим пересечение примитива со второй половиной экстента
            Primitive intersection2 = PrimitiveOp.Intersection(primitive, PrimitiveFactory.Rectangle(extent2));
            SplitPrimitive(intersection2, parts, minVerticesToSplit, minSplitSize, numSplitsLeft - 1);

            // Waits so that both halves' parts are in the list before the caller goes on; an
            // exception in the task surfaces here as an AggregateException.
            task1.Wait();
        }

        /// <summary>
        /// Copies every source field into dest one at a time; an error on one field is traced and
        /// the loop moves on, so dest can end up without some fields.
        /// </summary>
        protected void CopyAndMapSemantics(MapObject source, MapObject dest)
        {
            for (int i = 0; i < source.Semantics.Count; i++)
            {
                var fieldName = source.Semantics.FieldNames[i];
                var value = source.Semantics[fieldName];

                Mapping mapping;

                // Looks up the rule by lower-cased name; mapping stays null when the field has no
                // rule.
                MappingTable.TryGetValue(fieldName.ToLower(), out mapping);

                try
                {
                    if (mapping == null)
                    {
                        // Without a rule the field keeps its name, and if dest already holds a
                        // value of another type, the new value is converted to that type.
                        if (dest.Semantics.TryGetValue(fieldName) == null)
                        {
                            dest[fieldName] = value;
                        }
                        else if (dest[fieldName].GetType().Equals(value.GetType()))
                        {
                            dest[fieldName] = value;
                        }
                        else
                        {
                            dest[fieldName] = Convert.ChangeType(value, dest[fieldName].GetType());
                        }
                    }
                    else
                    {
                        // A template can read any field of the whole source object, not only this
                        // one, and it replaces the value only when it yields text; otherwise the
                        // raw value is kept.
                        if (!string.IsNullOrEmpty(mapping.StringFormat))
                        {
                            string result = TryParseFormatedString(mapping.StringFormat, source);

                            if (!string.IsNullOrEmpty(result))
                            {
                                value = result;
                            }
                        }
                        else if (mapping.ValueConverter != null)
                        {
                            value = mapping.ValueConverter.Convert(value, mapping.ResultType);
                        }
                        else if (mapping.ResultType != null)
                        {
                            try
                            {
                                // Blank strings and failed conversions both give the type's
                                // default, such as 0 for int and null for string.
                                if (value is string && string.IsNullOrWhiteSpace(value as string))
                                {
                                    value = mapping.ResultType.IsValueType ? Activator.CreateInstance(mapping.ResultType) : null;
                                }
                                else
                                {
                                    value = Convert.ChangeType(value, mapping.ResultType);
                                }
                            }
                            catch (Exception)
                            {
                                value = mapping.ResultType.IsValueType ? Activator.CreateInstance(mapping.ResultType) : null;
                            }
                        }

                        // The rule's target name is used, so when two rules share a target, the
                        // field processed last wins.
                        dest[mapping.ToFieldName] = value;
                    }
                }
                catch (Exception)
                {
                    var mappingString = mapping != null ? $" (из '{mapping.FromFieldName}' в '{mapping.ToFieldName}', преобразуем в тип {mapping.ResultType?.Name}, stringFormat={mapping.StringFormat}, конвертер: {mapping.ValueConverter?.GetType()?.Name})" : "";
                    Trace.TraceError($"Ошибка при маппинге полей{mappingString}. Поле '{fieldName}' с типом '{dest[fieldName]?.GetType()?.Name}' присвоение значения '{value}' с типом '{value?.GetType()?.Name}'");
                }
            }
        }

        protected string GetMapObjectId(MapObject mapObject)
        {
            // Returns null when the object has no such ID field.
            if (string.IsNullOrEmpty(IdFieldName))
            {
                return mapObject.Id;
            }
            else
            {
                return mapObject.Semantics.TryGetValue(IdFieldName)?.ToString();
            }

        }

        /// <summary>
        /// Returns the same instance when the codes match; otherwise a new transform is built on
        /// every call.
        /// </summary>
        protected Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int targetCoordSystemCode)
        {
            Primitive result = primitive;

            if (sourceCoordSystemCode != targetCoordSystemCode)
            {
                var geoTransform = GeoTransform.FromCodes(sourceCoordSystemCode, targetCoordSystemCode);
                result = primitive.Transform(geoTransform);
            }

            return result;
        }

        /// <summary>
        /// Expands a template made of alternatives in angle brackets, each holding text with
        /// {field} placeholders filled from the object's fields. Alternatives are tried left to
        /// right, and the first one in which at least one field has a non-empty value is returned;
        /// text outside brackets is ignored. Returns null when no alternative succeeds or there are
        /// no brackets. Example: "&lt;No {num}&gt;&lt;{name}&gt;" with num empty and name Park
        /// gives "Park".
        /// </summary>
        protected string TryParseFormatedString(string stringFormat, MapObject mapObject)
        {
            string result = string.Empty;
            Regex textLocateRegex = new Regex(@"\<(?<StringFormat>[^\<\>]*)\>", RegexOptions.IgnoreCase);
            // Each match is literal text, one {name}, then the text up to the next brace. Text
            // between two placeholders therefore belongs to the first one and is kept only with
            // its value, while text before the first placeholder is always kept.
            Regex parameterNameReceiveRegex = new Regex(@"(?<Message1>[^\{\}]*)\{(?<ParameterName>[^\{\}]*)\}(?<Message2>[^\{\}]*)", RegexOptions.IgnoreCase);

            var matches = textLocateRegex.Matches(stringFormat);
            if (matches.Count > 0)
            {
                result = string.Empty;
            }

            bool success = false;
            foreach (Match match in matches)
            {
                // Each alternative starts from empty text, so a failed alternative leaves nothing
                // in the result.
                result = string.Empty;
                var parameterNameMatches = parameterNameReceiveRegex.Matches(match.Groups["StringFormat"].Value);
                foreach (Match parameterNameMatch in parameterNameMatches)
                {
                    result += parameterNameMatch.Groups["Message1"].Value;

                    string parameterValue = string.Empty;
                    string parameterName = parameterNameMatch.Groups["ParameterName"].Value;
                    if (!string.IsNullOrEmpty(parameterName))
                    {
                        parameterValue = mapObject.Semantics.TryGetValue(parameterName)?.ToString();

                        if (!string.IsNullOrEmpty(parameterValue))
                        {
                            result += parameterValue + parameterNameMatch.Groups["Message2"].Value;
                            // One filled placeholder is enough for the whole alternative to be
                            // accepted.
                            success = true;
                        }
                    }
                }

                if (success)
                {
                    break;
                }
            }

            if (!success)
            {
                return null;
            }

            return result;
        }
    }
}
