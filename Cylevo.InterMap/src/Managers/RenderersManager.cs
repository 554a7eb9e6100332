using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Properties;
using Cylevo.InterMap.Resources;
using Cylevo.Sys;
using Cylevo.Sys.Utilities;
using Cylevo.Sys.Windows.Management;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Управляет "отрисчиками" векторного слоя.
	/// </summary>
	/// <remarks>
	/// Отрисчиком является тип, удовлетворяющий следующим требованиям:
	/// -поддерживает классы типа Renderer;
	/// -не является interface;
	/// -не является abstract;
	/// </remarks>
	public static class RenderersManager
	{
		#region Static Members

		#region Constants
		/// <summary>
		/// Папка, в которой находятся библиотеки со стилями (Renderers) содержащими символы.
		/// </summary>
		private const string ASSEMBLY_DIR = "Plugins";
		#endregion

		#region Static Fields

		/// <summary>
		/// Список сборок символов, которые используются в данный момент.
		/// </summary>
		private static ArrayList m_usedAssemblies;

		#endregion

		#region Private

		static RenderersManager()
		{
			m_usedAssemblies = new ArrayList();
			// Встроеный saw-fill символ свойств линии.
			m_usedAssemblies.Add(typeof(RenderersManager).Assembly);
		}

		/// <summary>
		/// Возвращает символы, которые используют указанную сборку символов в указанном проекте.
		/// </summary>
		internal static Symbol[] GetUsingSymbols(Assembly typeAssembly, Project project)
		{
			List<Symbol> symbols = new List<Symbol>();
			foreach (Symbol symbol in project.Symbols)
			{
				foreach (Renderer renderer in symbol.Renderers)
				{
					if (renderer.GetType().Assembly == typeAssembly)
					{
						if (symbols.Contains(symbol))
						{
							break;
						}
						symbols.Add(symbol);
						break;
					}
				}
			}
			return symbols.ToArray();
		}

		/// <summary>
		/// Проверяет, находится ли тип в сборке, в которой есть реализация типа Renderer.
		/// В случае нахождения добавляет сборку с типом в список.
		/// </summary>
		/// <param name="worker"></param>
		/// <param name="e"></param>
		/// <param name="path"></param>
		private static Assembly[] GetAssemblies(BackgroundWorker worker, DoWorkEventArgs e, string path, SearchOption searchOption)
		{
			List<Assembly> assemblies = new List<Assembly>();
			// Если папки нет, не надо паниковать.
			if (!Directory.Exists(path))
			{
				return (new Assembly[0]);
			}
			// Получаем все файлы с расширением "*.DLL".
			string[] dllFileNames = Directory.GetFiles(path, "*.dll", searchOption);

			AppDomain curDomain = AppDomain.CurrentDomain;
			ResolveEventHandler currentDomain_ReflectionOnlyAssemblyResolve = new ResolveEventHandler(curDomain_ReflectionOnlyAssemblyResolve);
			ResolveEventHandler currentDomain_AssemblyResolve = new ResolveEventHandler(curDomain_AssemblyResolve);
			curDomain.ReflectionOnlyAssemblyResolve += currentDomain_ReflectionOnlyAssemblyResolve;
			curDomain.AssemblyResolve += currentDomain_AssemblyResolve;
			int oldProcess = 0;
			// Перебираем всех кандидатов на Renderer.
			for (int i = 0; i < dllFileNames.Length; i++)
			{
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					break;
				}

				string dllFileName = dllFileNames[i];
				// Имя файла.
				try
				{
					// Исключаем нативные образы, над которыми будет вызываться метод LoadFrom.
					if (dllFileName.IndexOf("NativeImages") > -1)
						continue;

					// Загружаем сборку.
					Assembly assembly = Assembly.LoadFrom(dllFileName);
					// Выбираем типы сборки.
					Type[] exportedTypes = assembly.GetExportedTypes();
					// Перебираем типы сборки.
					foreach (Type type in exportedTypes)
					{
						// Проверяем, не является ли тип символом.
						if ((typeof(Renderer).IsAssignableFrom(type)) && (!type.IsAbstract))
						{
							// Добавляем сборку в список.
							assemblies.Add(Assembly.Load(assembly.GetName()));
							// Если есть хоть один символ в сборке, то дальше перебирать не надо.
							break;
						}
					}
				}
				catch (Exception exc)
				{
					exc.LogWarning();
					continue;
				}
				// Ставим прогресс.
				int newProcess = (int)(((float)i / (float)dllFileNames.Length) * 100);
				if (newProcess > oldProcess)
				{
					oldProcess = newProcess;
					worker.ReportProgress(newProcess);
				}
			}
			curDomain.ReflectionOnlyAssemblyResolve -= currentDomain_ReflectionOnlyAssemblyResolve;
			curDomain.AssemblyResolve -= currentDomain_AssemblyResolve;
			return assemblies.ToArray();
		}

		#endregion

		#region Internal

		/// <summary>
		/// Получает символы, зарегистрированные в сборке.
		/// </summary>
		/// <param name="assembly">Сборка.</param>
		/// <param name="geometryType">Тип геометрии.</param>
		internal static Renderer[] GetRenderers(Assembly assembly, GeometryType geometryType)
		{
			List<Renderer> renderers = new List<Renderer>();
			// Выбираем символы из сборки.
			foreach (Type type in assembly.GetExportedTypes())
			{
				// Проверяем корректность символа.
				if ((typeof(Renderer).IsAssignableFrom(type)) && (!type.IsAbstract))
				{
					// Если такой символ работает со слоем.
					Renderer renderer = Activator.CreateInstance(type) as Renderer;
					if (geometryType == GeometryType.Unknown || renderer.CanDraw(geometryType) == true)
					{
						renderers.Add(renderer);
					}
				}
			}
			return renderers.ToArray();
		}

		/// <summary>
		/// Получает список сборок символов.
		/// </summary>
		internal static Assembly[] GetSymbolTypeAssemblies(BackgroundWorker worker, DoWorkEventArgs e, bool searchGAC)
		{
			List<Assembly> assemblies = new List<Assembly>();
			// Имя каталога.
			string assemblyDir = string.Empty;
			// Добавляем встроенные символы.
			assemblies.Add(typeof(Renderer).Assembly);

			if (searchGAC)
			{
				// Получаем список директорий со сборками символов.
				assemblyDir = Environment.GetEnvironmentVariable("WINDIR") + "\\assembly";
				assemblies.AddRange(GetAssemblies(worker, e, assemblyDir, SearchOption.AllDirectories));
			}

			// Приложение.
			assemblyDir = AppDomain.CurrentDomain.BaseDirectory + ASSEMBLY_DIR;
			assemblies.AddRange(GetAssemblies(worker, e, assemblyDir, SearchOption.AllDirectories));
			return assemblies.ToArray();
		}


		#endregion

		#region Public

		/// <summary>
		/// Создать символ по умолчанию.
		/// </summary>
		/// <param name="type">Тип геометрии</param>
		/// <param name="symbols">Другие символы в проекте.</param>
		/// <param name="randomColors">Если <b>true</b>, задавать ли случайные цвета.</param>
		/// <param name="placeInAutoFolder">Если <b>true</b>, задавать ли папку Auto.</param>
		public static Symbol CreateDefaultSymbol(GeometryType type, Symbols symbols, bool randomColors, bool placeInAutoFolder)
		{
			Symbol symbol = null;
			Renderer renderer = null;
			switch (type)
			{
				case GeometryType.Point:
					symbol = new PointSymbol();
					Renderer_Point_TrueTypeSymbol rendererPoint = new Renderer_Point_TrueTypeSymbol();
					if (randomColors)
					{
						rendererPoint.FillColor = Painting.RandomColor;
						rendererPoint.BevelColor = Painting.RandomColor;
					}
					renderer = rendererPoint;
					break;
				case GeometryType.Line:
					symbol = new LineSymbol();
					Renderer_Line rendererLine = new Renderer_Line();
					if (randomColors)
					{
						rendererLine.PenColor = Painting.RandomColor;
					}
					renderer = rendererLine;
					break;
				case GeometryType.Region:
					symbol = new FillSymbol();
					Renderer_Fill rendererFill = new Renderer_Fill();
					if (randomColors)
					{
						rendererFill.BrushColor = Painting.RandomColor;
					}
					renderer = rendererFill;
					break;
			}
			if (renderer != null) symbol.Renderers.Add(renderer);
			symbol.Name = symbols.GetUniqueName(symbol.Name);
			if (placeInAutoFolder) symbol.Folder = Strings.Str_RenderersManager_Auto_FolderName;
			return symbol;
		}

		/// <summary>
		/// Список сборок символов, которые используются в данный момент.
		/// </summary>
		internal static IList UsedAssemblies
		{
			get
			{
				return m_usedAssemblies;
			}
		}

		#endregion

		#endregion

		private static void command_Error(object sender, Cylevo.Sys.ErrorEventArgs e)
		{
			throw e.Exception;
		}

		private static Assembly curDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName assemblyName = new AssemblyName(args.Name);
			return Assembly.ReflectionOnlyLoad(args.Name);
		}

		private static Assembly curDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			string pluginsPath = AppDomain.CurrentDomain.BaseDirectory + @"Plugins\" + new AssemblyName(args.Name).Name + ".dll";
			if (File.Exists(pluginsPath))
			{
				return Assembly.LoadFrom(pluginsPath);
			}
			return null;
		}
	}
}
