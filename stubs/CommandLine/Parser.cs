// Заменитель библиотеки CommandLine (API 1.9): разбор аргументов в свойства объекта опций,
// как его вызывает программа 042: Parser.Default.ParseArguments(args, options).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    public class Parser
    {
        public static Parser Default { get; } = new Parser();

        /// <summary>
        /// Разбирает аргументы (-x, --name, --name значение) в свойства с атрибутом <see cref="OptionAttribute"/>.
        /// При --help, неизвестной опции, отсутствии значения или обязательной опции выводит справку
        /// (метод с <see cref="HelpOptionAttribute"/>) в Console.Error и возвращает false.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            var properties = GetOptions(options.GetType()).ToList();
            foreach (var p in properties.Where(p => p.Value.DefaultValue != null))
            {
                SetValue(p.Key, options, p.Value.DefaultValue);
            }

            var found = new HashSet<PropertyInfo>();
            var ok = true;
            for (var i = 0; ok && i < args.Length; i++)
            {
                var arg = args[i];
                if (arg == "--" + HelpOptionAttribute.LongName)
                {
                    ok = false;
                    break;
                }

                // Matches only '--name' and '-x', with any value taken from the next argument. The
                // library also accepts '--name=value' and grouped short flags such as '-ab'; here
                // those fail as unknown options.
                var option = properties.FirstOrDefault(p =>
                    (arg.StartsWith("--") && arg.Substring(2) == p.Value.LongName) ||
                    (arg.Length == 2 && arg[0] == '-' && arg[1] == p.Value.ShortName));
                if (option.Key == null)
                {
                    ok = false;
                }
                else if (option.Key.PropertyType == typeof(bool))
                {
                    option.Key.SetValue(options, true, null);
                    found.Add(option.Key);
                }
                else if (i + 1 < args.Length)
                {
                    SetValue(option.Key, options, args[++i]);
                    found.Add(option.Key);
                }
                else
                {
                    ok = false;
                }
            }

            ok = ok && properties.All(p => !p.Value.Required || found.Contains(p.Key));
            if (!ok)
            {
                var help = options.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .FirstOrDefault(m => m.IsDefined(typeof(HelpOptionAttribute), false));
                if (help != null)
                {
                    Console.Error.WriteLine(help.Invoke(options, null));
                }
            }
            return ok;
        }

        internal static IEnumerable<KeyValuePair<PropertyInfo, OptionAttribute>> GetOptions(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(p => new KeyValuePair<PropertyInfo, OptionAttribute>(p, (OptionAttribute)Attribute.GetCustomAttribute(p, typeof(OptionAttribute))))
                .Where(p => p.Value != null);
        }

        private static void SetValue(PropertyInfo property, object options, object value)
        {
            // Enum and nullable option types, and values that do not convert, throw out of
            // ParseArguments here. The library instead reports them as a failed parse that returns
            // false.
            property.SetValue(options, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
        }
    }
}
