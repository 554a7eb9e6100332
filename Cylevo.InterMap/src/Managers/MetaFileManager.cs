using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер метафайлов
	/// </summary>
	public static class MetaFileManager
	{
		static EmfType defaultMetafileType = EmfType.EmfPlusOnly;

		/// <summary>
		/// Создает метафайл указанного типа
		/// </summary>
		/// <param name="emfType">тип метафайла</param>
		public static Metafile CreateMetafile(EmfType emfType)
		{
			return CreateMetafileArray(1, emfType)[0];
		}
		/// <summary>
		/// Создает метафайл
		/// </summary>
		public static Metafile CreateMetafile()
		{
			return CreateMetafile(defaultMetafileType);
		}
		/// <summary>
		/// Сохраняет метафайл на диске
		/// </summary>
		/// <param name="m">сохраняемый метафайл</param>
		/// <param name="path">полное имя файла</param>
		public static void SaveMetafile(Metafile m, string path)
		{
			// Rewrites the image into a new metafile of the same EMF kind.
			System.IO.MemoryStream ms = SaveMetafileToStream(m);
			using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create))
			{
				ms.WriteTo(fs);
			}
		}
		/// <summary>
		/// Сохраняет метафайл в память
		/// </summary>
		/// <param name="image">метафайл</param>
		public static System.IO.MemoryStream SaveMetafileToStream(System.Drawing.Imaging.Metafile image)
		{
			// The source header picks the output kind: EMF+ only, then dual, then plain EMF.
			// Anything else falls back to EMF+ only. A 1x1 bitmap gives the reference device
			// context.
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			using (Bitmap b = new Bitmap(1, 1))
			{
				using (Graphics g = Graphics.FromImage(b))
				{
					MetafileHeader header = image.GetMetafileHeader();
					EmfType emfType = EmfType.EmfPlusOnly;
					bool newTypeDefined = false;
					if (header.IsEmfPlusOnly())
					{
						emfType = EmfType.EmfPlusOnly;
						newTypeDefined = true;
					}
					if (!newTypeDefined && header.IsEmfPlusDual())
					{
						emfType = EmfType.EmfPlusDual;
						newTypeDefined = true;
					}
					if (!newTypeDefined && header.IsEmf())
					{
						emfType = EmfType.EmfOnly;
						newTypeDefined = true;
					}
					IntPtr hdc = g.GetHdc();
					Metafile m = new Metafile(ms, hdc, emfType);
					using (Graphics graph = Graphics.FromImage(m))
					{
						graph.DrawImage(image, new Point(0, 0));
					}
					m.Dispose();
					// The device context must be released before g is disposed.
					g.ReleaseHdc(hdc);
				}
			}
			return ms;
		}
		/// <summary>
		/// Создает массив метафайлов заданного размера
		/// </summary>
		/// <param name="length">размер массива</param>
		/// <param name="emfType">тип метафайла</param>
		public static Metafile[] CreateMetafileArray(int length, EmfType emfType)
		{
			List<Metafile> ms = new List<Metafile>();
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				using (Bitmap b = new Bitmap(1, 1))
				{
					using (Graphics g = Graphics.FromImage(b))
					{
						IntPtr hdc = g.GetHdc();
						// Each metafile records into its own device context and its own stream,
						// which stays open for as long as the metafile uses it.
						for (int i = 0; i < length; i++)
						{
							Metafile m = new Metafile(new System.IO.MemoryStream(), hdc, emfType);
							ms.Add(m);
						}
						g.ReleaseHdc(hdc);
					}
				}
			}
			return ms.ToArray();
		}
		/// <summary>
		/// Создает массив метафайлов указанного размера
		/// </summary>
		/// <param name="length">размер массива</param>
		public static Metafile[] CreateMetafileArray(int length)
		{
			return CreateMetafileArray(length, defaultMetafileType);
		}
		/// <summary>
		/// Рисует изображение на метафайле
		/// </summary>
		/// <param name="b">изображение</param>
		/// <param name="m">метафайл</param>
		public static void BitmapToMetafile(Bitmap b, Metafile m)
		{
			using (Graphics graph = Graphics.FromImage(m))
			{
				graph.DrawImage(b, new Point(0, 0));
			}
		}
		/// <summary>
		/// Конвертит метафайл в изображение
		/// </summary>
		/// <param name="m">метафайл</param>
		public static Bitmap MetafileToBitmap(Metafile m)
		{
			// Scales to the screen's DPI: a 96-DPI screen showing a 300-unit-wide metafile at 192
			// DPI gives 300 × 96 / 192 = 150 pixels.
			float rs = 1;
			float cs = 1;
			using (Bitmap tb = new Bitmap(1, 1))
			{
				using (Graphics tg = Graphics.FromImage(tb))
				{
					float rdpi = m.HorizontalResolution;
					float cdpi = m.VerticalResolution;
					float rdpi2 = tg.DpiX;
					float cdpi2 = tg.DpiY;
					rs = rdpi2 / rdpi;
					cs = cdpi2 / cdpi;
				}
			}

			int width = (int)(m.Width * rs);
			int height = (int)(m.Height * cs);
			Bitmap b = new Bitmap(width, height);
			using (Graphics graph = Graphics.FromImage(b))
			{
				graph.DrawImage(m, 0, 0);
			}
			return b;
		}
		/// <summary>
		/// Сериализует метафайл в массив байт
		/// </summary>
		/// <param name="m">метафайл</param>
		public static byte[] SerializeMetafile(Metafile m)
		{
			System.IO.MemoryStream ms = SaveMetafileToStream(m);
			return ms.ToArray();
		}
		/// <summary>
		/// Десериализует метафайл из массива байт
		/// </summary>
		/// <param name="b">массив байт</param>
		public static Metafile DeserializeMetafile(Byte[] b)
		{
			// The stream is disposed right after construction, so the Metafile is read from it
			// straight away.
			Metafile result = null;
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(b))
			{
				result = new Metafile(ms);
			}
			return result;
		}
	}
}
