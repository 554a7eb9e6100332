using System.Collections;
using System.Management;

namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Вспомогательный класс для работы с подсистемой безопасности в Win32
	/// </summary>
	public sealed class Win32SecurityInfo
	{
		/// <summary>
		/// Shared by all callers. It is filled by the first GetGroups call and kept until
		/// RefreshGroups sets it back to null.
		/// </summary>
		static string[] groups;

		private Win32SecurityInfo()
		{
		}

		/// <summary>
		/// Получить перечень групп доступных в Active Directory
		/// </summary>
		/// <returns>Массив групп Win32</returns>
		public static string[] GetGroups()
		{
			// An empty WMI result is cached as an empty array, so it is not queried again until a
			// refresh.
			if (groups == null)
			{
				ArrayList list = new ArrayList();

				// Win32_Group - подсистема WMI для доступа к активной директории 
				SelectQuery query = new SelectQuery("Win32_Group");
				ManagementObjectSearcher searcher = null;
				try
				{
					searcher = new ManagementObjectSearcher(query);
					foreach(ManagementBaseObject mo in searcher.Get())
					{
						object val = mo["Name"];
						// Groups without a Name are skipped, so the array can be shorter than the
						// WMI result.
						if (val!=null)
						{
							list.Add(val.ToString());
						}
					}
				}
				finally 
				{
					if (searcher!=null)
					{
						searcher.Dispose();
					}
				}
				groups = (string[])list.ToArray(typeof(string));
			}

			// Every caller receives the same array instance, not a copy.
			return groups;
		}

		/// <summary>
		/// Метод обновляет список групп Win32
		/// </summary>
		public static void RefreshGroups()
		{
			// убираем список групп, чтобы он сформировался при следующем вызове GetGroups()
			groups = null;
		}
	}
}
