using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Cylevo.Sys.Utilities
{
	/// <summary>
	/// Вспомогательные методы рисования: смешение цветов, шахматный фон, недоступные, окрашенные
	/// и обведённые изображения, перевод изображений в массив байтов и обратно.
	/// </summary>
	public static class Painting
	{
		private const int CHECK_SIZE = 8;
		private static readonly Random random = new Random();

		/// <summary>
		/// Цвет, каждая составляющая которого (и прозрачность) равна среднему составляющих двух цветов.
		/// </summary>
		public static Color MixColors(Color color1, Color color2)
		{
			return Color.FromArgb(
				(color1.A + color2.A) / 2,
				(color1.R + color2.R) / 2,
				(color1.G + color2.G) / 2,
				(color1.B + color2.B) / 2);
		}

		/// <summary>
		/// Случайный непрозрачный цвет.
		/// </summary>
		public static Color RandomColor
		{
			get
			{
				lock (random)
				{
					return Color.FromArgb(random.Next(256), random.Next(256), random.Next(256));
				}
			}
		}

		/// <summary>
		/// Цвет по тону (в градусах, 0..360), насыщенности и яркости (0..1).
		/// </summary>
		public static Color FromHueSaturation(float hue, float saturation, float value)
		{
			float h = ((hue % 360) + 360) % 360 / 60;
			int sector = (int)Math.Floor(h) % 6;
			float f = h - (float)Math.Floor(h);
			float p = value * (1 - saturation);
			float q = value * (1 - saturation * f);
			float t = value * (1 - saturation * (1 - f));
			float r, g, b;
			switch (sector)
			{
				case 0: r = value; g = t; b = p; break;
				case 1: r = q; g = value; b = p; break;
				case 2: r = p; g = value; b = t; break;
				case 3: r = p; g = q; b = value; break;
				case 4: r = t; g = p; b = value; break;
				default: r = value; g = p; b = q; break;
			}
			return Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
		}

		/// <summary>
		/// Заливает видимую область шахматной клеткой, на фоне которой видна прозрачность.
		/// </summary>
		public static void DrawCheckedRect(Graphics graphics)
		{
			RectangleF bounds = graphics.VisibleClipBounds;
			graphics.FillRectangle(Brushes.White, bounds);
			int left = (int)Math.Floor(bounds.Left / CHECK_SIZE);
			int top = (int)Math.Floor(bounds.Top / CHECK_SIZE);
			int right = (int)Math.Ceiling(bounds.Right / CHECK_SIZE);
			int bottom = (int)Math.Ceiling(bounds.Bottom / CHECK_SIZE);
			for (int y = top; y < bottom; y++)
			{
				for (int x = left; x < right; x++)
				{
					if (((x + y) & 1) != 0)
					{
						graphics.FillRectangle(Brushes.LightGray, x * CHECK_SIZE, y * CHECK_SIZE, CHECK_SIZE, CHECK_SIZE);
					}
				}
			}
		}

		/// <summary>
		/// Изображение в оттенках серого, осветлённое, как у недоступного элемента управления.
		/// </summary>
		public static Bitmap CreateDisabledImage(Image image)
		{
			Bitmap result = new Bitmap(image.Width, image.Height);
			using (Graphics graphics = Graphics.FromImage(result))
			{
				System.Windows.Forms.ControlPaint.DrawImageDisabled(graphics, image, 0, 0, Color.Transparent);
			}
			return result;
		}

		/// <summary>
		/// Силуэт изображения цвета <paramref name="color"/>: каждая точка получает этот цвет,
		/// сохраняя свою прозрачность.
		/// </summary>
		public static Bitmap CreateColoredBitmap(Image image, Color color)
		{
			int width, height;
			int[] pixels = GetPixels(image, out width, out height);
			int rgb = color.ToArgb() & 0x00FFFFFF;
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = (pixels[i] & unchecked((int)0xFF000000)) | rgb;
			}
			return FromPixels(pixels, width, height);
		}

		/// <summary>
		/// Изображение, обведённое по контуру непрозрачных точек каймой цвета <paramref name="color"/>
		/// шириной <paramref name="width"/> точек. Размер изображения не меняется.
		/// </summary>
		public static Bitmap CreateBeveledBitmap(Image image, Color color, int width)
		{
			int w, h;
			int[] pixels = GetPixels(image, out w, out h);
			int[] border = new int[pixels.Length];
			int argb = color.ToArgb();
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					if ((pixels[y * w + x] >> 24 & 0xFF) == 0)
					{
						continue;
					}
					// Точки в круге радиуса width вокруг непрозрачной точки входят в кайму.
					for (int dy = -width; dy <= width; dy++)
					{
						for (int dx = -width; dx <= width; dx++)
						{
							int nx = x + dx, ny = y + dy;
							if (nx >= 0 && ny >= 0 && nx < w && ny < h && dx * dx + dy * dy <= width * width)
							{
								border[ny * w + nx] = argb;
							}
						}
					}
				}
			}
			Bitmap result = FromPixels(border, w, h);
			using (Graphics graphics = Graphics.FromImage(result))
			{
				graphics.DrawImage(image, new Rectangle(0, 0, w, h), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
			}
			return result;
		}

		/// <summary>
		/// Изображение в формате PNG как массив байтов.
		/// </summary>
		public static byte[] ImageToArray(Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Изображение из массива байтов (любой формат, который читает GDI+).
		/// </summary>
		public static Image ImageFromArray(byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data))
			using (Image image = Image.FromStream(stream))
			{
				// Копия не зависит от потока, который закрывается здесь.
				return new Bitmap(image);
			}
		}

		private static int ToByte(float value)
		{
			return Math.Max(0, Math.Min(255, (int)Math.Round(value * 255)));
		}

		private static int[] GetPixels(Image image, out int width, out int height)
		{
			width = image.Width;
			height = image.Height;
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, width, height, GraphicsUnit.Pixel);
				}
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				int[] pixels = new int[width * height];
				for (int y = 0; y < height; y++)
				{
					Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
				}
				bitmap.UnlockBits(data);
				return pixels;
			}
		}

		private static Bitmap FromPixels(int[] pixels, int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < height; y++)
			{
				Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
			}
			bitmap.UnlockBits(data);
			return bitmap;
		}
	}
}
