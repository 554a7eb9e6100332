// Заменитель библиотеки CommandLine (API 1.9): атрибуты опций командной строки,
// как их применяет класс Options программы 042 (Cylevo.CS3.ConsoleServiceHost.Helios).
using System;

namespace CommandLine
{
    /// <summary>
    /// Опция командной строки: свойство bool (флаг) или свойство со значением (--имя значение).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        /// <summary>Короткое имя (-x), '\0' если его нет</summary>
        public char ShortName { get; }

        /// <summary>Длинное имя (--name)</summary>
        public string LongName { get; }

        public bool Required { get; set; }

        public string HelpText { get; set; }

        /// <summary>Значение, присваиваемое свойству до разбора</summary>
        public object DefaultValue { get; set; }
    }

    /// <summary>
    /// Метод string GetUsage() объекта опций: вызывается при --help и при ошибке разбора.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
        internal const string LongName = "help";

        public string HelpText { get; set; }
    }
}
