/*
 * Finds, loads and checks licenses for component types under the System.ComponentModel licensing
 * model. GetLicense first tries a key saved in the license context at run time, then a .lic file
 * located by GetLicFileName, then a file of the same name in the system directory, and it saves a
 * loaded key back into the context. A file holds base64 license text and a signature checked
 * against the licensed type's assembly, and the text is parsed into a License. VerifyLicense then
 * checks the expiration, the hardware hash when one is present, and the product group.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using Cylevo.Sys.Security.Cryptography;
using Cylevo.Sys.Resources;

namespace Cylevo.Sys.Security
{
	public class LicenseProvider : System.ComponentModel.LicenseProvider
	{
		/// <summary>
		/// This is the text GetHardwareID protects on Windows and the text _VerifyHardwareHash
		/// expects a decrypted hash to equal.
		/// </summary>
		private const string BINDED_STRING_CONST = "(c) Example Software Ltd., 2004";
		private const string LIC_FILE_EXTENSION = "lic";
		
		static private SHA1 _sha1 = new SHA1CryptoServiceProvider();
		
		//-------------------------------------------------------
		
		static private int GetCheckSum(string fileName)
		{
			using (FileStream fileStrem = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] fileContent = new byte[fileStrem.Length];
				
				fileStrem.Read(fileContent, 0, fileContent.Length);
			
				SHA1CryptoServiceProvider sha1Provider = new SHA1CryptoServiceProvider();
				byte[] hashValue = sha1Provider.ComputeHash(fileContent);
				sha1Provider.Clear();
				
				return hashValue.GetHashCode();
			}
		}
		
		//-------------------------------------------------------
		
		public static string GetHardwareID()
		{
			// On Windows the ID is this text encrypted with machine-scoped DPAPI and
			// base64-encoded. It decrypts only on the machine that produced it, and each call
			// yields different ciphertext, so verification decrypts the hash instead of comparing
			// strings.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				DataProtection protection = new DataProtection(ProtectedDataStore.MachineStore);
				return protection.EncryptString(BINDED_STRING_CONST);
			}
			else if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				try
				{
					// The file text is returned unchanged, trailing newline included, and on
					// non-Windows systems _VerifyHardwareHash compares it to the license hash
					// ignoring case only.
					return File.ReadAllText("/etc/machine-id");
				}
				catch
				{
				}
			}
			// Reached on other platforms or when the file cannot be read.
			return "123456789";
		}
		
		internal static string GetSystemDirectory()
		{
			// On 64-bit Windows this is the 32-bit system folder; GetLicense uses it as the
			// fallback location for license files.
			return Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
		}
		
		//-------------------------------------------------------
		
		public License GetLicenseFromFile(string fileName, Type type, object instance, bool allowExceptions) 
		{
			byte[] signature = null;
			byte[] licenseData = null;
			string licenseText = null;
			
			try 
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) 
				{
					using (BinaryReader binReader = new BinaryReader(fileStream)) 
					{
						// The file is two BinaryReader length-prefixed strings, both base64: first
						// the license text bytes, then their signature.
						licenseData = Convert.FromBase64String(binReader.ReadString());
						signature = Convert.FromBase64String(binReader.ReadString());
					}
				}
			}
			catch (FileNotFoundException e) 
			{
				// With allowExceptions false, each failure handled in this method returns null
				// instead of throwing.
				if (!allowExceptions)
				{
					return null;					
				}
				throw new LicenseFileNotFoundException(fileName, type, instance, e);
			}
			catch (EndOfStreamException e) 
			{
				if (!allowExceptions)
					return null;
				
				throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_BAD_LIC_FILE_FORMAT, type.FullName, fileName), e);
			} 
			catch (IOException e) 
			{
				// IOException has to come after FileNotFoundException and EndOfStreamException,
				// which derive from it and are handled above.
				if (!allowExceptions)
					return null;
				
				throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_BAD_LIC_FILE_FORMAT, type.FullName, fileName), e);
			}
			
			
			// The signature is checked against the licensed type's assembly before the text is
			// decoded, so data that fails the check never reaches parsing.
			if (!LicenseSignatureFormatter.VerifySignature(licenseData, signature, type.Assembly)) 
			{
				if (!allowExceptions)
					return null;

				throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_LIC_FILE_NOT_VALID, type.FullName, fileName));
			}  

			// The text is decoded with Encoding.Default, so the license file must be made with the
			// same encoding.
			licenseText = Encoding.Default.GetString(licenseData);
			
			return _CreateLicense(licenseText, type, instance, allowExceptions);
		}		

		//-------------------------------------------------------
		
		public override System.ComponentModel.License GetLicense(LicenseContext context, System.Type type, object instance, bool allowExceptions) 
		{
			License license = null;
			// Serves as the file name in verification messages when the license came from the
			// context's saved key rather than from a file.
			string licFile = "встроенный в сборку";
			
			//--
			// Проверяем, есть ли лицензионный ключ, сохраненный в контексте
			//

			if (context == null)
				return null;
			
			// At run time a key already saved in the context is used without reading any file.
			if (context.UsageMode == LicenseUsageMode.Runtime)			
			{
				string licenseKey = context.GetSavedLicenseKey(type, null);
				if (licenseKey != null)
				{
					license = _CreateLicense(licenseKey, type, instance, allowExceptions);
				}
			}
			
			if (license == null)
			{
				//--
				// Пытаемся загрузить лицензию из *.lic файла
				//
				licFile = GetLicFileName(context, type, instance);
				// If this file exists but loading it fails while allowExceptions is true, the
				// exception propagates and the system directory is not tried.
				if (File.Exists(licFile)) 
					license = GetLicenseFromFile(licFile, type, instance, allowExceptions);
				//--
				// Если в папке с библиотекой лицензия не была обнаружена, 
				// пытаемся получить ее из папки System32
				//
				if (license == null) 
				{
					// Only the file name is kept, so the fallback looks for the same name in the
					// system directory; a missing file there gives null or
					// LicenseFileNotFoundException depending on allowExceptions.
					licFile = Path.Combine(GetSystemDirectory(), Path.GetFileName(licFile));
					license = GetLicenseFromFile(licFile, type, instance, allowExceptions);				
				}
				//--
				// Сохраняем ключ в контексте
				//
				if (license != null) 
				{
					// Saving the key lets later run-time requests in this context skip the file
					// lookup.
					context.SetSavedLicenseKey(type, license.LicenseKey);
				}
			}
			//--
			// Выполняем проверку лицензии
			//
			if (license != null) 
			{
				try 
				{
					VerifyLicense(license, type, instance, licFile);
				}
				catch (LicenseException) 
				{
					// A verification failure is rethrown only when exceptions are allowed;
					// otherwise the license is dropped and null is returned.
					if (allowExceptions)
						throw;
					
					license = null;
				}
			}
			//--
			// Возвращаем результат
			//
			return license;
		}
		
		//-------------------------------------------------------
		
		protected virtual string GetLicFileName(System.ComponentModel.LicenseContext context, Type type, object instance) 
		{
			string licFileName = null;
			// Only a LicenseFileAttribute declared directly on the type counts, since inherit is
			// false, and only the first one is read.
			object[] licAttribs = type.GetCustomAttributes(typeof(LicenseFileAttribute), false);
			
			if (licAttribs.Length > 0) 
			{
				licFileName = (licAttribs[0] as LicenseFileAttribute).LicFileName;
			}
			
			//
			// Trap: LicFileName is not specified in the attribute
			//
			if (licFileName == null)
				licFileName = type.FullName + "." + LIC_FILE_EXTENSION;
			
			string exeName = null;
			string path = null;
			string relPath = null;
			
			if (context != null) 
			{
				// At design time the type resolution service may supply the assembly's path;
				// otherwise the module's own file path is used.
				ITypeResolutionService trservice = (ITypeResolutionService)context.GetService(typeof(ITypeResolutionService));
				if (trservice != null) 
					exeName = trservice.GetPathOfAssembly(type.Assembly.GetName());
			}
			
			if (exeName == null) 
				exeName = type.Module.FullyQualifiedName;
			
			// Candidates are tried in order: the assembly's folder, the application base folder,
			// then the relative search path under it; the first existing file wins.
			path = Path.Combine(Path.GetDirectoryName(exeName), licFileName);
			relPath = path;
			if (File.Exists(relPath))
				return relPath;
			
			exeName = AppDomain.CurrentDomain.BaseDirectory;
			relPath = Path.Combine(exeName, licFileName);
			if (File.Exists(relPath))
				return relPath;
			
			if (AppDomain.CurrentDomain.RelativeSearchPath != null && AppDomain.CurrentDomain.RelativeSearchPath.Length > 0) 
			{
				// BaseDirectory normally ends with a separator, so GetDirectoryName yields the
				// base folder itself: C:\app\ gives C:\app, which is then joined with the relative
				// path.
				exeName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), AppDomain.CurrentDomain.RelativeSearchPath);
				
				if (!exeName.EndsWith(Path.DirectorySeparatorChar.ToString())) 
					exeName += Path.DirectorySeparatorChar;
				
				relPath = Path.Combine(exeName, licFileName);
				if (File.Exists(relPath))
					return relPath;
			}
			// If no candidate exists, the path in the assembly's folder is returned anyway;
			// GetLicense checks File.Exists on it and then falls back to the system directory.
			return path;
		}
		
		//-------------------------------------------------------

		protected virtual void VerifyLicense(License license, Type type, object instance, string licFile) 
		{
			//
			// Выполняем проверку даты окончания действия лицензии
			//
			_VerifyExpirationDate(license, type, instance, licFile);

			//
			// Выполняем проверку хэша оборудования, на которое выписывалась лицензия,
			// только при выпуске файла лицензии с соответствующей пометкой
			//
			if (license.HardwareHash != null && license.HardwareHash.Length > 0)
				_VerifyHardwareHash(license, type, instance, licFile);
			//
			// Выполняем проверку группы продуктов
			//
			_VerifyProductGroup(license, type, instance, licFile);
		}
		
		//-------------------------------------------------------

		//
		// Создает лицензионный ключ из строки
		//
		private License _CreateLicense(string key, Type type, object instance, bool allowExceptions)
		{
			try 
			{
				
				// Only InvalidLicenseKeyException, raised when the key has no UserName, is
				// translated; other parsing exceptions, such as a badly formatted date or number,
				// pass through unchanged.
				return new License(this, key);
				
			} 
			catch (InvalidLicenseKeyException ex) 
			{
				
				if (allowExceptions) 
					throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_BAD_LIC_FILE_FORMAT, type.FullName), ex);
				else 
				{
					return null;
				}
			}
		}

		//
		// Выполняет проверку даты окончания действия лицензии
		//
		private void _VerifyExpirationDate(License license, Type type, object instance, string licFile)
		{
			// A parsed expiration date has no time of day, so the license is rejected on the
			// expiration day itself; the last usable day is the one before.
			if (license.ExpirationDate <= DateTime.Today)
			{
				throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_LIC_EXPIRED, type.FullName, licFile));
			}
		}
		
		//
		// Выполняет проверку хэша оборудования, на которое выписывалась лицензия
		//
		private void _VerifyHardwareHash(License license, Type type, object instance, string licFile)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				string decryptedHash = null;
				try
				{
					DataProtection protection = new DataProtection(ProtectedDataStore.MachineStore);
					// Bad base64 and data protected on another machine both throw here and are
					// reported as a LicenseException carrying the original message.
					decryptedHash = protection.DecryptString(license.HardwareHash);
				}
				catch (Exception ex)
				{
					string msg = string.Format(Resources.Exceptions.ERR_INVALID_HW_HASH, type.FullName);
					msg += Environment.NewLine + ex.Message;
					throw new LicenseException(type, instance, msg);
				}
				// A hash that decrypts to any other text is rejected too.
				if (decryptedHash != BINDED_STRING_CONST)
				{
					string msg = string.Format(Resources.Exceptions.ERR_INVALID_HW_HASH, type.FullName, decryptedHash, license.HardwareHash);
					throw new LicenseException(type, instance, msg);
				}
			}
			else
			{
				// Elsewhere the hash must equal GetHardwareID's result, ignoring case;
				// VerifyLicense skips this check for an empty hash.
				if ((!string.IsNullOrEmpty(license.HardwareHash)) && (!license.HardwareHash.Equals(GetHardwareID(), StringComparison.InvariantCultureIgnoreCase)))
				{
					string msg = string.Format(Resources.Exceptions.ERR_INVALID_HW_HASH, type.FullName);
					throw new LicenseException(type, instance, msg);
				}
			}
		}
		
		//
		// Выполняет проверку группы продуктов
		//
		private void _VerifyProductGroup(License license, Type type, object instance, string licFile)
		{
			//
			// Ищем аттрибут, определяющий группу продуктов, к которой относится данный класс
			//
			string productGroup = null;
			// Only a ProductGroupAttribute declared directly on the type counts, and only the
			// first one is read.
			object[] pgAttribs = type.GetCustomAttributes(typeof(ProductGroupAttribute), false);
			if (pgAttribs.Length > 0) 
			{
				productGroup = (pgAttribs[0] as ProductGroupAttribute).Name;
			}

			//
			// Проверяем продуктовую группу лицензии на соответствие группы, к которой
			// относится лицензированный класс
			//
			if (productGroup != null) 
			{
				// Four cases: both groups null passes; equal names pass, compared
				// case-sensitively; a class group with a different or missing license group fails;
				// a license group on a class without one fails.
				if (license.ProductGroup != productGroup)
					throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_INVALID_PRODUCT_GROUP, licFile, productGroup));
			} 
			else if (license.ProductGroup != null) 
			{
				throw new LicenseException(type, instance, string.Format(LicenseErrors.ERR_NO_PRODUCT_GROUP_IN_CLASS, licFile, type.FullName));
			}
		}
		
		//-------------------------------------------------------
	}
}
