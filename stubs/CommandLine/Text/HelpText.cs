// Заменитель библиотеки CommandLine (API 1.9): текст справки, как его собирает
// Options.GetUsage() программы 042 (заголовок, авторские права, строки до опций, список опций).
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder _preOptions = new StringBuilder();
        private readonly StringBuilder _options = new StringBuilder();

        public string Heading { get; set; }

        public string Copyright { get; set; }

        /// <summary>Пустая строка после каждой опции</summary>
        public bool AdditionalNewLineAfterOption { get; set; }

        /// <summary>Писать имена опций с дефисами (-s, --Service)</summary>
        public bool AddDashesToOption { get; set; }

        public void AddPreOptionsLine(string value)
        {
            _preOptions.AppendLine(value);
        }

        /// <summary>
        /// Добавляет опции объекта (свойства с <see cref="OptionAttribute"/> и метод с <see cref="HelpOptionAttribute"/>) с их HelpText.
        /// </summary>
        public void AddOptions(object options)
        {
            var type = options.GetType();
            var shortDash = AddDashesToOption ? "-" : "";
            var longDash = AddDashesToOption ? "--" : "";
            var lines = Parser.GetOptions(type)
                .Select(p => new
                {
                    Name = (p.Value.ShortName != '\0' ? shortDash + p.Value.ShortName + ", " : "") + longDash + p.Value.LongName,
                    p.Value.HelpText
                })
                .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Select(m => (HelpOptionAttribute)Attribute.GetCustomAttribute(m, typeof(HelpOptionAttribute)))
                    .Where(a => a != null)
                    .Select(a => new { Name = longDash + HelpOptionAttribute.LongName, a.HelpText }))
                .ToList();
            var width = lines.Select(l => l.Name.Length).DefaultIfEmpty().Max();
            foreach (var line in lines)
            {
                // Each option goes on one line with no wrapping to the console width and no
                // 'Required.' mark for required options. The library's help text adds both.
                _options.AppendLine("  " + line.Name.PadRight(width) + "    " + line.HelpText);
                if (AdditionalNewLineAfterOption)
                {
                    _options.AppendLine();
                }
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(Heading))
            {
                text.AppendLine(Heading);
            }
            if (!string.IsNullOrEmpty(Copyright))
            {
                text.AppendLine(Copyright);
            }
            if (_preOptions.Length > 0)
            {
                text.AppendLine().Append(_preOptions);
            }
            if (_options.Length > 0)
            {
                text.AppendLine().Append(_options);
            }
            return text.ToString();
        }

        public static implicit operator string(HelpText info)
        {
            return info.ToString();
        }
    }

    /// <summary>Заголовок справки: имя программы и версия</summary>
    public class HeadingInfo
    {
        private readonly string _programName;
        private readonly string _version;

        public HeadingInfo(string programName, string version)
        {
            _programName = programName;
            _version = version;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(_version) ? _programName : _programName + " " + _version;
        }

        public static implicit operator string(HeadingInfo info)
        {
            return info.ToString();
        }
    }

    /// <summary>Строка авторских прав: владелец и год</summary>
    public class CopyrightInfo
    {
        private readonly string _author;
        private readonly int _year;

        public CopyrightInfo(string author, int year)
        {
            _author = author;
            _year = year;
        }

        public override string ToString()
        {
            return string.Format("Copyright (C) {0} {1}", _year, _author);
        }

        public static implicit operator string(CopyrightInfo info)
        {
            return info.ToString();
        }
    }
}
