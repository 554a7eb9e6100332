/*
 * Marks a class with a product group name, at most once per class and not inherited by subclasses;
 * the constructor throws ArgumentException for a null or empty name.
 */
using System;

namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Атрибут описывает имя группы продуктов. Например "W32CMD_CLI"
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, 
		AllowMultiple						   = false, 
		Inherited                              = false)]
	public class ProductGroupAttribute: Attribute
	{		
		private const string ERR_EMPTY_NAME = "Имя группы продуктов не может быт пустым";

		private string name;

		public ProductGroupAttribute(string name)
		{
			// A name made only of whitespace is accepted.
			if (name == null || name.Length == 0)
			{
				throw new ArgumentException(ERR_EMPTY_NAME, "licFileName");
			}

			this.name = name;
		}

		public string Name
		{
			get {return name;}
		}
	}
}
