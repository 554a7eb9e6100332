/*
 * Converts WKT strings into GeoJSON geometry objects during serialization only. The geometry name
 * is looked up in a table, and the bracketed text is parsed recursively into nested lists whose
 * leaves are number arrays. Point and MultiPoint results are then reshaped, and the nesting is
 * written out as nested JSON arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Cylevo.CS3.Service.Json
{
    /// <summary>
    /// Запись строки WKT как геометрии GeoJSON: POINT, LINESTRING, POLYGON и их MULTI-варианты,
    /// например "POLYGON((35 54,42 54,42 59,35 54))" → {"type":"Polygon","coordinates":[[[35,54],[42,54],[42,59],[35,54]]]}.
    /// Пустая геометрия (EMPTY) дает пустой массив координат.
    /// </summary>
    public class WktToGeoJsonConverter : JsonConverter
    {
        /// <summary>
        /// Keys are upper-case WKT names. The parsed name is upper-cased before lookup, so "point(1
        /// 2)" also matches.
        /// </summary>
        private static readonly Dictionary<string, string> GeoJsonTypes = new Dictionary<string, string>
        {
            { "POINT", "Point" },
            { "LINESTRING", "LineString" },
            { "POLYGON", "Polygon" },
            { "MULTIPOINT", "MultiPoint" },
            { "MULTILINESTRING", "MultiLineString" },
            { "MULTIPOLYGON", "MultiPolygon" }
        };

        /// <summary>
        /// Since CanRead is false, Newtonsoft does not use this converter for reading; ReadJson is
        /// reached only by a direct call.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("Преобразование GeoJSON в WKT не поддерживается.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null, empty or whitespace-only string is written as JSON null rather than a
            // geometry.
            var wkt = ((string)value)?.Trim();
            if (string.IsNullOrEmpty(wkt))
            {
                writer.WriteNull();
                return;
            }

            var bracket = wkt.IndexOf('(');
            // Without a bracket, the name is what remains after removing "EMPTY". For example,
            // "POINT EMPTY" gives "POINT", which then gets an empty coordinates array.
            var name = (bracket < 0 ? wkt.Replace("EMPTY", "") : wkt.Substring(0, bracket)).Trim().ToUpperInvariant();
            if (!GeoJsonTypes.TryGetValue(name, out var type))
            {
                throw new JsonSerializationException($"Геометрия '{name}' не поддерживается для GeoJSON.");
            }

            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(type);
            writer.WritePropertyName("coordinates");
            if (bracket < 0)
            {
                writer.WriteStartArray();
                writer.WriteEndArray();
            }
            else
            {
                var position = bracket;
                // The top level always comes back as a list. For "POINT(30 10)" that list is
                // [[30,10]].
                var coordinates = ParseList(wkt, ref position);
                // Точка - одна позиция, а не список позиций; точки мультиточки могут быть в скобках.
                if (type == "Point")
                {
                    // Unwraps the point's single position, so "POINT(30 10)" is written as [30,10]
                    // rather than [[30,10]].
                    coordinates = ((List<object>)coordinates)[0];
                }
                else if (type == "MultiPoint")
                {
                    // "MULTIPOINT((10 40),(40 30))" parses to [[[10,40]],[[40,30]]], and
                    // unwrapping gives [[10,40],[40,30]]. This is the same result "MULTIPOINT(10
                    // 40,40 30)" produces directly.
                    coordinates = ((List<object>)coordinates).ConvertAll(item => item is List<object> list && list.Count == 1 && list[0] is double[] ? list[0] : item);
                }
                WriteCoordinates(writer, coordinates);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Разбор списка в скобках: вложенные списки или позиции "x y", разделенные запятыми.
        /// </summary>
        private static object ParseList(string wkt, ref int position)
        {
            var items = new List<object>();
            // Precondition: position is on the opening '('. This step moves past it.
            position++;
            while (true)
            {
                while (char.IsWhiteSpace(wkt[position])) position++;
                if (wkt[position] == '(')
                {
                    // The recursive call returns with position just past its own ')', so the
                    // separator check below sees what follows the nested list.
                    items.Add(ParseList(wkt, ref position));
                }
                else
                {
                    // A position runs up to the next ',' or ')'. For example, "42 54" splits into
                    // [42,54], and three numbers such as "1 2 3" are kept as three. A non-numeric
                    // token makes double.Parse throw FormatException.
                    var end = wkt.IndexOfAny(new[] { ',', ')' }, position);
                    var numbers = wkt.Substring(position, end - position).Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    items.Add(Array.ConvertAll(numbers, number => double.Parse(number, CultureInfo.InvariantCulture)));
                    position = end;
                }

                while (char.IsWhiteSpace(wkt[position])) position++;
                // The separator is consumed in every case. ')' ends this list, and any other
                // character continues with the next item.
                if (wkt[position++] == ')')
                {
                    return items;
                }
            }
        }

        private static void WriteCoordinates(JsonWriter writer, object coordinates)
        {
            writer.WriteStartArray();
            // A number array becomes a flat JSON array of numbers. A list becomes an array of its
            // recursively written items.
            if (coordinates is double[] numbers)
            {
                foreach (var number in numbers) writer.WriteValue(number);
            }
            else
            {
                foreach (var item in (List<object>)coordinates) WriteCoordinates(writer, item);
            }
            writer.WriteEndArray();
        }
    }
}
