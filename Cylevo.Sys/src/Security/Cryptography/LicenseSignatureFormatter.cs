using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Cylevo.Sys.Security.Cryptography
{
	/// <summary>
	/// Вспомогательный класс для работы с ЭЦП лицензионных файлов
	/// </summary>
	public sealed class LicenseSignatureFormatter
	{
		private LicenseSignatureFormatter()
		{
		}

		/// <summary>
		/// Формирование ЭЦП лицензии
		/// </summary>
		/// <param name="rawLicense">Лицензия, сформированная в бинарном формате</param>
		/// <param name="snkFileName">Путь к файлу snk с закрыторым ключом</param>
		/// <returns>ЭЦП лицензии</returns>
		public static byte[] CreateSignature(byte[] rawLicense, string snkFileName)
		{
			if(snkFileName == null)
			{
				throw new ArgumentNullException("Не указан путь к файлу с закрытым ключом");
			}

			// Получаем файл ключей
			byte[] keysBlob = null;
			using(FileStream fs = new FileStream(snkFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using(BinaryReader br = new BinaryReader(fs))
				{
					// Reads the whole .snk file, which holds both the private and the public key
					// in CSP blob form.
					keysBlob = br.ReadBytes((int)fs.Length);
				}
			}

			if(keysBlob == null)
			{
				throw new Exception("Неверный SNK файл.");
			}
				
			// создаем параметры CSP
			CspParameters cspParams = new CspParameters();
			// 2 selects the key pair reserved for signing in the CSP.
			cspParams.KeyNumber = 2;
			// используем ключ для формирования цифровой подписи
			RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(1024, cspParams);
			// импортируем параметры ключа
			rsaCsp.ImportCspBlob(keysBlob);

			SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();
			// A null rawLicense makes ComputeHash throw an ArgumentNullException.
			byte[] hash = hasher.ComputeHash(rawLicense);
			
			// Produces a PKCS#1 SHA-1 signature. For a 1024-bit key it is 128 bytes long.
			return rsaCsp.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));
		}

		/// <summary>
		/// Проверка ЭЦП лицензии
		/// </summary>
		/// <param name="rawLicense">Лицензия, сформированная в бинарном формате</param>
		/// <param name="signature">Цифровая подпись, сформированная с помощью RSA</param>
		/// <param name="keyAssembly">Сборка с публичными ключами</param>
		/// <returns>Возвращает True, если лицензия была подписана по ЭЦП и цифровая 
		/// подпись не была нарушена (то есть лицензия валидна), иначе False.</returns>
		public static bool VerifySignature(byte[] rawLicense, byte[] signature, Assembly keyAssembly)
		{
			RSACryptoServiceProvider rsaCsp = null;
			CspParameters cspParams=new CspParameters();
			cspParams.KeyNumber = 2;
			try
			{
				// If the assembly has no strong name, this array is empty and the copy below
				// throws. The catch then turns that into false.
				byte[] keysBlob = keyAssembly.GetName().GetPublicKey();

				byte[] token = new byte[148];
				// A strong-name public key starts with a 12-byte header. The next 148 bytes are
				// the CSP public-key blob for a 1024-bit RSA key (8 + 12 + 128 modulus bytes).
				Buffer.BlockCopy(keysBlob, 12, token, 0, 148);
     
				// создаем параметры CSP
				// используем ключ для верификации цифровой подписи
				rsaCsp = new RSACryptoServiceProvider(1024,cspParams);
				// импортируем параметры ключа
				rsaCsp.ImportCspBlob(token);
			}
			catch(Exception)
			{
				// A null assembly or a key that cannot be imported counts as an invalid signature,
				// not an error.
				return false;
			}

			// Only key loading is inside the try. A null rawLicense or signature therefore throws
			// instead of returning false.
			SHA1CryptoServiceProvider hasher = new SHA1CryptoServiceProvider();
			// вычисляем хеш файла лицензии
			byte[] hash = hasher.ComputeHash(rawLicense);
			// проверяем цифровую подпись
			return rsaCsp.VerifyHash(hash,CryptoConfig.MapNameToOID("SHA1"),signature);
		}
	}
}
