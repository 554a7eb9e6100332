using System;
using System.Reflection;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Managers;
using System.IO;
using System.Diagnostics;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Представляет описание типа.
	/// </summary>
	public class TypeDescription : ITypeDescription
	{
		private Type type = null;
		private AssemblyName assemblyName;
		private bool isLocalPath;

		/// <summary>
		/// Возвращает или задает полное имя сборки.
		/// </summary>
		/// <value></value>
		public string AssemblyFullName
		{
			get { return assemblyFullName; }
			protected set
			{
				if (File.Exists(value))
				{ // Если это путь к файлу, то устанавливаем имя сборки и признак пути к файлу.
					assemblyFullName = value;
					isLocalPath = true;
				}
				else
				{
					try
					{
						AssemblyName anm = new AssemblyName(value);
						isLocalPath = false;
						assemblyFullName = value;
					}
					catch (Exception ex)
					{
						throw new Exception("Введенная строка не является полным именем сборки", ex);
					}
				}
			}
		}

		/// <summary>
		/// Возвращает полное имя типа.
		/// </summary>
		/// <value></value>
		public string TypeFullName
		{
			get { return typeFullName; }
		}

		/// <summary>
		/// Возвращает краткое имя типа.
		/// </summary>
		public string Name { get { return name; } }

		/// <summary>
		/// Возвращает сам тип.
		/// </summary>
		/// <value></value>
		public virtual Type Type
		{
			get
			{
				return ReturnType();
			}
		}

		/// <summary>
		/// Возвращает вышеописанное имя сборки для ассоциации со сборкой в CLR.
		/// </summary>
		/// <value></value>
		private AssemblyName AssemblyName
		{
			get
			{
				if (assemblyName == null)
				{
					assemblyName = TypesHelper.GetAssemblyName(assemblyFullName);
					assemblyName.CodeBase = assemblyFullName;
				}
				return assemblyName;
			}
		}

		// Поля защищенные, так как к ним нужен доступ из потомков
		protected string name = string.Empty;
		protected string typeFullName = string.Empty;
		protected string assemblyFullName = string.Empty;

		/// <summary>
		/// Создает описание типа по его краткому имени, полному имени и полному имени сборки.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="typeFullName"></param>
		/// <param name="assemblyFullName"></param>
		public TypeDescription(string name, string typeFullName, string assemblyFullName)
		{
			this.name = name;
			this.typeFullName = typeFullName;
			AssemblyFullName = assemblyFullName;
		}

		/// <summary>
		/// Создает описание типа по его краткому имени и самому типу.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public TypeDescription(string name, Type type)
			: this(name, type.FullName, type.Assembly.FullName)
		{
		}

		/// <summary>
		/// Вовращает сам тип исходя из информации о сборке и полном имени.
		/// </summary>
		/// <returns></returns>
		private Type ReturnType()
		{
			lock (AssemblyManager.Sync)
			{
				if (type != null)
					return type;
				Assembly asmbl = LoadAssembly();
				if (asmbl == null)
				{
					throw new AssemblyLoadException(assemblyFullName, null);
				}
				Type[] ts = null;
				try
				{
					ts = asmbl.GetExportedTypes();
				}
				catch (Exception ex)
				{
					throw new GetExportedTypesException(assemblyFullName, ex);
				}
				foreach (Type lt in ts)
				{
					if (lt.FullName == TypeFullName)
					{
						type = lt;
						break;
					}
				}
			}
			return type;
		}

		/// <summary>
		/// Загружает сборку по AssemblyName из AssemblyFullName
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <returns></returns>
		private Assembly LoadAssembly(AssemblyName assemblyName)
		{
			Assembly assembly = TypesHelper.FindAssembly(assemblyName);
			if (assembly == null)
			{
				try
				{
					Trace.WriteLine(string.Format("Загрузка сборки {0}", assemblyName));
					assembly = Assembly.Load(assemblyName);
				}
				catch (FileNotFoundException fnfeEx)
				{
					Trace.TraceWarning("При загрузке сборки '" + assemblyName.Name + "' не найден файл '" + fnfeEx.FileName + "'");
					assembly = null;
				}
				catch
				{
					assembly = null;
				}
			}
			if (assembly != null && assembly.ReflectionOnly)
			{
				Trace.WriteLine("Загрузка сборки " + assembly.Location);
				assembly = Assembly.LoadFrom(assembly.Location);
			}
			return assembly;
		}

		/// <summary>
		/// Возвращает краткое имя типа.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// Загружает сборку.
		/// </summary>
		/// <returns></returns>
		public virtual Assembly LoadAssembly()
		{
			lock (AssemblyManager.Sync)
			{
				Assembly assembly = LoadAssembly(AssemblyName);
				if (assembly == null && isLocalPath)
				{
					Trace.WriteLine("TypeDescription.LoadAssembly: Loading assembly " + assemblyFullName);
					assembly = Assembly.LoadFrom(assemblyFullName);
				}
				if (assembly == null)
				{
					throw new AssemblyLoadException(assemblyFullName, null);
				}
				return assembly;
			}
		}

		/// <summary>
		/// Загружает все сборки, на которые ссылка сборка.
		/// </summary>
		/// <param name="assembly"></param>
		public virtual void LoadReferenced(Assembly assembly)
		{
			lock (AssemblyManager.Sync)
			{
				AssemblyName[] anms = assembly.GetReferencedAssemblies();
				foreach (AssemblyName anm in anms)
				{
					if (!TypesHelper.IsAssemblyLoaded(anm))
					{
						Trace.WriteLine(string.Format("TypeDescription.LoadReferenced: Loading assembly {0}; from {1}", anm, assembly.FullName));
						Assembly asm = LoadAssembly(anm);
						if (asm == null && isLocalPath)
						{ // При невозможности загрузки сборки, делается попытка загрузить сборку по пути 
							//  этой сборки и указанной ссылке, так как в последней входит только простое имя.
							string dir = Path.GetDirectoryName(assemblyFullName);
							foreach (string ext in TypesManager.AssemblyExtentions)
							{
								string fl = string.Format("{0}\\{1}.{2}", dir, anm.Name, ext);
								if (File.Exists(fl))
								{
									Trace.WriteLine("TypeDescription.LoadReferenced: Loading assembly " + fl + "; from " + assembly.FullName);
									asm = Assembly.LoadFrom(fl);
								}
							}
						}
						if (asm == null)
						{
							throw new AssemblyLoadException(anm.FullName, null);
						}
					}
				}
			}
		}
	}
}
