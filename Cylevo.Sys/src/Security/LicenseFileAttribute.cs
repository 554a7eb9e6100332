/*
 * Marks a class, at most once and not inherited by subclasses, with the name of its license file;
 * the constructor rejects null or empty names with ArgumentException, so LicFileName is never
 * empty.
 */
using System;

namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Атрибут описывает имя файла с лицензией
	/// </summary>
	[AttributeUsage(AttributeTargets.Class , 
		AllowMultiple                          = false, 
		Inherited                              = false)]
	public class LicenseFileAttribute: Attribute
	{		
		private const string ERR_EMPTY_LIC_FILE_NAME = "Имя файла лицензии не может быт пустым";

		private string licFileName;

		public LicenseFileAttribute(string licFileName)
		{
			// A name made only of whitespace passes this check.
			if (licFileName == null || licFileName.Length == 0)
			{
				throw new ArgumentException(ERR_EMPTY_LIC_FILE_NAME, "licFileName");
			}

			this.licFileName = licFileName;
		}

		public string LicFileName
		{
			get {return licFileName;}
		}
	}
}
