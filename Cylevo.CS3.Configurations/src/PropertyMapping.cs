/*
 * Describes how one source field is read and how its raw values are translated for a task.
 * GetFieldValue uses reflection on the mapped object's Semantics property to call a generic
 * TryGetValue with the configured field name. GetValue turns a value into text, replaces it
 * through the valueMapping children matched on From, and can parse the result into an enum type.
 * Configuration mistakes reach the caller of GetValue as exceptions, not as silent defaults.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Cylevo.CS3.Common.Settings;

namespace Cylevo.CS3.Configurations
{
    public class PropertyMapping : ConfigurationElement
    {
        [ConfigurationProperty("sourceFieldMapping", IsRequired = false)]
        public string SourceFieldMapping
        {
            get
            {
                return (string)this["sourceFieldMapping"];
            }
        }

        /// <summary>
        /// The empty property name with IsDefaultCollection places valueMapping elements directly
        /// inside this element, with no named wrapper tag.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = false)]
        [ConfigurationCollection(typeof(ValueMapping), AddItemName = "valueMapping")]
        public ConfigurationElementCollection<ValueMapping> ValueMappings
        {
            get
            {
                return (ConfigurationElementCollection<ValueMapping>)this[""];
            }
        }

        /// <summary>
        /// Returns the mapped string when toType is null and a defined member of toType when it is
        /// an enum. Any other target type throws NotSupportedException.
        /// </summary>
        public object GetValue(object from, Type toType = null)
        {
            if (from == null)
            {
                throw new Exception("Не задано конвертируемое значение.");
            }

            var value = from.ToString();

            System.Diagnostics.Trace.WriteLine(string.Format("Конвертируемое значение: {0},  '{1}'", from, value));

            string targetValue;
            try
            {
                System.Diagnostics.Trace.WriteLine("Соответствие:");

                // Used only for the trace output, which lists every pair as 'From'-'To'; before
                // matching.
                string s = string.Empty;
                foreach (var valueMapping in ValueMappings)
                {
                    s += "'" + valueMapping.From + "'-'" + valueMapping.To + "'; ";
                }

                System.Diagnostics.Trace.WriteLine(s ?? "");

                // The name lookup ignores case. If two mappings match, SingleOrDefault throws and
                // the catch below rewraps the error. No match leaves targetValue null, so the
                // original text is used later.
                targetValue =
                    ValueMappings.SingleOrDefault(m =>
                                  string.Equals(m.From, value, StringComparison.InvariantCultureIgnoreCase))
                        ?.To;

                // Enums get a second lookup by numeric value. For example, an int-backed member
                // with value 2 whose name has no mapping still matches a From of "2". The unboxing
                // to int needs an int underlying type; otherwise the cast throws and is rewrapped
                // like the other lookup errors.
                if (from.GetType().IsEnum && targetValue == null)
                {
                    var eStr = ((int)from).ToString();
                    targetValue =
                        ValueMappings.SingleOrDefault(
                            m => string.Equals(m.From, eStr))
                                 ?.To;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Проверьте настройки задачи в конфигурационном файле. " + e.Message);
            }

            if (toType == null)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Конвертируемое значение: {0} - '{1}'", from, targetValue ?? value));
                return (targetValue ?? value);
            }

            if (toType.IsEnum)
            {
                string message;
                try
                {
                    // Enum.Parse accepts member names and numeric strings. A number such as "7"
                    // with no matching member parses but fails IsDefined, so both failure paths
                    // end in the same exception with different messages.
                    var converted = Enum.Parse(toType, targetValue ?? value);

                    if (!Enum.IsDefined(toType, converted))
                    {
                        message = converted + " не является базовым значением перечисления " + toType + ". ";
                    }
                    else
                    {
                        return converted;
                    }
                }
                catch
                {
                    message = (targetValue ?? value) + "  не является членом перечисления " + toType + ". ";
                }

                message += "Проверьте настройки задачи в конфигурационном файле.";

                throw new Exception(message);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns defaultValue whenever the field name is empty or no generic TryGetValue
        /// (field name, default) returning its type parameter is found on the Semantics type.
        /// </summary>
        public T GetFieldValue<T>(object mapObject, T defaultValue)
        {
            if (string.IsNullOrEmpty(SourceFieldMapping))
                return defaultValue;

            // mapObject must not be null. Only a public property named exactly Semantics is
            // considered, and its declared type, not the runtime type of its value, is searched
            // for TryGetValue.
            var semantics = mapObject.GetType().GetProperty("Semantics");
            if (semantics == null)
                return defaultValue;

            var method = semantics.PropertyType
                                  .GetMethods()
                                  .FirstOrDefault(info => info.Name.Equals("TryGetValue",
                                                                           StringComparison.InvariantCultureIgnoreCase)
                                                       && info.IsGenericMethod
                                                       && info.ReturnType.IsGenericParameter
                                                       && info.GetParameters().Length == 2);
            if (method == null)
                return defaultValue;

            // The method is looked up on the Semantics property type and invoked on the value of
            // that property, with the field name and the default as arguments.
            var genericMethod = method.MakeGenericMethod(typeof(T));
            // Exceptions thrown inside TryGetValue reach the caller wrapped in a
            // TargetInvocationException from Invoke.
            return (T)genericMethod.Invoke(semantics.GetValue(mapObject, null), new object[] { SourceFieldMapping, defaultValue });
        }
    }
}
