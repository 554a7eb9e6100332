namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Метка ряда данных: имя и необязательное значение.
    /// </summary>
    public class Tag
    {
        public Tag(string name, string value = null)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Строка становится меткой без значения.
        /// </summary>
        public static implicit operator Tag(string name)
        {
            return new Tag(name);
        }
    }
}
