/*
 * Writes symbols to a file in the layout that OpenSymbolsCommand reads. OutputSymbols are
 * serialized with BinaryFormatter into memory, prefixed with a control string, version 1 and the
 * symbol count, and the whole buffer is then packed through Archiver into the file. Serialization
 * happens once; only the file write sits in a retry loop. After a failed write, a question handler
 * chooses between cancelling, retrying or asking FileRenameQuestion for a new file name. Every
 * path ends in OnFinish, except when a question has no handler, which throws
 * NotSupportedException.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using System.IO;
using Cylevo.Sys;
using Cylevo.Sys.IO;

namespace Cylevo.InterMap.Commands
{
	public class SaveSymbolsCommand: ImportExportSymbolsCommand
	{
		private string _fileName = null;
		private Symbol[] _outputSymbols = null;
		/// <summary>
		/// Set when the user cancels in a question. The retry loop checks it at the start and end
		/// of each pass.
		/// </summary>
		public bool Cancel = false;
		//****** vars for default handlers *****//
		private bool _hasDefAction = false;
		private InterMap.Commands.ImportExportSymbolsCommand.SymbolWriteEnum _defAction = InterMap.Commands.ImportExportSymbolsCommand.SymbolWriteEnum.Retry;
		//******************************************//

		/// <summary>
		/// Инициализация 
		/// </summary>
		public SaveSymbolsCommand()
			: base()
		{
			Cancel = false;
		}

		/// <summary>
		/// Полное имя файла, в который сохраняются сохраняемые картографические объекты
		/// </summary>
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

		/// <summary>
		/// Сохраняемые условные знаки
		/// </summary>
		public Symbol[] OutputSymbols
		{
			get
			{
				return this._outputSymbols;
			}
			set
			{
				this._outputSymbols = value;
			}
		}

		ProgressEventArgs progressEventArgs;

		/// <summary>
		/// Сохраняет объекты в файл.
		/// </summary>
		public override void Execute()
		{
			//проверка входных параметров
			if (_fileName == null)
			{
				OnError(new ArgumentNullException("_fileName", Resources.ImportExportSymbolsResources.CmdSaveToFile_NullFileName));
				OnFinish();
				return;
			}

			if (_outputSymbols == null)
			{
				OnError(new ArgumentNullException("_outputSymbols", Resources.ImportExportSymbolsResources.CmdSaveToFile_NulOutputSymbols));
				OnFinish();
				return;
			}

			//сериализуем в массив байтов
			byte[] bufSerialized = null;
			
			OnStart();
			Cancel = false;

			try
			{
				//сериализуем графические объекты в бинарный формат
				byte[] outputBuffer = null;

				using (MemoryStream stream = new MemoryStream())
				{
					BinaryFormatter binaryFormatter = new BinaryFormatter();
					try
					{
						InterMapObject.ObjectSerialized += InterMapObject_ObjectSerialized;
						// The total is the number of output symbols;
						// InterMapObject_ObjectSerialized advances Count once per Symbol.
						progressEventArgs = new ProgressEventArgs(_outputSymbols.Length,0 , Resources.ImportExportSymbolsResources.SaveSymbolsCommand_SerializationProgress);
						binaryFormatter.Serialize(stream, _outputSymbols);
					}
					finally
					{
						// Detached in finally, so the handler does not stay attached after a
						// failing Serialize.
						InterMapObject.ObjectSerialized -= InterMapObject_ObjectSerialized;
					}
					outputBuffer = stream.ToArray();
				}

				//добавлять управляющую запись в поток
				using (MemoryStream streamS = new MemoryStream())
				{
					using (BinaryWriter bw = new BinaryWriter(streamS))
					{
						bw.Write(Resources.ImportExportSymbolsResources.Cmd_ControlValue);
						// Version 1 is the only value OpenSymbolsCommand accepts. The count that
						// follows is used there only for progress.
						bw.Write((int)1);			//версия сохранения
						bw.Write(_outputSymbols.Length);//количество объектов
						//запись объектов
						bw.Write(outputBuffer);		//сериализованные объекты
						// The payload is written as raw bytes without a length prefix, so the
						// reader deserializes it straight from the position after the count.
						bufSerialized = streamS.ToArray(); //сериализованные объекты с управляющими записями
					}
				}
			}
			catch (Exception ex)
			{
				// Nothing has touched the file yet, so a serialization failure ends the run
				// without the retry question.
				OnError(new WriteErrorException(Resources.ImportExportSymbolsResources.Error, ex));
				OnFinish();
				return;
			}

			int doneCodeS = 0;
			// Stays 0 until a write succeeds. Each pass rewrites the whole packed buffer.
			while (doneCodeS == 0)
			{
				try
				{
					if (Cancel)
					{
						OnUserBreak(EventArgs.Empty);
						OnFinish();
						return;
					}

					ProgressEventArgs args = new ProgressEventArgs(1, 1, Resources.ImportExportSymbolsResources.CmdSaveToFile_SaveToFile);
					OnProgress(args);
					if (args.Cancel)
					{
						OnUserBreak(EventArgs.Empty);
						OnFinish();
						return;
					}
					
					//сжимаем
					using (FileStream fileStream = new FileStream(this._fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
					using (MemoryStream ms = new MemoryStream(bufSerialized))
					{
						// FileMode.Create above replaces any existing file of that name on each
						// attempt.
						Archiver.Pack(ms, fileStream);
					}


					OnExecuted();
					this.OnInfo(new InfoEventArgs(string.Format(Resources.ImportExportSymbolsResources.SaveSymbolsCommand_Done, FileName, OutputSymbols.Length )));
					doneCodeS = 1;
				}
				catch (Exception)
				{
					// Any failure in the write pass leads here, including one thrown by a progress
					// or info handler. The exception itself is not reported.
					string question = String.Format(Resources.ImportExportSymbolsResources.CmdSaveToFile_SaveToFileError, this._fileName);
					QuestionEventArgs questionArgs = new QuestionEventArgs(question, typeof(ImportExportSymbolsCommand.FileLockedEnum), ImportExportSymbolsCommand.FileLockedEnum.ChangeFileName);
					questionArgs.UsingInIterations = false;

					OnQuestion(questionArgs);
					if (!questionArgs.Handled)
					{
						//если обработчика нет, то выбрасывается исключение и все.
						throw new NotSupportedException();
					}

					if (questionArgs.Cancel)
					{
						Cancel = true;
						OnUserBreak(EventArgs.Empty);
						OnFinish();
						return;
					}

					// Only ChangeFileName changes anything here. Any other answer keeps _fileName,
					// and the loop retries the same file.
					switch ((ImportExportSymbolsCommand.FileLockedEnum)questionArgs.SelectedEnum)
					{
						case ImportExportSymbolsCommand.FileLockedEnum.ChangeFileName:
							FileRenameQuestionEventArgs args = new FileRenameQuestionEventArgs();
							OnFileRenameQuestion(args);
							if (!args.Handled)
							{
								//если обработчика нет, то выбрасывается исключение и все.
								throw new NotSupportedException();
							}
							if (args.Cancel)
							{
								Cancel = true;
								OnUserBreak(EventArgs.Empty);
								OnFinish();
								return;
							}

							// The new name is used on the next pass and appears in the done
							// message through FileName.
							_fileName = args.FileName;
							break;
					}
				}
				if (Cancel)
				{
					OnUserBreak(EventArgs.Empty);
					OnFinish();
					return;
				}
			}
			OnFinish();

		}

		/// <summary>
		/// Counts only Symbol objects, reporting before the increment, the same way the open
		/// command does.
		/// </summary>
		private void InterMapObject_ObjectSerialized(object sender, EventArgs e)
		{
			if (sender is Symbol)
			{
				OnProgress(progressEventArgs);
				progressEventArgs.Count = progressEventArgs.Count + 1;
			}
		}

		public class FileRenameQuestionEventArgs : NeedHandlerEventArgs
		{
			public string FileName
			{
				get { return fileName; }
				set { fileName = value; }
			}
			private string fileName = String.Empty;
		}

		public event EventHandler<FileRenameQuestionEventArgs> FileRenameQuestion;
		/// <summary>
		/// With no subscriber, the arguments stay as created, and Execute's Handled check decides
		/// what follows.
		/// </summary>
		private void OnFileRenameQuestion(FileRenameQuestionEventArgs e)
		{
			if (this.FileRenameQuestion != null)
			{
				this.FileRenameQuestion(this, e);
			}
		}
	}
}
