using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Cylevo.CS3
{
    /// <summary>
    /// Разобранная инструкция поля слияния шаблона:
    /// <c>MERGEFIELD Имя [ключ=значение ...] [\* Upper|Lower|FirstCap|Caps] [\b "до"] [\f "после"] [\ключ ...]</c>.
    /// Значения атрибутов не содержат пробелов (вместо них — '_'), имя с пробелами берётся в кавычки.
    /// У полей другого типа (PAGE, DATE и т.п.) имени нет.
    /// </summary>
    class FieldInfo
    {
        private const string MERGE_FIELD = "MERGEFIELD";

        /// <summary>
        /// Имя поля (null — не поле слияния)
        /// </summary>
        public string FieldName { get; private set; }

        /// <summary>
        /// Ключи без значения (\dp, \dr, \dt ...), без обратной косой черты
        /// </summary>
        public string[] Switches { get; private set; }

        /// <summary>
        /// [0] — регистр (UPPER, LOWER, FirstCap, Caps), [1] — текст до значения (\b), [2] — текст после (\f)
        /// </summary>
        public string[] Options { get; private set; }

        /// <summary>
        /// Атрибуты ключ=значение
        /// </summary>
        public Dictionary<string, string> Attributes { get; private set; }

        public static FieldInfo ParseField(SimpleField field)
        {
            var result = new FieldInfo
            {
                Options = new[] { "", "", "" },
                Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            };
            var switches = new List<string>();
            List<string> tokens = _Tokenize(field.Instruction?.Value ?? "");
            if (tokens.Count < 2 || !string.Equals(tokens[0], MERGE_FIELD, StringComparison.OrdinalIgnoreCase))
            {
                result.Switches = switches.ToArray();
                return result;
            }

            result.FieldName = tokens[1];
            for (int i = 2; i < tokens.Count; i++)
            {
                string token = tokens[i];
                if (token.StartsWith("\\"))
                {
                    string name = token.Substring(1);
                    string value = i + 1 < tokens.Count ? tokens[i + 1] : "";
                    switch (name)
                    {
                        case "*":
                            string format = _GetCaseFormat(value);
                            if (format != null)
                                result.Options[0] = format;
                            i++;
                            break;
                        case "b":
                            result.Options[1] = value;
                            i++;
                            break;
                        case "f":
                            result.Options[2] = value;
                            i++;
                            break;
                        default:
                            switches.Add(name);
                            break;
                    }
                }
                else
                {
                    int equalsIndex = token.IndexOf('=');
                    if (equalsIndex > 0)
                        result.Attributes[token.Substring(0, equalsIndex)] = token.Substring(equalsIndex + 1);
                }
            }
            result.Switches = switches.ToArray();
            return result;
        }

        public string TryGetAttributeValue(string name, string defaultValue)
        {
            return Attributes.TryGetValue(name, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// Формат регистра из ключа \*; MERGEFORMAT и CHARFORMAT регистр не задают.
        /// </summary>
        private static string _GetCaseFormat(string value)
        {
            foreach (string format in new[] { "UPPER", "LOWER", "FirstCap", "Caps" })
            {
                if (string.Equals(format, value, StringComparison.OrdinalIgnoreCase))
                    return format;
            }
            return null;
        }

        /// <summary>
        /// Разбивает инструкцию по пробелам; текст в кавычках — одна часть без кавычек.
        /// </summary>
        private static List<string> _Tokenize(string instruction)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            bool hasToken = false;
            foreach (char c in instruction)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasToken = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasToken)
                        tokens.Add(current.ToString());
                    current.Clear();
                    hasToken = false;
                }
                else
                {
                    current.Append(c);
                    hasToken = true;
                }
            }
            if (hasToken)
                tokens.Add(current.ToString());
            return tokens;
        }
    }
}
