/*
 * Reads hardware identifiers through WMI queries on Win32_NetworkAdapter, Win32_Processor and
 * Win32_DiskDrive and caches them in static fields, so each query runs only while its cache is
 * still null. A failed query is swallowed and treated like an empty result, and an empty result is
 * cached as an empty string, so the getters return a non-null value and do not query again.
 */
using System;
using System.Management;
using System.Collections;

namespace Cylevo.Sys.Security
{
	public sealed class HardwareDetector
	{
		private HardwareDetector() {}
		
		/// <summary>
		/// Holds the MACAddress values of the adapters that report one; after a fill it has at
		/// least one entry, an empty string when none were found.
		/// </summary>
		private static ArrayList macAddressList;
		private static string firstProcessorDesc;
		private static string firstDiskDriveCapt;
		
		/// <summary>
		/// Creates the list on first use and clears it if it already holds entries, so a repeated
		/// fill cannot duplicate addresses.
		/// </summary>
		private static void FillMACAdressList()
		{
			if (macAddressList == null)
				macAddressList = new ArrayList();
				
			if (macAddressList.Count > 0)
				macAddressList.Clear();
				
			SelectQuery query = new SelectQuery("Win32_NetworkAdapter");

			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			{
				object mac = null;
				ManagementObjectCollection managementObjects = null;
				try
				{
					// Query errors are ignored: managementObjects stays null and the list ends up
					// holding only the empty-string placeholder.
					managementObjects = searcher.Get();
				}
				catch (Exception)
				{
				}
				
				if (managementObjects != null)
				{
					foreach (ManagementObject managementObject in managementObjects)
					{
						mac = managementObject["MACAddress"];
						// Adapters whose MACAddress property is null are skipped.
						if (mac != null)
							macAddressList.Add(mac);
					}
				}
				
				if (macAddressList.Count == 0)
					macAddressList.Add(string.Empty);
			}
		}
		
		/// <summary>
		/// Fills the list only on the first call; the Count check is a guard, since a fill leaves
		/// at least one entry.
		/// </summary>
		public static string GetFirstMACAddress()
		{
			if (macAddressList == null)
				FillMACAdressList();
			
			return macAddressList.Count > 0 ? macAddressList[0].ToString() : string.Empty;
		}
		
		/// <summary>
		/// Returns a new array built from the cached list, holding a single empty string when no
		/// adapter reported an address.
		/// </summary>
		public static string[] GetMACAddressArray()
		{
			if (macAddressList == null)
				FillMACAdressList();
			
			return (string[])macAddressList.ToArray(typeof(string));
		}
		
		/// <summary>
		/// firstProcessorDesc doubles as the queried-already flag: null means the query has not run
		/// yet.
		/// </summary>
		public static string GetFirstProcessorDescription()
		{
			if (firstProcessorDesc == null)
			{
				SelectQuery query = new SelectQuery("Win32_Processor");

				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
				{
					object processorDesc = null;
					ManagementObjectCollection managementObjects = null;
                                      
					try
					{
						managementObjects = searcher.Get();
					}
					catch (Exception)
					{
					}
					
					if (managementObjects != null)
					{
						foreach (ManagementObject managementObject in managementObjects)
						{
							processorDesc = managementObject["Description"];
							if (processorDesc != null)
							{
								firstProcessorDesc = processorDesc.ToString();
								break;
							}
						}
					}
					// Caching an empty string on failure or an empty result keeps later calls from
					// running the query again.
					if (firstProcessorDesc == null)
						firstProcessorDesc = string.Empty;
				}
			}
			return firstProcessorDesc;
		}
		
		/// <summary>
		/// Same caching pattern as GetFirstProcessorDescription, using the Caption of the first
		/// disk drive that reports one.
		/// </summary>
		public static string GetFirstDiskDriveCaption()
		{
			if (firstDiskDriveCapt == null)
			{
				SelectQuery query = new SelectQuery("Win32_DiskDrive");
				
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
				{
					object diskDriveCapt = null;
					ManagementObjectCollection managementObjects = null;
                                        
					try
					{
						managementObjects = searcher.Get();
					}
					catch (Exception)
					{
					}
					
					if (managementObjects != null)
					{
						foreach (ManagementObject managementObject in managementObjects)
						{
							diskDriveCapt = managementObject["Caption"];
							if (diskDriveCapt != null)
							{
								firstDiskDriveCapt = diskDriveCapt.ToString();
								break;
							}
						}
					}
					if (firstDiskDriveCapt == null)
						firstDiskDriveCapt = string.Empty;
				}
			}
			return firstDiskDriveCapt;
		}
		
	}
}
