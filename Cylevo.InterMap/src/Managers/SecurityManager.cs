#define TRACE
using System;
using System.Security.Cryptography;
using System.IO;
using Cylevo.InterMap.Resources;
using Cylevo.InterMap.Security;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер безопасности. Выполняет функции проверки безопасности, а также
	/// функции, связанные с безопасностью, но не только с проверкой безопасности
	/// </summary>
	public static class SecurityManager
	{
		/// <summary>
		/// Перенести разрешения с родительского контекста безопасности на дочерний
		/// </summary>
		/// <param name="source">Исходный контекст безопасности</param>
		/// <param name="dest">Конечный контекст безопасности</param>
		private static void ReplacePermissions(ProtectedObject source, ProtectedObject dest)
		{
			// Dest is cleared first, so it ends up with exactly the permissions of source. A
			// failing command rethrows through the error handlers and leaves dest with only the
			// permissions copied so far.
			Commands.ClearPermissionCommand clearCommand = new Commands.ClearPermissionCommand();
			clearCommand.Error += new EventHandler<Sys.ErrorEventArgs>(clearCommand_Error);
			clearCommand.ProtectedObject = dest;
			clearCommand.Execute();
			foreach (Permission permission in source.Permissions)
			{
				// Each copy is a new Permission bound to dest; the properties are set on it before
				// it is added.
				Permission newPermission = new Permission();
				Commands.SetPermissionPropertiesCommand setPermPropsCommand = new Commands.SetPermissionPropertiesCommand();
				setPermPropsCommand.Error += new EventHandler<Sys.ErrorEventArgs>(command_Error);
				setPermPropsCommand.Permission = newPermission;
				setPermPropsCommand.NewActionType = permission.ActionType;
				setPermPropsCommand.NewDescription = permission.Description;
				setPermPropsCommand.NewEnabled = permission.Enabled;
				setPermPropsCommand.NewFolder = permission.Folder;
				setPermPropsCommand.NewGroup = permission.Group;
				setPermPropsCommand.NewName = permission.Name;
				setPermPropsCommand.NewProtectedObject = dest;
				setPermPropsCommand.Execute();
				Commands.AddPermissionCommand addPermCommand = new Commands.AddPermissionCommand();
				addPermCommand.Error += new EventHandler<Sys.ErrorEventArgs>(command_Error);
				addPermCommand.Permission = newPermission;
				addPermCommand.ProtectedObject = dest;
				addPermCommand.Execute();
			}
		}

		/// <summary>
		/// Возвращает все дочерние контексты безопасности.
		/// </summary>
		/// <param name="protectedObject"></param>
		/// <returns>Массив всех вложенных контекстов безопасности. Не занулен.</returns>
		internal static ProtectedObject[] GetChildren(ProtectedObject protectedObject)
		{
			System.Collections.Generic.Dictionary<Guid, ProtectedObject> dictProtectedObjects = new System.Collections.Generic.Dictionary<Guid, ProtectedObject>();
			// Children that are not ProtectedObject are skipped, and duplicates are dropped by Id.
			// With no such children the result is an empty array, not null.
			foreach (InterMapObject obj in protectedObject.GetChildren())
			{
				if ((obj is ProtectedObject) && (!(dictProtectedObjects.ContainsKey(obj.Id))))
				{
					dictProtectedObjects.Add(obj.Id, obj as ProtectedObject);
				}
			}
			var list = new System.Collections.Generic.List<ProtectedObject>();
			foreach (ProtectedObject obj in dictProtectedObjects.Values)
			{
				if (!(list.Contains(obj)))
				{
					list.Add(obj);
				}
			}
			return list.ToArray();
		}

		#region Методы, связанные с отключением и включением проверки безопасности

		/// <summary>
		/// Установить или получить признак отключения проверки безопасности
		/// </summary>
		private static bool securityOff = false;
		internal static bool SecurityOff
		{
			get { return securityOff; }
			set
			{
				if (securityOff != value)
				{
					securityOff = value;
				}
			}
		}
		#endregion

		#region Методы, связанные с шифровкой данных

		/// <summary>
		/// Создает CryptoTransform для алгоритма симметричного шифрования
		/// </summary>
		/// <param name="symmetricAlgorithm">Алгоритм симметричного шифрования</param>
		/// <param name="password">Пароль шифровки</param>
		/// <returns>CryptoTransform по заданному алгоритму симметричного шифрования</returns>
		private static ICryptoTransform GetCryptoTransform(SymmetricAlgorithm symmetricAlgorithm, string password, bool encrypt)
		{
			// GenerateKey and GenerateIV are called only so that Key.Length and IV.Length give the
			// algorithm's sizes; the generated values are replaced by ones derived from the
			// password.
			symmetricAlgorithm.GenerateKey();
			symmetricAlgorithm.GenerateIV();
			byte[] key = GetKey(password, symmetricAlgorithm.Key.Length);
			// Key and IV both come from the leading bytes of the same password hash, so for DES
			// (8-byte key, 8-byte IV) they are the same 8 bytes.
			byte[] iv = GetKey(password, symmetricAlgorithm.IV.Length);
			if (encrypt)
			{
				return symmetricAlgorithm.CreateEncryptor(key, iv);
			}
			else
			{
				return symmetricAlgorithm.CreateDecryptor(key, iv);
			}
		}

		private static byte[] _DecryptData(byte[] data, string password)
		{
			MemoryStream ms = null;
			BinaryReader br = null;
			CryptoStream cs = null;
			DES crypto = null;
			byte[] result = null;
			try
			{
				ms = new MemoryStream(data);
				crypto = new DESCryptoServiceProvider();
				ICryptoTransform crt = GetCryptoTransform(crypto, password, false);
				cs = new CryptoStream(ms, crt, CryptoStreamMode.Read);
				br = new BinaryReader(cs);
				// Mirrors _EncryptData: one length-prefixed string holding Base64 text. A wrong
				// password or altered data makes this throw rather than return bytes.
				result = Convert.FromBase64String(br.ReadString());
			}
			finally
			{
				if (ms != null) ms.Close();
				if (br != null) br.Close();
				if (cs != null) cs.Close();
				if (crypto != null) crypto.Clear();
			}
			return result;
		}

		private static byte[] _EncryptData(byte[] data, string password)
		{
			MemoryStream ms = null;
			DES crypto = null;
			CryptoStream cs = null;
			BinaryWriter bw = null;
			byte[] result = null;
			try
			{
				ms = new MemoryStream();
				crypto = new DESCryptoServiceProvider();
				ICryptoTransform crt = GetCryptoTransform(crypto, password, true);
				cs = new CryptoStream(ms, crt, CryptoStreamMode.Write);
				bw = new BinaryWriter(cs);
				// The plaintext is stored as a length-prefixed Base64 string; _DecryptData reads
				// it back with ReadString and FromBase64String, so both methods must keep this
				// format in step.
				bw.Write(Convert.ToBase64String(data));
				// Closing the writer closes the CryptoStream, which writes the final padded block;
				// ToArray before this would miss that block. ToArray still works on the closed
				// MemoryStream.
				bw.Close();
				result = ms.ToArray();
			}
			finally
			{
				if (bw != null) bw.Close();
				if (cs != null) cs.Close();
				if (crypto != null) crypto.Clear();
				if (ms != null) ms.Close();
			}
			return result;
		}

		private static byte[] GetKey(string password, int keyLength)
		{
			// The hash is SHA-1 of the password as UTF-16, 20 bytes long, so an 8-byte key takes
			// hash bytes 0 to 7.
			byte[] binaryHash = BinaryHash(password);
			byte[] key = new byte[keyLength];
			if (binaryHash.Length >= keyLength)
			{
				Array.Copy(binaryHash, key, keyLength);
			}
			else
			{
				for (int i = 0; i < keyLength; i += keyLength)
				{
					int c = Math.Min(binaryHash.Length, keyLength - i);
					Array.Copy(binaryHash, 0, key, i, c);
				}
			}
			return key;
		}
		#endregion

		#region Методы, связанные с работой с хешем данных
		internal static byte[] BinaryHash(byte[] data)
		{
			SHA1CryptoServiceProvider hash = new SHA1CryptoServiceProvider();
			byte[] bytes = hash.ComputeHash(data);
			hash.Clear();
			return bytes;
		}

		private static byte[] BinaryHash(string value)
		{
			// Encoding.Unicode is UTF-16LE; changing the encoding changes every stored hash and
			// every key derived from a password.
			return BinaryHash(System.Text.Encoding.Unicode.GetBytes(value));
		}

		private static string StringHash(string value)
		{
			byte[] bytes = BinaryHash(value);
			// SHA1 дает 160 бит, то есть 20 байт
			return Convert.ToBase64String(bytes, 0, bytes.Length);
		}
		#endregion

		#region Методы которые использует при работе автоматика создания объектов

		/// <summary>
		/// Проверяет наличие проекта в указанном защищаемом объекта и создает разрешения по умолчанию
		/// </summary>
		/// <param name="protectedObject"></param>
		internal static void CreateDefaultSecurity(ProtectedObject protectedObject)
		{
			Project project = protectedObject.OwnerProject;
			// Nothing is created when there is no project, security is disabled, or no account is
			// current.
			if (project == null) return;
			if (project.SecurityEnabled == false) return;
			if (project.CurrentAccount != null)
			{
				// The previous value is restored in finally, so a nested call leaves the caller's
				// SecurityOff as it was, even if a command throws.
				bool secOff = SecurityOff;
				try
				{
					SecurityOff = true;
					// Every group of the current account gets an Edit permission on the new
					// object.
					foreach (Group group in project.CurrentAccount.Groups)
					{
						Permission newPermission = new Permission();
						Commands.SetPermissionPropertiesCommand setPermPropsCommand = new Commands.SetPermissionPropertiesCommand();
						setPermPropsCommand.PlaceInStack = false;
						setPermPropsCommand.Error += new EventHandler<Sys.ErrorEventArgs>(command_Error);
						setPermPropsCommand.Permission = newPermission;
						setPermPropsCommand.NewActionType = ActionType.Edit;
						setPermPropsCommand.NewGroup = group;
						setPermPropsCommand.NewProtectedObject = protectedObject;
						setPermPropsCommand.Execute();
						Commands.AddPermissionCommand addPermCommand = new Commands.AddPermissionCommand();
						addPermCommand.Error += new EventHandler<Sys.ErrorEventArgs>(command_Error);
						addPermCommand.PlaceInStack = false;
						addPermCommand.Permission = newPermission;
						addPermCommand.ProtectedObject = protectedObject;
						addPermCommand.Execute();
					}
				}
				finally
				{
					SecurityOff = secOff;
				}
			}
		}
		#endregion

		#region Публичные методы

		/// <summary>
		/// Дешифровать данные стандартными средствами SecurityManager
		/// </summary>
		/// <param name="data"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		internal static byte[] DecryptData(byte[] data, string password)
		{
			return _DecryptData(data, password);
		}

		/// <summary>
		/// Зашифровать данные стандартными средствами SecurityManager
		/// </summary>
		/// <param name="data"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		internal static byte[] EncryptData(byte[] data, string password)
		{
			return _EncryptData(data, password);
		}

		/// <summary>
		/// Скопировать все конфигурации безопасности на дочерние контексты безопасности
		/// </summary>
		/// <param name="protectedObject"></param>
		public static void SetPermissionsToChildren(ProtectedObject protectedObject)
		{
			// Checks are turned off while permissions are rewritten and restored afterwards,
			// including on error.
			bool saveSecOff = SecurityOff;
			try
			{
				SecurityOff = true;
				ProtectedObject[] children = GetChildren(protectedObject);
				foreach (ProtectedObject obj in children)
				{
					ReplacePermissions(protectedObject, obj);
				}
			}
			finally
			{
				SecurityOff = saveSecOff;
			}
		}

		/// <summary>
		/// Скопировать конфигурации безопасности с родительского контекста безопасности
		/// </summary>
		/// <param name="protectedObject"></param>
		public static void SetPermissionsFromParent(ProtectedObject protectedObject)
		{
			// Unlike SetPermissionsToChildren, this runs with the current SecurityOff value.
			ProtectedObject parentObject = protectedObject.Parent as ProtectedObject;
			if (parentObject != null)
			{
				ReplacePermissions(parentObject, protectedObject);
			}
		}

		/// <summary>
		/// Вычислить контрольную сумму данных
		/// </summary>
		/// <param name="data">Данные</param>
		/// <param name="password">Пароль</param>
		/// <returns>Контрольная сумма данных</returns>
		public static byte[] ComputeCheckSum(byte[] data, string password)
		{
			// The HMAC key length is the password length in characters: a 12-character password
			// gives a key made of the first 12 hash bytes. A null password throws here.
			var hmac = new System.Security.Cryptography.HMACSHA1(SecurityManager.GetKey(password, password.Length));
			byte[] hash = hmac.ComputeHash(data);
			hmac.Clear();
			return hash;
		}

		/// <summary>
		/// Захешировать строку
		/// </summary>
		/// <param name="value">Строка для хеширования</param>
		/// <returns></returns>
		public static string HashOf(string value)
		{
			return StringHash(value);
		}

		/// <summary>
		/// Создает <see cref="AccessException">исключение доступа</see> при отсутствии в текущей учетной записи
		/// разрешения определенного типа на доступ к указанному защищенному объекту.
		/// <br/>Игнорируется при SecurityOff = <c>true</c>; при проекте вне базы.
		/// </summary>
		/// <param name="obj">Защищенный объект системы безопасности.</param>
		/// <param name="actionType">Тип действия/разрешения на доступ </param>
		/// <exception cref="AccessException">Исключение доступа.</exception>
		public static void Demand(ProtectedObject obj, ActionType actionType)
		{
			{
				if (!HasPermission(obj, actionType))
				{
					string error = string.Empty;
					// Any action type other than Read or Edit is thrown with an empty message.
					switch (actionType)
					{
						case ActionType.Read:
							error = Exceptions.Str_SecurityManager_DenyRead;
							break;
						case ActionType.Edit:
							error = Exceptions.Str_SecurityManager_DenyEdit;
							break;
					}
					throw new AccessException(actionType, error);
				}
			}
		}
		/// <summary>
		/// Создает <see cref="AccessException">исключение доступа</see> при отсутствии 
		/// учетной записи у проекта, если проекте установлена безопасность - Или 
		/// при отсутствии привилегии у учетной записи в указанной привилегии.
		/// <br/>Игнорируется при SecurityOff = <c>true</c>; при проекте вне базы.
		/// </summary>
		/// <param name="project">Проект.</param>
		/// <param name="privilegy">Тип привилегии.</param>
		/// <exception cref="AccessException">Исключение доступа.</exception>
		public static void Demand(Project project, Privilegy privilegy)
		{
				{
					if (!HasPrivilegy(project, privilegy))
					{
						throw new Security.AccessException(ActionType.Edit,
							"Недостаточно привилегий для выполнения операции.");
					}
				}
		}
		/// <summary>
		/// Признак наличия разрешения определенного типа на доступ к указанному 
		/// защищенному объекту у текущей учетной записи. Если проект вне базы или SecurityOff - true 
		/// может быть получен доступ любого типа.
		/// </summary>
		/// <param name="obj">Защищенный объект системы безопасности.</param>
		/// <param name="actionType">Тип действия/разрешения на доступ.</param>
		public static bool HasPermission(ProtectedObject obj, ActionType actionType)
		{
			// Checks run in this order: SecurityOff, then no project, then security disabled, all
			// of which allow access; with security enabled and no current account, access is
			// refused.
			if(securityOff)
				return true;
			Project project = obj.OwnerProject;
			if (project != null)
			{
				if (project.SecurityEnabled == false)
				{
					return true;
				}
				return ((project.CurrentAccount != null) && project.CurrentAccount.HasPermission(obj, actionType));
			}
			return true;
		}
		/// <summary>
		/// Признак наличия привилегии определенного типа у текущей учетной записи.
		/// Если проект вне базы, SecurityOff - true или безопасность в проекте отключена,
		/// то привилегия считается имеющейся.
		/// </summary>
		/// <param name="project">Проект.</param>
		/// <param name="privilegy">Тип привилегии.</param>
		public static bool HasPrivilegy(Project project, Privilegy privilegy)
		{
			// Same order as HasPermission: SecurityOff, no project or disabled security allow it;
			// a missing account refuses it.
			if(securityOff)
				return true;
			if (project != null)
			{
				if (project.SecurityEnabled == false)
				{
					return true;
				}
				return ((project.CurrentAccount != null) && project.CurrentAccount.HasPrivilegy(privilegy));
			}
			return true;
		}
		#endregion

		private static void command_Error(object sender, Sys.ErrorEventArgs e)
		{
			// Errors reported by a command are rethrown from inside its Execute, so they reach the
			// caller of the manager method.
			throw e.Exception;
		}

		private static void clearCommand_Error(object sender, Sys.ErrorEventArgs e)
		{
			throw e.Exception;
		}
	}
}
