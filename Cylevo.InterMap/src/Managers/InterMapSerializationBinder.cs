namespace Cylevo.InterMap.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Класс выполняет десериализацию проекта
	/// </summary>
	internal class InterMapSerializationBinder : System.Runtime.Serialization.SerializationBinder
	{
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
			// Any other type is looked up only in this assembly and yields null if it is not
			// there.
			return this.GetType().Assembly.GetType(typeName);
		}
	}
}
