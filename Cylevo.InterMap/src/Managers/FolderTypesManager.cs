/*
 * Scans every assembly file under a folder and its subfolders, loading each for reflection only.
 * It collects the exported types that a subclass's AssemblyMatch and TypeMatch both accept. The
 * Folder setter resolves relative paths against the application base directory, and GetTypes and
 * the resolve handler read the stored path. Load errors in a single file are logged and that file
 * is skipped, so one bad file does not end the scan. Subclasses attach
 * CurrentDomain_ReflectionOnlyAssemblyResolve around GetTypes so that dependencies are looked up
 * in the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Helpers;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер типов из указанной папки
	/// </summary>
	public abstract class FolderTypesManager : TypesManager
	{
		/// <summary>
		/// An empty value is stored as is. A path that does not exist is tried against the startup
		/// directory, and the combined path is kept if it exists. Otherwise the value is stored
		/// unchanged even when missing, for FolderExists and Check to report.
		/// </summary>
		public string Folder
		{
			get
			{
				return _Folder;
			}
			set
			{
				if (value == "")
				{
					_Folder = value;
					return;
				}
				if (!Directory.Exists(value))
				{
					// BaseDirectory ends with a separator, so GetDirectoryName yields the base
					// directory itself.
					string startupFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
					string checkedFolder = Path.Combine(startupFolder, value);
					if (Directory.Exists(checkedFolder))
					{
						_Folder = checkedFolder;
						return;
					}
				}
				_Folder = value;
			}
		}

		private string _Folder = "";

		protected abstract bool AssemblyMatch(AssemblyName assemblyName);

		protected abstract bool TypeMatch(Type type);


		public bool FolderExists
		{
			get
			{
				return Directory.Exists(_Folder);
			}
		}

		public override Type[] GetTypes()
		{
			// Unlike Check, a missing folder here throws.
			if (!Directory.Exists(_Folder))
			{
				throw new DirectoryNotFoundException(_Folder);
			}
			List<string> files = new List<string>();
			foreach (string extention in AssemblyExtentions)
			{
				// AllDirectories also takes in files from nested subfolders.
				string[] fs = Directory.GetFiles(_Folder, "*." + extention, SearchOption.AllDirectories);
				files.AddRange(fs);
			}
			List<Type> types = new List<Type>();
			foreach (string file in files)
			{
				try
				{
					if (CheckIgnoreList(file))
					{
						continue;
					}
					// An assembly already known to TypesHelper under this name is used before
					// loading from the file, so a same-named loaded assembly takes precedence.
					AssemblyName assemblyName = TypesHelper.GetAssemblyName(file);
					Assembly asm = TypesHelper.GetReflectionOnlyAssembly(assemblyName);
					if (asm == null)
					{
						asm = Assembly.ReflectionOnlyLoadFrom(file);
					}
					if (asm == null)
					{
						continue;
					}

					// The name filter runs before GetExportedTypes, so non-matching assemblies
					// never have their types read.
					if (AssemblyMatch(assemblyName))
					{
						Type[] asmTypes = asm.GetExportedTypes();
						foreach (Type t in asmTypes)
						{
							if (TypeMatch(t))
							{
								types.Add(t);
							}
						}
					}
				}
				catch (FileLoadException ex)
				{
					ex.Ignore("Не удалось загрузить сборку из файла {0} при сканировании директорий", file);
				}
				catch (BadImageFormatException ex)
				{
					ex.Ignore("Не удалось загрузить сборку из файла {0} при сканировании директорий", file);
				}
				catch (ArgumentException ex)
				{
					ex.Ignore("Вероятно, не удалось разобрать строку версии файла {0}", file);
				}
				catch (TypeLoadException ex)
				{
					string message = "Не загружена для рефлексии библиотека '" + file + "' (" + ex.Message + ")";
					ex.Ignore(message);
				}
				catch (Exception ex)
				{
					// Any other error is logged as a warning, and the scan goes on to the next
					// file.
					ex.LogWarning();
				}
			}
			return types.ToArray();
		}

		/// <summary>
		/// Asks TypesHelper first, then tries Name plus each extension directly in _Folder, not in
		/// its subfolders; the first file that exists is loaded, and null is returned when none
		/// does.
		/// </summary>
		protected Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName assemblyName = new AssemblyName(args.Name);
			Assembly asm = TypesHelper.GetReflectionOnlyAssembly(assemblyName);
			if (asm != null)
			{
				return asm;
			}

			string assemblyFile = string.Empty;
			foreach (string extention in AssemblyExtentions)
			{
				assemblyFile = _Folder + "\\" + assemblyName.Name + "." + extention;
				if (File.Exists(assemblyFile))
				{
					break;
				}
				assemblyFile = string.Empty;
			}

			if (assemblyFile != string.Empty)
			{
				System.Diagnostics.Trace.WriteLine("FolderTypesManager: Reflection only load " + assemblyFile);
				asm = Assembly.ReflectionOnlyLoadFrom(assemblyFile);
			}
			return asm;
		}

		/// <summary>
		/// Проверяет, лежит ли расширение в списке исключения
		/// </summary>
		/// <param name="filePath">Полный путь с именем файла</param>
		protected virtual bool CheckIgnoreList(string filePath)
		{
			// The file-name match ignores case; these core and library assemblies are never
			// scanned.
			string fileName = Path.GetFileName(filePath)?.ToLower() ?? "";
			if (fileName == "cylevo.intermap.kernel.dll" ||
				fileName == "cylevo.intermap.client.dll" ||
				fileName == "cylevo.intermap.geometry.dll" ||
				fileName == "cylevo.intermap.projectionengine.dll" ||
				fileName == "geoapi.dll" ||
				fileName == "proj4net.dll" ||
				fileName == "nettopologysuite.dll" ||
				fileName == "nlog.dll" ||
				fileName.StartsWith("sqlserverspatial"))
			{
				return true;
			}
			return false;
		}
	}
}
