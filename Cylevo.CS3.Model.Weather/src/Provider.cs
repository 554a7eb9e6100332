/*
 * Database row describing a weather provider: a short name, the assembly that GetInstance loads
 * and caches by, and its settings stored as XML.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Weather
{
	[Table("Provider")]
	public class Provider
	{
		public int Id { get; set; }
		
		[Required]
		[MaxLength(20)]
		public string Name { get; set; }
		
		public string Description { get; set; }

		/// <summary>
		/// Stored without the .dll extension, because GetInstance appends it.
		/// </summary>
		[Required]
		[MaxLength(250)]
		public string AssemblyName { get; set; }

		/// <summary>Параметры провайдера</summary>
		/// <remarks>Содержит XML-сериализованный объект <see cref="Weather.Settings"/></remarks>
		[Required]
		[Column(TypeName = "xml")]
		public string Settings { get; set; }
	}
}
