/*
 * Reads a symbol file in the layout that SaveSymbolsCommand writes. The file is unpacked through
 * Archiver into memory. Then a control string, a version that must be 1 and an item count are
 * read, and the Symbol[] payload is deserialized with BinaryFormatter. Failures are reported
 * through OnError followed by OnFinish. While deserializing, the command reports progress per
 * Symbol through the InterMapObject.ObjectDeserialized event and resolves assemblies by short
 * name; both hooks are removed in finally. The result is exposed through LoadedSymbols.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using System.IO;
using Cylevo.Diagnostics;
using Cylevo.Sys;
using Cylevo.Sys.IO;
using Cylevo.InterMap.Managers;


namespace Cylevo.InterMap.Commands
{
	public class OpenSymbolsCommand: ImportExportSymbolsCommand
	{
		public string FileName 
		{
			get
			{
				return this._fileName;
			}
			set
			{
				this._fileName = value;
			}
		}
		private string _fileName;

		public Symbol[] LoadedSymbols
		{
			get
			{
				return this._inputSymbols;
			}
		}
		private Symbol[] _inputSymbols;


		/// <summary>
		/// Copied from the progress arguments after deserialization. When a progress handler
		/// cancelled, OnExecuted is skipped, but OnFinish still runs.
		/// </summary>
		public bool Cancel = false;
		ProgressEventArgs progressEventArgs;

		public OpenSymbolsCommand()
			: base()
		{
			this._fileName = null;
			this._inputSymbols = null;
		}

		public override void Execute()
		{
			// Reset so that a cancel from an earlier run does not suppress OnExecuted.
			Cancel = false;
			//проверим корректность входных параметров
			if (this._fileName == null&&this._fileName ==null)
			{
				OnError(new ArgumentNullException("_fileName", Resources.ImportExportSymbolsResources.CmdSaveToFile_NullFileName));
				OnFinish();
				return;
			}
			//проверим, доступен ли файл для чтения
			if (!System.IO.File.Exists(this._fileName))
			{
				OnError(new System.IO.FileNotFoundException(Resources.ImportExportSymbolsResources.FileNotFound, this._fileName));
				OnFinish();
				return;
			}

			//прочитаем в считанную
			OnStart();
			try
			{
				using (FileStream fileStream = new FileStream(this._fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				using (MemoryStream ms = new MemoryStream())
				{
					// The file content is packed, so it is unpacked whole into memory and rewound
					// before the header is read.
					Archiver.UnPack(fileStream, ms);

					ms.Position = 0;
					//изначально поток, сериализующий в файл объекты, открывается на чтение,
					//если это не удается, то файл открыт кем-то на запись и выдается ошибка
					//если же файл прочитался, но десериализация не прошла успешно,
					//значит этот файл заведомо собьит с необходимым номером протокола и текущей версией,
					//соответственно выдается ошибка о неверном формате файла...

					using (BinaryReader reader = new BinaryReader(ms))
					{

						string controlString;
						try
						{
							// A file too short to hold the control string is reported as the wrong
							// format, the same as a mismatch.
							controlString = reader.ReadString();
							if (controlString != Resources.ImportExportSymbolsResources.Cmd_ControlValue)
							{
								OnError(new WrongFileTypeException(Resources.ImportExportSymbolsResources.WrongFileFormat, this._fileName));
								OnFinish();
								return;
							}
						}
						catch
						{
							OnError(new WrongFileTypeException(Resources.ImportExportSymbolsResources.WrongFileFormat, this._fileName));
							OnFinish();
							return;
						}
						int version;
						try
						{
							version = reader.ReadInt32();
						}
						catch
						{
							OnError(new WrongFileTypeException(Resources.ImportExportSymbolsResources.WrongFileFormat, this._fileName));
							OnFinish();
							return;
						}
						if (version != 1)
						{
							OnError(new WrongFileTypeException(Resources.ImportExportSymbolsResources.FileTypeNotSupported, this._fileName));
							OnFinish();
							return;
						}

						// Read outside the format checks, so a truncated file at this point
						// reaches the outer catch with the raw exception. The count only sizes the
						// progress reports.
						int itemsCount = reader.ReadInt32();

						ResolveEventHandler myResolveEventHandler = new ResolveEventHandler(CurrentDomain_AssemblyResolve);
						try
						{

							// Attached only around the Deserialize call and detached in finally,
							// so later deserializations do not report into this command.
							InterMapObject.ObjectDeserialized += InterMapObject_ObjectDeserialized;

							progressEventArgs = new ProgressEventArgs(itemsCount, 0, Resources.ImportExportSymbolsResources.OpenSymbolsCommand_DeserializationProgress);
							BinaryFormatter binaryFormatter = new BinaryFormatter();

							binaryFormatter.Binder = new InterMapSerializationBinder();
							// While attached, assembly lookups that the runtime cannot satisfy
							// fall back to CurrentDomain_AssemblyResolve.
							AppDomain.CurrentDomain.AssemblyResolve += myResolveEventHandler;
							// The base stream is the memory stream positioned just after the
							// header, so only the payload is deserialized.
							this._inputSymbols = (Symbol[])binaryFormatter.Deserialize(reader.BaseStream);
						}
						catch (System.Exception ex)
						{
							ex.LogError();
							OnError(new WrongFileTypeException(Resources.ImportExportSymbolsResources.WrongFileFormat, this._fileName));
							OnFinish();
							return;
						}
						finally
						{

							AppDomain.CurrentDomain.AssemblyResolve -= myResolveEventHandler;
							InterMapObject.ObjectDeserialized -= InterMapObject_ObjectDeserialized;
							Cancel = progressEventArgs.Cancel;
						}
						if (!Cancel)
						{
							OnExecuted();
						}
					}

				}
				OnFinish();
				return;
			}
			catch (Exception ex)
			{
				OnError(ex);
				OnFinish();
				return;
			}
		}


		/// <summary>
		/// Counts only Symbol objects, so nested objects do not advance the progress. OnProgress
		/// runs before the increment; for 3 symbols it reports Count 0, 1 and 2.
		/// </summary>
		private void InterMapObject_ObjectDeserialized(object sender, EventArgs e)
		{
			if (sender is Symbol)
			{
				OnProgress(progressEventArgs);
				progressEventArgs.Count = progressEventArgs.Count + 1;
			}
		}


		/// <summary>
		/// Matches by simple name only, ignoring version, culture and key, and returns the first
		/// loaded assembly with that name. Null leaves the runtime's normal failure in place.
		/// </summary>
		private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(args.Name);
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.GetName().Name == assemblyName.Name)
				{
					return asm;
				}
			}
			return null;
		}
	}
}
