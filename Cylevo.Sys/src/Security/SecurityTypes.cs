using System;
using System.Security.Principal;

namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Хранилище ключа DPAPI: ключ компьютера или ключ пользователя.
	/// </summary>
	public enum ProtectedDataStore
	{
		MachineStore,
		UserStore
	}

	/// <summary>
	/// Участник безопасности со списком своих ролей.
	/// </summary>
	public interface IPrincipalEx : IPrincipal
	{
		string[] Roles { get; }
	}

	/// <summary>
	/// Лицензионный ключ не содержит обязательных параметров.
	/// </summary>
	public class InvalidLicenseKeyException : Exception
	{
		public InvalidLicenseKeyException() : base(LicenseErrors.ERR_INVALID_KEY)
		{
		}
	}
}
