using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Cylevo.Sys.IO.Networking
{
	/// <summary>
	/// Список компьютеров (или доменов) сети Windows, получаемый функцией NetServerEnum (netapi32).
	/// </summary>
	public class CompEnum
	{
		/// <summary>
		/// Типы серверов для NetServerEnum.
		/// </summary>
		public enum ServerType : uint
		{
			SV_TYPE_WORKSTATION = 0x00000001,
			SV_TYPE_DOMAIN_ENUM = 0x80000000
		}

		/// <summary>
		/// Запись о компьютере (SERVER_INFO_101).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct NetworkComputers
		{
			public int Sv101_platform_id;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Sv101_name;
			public int Sv101_version_major;
			public int Sv101_version_minor;
			public int Sv101_type;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Sv101_comment;

			public string Name
			{
				get
				{
					return Sv101_name;
				}
			}
		}

		private const int MAX_PREFERRED_LENGTH = -1;
		private const int NERR_SUCCESS = 0;

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetServerEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen,
			out int entriesRead, out int totalEntries, uint serverType, string domain, IntPtr resumeHandle);

		[DllImport("netapi32.dll")]
		internal static extern int NetApiBufferFree(IntPtr buffer);

		private readonly NetworkComputers[] computers;

		/// <summary>
		/// Перечисляет серверы типа <paramref name="serverType"/> в домене <paramref name="domain"/>
		/// (null — в основном домене). При ошибке список пуст.
		/// </summary>
		public CompEnum(ServerType serverType, string domain)
		{
			IntPtr buffer;
			int entriesRead, totalEntries;
			int result = NetServerEnum(null, 101, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries,
				(uint)serverType, domain, IntPtr.Zero);
			try
			{
				if (result != NERR_SUCCESS)
				{
					computers = new NetworkComputers[0];
					return;
				}
				computers = new NetworkComputers[entriesRead];
				int size = Marshal.SizeOf(typeof(NetworkComputers));
				for (int i = 0; i < entriesRead; i++)
				{
					computers[i] = (NetworkComputers)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(NetworkComputers));
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
				{
					NetApiBufferFree(buffer);
				}
			}
		}

		public int Length
		{
			get
			{
				return computers.Length;
			}
		}

		public NetworkComputers this[int index]
		{
			get
			{
				return computers[index];
			}
		}
	}

	/// <summary>
	/// Тип общего ресурса (SHARE_INFO_1.shi1_type).
	/// </summary>
	public enum ShareType : uint
	{
		STYPE_DISKTREE = 0
	}

	/// <summary>
	/// Общий ресурс компьютера сети.
	/// </summary>
	public class Share : IComparable
	{
		private readonly string netName;
		private readonly ShareType shareType;
		private readonly DirectoryInfo root;

		public Share(string server, string netName, ShareType shareType)
		{
			this.netName = netName;
			this.shareType = shareType;
			this.root = new DirectoryInfo(@"\\" + server + @"\" + netName);
		}

		public ShareType ShareType
		{
			get
			{
				return shareType;
			}
		}

		/// <summary>
		/// Корневая папка ресурса (\\сервер\ресурс).
		/// </summary>
		public DirectoryInfo Root
		{
			get
			{
				return root;
			}
		}

		/// <summary>
		/// Ресурсы упорядочиваются по имени без учёта регистра.
		/// </summary>
		public int CompareTo(object obj)
		{
			return string.Compare(netName, ((Share)obj).netName, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Общие ресурсы компьютера, получаемые функцией NetShareEnum (netapi32).
	/// </summary>
	public class ShareCollection : IEnumerable
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHARE_INFO_1
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string shi1_netname;
			public uint shi1_type;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string shi1_remark;
		}

		// Старшие биты типа (STYPE_SPECIAL, STYPE_TEMPORARY) не относятся к виду ресурса.
		private const uint STYPE_MASK = 0x000000FF;

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen,
			out int entriesRead, out int totalEntries, ref int resumeHandle);

		private readonly ArrayList shares = new ArrayList();

		/// <summary>
		/// Перечисляет ресурсы компьютера <paramref name="server"/>. При ошибке список пуст.
		/// </summary>
		public ShareCollection(string server)
		{
			IntPtr buffer;
			int entriesRead, totalEntries, resumeHandle = 0;
			int result = NetShareEnum(server, 1, out buffer, -1, out entriesRead, out totalEntries, ref resumeHandle);
			try
			{
				if (result != 0)
				{
					return;
				}
				int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
				for (int i = 0; i < entriesRead; i++)
				{
					SHARE_INFO_1 info = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_1));
					shares.Add(new Share(server, info.shi1_netname, (ShareType)(info.shi1_type & STYPE_MASK)));
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
				{
					CompEnum.NetApiBufferFree(buffer);
				}
			}
		}

		public int Count
		{
			get
			{
				return shares.Count;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return shares.GetEnumerator();
		}
	}
}
