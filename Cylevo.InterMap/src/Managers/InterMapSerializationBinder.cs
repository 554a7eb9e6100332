namespace Cylevo.InterMap.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Класс выполняет десериализацию проекта
	/// </summary>
	internal class InterMapSerializationBinder : System.Runtime.Serialization.SerializationBinder
	{
		/// <summary>
		/// Generic system types that projects and symbol files hold: lists, dictionaries and the
		/// equality comparers a dictionary keeps with its entries.
		/// </summary>
		private static readonly string[] SystemGenericTypes =
		{
			"System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
			"System.Collections.Generic.GenericEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1",
			"System.Collections.Generic.ObjectEqualityComparer`1"
		};

		/// <summary>
		/// Maps type names from older saved projects onto current types; the old namespace is
		/// rewritten first and the lookup runs again.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (typeName.Contains("Cylevo.KSInterMap."))
			{
				return this.BindToType(assemblyName, typeName.Replace("Cylevo.KSInterMap.", "Cylevo.InterMap."));
			}
			if (typeName == "Cylevo.InterMap.ThematicObject")
			{
				return typeof(ThematicLayer);
			}
			if (typeName == "Cylevo.InterMap.ThematicObjects")
			{
				return typeof(ThematicLayers);
			}
			if (typeName.StartsWith("System.Collections.Generic.List`1[[Cylevo.InterMap.Source"))
			{
				return typeof(List<Source>);
			}
			if (typeName == "Cylevo.Unit")
			{
				return typeof(Unit);
			}
			// Any other type is looked up in this assembly, then by its assembly name; a type of
			// neither this program nor the plain system types that projects hold is refused.
			Type type = this.GetType().Assembly.GetType(typeName) ?? Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsAllowed(type))
			{
				throw new SerializationException(string.Format("Недопустимый тип данных: {0}, {1}", typeName, assemblyName));
			}
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			if (type.HasElementType)
			{
				return IsAllowed(type.GetElementType());
			}
			if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
			{
				return false;
			}
			return type.Assembly.GetName().Name.StartsWith("Cylevo") || type.IsValueType || type == typeof(string) ||
				type.IsGenericType && type.Assembly == typeof(object).Assembly && SystemGenericTypes.Contains(type.GetGenericTypeDefinition().FullName);
		}
	}
}
