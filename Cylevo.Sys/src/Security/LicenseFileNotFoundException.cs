/*
 * A license exception for a missing license file. Both constructors build the message by
 * formatting ERR_LIC_FILE_NOT_FOUND with the file name and the licensed type's full name, so
 * licensedType must not be null.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;

namespace Cylevo.Sys.Security
{
	[Serializable]
	public class LicenseFileNotFoundException : LicenseException 
	{
		public LicenseFileNotFoundException(string licFileName, Type licensedType, object instance)
			: base(licensedType, instance, string.Format(LicenseErrors.ERR_LIC_FILE_NOT_FOUND, licFileName, licensedType.FullName))
		{}
		
		/// <summary>
		/// LicenseProvider.GetLicenseFromFile uses this form, passing the caught
		/// FileNotFoundException as the inner exception.
		/// </summary>
		public LicenseFileNotFoundException(string licFileName, Type licensedType, object instance, Exception innerException)
			: base(licensedType, instance, string.Format(LicenseErrors.ERR_LIC_FILE_NOT_FOUND, licFileName, licensedType.FullName), innerException)
		{}
	}
}
