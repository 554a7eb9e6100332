namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Коллекция системных ролей
	/// </summary>
	public class Role
	{
		/// <summary>
		/// Roles are string codes, so compare them as strings, not as numbers.
		/// </summary>
		public const string Guest = "0";
		public const string Administrator = "1";
	}
}
