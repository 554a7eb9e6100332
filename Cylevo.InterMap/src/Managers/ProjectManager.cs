/*
 * Converts a Project to and from a gzip-compressed byte block, and signs a user into a project
 * once it is open. ToDataBlock serializes the project with BinaryFormatter, encrypts the payload
 * and adds a checksum when FilePassword is set, and writes a small header around it. FromDataBlock
 * reads that layout back, checks the password and checksum, deserializes the payload, and restores
 * parent links with ChangeParents. OnOpen then marks everything clean and calls Login, which picks
 * CurrentAccount through RegistrationRequired. Both directions report progress through the static
 * counters allObjectsCount and serializedCount and the ActionProgress event, so overlapping
 * operations share one set of counters.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;
using Cylevo.Sys.Properties;
using Newtonsoft.Json;
using Cylevo.InterMap.Security;
using Cylevo.Diagnostics;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Управляет проектом.
	/// </summary>
	public static class ProjectManager
	{
		#region Static Members

		#region Constants

		/// <summary>
		/// Текущая версия проекта.
		/// </summary>
		private const int CURRENT_VERSION = 1;

		#endregion

		#region Private

		/// <summary>
		/// Устанавливает родителей некоторым объектам в списках объекта проекта.
		/// </summary>
		/// <param name="project"></param>
		private static void ChangeParents(Project project)
		{
			// Оключаем проверку доступа и события об изменениях.
			bool oldSecurityOff = SecurityManager.SecurityOff;
			try
			{
				// The caller's SecurityOff value was saved above, so the finally block puts back
				// whatever was there before rather than switching checks on.
				SecurityManager.SecurityOff = true;
				InterMapObject.SupressAllPropertyChanged();

				// Проставляем родителей у многих объектов.
				foreach (Storage storage in project.Storages)
				{
					// FromDataBlock calls this right after deserialization. Each nested object is
					// pointed back to its owner along these chains: Storage to Layer to
					// ObjectClass, Map to ThematicMap to ThematicLayer, plus the Map's Extents and
					// Scales, Symbol to Renderer, and the flat Groups and Accounts lists.
					storage.Parent = project;
					foreach (Layer layer in storage.Layers)
					{
						layer.Parent = storage;
						foreach (ObjectClass objectClass in layer.ObjectClasses)
						{
							objectClass.Parent = layer;
						}
					}
				}
				foreach (Map map in project.Maps)
				{
					map.Parent = project;
					foreach (ThematicMap thematicMap in map.ThematicMaps)
					{
						thematicMap.Parent = map;
						foreach (ThematicLayer thematicLayer in thematicMap.ThematicLayers)
						{
							thematicLayer.Parent = thematicMap;
						}
					}
					foreach (Extent extent in map.Extents)
					{
						extent.Parent = map;
					}
					foreach (Scale scale in map.Scales)
					{
						scale.Parent = map;
					}
				}
				foreach (Symbol symbol in project.Symbols)
				{
					symbol.Parent = project;
					foreach (Renderer renderer in symbol.Renderers)
					{
						renderer.Parent = symbol;
					}
				}
				foreach (Group group in project.Groups)
				{
					group.Parent = project;
				}
				foreach (Account account in project.Accounts)
				{
					account.Parent = project;
				}
			}
			finally
			{
				// Notifications are resumed first and security is restored second, which is the
				// reverse of the order in which they were switched off.
				InterMapObject.ResumeAllPropertyChanged();
				SecurityManager.SecurityOff = oldSecurityOff;
			}
		}

		/// <summary>
		/// Returns false as soon as the lengths differ; for example, {1,2} and {1,2,3} fail before
		/// any byte is compared. Both arrays must be non-null, because Length is read on each of
		/// them.
		/// </summary>
		private static bool ArraysEquals(byte[] array1, byte[] array2)
		{
			if (array1.Length != array2.Length)
			{
				return false;
			}
			for (int i = 0; i < array1.Length; i++)
			{
				if (array1[i] != array2[i])
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Clears the dirty flags with checks off, so the freshly loaded state counts as
		/// unmodified, and then signs in through Login. An AccessException from Login reaches the
		/// caller. On success the same instance that was passed in is returned.
		/// </summary>
		internal static Project OnOpen(Project project, string accountName, string password)
		{
			// Как будто только что была открыта.
			bool oldSecurityOff;
			oldSecurityOff = SecurityManager.SecurityOff;
			try
			{
				SecurityManager.SecurityOff = true;
				project.MarkAllClean();
			}
			finally
			{
				SecurityManager.SecurityOff = oldSecurityOff;
			}

			try
			{
				Login(project, accountName, password);
			}
			catch (AccessException)
			{
				project = null;
				throw;
			}

			return project;
		}

		/// <summary>
		/// Reads only the first two header fields that ToDataBlock writes, the Int32 version and
		/// then the Boolean password flag, and returns the flag without reading the payload. The
		/// version is read only to step past it.
		/// </summary>
		internal static bool _PasswordRequired(byte[] dataBlock)
		{
			MemoryStream decompressedStream = null;
			GZipStream zipStream = null;
			BinaryReader decompressedReader = null;
			try
			{
				decompressedStream = new MemoryStream(dataBlock);
				zipStream = new GZipStream(decompressedStream, CompressionMode.Decompress);
				decompressedReader = new BinaryReader(zipStream);

				int version = decompressedReader.ReadInt32();
				bool providedByPassword = decompressedReader.ReadBoolean();
				return providedByPassword;
			}
			finally
			{
				// Освобождаем ресурсы
				if (decompressedStream != null) decompressedStream.Close();
				if (zipStream != null) zipStream.Close();
				if (decompressedReader != null) decompressedReader.Close();
			}
		}

		/// <summary>
		/// Returns false when SecurityUsed is not true. It also returns false when the project has
		/// exactly one account whose hash equals the hash of an empty string, and in that case it
		/// sets that account as CurrentAccount as a side effect. Any other secured project (no
		/// accounts, several accounts, or one account with a real password) returns true, which
		/// tells Login that a name and password must be checked.
		/// </summary>
		internal static bool RegistrationRequired(Project project)
		{
			if (project.SecurityUsed == true)
			{
				// Временно снимаем защиту.
				SecurityManager.SecurityOff = true;
				int accountCount = project.Accounts.Count;
				SecurityManager.SecurityOff = false;

				// Если в проекте добавлена защита попом-вошлом.
				if (accountCount == 1)
				{
					// Временно снимаем защиту.
					bool oldValue = SecurityManager.SecurityOff; SecurityManager.SecurityOff = true;
					Account account = project.Accounts[0];
					string accountPasswordHash = account.PasswordHash;
					// Возвращаем защиту.
					SecurityManager.SecurityOff = oldValue;
					if (accountPasswordHash == SecurityManager.HashOf(string.Empty))
					{
						// Проходим в проект попом-вошлом.
						oldValue = SecurityManager.SecurityOff;
						try
						{
							SecurityManager.SecurityOff = true;
							project.CurrentAccount = account;
						}
						finally
						{
							// Возвращаем защиту.
							SecurityManager.SecurityOff = oldValue;
						}
						// Сюда регистрироваться не надо.
						return false;
					}
				}

				// Если регистрация не соответствует попом-вошлому.
				return true;
			}

			// Регистрация не требуется.
			return false;
		}

		/// <summary>
		/// Chooses CurrentAccount in one of three ways. When no registration is needed and
		/// SecurityEnabled is true, it takes the first account. When no registration is needed and
		/// security is disabled, it sets none. Otherwise it uses the account that FindAccount
		/// matches, which must be enabled and must belong to a group with Read permission.
		/// </summary>
		private static void Login(Project project, string accountName, string password)
		{
			if (RegistrationRequired(project) == false)
			{
				if (project.SecurityEnabled == true)
				{
					// Входим под первой учетной записью проекта.
					bool oldSecurityOff = SecurityManager.SecurityOff;
					try
					{
						SecurityManager.SecurityOff = true;
						project.CurrentAccount = project.Accounts[0];
					}
					finally
					{
						SecurityManager.SecurityOff = oldSecurityOff;
					}
				}
				else
				{
					project.CurrentAccount = null;
				}
				return;
			}

			// Нам необходимо зарегистрироваться.
			Account account = null;

			// Очищаем информацию о учетной записи в проекте.
			project.CurrentAccount = null;

			account = project.Accounts.FindAccount(accountName, password);
			
			// Нельзя входить с деактивированной учетной записью.
			if (account.Enabled == false)
			{
				throw new AccountDisabledException(accountName);
			}

			// Проверяем, существует ли хотя бы одна группа с правом на чтение.
			bool groupWithReadPermissionFound = false;
			// One group with Read permission is enough, and the loop stops at the first match. An
			// account with no groups fails the check and gets the exception below.
			foreach (Group group in account.Groups)
			{
				if (project.HasPermission(group, ActionType.Read))
				{
					groupWithReadPermissionFound = true;
					break;
				}
			}
			if (groupWithReadPermissionFound == false)
			{
				string msg = string.Format("Пользователь '{0}' не имеет прав на чтение проекта '{1}'.", account, project);
				throw new Exception(msg);
			}

			// Устанавливаем учетную запись в проекте.
			bool oldVal = SecurityManager.SecurityOff;
			try
			{
				SecurityManager.SecurityOff = true;
				project.CurrentAccount = account;
			}
			finally
			{
				SecurityManager.SecurityOff = oldVal;
			}
		}

		/// <summary>
		/// Uncompressed layout inside the gzip stream: Int32 version, Boolean password flag, Int32
		/// payload length, the payload bytes, then (only when a password is set) Int32 checksum
		/// length and the checksum bytes, and last the Int32 object count. For example, with no
		/// password and a 500-byte payload the stream is 4+1+4+500+4 = 513 bytes before
		/// compression.
		/// </summary>
		internal static byte[] ToDataBlock(Project project)
		{
			// The object total is the denominator for progress; each ObjectSerialized event then
			// adds one to serializedCount.
			int fullCount = project.GetAllObjects().Length;
			allObjectsCount = fullCount;
			serializedCount = 0;
			EventHandler serializ = InterMapObject_ObjectSerialized;
			InterMapObject.ObjectSerialized += serializ;
			byte[] projectObjectData;
			using (MemoryStream ms = new MemoryStream())
			{
				// Сериализация всего проекта.
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, project);
				projectObjectData = ms.ToArray();
			}
			// The handler is detached right after Serialize, so later serialization elsewhere does
			// not advance these counters.
			InterMapObject.ObjectSerialized -= serializ;
			// Any non-empty FilePassword turns on encryption. The checksum is then computed over
			// the encrypted bytes, which is why FromDataBlock checksums a copy taken before it
			// decrypts.
			bool projectProvideByPassword = (project.FilePassword != string.Empty ? true : false);
			if (projectProvideByPassword) projectObjectData = SecurityManager.EncryptData(projectObjectData, project.FilePassword);
			byte[] checkSum = null;
			if (projectProvideByPassword) checkSum = SecurityManager.ComputeCheckSum(projectObjectData, project.FilePassword);

			using (MemoryStream compressedStream = new MemoryStream())
			{
				using (GZipStream zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
				{
					using (BinaryWriter compressedWriter = new BinaryWriter(zipStream))
					{
						// Version
						compressedWriter.Write(CURRENT_VERSION);
						// ProvideByPassword
						compressedWriter.Write(projectProvideByPassword);
						// ProjectObjectData length
						compressedWriter.Write(projectObjectData.Length);
						// ProjectObjectData
						compressedWriter.Write(projectObjectData);
						// CheckSum
						if (projectProvideByPassword)
						{
							compressedWriter.Write(checkSum.Length);
							compressedWriter.Write(checkSum);
						}
						// Количество упакованных объектов
						compressedWriter.Write(fullCount);
					}
				}
				// The inner using blocks have already disposed the GZipStream, which writes its
				// final block and closes compressedStream. MemoryStream.ToArray still returns the
				// data of a closed stream.
				OnActionFinish();
				return compressedStream.ToArray();
			}
		}

		/// <summary>
		/// Unpacks the block again and tries to decrypt the payload with the given password. A
		/// CryptographicException counts as a wrong password and gives false; any other decryption
		/// failure is logged and thrown as data loss. Unencrypted blocks return true at once. The
		/// decrypted bytes are thrown away here, and FromDataBlock decrypts them a second time.
		/// </summary>
		private static bool CheckPassword(byte[] dataBlock, string password)
		{
			MemoryStream decompressedStream = null;
			GZipStream zipStream = null;
			BinaryReader decompressedReader = null;
			bool passwordOk = true;
			try
			{
				decompressedStream = new MemoryStream(dataBlock);
				zipStream = new GZipStream(decompressedStream, CompressionMode.Decompress);
				decompressedReader = new BinaryReader(zipStream);

				// Version
				int version = decompressedReader.ReadInt32();
				// ProvideByPassword
				bool providedByPassword = decompressedReader.ReadBoolean();
				if (providedByPassword == false)
				{
					return true;
				}

				int projectObjectDataLength = decompressedReader.ReadInt32();
				byte[] projectObjectData = decompressedReader.ReadBytes(projectObjectDataLength);
				if (providedByPassword == true)
				{
					try
					{
						projectObjectData = SecurityManager.DecryptData(projectObjectData, password);
					}
					catch (CryptographicException exc)
					{
						exc.LogError();
						passwordOk = false;
					}
					catch (Exception exc)
					{
						// Повреждённые данные.
						exc.LogError(Exceptions.Str_ProjectManager_DataLost);
						throw new ITMException(Exceptions.Str_ProjectManager_DataLost);
					}
				}
			}
			finally
			{
				// Освобождаем ресурсы
				if (decompressedStream != null) decompressedStream.Close();
				if (zipStream != null) zipStream.Close();
				if (decompressedReader != null) decompressedReader.Close();
			}
			// Every call that gets this far waits 200 ms before returning, whether or not the
			// password matched.
			Thread.Sleep(200);
			return passwordOk;
		}

		/// <summary>
		/// Создает объект проекта из массива байт.
		/// </summary>
		/// <param name="dataBlock">Массив байт.</param>
		/// <param name="password"></param>
		/// <returns>Объект проекта.</returns>
		internal static Project FromDataBlock(byte[] dataBlock, string password)
		{
			byte[] projectObjectData;
			byte[] checkSumFrom = null;
			// This local hides the static field of the same name. The static field is assigned
			// further down through the qualified name ProjectManager.allObjectsCount.
			int allObjectsCount;

			// Распаковка.
			try
			{
				bool projectProvideByPassword = false;
				using (MemoryStream zipStream = new MemoryStream(dataBlock))
				{
					using (GZipStream unZipStream = new GZipStream(zipStream, CompressionMode.Decompress))
					{
						using (BinaryReader reader = new BinaryReader(unZipStream))
						{
							// Version
							int version = reader.ReadInt32();
							// ProvideByPassword
							projectProvideByPassword = reader.ReadBoolean();
							// ProjectObjectData
							int projectObjectDataLength = reader.ReadInt32();
							projectObjectData = reader.ReadBytes(projectObjectDataLength);
							if (projectProvideByPassword)
							{
								int checkSumLength = reader.ReadInt32();
								checkSumFrom = reader.ReadBytes(checkSumLength);
							}

							// Количество архивированных объектов.
							try
							{
								// Blocks that end before this field make the read throw. The count
								// then becomes 0, and that switches off progress reporting below.
								allObjectsCount = reader.ReadInt32();
							}
							catch (Exception exc)
							{
								exc.LogWarning();
								// Становится уже не важно.
								allObjectsCount = 0;
							}
						}
					}
				}
				if (projectProvideByPassword)
				{
					// The still-encrypted payload is copied because ToDataBlock computed the
					// stored checksum over the encrypted bytes.
					byte[] dataBlockBeforeCrypt = (byte[])projectObjectData.Clone();
					// CheckPassword decompresses the whole block again rather than reusing
					// projectObjectData.
					if (CheckPassword(dataBlock, password) == false)
					{
						throw new ITMException(Exceptions.Str_ProjectManager_WrongPassword);
					}
					projectObjectData = SecurityManager.DecryptData(projectObjectData, password);
					byte[] checkSumTo = SecurityManager.ComputeCheckSum(dataBlockBeforeCrypt, password);
					if (ArraysEquals(checkSumTo, checkSumFrom) == false)
					{
						throw new ITMException(Exceptions.Str_ProjectManager_DataLost);
					}
				}
			}
			catch (ITMException)
			{
				// ITMException, IOException and UnauthorizedAccessException pass through
				// unchanged. Any other failure while unpacking or verifying becomes a generic
				// Exception with the data-lost message.
				throw;
			}
			catch (IOException)
			{
				throw;
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch
			{
				// Повреждённые данные.
				throw new Exception(Exceptions.Str_ProjectManager_DataLost);
			}

			// Прогресс показываем, только если известно число объектов.
			EventHandler eventHandler = null;
			if (allObjectsCount != 0)
			{
				// Пишем сообпаем форме о необходимости выставлять прогресс.
				eventHandler = new EventHandler(InterMapObject_ObjectSerialized);
				ProjectManager.allObjectsCount = allObjectsCount;
				serializedCount = 0;
			}
			ResolveEventHandler currentDomain_AssemblyResolve = new ResolveEventHandler(ProjectManager_CurrentDomain_AssemblyResolve);

			bool oldSecurityOff = SecurityManager.SecurityOff;
			try
			{
				InterMapObject.ObjectDeserialized += eventHandler;

				// Выключение защиты при десериализации, чтобы облегчить себе жизнь.
				SecurityManager.SecurityOff = true;

				// Работа с объектами.
				System.Runtime.Serialization.SerializationBinder binder = new InterMapSerializationBinder();
				// With the Simple assembly format and the AssemblyResolve handler registered next,
				// an assembly that is already loaded under the same simple name can satisfy a type
				// reference even when its version differs.
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
					new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = binder, AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
				AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;
				using (MemoryStream ms = new MemoryStream(projectObjectData))
				{
					Project project = null;
					try
					{
						project = formatter.Deserialize(ms) as Project;
						// Parent links are rebuilt while SecurityOff is still true, so
						// ChangeParents runs with checks already off.
						ChangeParents(project);
					}
					catch (Exception exc)
					{
						// A cancellation raised during deserialization arrives wrapped in another
						// exception. The inner OperationCanceledException is thrown on its own, so
						// callers see the cancellation rather than the wrapper.
						if (exc.InnerException != null && exc.InnerException is OperationCanceledException)
						{
							exc.InnerException.LogWarning("Операция отменена пользователем");
							throw exc.InnerException;
						}
						exc.LogError();
						throw exc;
					}
					return project;
				}
			}
			finally
			{
				// Restores the caller's security setting and detaches both handlers whether
				// deserialization succeeded, failed or was cancelled.
				SecurityManager.SecurityOff = oldSecurityOff;
				InterMapObject.ObjectDeserialized -= eventHandler;
				AppDomain.CurrentDomain.AssemblyResolve -= currentDomain_AssemblyResolve;
			}
		}

		/// <summary>
		/// Always throws. The message names the runtime type of the object that failed, and the
		/// original exception becomes the InnerException.
		/// </summary>
		internal static void OnDeserializationError(InterMapObject interMapObject, Exception exc)
		{
			string message = string.Format(Exceptions.Str_DeserializationError, interMapObject.GetType());
			throw new Exception(message, exc);
		}

		#endregion

		#region Public

		/// <summary>
		/// Число объектов которое нужно упаковать во время сжатия проекта.
		/// Во время распаковки - число объектов, распакованных перед сжатием.
		/// В старых версиях файлов *.itm этого поля нет. Считается, что оно 
		/// останется равным нулю.
		/// </summary>
		private static int allObjectsCount = 0;
		
		/// <summary>
		/// Число сериализованных объектов.
		/// </summary>
		private static int serializedCount = 0;

		/// <summary>
		/// Начальная строка инициализации соединения.
		/// </summary>
		private static string openedDataSourceInitString = string.Empty;

		/// <summary>
		/// Событие, которое срабатывает при выполнении долговременной операции с объектом проекта.
		/// </summary>
		public static event EventHandler<ProgressEventArgs> ActionProgress = null;

		/// <summary>
		/// Событие, которое срабатывает при окончании долговременной операции с объектом проекта.
		/// </summary>
		public static event EventHandler ActionFinish = null;

		/// <summary>
		/// Событие, которое срабатывает при запуске долговременной операции с объектом проекта.
		/// </summary>
		public static event EventHandler ActionStart = null;
		
		/// <summary>
		/// Сообщает об изменении "действия" с объектом.
		/// </summary>
		/// <param name="fullCount">Всего объектов в операции.</param>
		/// <param name="count">Количество объектов, с которыми уже попроизошло "действие".</param>
		public static void OnActionProgress(int fullCount, int count)
		{
			if (ActionProgress != null)
			{
				// Raised with a null sender and an empty message, because the class is static and
				// only the counts carry information.
				ActionProgress(null, new ProgressEventArgs(fullCount, count, string.Empty));
			}
		}

		/// <summary>
		/// Сообщает о старте "действия" с объектом.
		/// </summary>
		public static void OnActionStart()
		{
			if (ActionStart != null)
			{
				ActionStart(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Сообщает о завершении "действия" с объектом.
		/// </summary>
		public static void OnActionFinish()
		{
			if (ActionFinish != null)
			{
				ActionFinish(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Создает новый объект проекта.
		/// </summary>
		/// <returns>Возвращает объект проекта.</returns>
		public static Project New()
		{
			Project project;
			try
			{
				// SecurityOff is false once this method returns, whatever its value was before the
				// call.
				SecurityManager.SecurityOff = true;
				project = new Project();
				// Creating a project also clears the stored data-source init string.
				openedDataSourceInitString = string.Empty;
			}
			finally
			{
				SecurityManager.SecurityOff = false;
			}
			return project;
		}

		/// <summary>
		/// Возвращает типы поставщиков проекта.
		/// </summary>
		public static Type[] GetProjectProviders()
		{
			return new Type[] {typeof (FileProjectProvider)};
		}

		/// <summary>
		/// Matches on the simple name only. A request for any version is answered with the first
		/// loaded assembly that has that name, or with null, which lets resolution fail.
		/// </summary>
		private static System.Reflection.Assembly ProjectManager_CurrentDomain_AssemblyResolve(
			object sender, 
			ResolveEventArgs args)
		{
			System.Reflection.AssemblyName name = new System.Reflection.AssemblyName(args.Name);
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.GetName().Name == name.Name)
				{
					return assembly;
				}
			}
			return null;
		}

		/// <summary>
		/// Handles both serialization and deserialization progress. Each call adds one and reports
		/// against the current total; for example, the 50th object out of 200 reports (200, 50).
		/// </summary>
		private static void InterMapObject_ObjectSerialized(object sender, EventArgs e)
		{
			serializedCount++;
			OnActionProgress(allObjectsCount, serializedCount);
		}

		#endregion

		#endregion
	}
}
