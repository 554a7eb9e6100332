using System.IO;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Utilities
{
	/// <summary>
	/// Класс, используемый для создания и чтения бинарных файлов линий.
	/// </summary>
	public class PrimitiveFile
	{
		/// <summary>
		/// Сохраняет линию в бинарный файл.
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="primitive">Линия.</param>
		public static void Save(string fileName, Primitive primitive)
		{
			// File layout: one byte for the geometry type, an Int32 part count, then for each part
			// an Int32 point count followed by X,Y float pairs. BinaryWriter stores all of these
			// little-endian.
			Stream stream = File.OpenWrite(fileName);
			BinaryWriter bw = new BinaryWriter(stream);

			bw.Write((byte)primitive.GeometryType);
			int partCount = primitive.Count;
			bw.Write(partCount);
			for (int i = 0; i < partCount; i++)
			{
				PointF[] points = primitive[i]._Points;
				int pointCount = points.Length;
				bw.Write(pointCount);
				for (int j = 0; j < pointCount; j++)
				{
					bw.Write(points[j].X);
					bw.Write(points[j].Y);
				}
			}

			bw.Close();
			stream.Close();
		}

		/// <summary>
		/// Загружает линию из бинарного файла с нормализацией (расчетом bounds).
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <returns>Линия.</returns>
		public static Primitive Load(string fileName)
		{
			return Load(fileName, true);
		}

		/// <summary>
		/// Загружает линию из бинарного файла с возможностью нормализации (расчета bounds).
		/// </summary>
		/// <param name="fileName">Имя файла.</param>
		/// <param name="isNormalize">Нормализация.</param>
		/// <returns>Линия.</returns>
		public static Primitive Load(string fileName, bool isNormalize)
		{
			Stream stream = File.OpenRead(fileName);
			BinaryReader br = new BinaryReader(stream);

			//создаем геометрию заданного типа (GeometryType),
			//сама геометрия будет заполнена частями
			Primitive primitive = new Primitive((GeometryType)br.ReadByte(), 0);

			int partCount = br.ReadInt32();
			for (int i = 0; i < partCount; i++)
			{
				int pointCount = br.ReadInt32();
				//каждая точка занимает в файле 8 байт (две координаты float)
				if (pointCount < 0 || pointCount > (stream.Length - stream.Position) / 8)
				{
					stream.Close();
					throw new InvalidDataException("Некорректное количество точек в файле линии.");
				}
				PointF[] points = new PointF[pointCount];
				for (int j = 0; j < pointCount; j++)
				{
					points[j] = new PointF(br.ReadSingle(), br.ReadSingle());
				}
                
				primitive.AddPart(new Part(points));
			}
			
			//здесь нормализуем геометрию по флагу
			if (isNormalize)
			{
				// Runs only after all parts have been read, so it sees the complete geometry.
				PrimitiveOp.FullNormalize(primitive);				
			}

			stream.Close();

			return primitive;
		}


	}
}
