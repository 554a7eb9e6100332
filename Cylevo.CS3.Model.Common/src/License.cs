/*
 * Loads, checks and merges XML license files, and signs them. On first use, Instance builds one
 * cached license: GetLicenseFiles lists the matching files and FromFile deserializes each one.
 * VerifySignature then checks each file's RSA signature over the GetBytesToSign bytes against a
 * public key embedded in the assembly, and Union merges the valid files. ValidateComponent reads
 * that cached instance to allow or refuse a component code. The signing methods sign the same
 * bytes with a private key and rewrite the file, so GetBytesToSign must stay the same on both
 * sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.CSharp.RuntimeBinder;

namespace Cylevo.CS3.Model.Common
{
	///<summary>
	/// License to use Data Processing components.
	///</summary>
	[Serializable]
	public class License
	{
		///<summary>
		/// Lincens file path. 
		///</summary>
		[XmlIgnore]
		public static string LicenseFileName { get; set; } = "Cylevo.CS3.License*.xml";

		private const string LIC_FILE_NAME = "Cylevo.CS3.License*.xml";
		private const string CONTAINER_NAME = "CylevoLicense";

		/// <summary>
		/// Only AreaWKT and the components feed the signed bytes, so Contract and AreaName are not
		/// covered by Sign.
		/// </summary>
		[XmlElement(Order = 1)]
		public string Contract { get; set; }
		[XmlElement(Order = 2)]
		public string AreaName { get; set; }
		[XmlElement(Order = 3)]
		public string AreaWKT { get; set; }
		/// <summary>
		/// The constructor creates this list, and because the setter is private, the XML serializer
		/// fills that existing list.
		/// </summary>
		[XmlArray("Components", Order = 4), XmlArrayItem("Component")]
		public List<LicenseComponent> Components { get; private set; }
		[XmlElement(Order = 5)]
		public string Sign { get; set; }

		[XmlIgnore]
		public string LicenceFilePath { get; private set; }

		[XmlIgnore] private static License _instance;
		[XmlIgnore] private List<License> _licenses = new List<License>();
		/// <summary>
		/// Built once and then returned as is, so later changes to the files are not seen. If no
		/// file verifies, _instance stays null and the next access scans again.
		/// </summary>
		public static License Instance
		{
			get
			{
				if (_instance != null) return _instance;

				var files = GetLicenseFiles(LicenseFileName);
				if (files.Count == 0)
				{
					// With no files, the license gets placeholder text, an empty polygon and no
					// components, so ValidateComponent refuses every code.
					_instance = new License { Contract = "Отсутствует", AreaName = "Отсутствует", AreaWKT = "POLYGON EMPTY" };
				}
				else
				{
					// Walks backwards so that RemoveAt(i) does not shift entries not yet visited,
					// and the last valid file in the list becomes the base. Example: for files [a,
					// b, c] with b invalid, c becomes the base, b is removed and a is merged,
					// giving Contract "c, a" for those contracts.
					for (int i = files.Count - 1; i >= 0; i--)
					{
						var fileName = files[i];
						var license = FromFile(fileName);
						// FromFile returns null on any read or parse error, and that case is
						// logged with the same warning as a failed signature.
						if (license == null || !license.VerifySignature())
						{
							files.RemoveAt(i);
							System.Diagnostics.Trace.TraceWarning($"Нарушена цифровая подпись у файла лицензии {fileName}'");
						}
						else
						{
							if (_instance == null)
								_instance = license;
							else
								_instance.Union(license);
						}
					}
				}

				return _instance;
			}
		}

		private License()
		{
			Components = new List<LicenseComponent>();
		}

		/// <summary>
		/// Resolves a relative name against the current directory, falling back to the assembly's
		/// directory, then lets SearchUp try parent directories. Any failure is traced and returns
		/// null.
		/// </summary>
		private static License FromFile(string fileName)
		{
			try
			{
				if (!Path.IsPathRooted(fileName))
				{
					var fn = Path.Combine(Directory.GetCurrentDirectory(), fileName);
					if (!File.Exists(fn))
					{
						var p = new Uri(typeof(License).Assembly.CodeBase);
						fn = Path.Combine(Path.GetDirectoryName(p.LocalPath), fileName);
					}
					fileName = fn;
				}

				fileName = SearchUp(fileName);

				// SearchUp found nothing. The exception thrown here is caught by the first handler
				// below and only traced.
				if (string.IsNullOrEmpty(fileName))
				{
					throw new FileNotFoundException($"Не найден файл с лицензией '{Path.GetFileName(fileName)}'! Если он присутствует, то проверьте права на чтение для пользователя {System.Security.Principal.WindowsIdentity.GetCurrent().Name}");
				}

				var serializer = new XmlSerializer(typeof(License));
				using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					var lic = (License)serializer.Deserialize(fs);
					lic.LicenceFilePath = fileName;
					// The area is stored once per file and is not serialized on components, so
					// each component gets a copy here.
					lic.Components.ForEach(component => component.AreaWKT = lic.AreaWKT);
					return lic;
				}
			}
			catch (FileNotFoundException fnfex)
			{
				System.Diagnostics.Trace.TraceError(fnfex.Message);
				return null;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError($"Нарушена структура или целостность файла лицензии! ({ex.Message})");
				return null;
			}
		}

		/// <summary>
		/// Returns path if that file exists; otherwise it retries the same file name one directory
		/// higher. Example: a missing C:\a\b\f.xml leads to C:\a\f.xml, and since the parent of
		/// C:\a is the root, the search returns null without checking the root.
		/// </summary>
		private static string SearchUp(string path)
		{
			if (File.Exists(path))
				return path;

			if (Directory.GetParent(Path.GetDirectoryName(path)).FullName == Path.GetPathRoot(path))
			{
				return null;
			}

			return SearchUp(Path.Combine(Directory.GetParent(Path.GetDirectoryName(path)).FullName, Path.GetFileName(path)));
		}

		/// <summary>
		/// Concatenates AreaWKT with each component's code and its expiry formatted as yyyy-MM-dd,
		/// in list order, then encodes the result as UTF-8. Changing the order or any component
		/// changes the bytes and breaks the signature.
		/// </summary>
		private byte[] GetBytesToSign()
		{
			var encoding = new UTF8Encoding();
			var data = AreaWKT;
			foreach (var item in Components)
				data += item.Code + item.ExpiredDate.ToString("yyyy-MM-dd");
			return encoding.GetBytes(data);
		}

		/// <summary>
		/// Any failure while loading the key or decoding Sign returns false instead of throwing.
		/// </summary>
		private bool VerifySignature()
		{
			RSACryptoServiceProvider rsaCsp;
			byte[] signedBytes;

			try
			{
				//Read public key
				rsaCsp = new RSACryptoServiceProvider();
				using (var stream = typeof(License).Assembly.GetManifestResourceStream(typeof(License).Namespace + ".LicensePublicKey.xml"))
				{
					if (stream != null)
						using (StreamReader reader = new StreamReader(stream))
						{
							rsaCsp.FromXmlString(reader.ReadToEnd());
						}
				}
			}
			catch (Exception)
			{
				// bad public key
				return false;
			}


			//Hash document
			var bytesToVerify = GetBytesToSign();
			var sha1Csp = new SHA1CryptoServiceProvider();
			byte[] hashBytes = sha1Csp.ComputeHash(bytesToVerify);

			try
			{
				// A null or malformed Sign throws here and is reported as a broken signature.
				signedBytes = Convert.FromBase64String(Sign);
				// This OID names SHA-1, matching the hash computed above and the one used by
				// SignLicFile.
				return rsaCsp.VerifyHash(hashBytes, "1.3.14.3.2.26", signedBytes);
			}
			catch
			{
				System.Diagnostics.Trace.TraceWarning("Нарушена цифровая подпись в файле лицензии!");
				return false;
			}
		}

		/// <summary>
		/// Fills RSAParameters from an RSAKeyValue document by element name. Empty elements become
		/// null, unknown elements are ignored and any other root element throws.
		/// </summary>
		private void FromXmlString(RSA rsa, string xmlString)
		{
			RSAParameters parameters = new RSAParameters();

			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(xmlString);

			if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue"))
			{
				foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
				{
					switch (node.Name)
					{
						case "Modulus": parameters.Modulus = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "Exponent": parameters.Exponent = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "P": parameters.P = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "Q": parameters.Q = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "DP": parameters.DP = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "DQ": parameters.DQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "InverseQ": parameters.InverseQ = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
						case "D": parameters.D = string.IsNullOrEmpty(node.InnerText) ? null : Convert.FromBase64String(node.InnerText); break;
					}
				}
			}
			else
			{
				throw new Exception("Invalid XML RSA key.");
			}

			rsa.ImportParameters(parameters);
		}

		/// <summary>
		/// Appends the other contract after ", " and adds its components, while area, name and Sign
		/// keep this instance's values. Duplicate codes are kept, and each component keeps the
		/// AreaWKT of its own file.
		/// </summary>
		public void Union(License license)
		{
			Contract += ", " + license.Contract;
			Components.AddRange(license.Components);
		}

		/// <summary>
		/// Uses the same path resolution as FromFile but does not read the file, returning the
		/// found path or null.
		/// </summary>
		public static string FindLicenseFile(string fileName)
		{
			if (!Path.IsPathRooted(fileName))
			{
				var fn = Path.Combine(Directory.GetCurrentDirectory(), fileName);
				if (!File.Exists(fn))
				{
					var p = new Uri(typeof(License).Assembly.CodeBase);
					fn = Path.Combine(Path.GetDirectoryName(p.LocalPath), fileName);
				}
				fileName = fn;
			}
			fileName = SearchUp(fileName);
			if (string.IsNullOrEmpty(fileName))
				return null;
			return fileName;
		}

		/// <summary>
		/// A rooted name with wildcards matches only in its own directory, and a rooted existing
		/// file is returned alone. A relative name is matched in currentDir and then, through
		/// recursion, in every ancestor up to the root, nearest directory first.
		/// </summary>
		public static List<string> GetLicenseFiles(string fileName, string currentDir = null)
		{
			List<string> list;
			if (Path.IsPathRooted(fileName))
			{
				var dir = Path.GetDirectoryName(fileName);
				if (fileName.Contains("*") || fileName.Contains("?"))
				{
					var di1 = new DirectoryInfo(dir);
					list = di1.GetFiles(Path.GetFileName(fileName)).Select(info => info.FullName).ToList();
				}
				else if (!File.Exists(fileName))
				{
					var p = new Uri(typeof(License).Assembly.CodeBase);
					var di1 = new DirectoryInfo(Path.GetDirectoryName(p.LocalPath));
					list = di1.GetFiles(fileName).Select(info => info.FullName).ToList();
				}
				else
					list = new List<string> { fileName };
			}
			else
			{
				// Only the first call chooses the start directory: the process current directory
				// on Unix, otherwise the AppDomain base directory.
				currentDir = currentDir ?? (Environment.OSVersion.Platform == PlatformID.Unix ? Environment.CurrentDirectory : AppDomain.CurrentDomain.BaseDirectory);
				var di = new DirectoryInfo(currentDir);
				list = di.GetFiles(fileName).Select(info => info.FullName).ToList();
				if (di.Parent != null)
					list.AddRange(GetLicenseFiles(fileName, di.Parent.FullName));
			}
			return list;
		}

		/// <summary>
		/// Replaces the cache with an empty license, so Instance skips the file scan and
		/// ValidateComponent refuses every code.
		/// </summary>
		public static void CreateNewInstance()
		{
			_instance = new License();
		}

		/// <summary>
		/// Uses the existing key container named "Cylevo", and UseExistingKey makes the constructor
		/// fail instead of creating a new key.
		/// </summary>
		[Obsolete("Не работает, т.к. не знаю как сохранить snk в контейнер")]
		public static void CreateSignatureFromContainer(string licFileName)
		{
			if (licFileName == null)
				throw new ArgumentNullException("Не указан путь к файлу с лицензией");

			//create cryptographic service provider (CSP) from the ContainerName
			var cp = new CspParameters();
			cp.KeyContainerName = "Cylevo";
			cp.Flags = CspProviderFlags.UseExistingKey;

			try
			{
				var rsaCsp = new RSACryptoServiceProvider(cp);
				SignLicFile(licFileName, rsaCsp);
				rsaCsp.Clear();
			}
			catch (Exception)
			{
				// Every exception from the block, including errors while reading or writing the
				// license, surfaces as this one message.
				throw new Exception("Не найден контейнер RSA! Запустите подписывание с указанием файла snk.");
			}
		}

		/// <summary>
		/// Loads through FromFile, signs the SHA-1 hash of GetBytesToSign, stores the result as
		/// Base64 in Sign and serializes the whole license back to licFileName.
		/// </summary>
		private static void SignLicFile(string licFileName, RSACryptoServiceProvider rsaCsp)
		{
			var license = FromFile(licFileName);
			// An unreadable license is skipped silently, because FromFile has already traced the
			// error.
			if (license == null) return;
			var bytesToSign = license.GetBytesToSign();
			var sha1Csp = new SHA1CryptoServiceProvider();
			var hashBytes = sha1Csp.ComputeHash(bytesToSign);
			license.Sign = Convert.ToBase64String(rsaCsp.SignHash(hashBytes, "1.3.14.3.2.26"));

			var xmlSerializer = new XmlSerializer(typeof(License));
			using (var sw = new StreamWriter(licFileName))
				xmlSerializer.Serialize(sw, license);
		}

		/// <summary>
		/// Reads the whole .snk file as a CSP key blob, which must hold a private key for SignHash
		/// to succeed.
		/// </summary>
		public static void CreateSignatureFromSnk(string licFileName, string snkFileName)
		{
			if (snkFileName == null)
				throw new ArgumentNullException("Не указан путь к файлу с закрытым ключом");
			if (licFileName == null)
				throw new ArgumentNullException("Не указан путь к файлу с лицензией");
			byte[] privateBlob = null;
			using (var fs = new FileStream(snkFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var br = new BinaryReader(fs))
			{
				privateBlob = br.ReadBytes((int)fs.Length);
			}
			if (privateBlob == null)
				throw new Exception("Неверный SNK файл.");
			var rsaCsp = new RSACryptoServiceProvider();
			rsaCsp.ImportCspBlob(privateBlob);
			SignLicFile(licFileName, rsaCsp);
			rsaCsp.Clear();
		}

		/// <summary>
		/// Passes only if the cached license has a component whose code matches, ignoring case, and
		/// whose ExpiredDate is not before now. Among duplicates from merged files, one unexpired
		/// copy is enough.
		/// </summary>
		public static void ValidateComponent(string componentCode)
		{
			// Reading Instance here triggers the scan on first use, and a null Instance means no
			// file verified.
			if (Instance == null
				|| !Instance.Components.Any(a => a.Code.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase))
				|| !Instance.Components.Any(a => a.Code.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase) && a.ExpiredDate >= DateTime.Now))
			{
				throw new UnauthorizedAccessException($"Компонент с кодом '{componentCode}' не лицензирован для работы!");
			}
		}
	}

	[Serializable]
	public class LicenseComponent
	{
		public LicenseComponent()
		{
			// A component without an ExpiredDate attribute keeps MaxValue and never expires.
			ExpiredDate = DateTime.MaxValue;
		}

		[XmlAttribute]
		public string Code { get; set; }
		/// <summary>
		/// Stored as xs:date, so the value is midnight of that day, and the component fails
		/// ValidateComponent once that day begins.
		/// </summary>
		[XmlAttribute(DataType = "date")]
		public DateTime ExpiredDate { get; set; }
		[XmlAttribute]
		public string Name { get; set; }
		[XmlIgnore]
		public string AreaWKT { get; set; }
	}
}
