/*
 * Loads licence files, checks their RSA signatures, merges the valid ones into one lazily built
 * shared licence, and lets callers check that a component is licensed and not expired. The
 * Instance getter finds every file matching the name pattern from the application base directory
 * up to the drive root. It reads each file with FromFile and keeps it only if VerifySignature
 * succeeds. Signing builds the same byte string with GetBytesToSign, signs its hash with a private
 * key, and writes Sign back into the file. ValidateComponent then reads only Instance.Components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;


namespace Cylevo.Sys.Protect
{
    /// <summary>
    /// Класс лицензии
    /// </summary>
    [Serializable]
    public class License

    {
        /// <summary>
        /// Имя файла лицензии
        /// </summary>
        [XmlIgnore]
        public static string LicenseFileName { get; set; } = LIC_FILE_NAME;


        /// <summary>
        /// Единственный экземпляр лицензии
        /// </summary>
        [XmlIgnore] private static License _instance;

        [XmlIgnore] private List<License> _licenses = new List<License>();

        /// <summary>
        /// Идентификатор лицензируемого объекта
        /// </summary>
        [XmlElement(Order = 1)]
        public string Contract { get; set; }

        /// <summary>
        /// Площадь лицензии
        /// </summary>
        [XmlElement(Order = 2)]
        public string AreaName { get; set; }

        /// <summary>
        /// Полигон
        /// </summary>
        [XmlElement(Order = 3)]
        public string AreaWKT { get; set; }


        /// <summary>
        /// Частичные лицензии
        /// </summary>
        [XmlArray("Components", Order = 4), XmlArrayItem("Component")]
        public List<Component> Components { get; private set; }

        /// <summary>
        /// Объединение лицензий
        /// </summary> 
        public void Union(License license)
        {
            // Contract strings are joined, for example "A" and "B" give "A, B". Components are
            // appended with duplicates kept. AreaWKT, AreaName, Sign and LicenceFilePath stay
            // those of the licence that receives the union.
            Contract += ", " + license.Contract;
            Components.AddRange(license.Components);
        }

        /// <summary>
        /// Components starts as an empty list, so a licence built here can be enumerated or unioned
        /// without a null check.
        /// </summary>
        private License()
        {
            Components = new List<Component>();
        }

        private static object _lockObject = new object();

        /// <summary>
        /// Лицензия
        /// </summary>
        public static License Instance
        {
            get
            {
                // The lock lets only one thread scan and verify files while _instance is still
                // null. The check-then-create sequence must stay inside it.
                lock (_lockObject)
                {
                    // Если объект не создан, то создаём его.
                    if (_instance == null)
                    {
                        // The pattern is relative, so the list holds matches from the base
                        // directory first, followed by matches from each parent in turn.
                        var files = GetLicenseFiles(LicenseFileName, null);
                        if (!files.Any())
                        {
                            // With no files at all, a placeholder with no components is stored.
                            // ValidateComponent then reports a missing component rather than a
                            // missing file.
                            _instance = new License()
                            {
                                Contract = "Отсутствует", AreaName = "Отсутствует", AreaWKT = "POLYGON EMPTY"
                            };
                        }
                        else
                        {
                            // Walking backwards lets RemoveAt run without shifting entries not yet
                            // visited. It also means the file nearest the drive root becomes the
                            // base licence and files nearer the application are unioned into it.
                            for (int i = files.Count - 1; i >= 0; i--)
                            {
                                var file = files[i];
                                var license = FromFile(file);

                                // A file that cannot be read (null) and a file whose signature
                                // fails are both dropped with the same warning.
                                var verifySignature = license == null || !license.VerifySignature();
                                if (verifySignature)
                                {
                                    files.RemoveAt(i);
                                    Trace.TraceWarning($"Нарушена цифровая подпись у файла лицензии {file}'");
                                }
                                else if (_instance == null)
                                    _instance = license;
                                else _instance.Union(license);
                            }
                        }
                    }
                }

                // If every file failed, _instance is still null, so this returns null and the next
                // access scans the disk again.
                return _instance;
            }
        }


        /// <summary>
        /// Returns null instead of throwing, logging the reason. The caller treats that the same as
        /// a bad signature.
        /// </summary>
        private static License FromFile(string fileName)
        {
            License lic;
            try
            {
                // A relative name is tried against the current directory first, then against the
                // directory of the assembly's CodeBase. Rooted paths from GetLicenseFiles skip
                // this step.
                if (!Path.IsPathRooted(fileName))
                {
                    var path = Path.Combine(Directory.GetCurrentDirectory(), fileName);
                    if (!File.Exists(path))
                    {
                        Uri uri = new Uri(typeof(License).Assembly.CodeBase);
                        path = Path.Combine(Path.GetDirectoryName(uri.LocalPath), fileName);
                    }

                    fileName = path;
                }

                // SearchUp may return a file with the same name from an ancestor directory rather
                // than the exact path built above.
                fileName = SearchUp(fileName);
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new FileNotFoundException("Не найден файл с лицензией '" + Path.GetFileName(fileName) +
                                                    "'! Если он присутствует, то проверьте права на чтение для пользователя " +
                                                    WindowsIdentity.GetCurrent().Name);
                }
                

                var ser = new XmlSerializer(typeof(License));
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    lic = (License) ser.Deserialize(fs);
                    lic.LicenceFilePath = fileName;
                    // Each component receives the licence-level polygon after deserialisation.
                    lic.Components.ForEach(component => { component.AreaWKT = lic.AreaWKT; });
                }
            }
            catch (FileNotFoundException e)
            {
                Trace.TraceError(e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.TraceError("Нарушена структура или целостность файла лицензии! (" + e.Message + ")");
                return null;
            }

            return lic;
        }

        /// <summary>
        /// Recurses one directory up at a time, keeping the file name. For C:\a\b\x.lic it tries
        /// C:\a\b\x.lic, then C:\a\x.lic, then returns null, because the next parent equals the
        /// root; a file in the root itself is never checked.
        /// </summary>
        private static string SearchUp(string path)
        {
            if (File.Exists(path))
            {
                return path;
            }

            return (Directory.GetParent(Path.GetDirectoryName(path)).FullName == Path.GetPathRoot(path))
                ? null
                : SearchUp(Path.Combine(Directory.GetParent(Path.GetDirectoryName(path)).FullName,
                    Path.GetFileName(path)));
        }

        /// <summary>
        /// Signed content is AreaWKT followed, for each component in order, by Code and ExpiredDate
        /// as yyyy-MM-dd. Contract and AreaName are not covered, but reordering components,
        /// changing a code or a date, or changing the polygon breaks the signature.
        /// </summary>
        private byte[] GetBytesToSign()
        {
            //загоняем в хэш код, КВ дату и номер заявки
            var codec = new UTF8Encoding();
            string strTotal = this.AreaWKT;

            foreach (var item in Components)
            {
                strTotal += item.Code;
                strTotal += item.ExpiredDate.ToString("yyyy-MM-dd");
            }

            return codec.GetBytes(strTotal);
        }

        /// <summary>
        /// The public key comes from the embedded resource "Cylevo.Sys.Protect.PublicKey.xml". If
        /// the resource stream is null, csp keeps the key it was created with, and a file signed
        /// with the real private key will not verify.
        /// </summary>
        private bool VerifySignature()
        {
            RSACryptoServiceProvider csp;
            try
            {
                csp = new RSACryptoServiceProvider();
                using (Stream stream = typeof(License).Assembly.GetManifestResourceStream(typeof(License).Namespace + ".PublicKey.xml"))
                {
                    if (stream != null)
                    {
                        using (StreamReader stream2 = new StreamReader(stream))
                        {
                            csp.FromXmlString(stream2.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false; //если вдруг откуда-то исчез PublicKey.xml
            }

            //вычисляем хэш для проверки подписи
            var bytesToSign = GetBytesToSign();
            var sha1 = new SHA1CryptoServiceProvider();
            var bytesHash = sha1.ComputeHash(bytesToSign);

            //проверяем подпись
            try
            {
                // A null or non-Base64 Sign throws here and is turned into false. The OID passed
                // must match the one used in SignLicFile and the hash computed above.
                var bytesSign = Convert.FromBase64String(Sign);
                return csp.VerifyHash(bytesHash, "1.3.14.3.2.26", bytesSign);
            }
            catch
            {
                Trace.TraceWarning("Нарушена цифровая подпись в файле лицензии!");
                return false;
            }
        }

        /// <summary>
        /// Parses an RSAKeyValue XML document into RSAParameters by element name and imports it
        /// into rsa. Empty elements become null, unknown elements are ignored, and any other root
        /// element throws.
        /// </summary>
        private void FromXmlString(RSA rsa, string xmlString)
        {
            RSAParameters parameters = new RSAParameters();

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(xmlString);

            if (doc.DocumentElement.Name.Equals("RSAKeyValue"))
            {
                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Modulus":
                            parameters.Modulus = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "Exponent":
                            parameters.Exponent = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "P":
                            parameters.P = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "Q":
                            parameters.Q = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "DP":
                            parameters.DP = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "DQ":
                            parameters.DQ = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "InverseQ":
                            parameters.InverseQ = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "D":
                            parameters.D = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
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
        /// Найти файл лицензии вверх по дереву
        /// </summary>
        public static string FindLicenseFile(string fileName)
        {
            // Uses the same resolution as FromFile, but returns null instead of throwing when
            // nothing is found up the tree.
            if (!Path.IsPathRooted(fileName))
            {
                var path = Path.Combine(Directory.GetCurrentDirectory(), fileName);
                if (!File.Exists(path))
                {
                    Uri uri = new Uri(typeof(License).Assembly.CodeBase);
                    path = Path.Combine(Path.GetDirectoryName(uri.LocalPath), fileName);
                }

                fileName = path;
            }

            fileName = SearchUp(fileName);
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            

            return fileName;
        }


        /// <summary>
        /// Найти файл лицензии вверх по дереву
        /// </summary>
        public static List<string> GetLicenseFiles(string fileName, string currentDir = null)
        {
            List<string> licenseFiles;
            if (!Path.IsPathRooted(fileName))
            {
                // For a relative pattern, this directory is searched and then each parent
                // recursively until Parent is null. Unlike SearchUp, the root directory is
                // included.
                DirectoryInfo dir = new DirectoryInfo(currentDir ?? AppDomain.CurrentDomain.BaseDirectory);
                licenseFiles = dir.GetFiles(fileName).Select(info => info.FullName).ToList();
                if(dir.Parent!=null)
                    licenseFiles.AddRange(GetLicenseFiles(fileName,dir.Parent.FullName));
            }
            else if (!File.Exists(fileName))
            {
                // A rooted name that does not exist as a file is used as a search pattern in the
                // assembly's CodeBase directory, without walking upward.
                Uri uri = new Uri(typeof(License).Assembly.CodeBase);
                var dir = new DirectoryInfo(Path.GetDirectoryName(uri.LocalPath));
                licenseFiles = dir.GetFiles(fileName).Select(info => info.FullName).ToList();
            }
            else  licenseFiles=new List<string>(){fileName};

            return licenseFiles;
        }


        #region methodsForCylevoLM

        /// <summary>
        /// Создает новый экземпляр класса 
        /// </summary>
        public static void CreateNewInstance()
        {
            // Replaces the shared licence without the lock and without reading files. The new
            // instance has no components, so ValidateComponent rejects every code until this is
            // replaced.
            _instance = new License();
        }


        /// <summary>
        /// Один из способов подписать контракт - подписывание непосредственно скриптом с указанием публичного и закрытого ключей. 
        /// Данный метод подписывает библиотеку по загруженным в контейнер ключами.
        /// </summary>
        [Obsolete("Не работает, т.к. не знаю как сохранить snk в контейнер")]
        public static void CreateSignatureFromContainer(string licFileName)
        {
            if (licFileName == null)
            {
                throw new ArgumentNullException("Не указан путь к файлу с лицензией");
            }

            //получаем храним. RSA-ключи, загруженные в контейнер
            CspParameters csp = new CspParameters();
            // UseExistingKey makes construction fail if no container with this name exists. Any
            // failure, including one inside SignLicFile, is rethrown with one fixed message.
            csp.KeyContainerName = "Cylevo";
            csp.Flags = CspProviderFlags.UseExistingKey;
            try
            {
                RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(csp);
                SignLicFile(licFileName, rsaCsp);
                rsaCsp.Clear();
            }
            catch (Exception e)
            {
                throw new Exception("Не найден контейнер RSA! Запустите подписывание с указанием файла snk.");
            }
        }

        /// <summary>
        /// Returns silently if the file cannot be loaded. Otherwise it overwrites licFileName with
        /// the re-serialised licence carrying the new Sign.
        /// </summary>
        private static void SignLicFile(string licFileName, RSACryptoServiceProvider rsaCsp)
        {
            //загружаем файл КВ, объект с информацией о лицензиях
            var lic = FromFile(licFileName);
            if (lic == null)
            {
                return;
            }


            //загоняем в хэш код, КВ дату и номер заявки
            var bytesToSign = lic.GetBytesToSign();

            //вычисляем хэш
            var sha1 = new SHA1CryptoServiceProvider();
            // The hash is taken over the same bytes that VerifySignature rebuilds, so the two
            // methods must keep the same field order and date format.
            var bytesHash = sha1.ComputeHash(bytesToSign);

            //подписываем
            lic.Sign = Convert.ToBase64String(rsaCsp.SignHash(bytesHash, "1.3.14.3.2.26"));

            //сериализуем объект обратно в файл
            XmlSerializer ser = new XmlSerializer(typeof(License));
            // StreamWriter truncates the target file. LicenceFilePath is XmlIgnore and is not
            // written.
            using (StreamWriter writer = new StreamWriter(licFileName))
            {
                ser.Serialize(writer, lic);
            }
        }


        /// <param name="snkFileName">Полный путь к файлу с закрытым ключом (полученным с помощью sn.exe -Tp или sn.exe -Tp) </param>
        /// <param name="licFileName">Полный путь к файлу лицензии</param>
        public static void CreateSignatureFromSnk(string licFileName, string snkFileName)
        {
            if (snkFileName == null)
            {
                throw new ArgumentNullException("Не указан путь к файлу с закрытым ключом");
            }

            if (licFileName == null)
            {
                throw new ArgumentNullException("Не указан путь к файлу с лицензией");
            }

            byte[] bytesSnk = null;

            using (var fileStream =
                new FileStream(snkFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new BinaryReader(fileStream))
                {
                    // The whole key file is read into memory, and the cast to int limits the size
                    // to int.MaxValue bytes.
                    bytesSnk = reader.ReadBytes((int) fileStream.Length);
                }
            }

            if (bytesSnk == null)
            {
                throw new Exception("Неверный SNK файл.");
            }

            var rsaCsp = new RSACryptoServiceProvider();
            // ImportCspBlob expects the bytes to be a CSP key blob that includes the private key,
            // since SignHash needs it.
            rsaCsp.ImportCspBlob(bytesSnk); //или CspProviderFlags.UseArchivableKey
            SignLicFile(licFileName, rsaCsp);
            rsaCsp.Clear();
        }

        #endregion


        /// <summary>
        /// Set only by FromFile. For a merged instance, it holds the path of the first valid file
        /// processed, the one nearest the root.
        /// </summary>
        [XmlIgnore]
        public string LicenceFilePath { get; private set; }

        /// <summary>
        /// Подпись
        /// </summary>
        [XmlElement(Order = 5)]
        public string Sign { get; set; }

        /// <summary>
        /// Wildcard pattern for DirectoryInfo.GetFiles, for example it matches cylevo.main.lic.
        /// </summary>
        private const string LIC_FILE_NAME = "cylevo.*.lic";

        #region methodsForRest

        /// <summary>
        /// Валидация компонента
        /// </summary>
        /// <param name="componentCode">Код компонента</param>
        public static void ValidateComponent(string componentCode)
        {
            // Instance is null only when matching files existed but none passed loading and
            // signature checks.
            if(Instance==null)
            throw new UnauthorizedAccessException("Файл лицензии cylevo.*.lic не обнаружен.");

            // Codes are compared case-insensitively with the invariant culture, so "gis" matches
            // "GIS".
            if (!Instance.Components.Any(a => a.Code.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase)))
                throw new UnauthorizedAccessException($"Отсутствует лицензия на компонент с кодом '{componentCode}'.");

            // After Union the same code may appear more than once, and one entry expiring at or
            // after the current local time is enough.
            if (!Instance.Components.Any(a =>
                a.Code.Equals(componentCode, StringComparison.InvariantCultureIgnoreCase) &&
                a.ExpiredDate >= DateTime.Now))
                throw new UnauthorizedAccessException($"Период действия лицензии на компонент с кодом '{componentCode}' истёк.");
        }

        #endregion
    }
}
