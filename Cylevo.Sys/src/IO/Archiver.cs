using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Cylevo.Sys.IO
{
	/// <summary>
	/// Вспомогательный класс для архивирования/разархивирования
	/// файлов
	/// </summary>
	public sealed class Archiver
	{
		private Archiver()
		{
		}

		/// <summary>
		/// Упаковка потока (Сжатие)
		/// </summary>
		/// <param name="sourceStream">Входной поток</param>
		/// <param name="destStream">Выходной поток</param>
		public static void Pack(System.IO.Stream sourceStream, System.IO.Stream destStream)
		{
			GZipOutputStream os = new GZipOutputStream(destStream);
			
			// читаем входной поток
			byte[] bufIn = new byte[(int)sourceStream.Length];
			sourceStream.Position = 0;
			int total = 0;
			int count;
			while (total < bufIn.Length && (count = sourceStream.Read(bufIn,total,bufIn.Length - total)) > 0)
			{
				total += count;
			}
			// записываем упакованный поток
			os.Write(bufIn,0,total);
			os.Finish();
		}

		/// <summary>
		/// Распаковка потока
		/// </summary>
		/// <param name="sourceStream">Входной поток</param>
		/// <param name="destStream">Выходной поток</param>
		public static void UnPack(System.IO.Stream sourceStream, System.IO.Stream destStream)
		{
			GZipInputStream istream = new GZipInputStream(sourceStream);
			
			int bufSize = 4096;
			byte[] bytes = new byte[bufSize];
			while(true)
			{
				bufSize = istream.Read(bytes,0,bufSize);
				if (bufSize <= 0)
				{
					break;
				}
				destStream.Write(bytes,0,bufSize);
			}
		}
	}
}
