/*
 * Supplies display names for enum values and a type converter for Unit. NameAttribute.GetName
 * finds the enum field named by the value and returns its NameAttribute's Name, or the value's own
 * text when none is attached. UnitConverter maps Unit to and from int by casting and to and from
 * text through the localized Strings resources.
 */
using System;
using System.ComponentModel;
using Cylevo.InterMap.Resources;

namespace Cylevo.InterMap
{
	public class NameAttribute : System.Attribute
	{
		private string m_Name;

		public static string GetName<T>(T enumFieldValue)
            where T:struct
		{
			System.Reflection.FieldInfo fInfo = enumFieldValue.GetType().GetField(enumFieldValue.ToString());

			NameAttribute[] attributes = (NameAttribute[])fInfo.GetCustomAttributes(
				typeof(NameAttribute), false);
			if (attributes.Length >0)
				return attributes[0].Name;
			else
				return enumFieldValue.ToString();
		}

		public NameAttribute(string Name)
		{
			m_Name=Name;
		}

		public string Name
		{
			get {return m_Name;}
			set {m_Name=value;}
		}
	}

	public class UnitConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || sourceType == typeof(int);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || destinationType == typeof(int);
		}

		/// <summary>
		/// Only Meter and Feet have text; any other Unit or target type ends in
		/// NotSupportedException.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(int))
				return (int)value;
			else
				if (destinationType == typeof(string))
				{
					switch ((Unit)value)
					{
						case Unit.Meter:
							return Strings.Unit_Meter;
						case Unit.Feet:
							return Strings.Unit_Feet;
					}
				}
			throw new NotSupportedException();
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{// Функция для конвертации из .NET в свои типы данных
			if (value is int)
				return (Unit)value;
			else
				if (value is string)
				{
					// The text must equal a resource string exactly; anything else throws
					// NotSupportedException.
					string unitStr = (string)value;
					if (unitStr == Strings.Unit_Feet)
						return Unit.Feet;
					else
						if (unitStr == Strings.Unit_Meter)
							return Unit.Meter;
				}
			throw new NotSupportedException();
		}
	}
}
