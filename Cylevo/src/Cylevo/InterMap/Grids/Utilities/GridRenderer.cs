/*
 * Draws a grid into a Bitmap, with grid row y becoming image row y. Each value is mapped linearly
 * from [minValue, maxValue] to a position in the colors array, and the two neighbouring colours
 * are blended. Render writes packed ARGB ints straight into locked bitmap memory. Render3D does
 * the same and also darkens or lightens each pixel by a slope shade taken from neighbouring cells.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Cylevo.InterMap.Grids.Utilities
{
	/// <summary>
	/// Статический класс содержащий методы рендеринга изображений из grid
	/// </summary>
	public static class GridRenderer
	{
		/// <summary>
		/// Формирует растровый образ в виде класса Bitmap раскрашивая Grid в градациях указанного цвета.
		/// </summary>
		/// <param name="grid">Классифицируемый грид</param>
		/// <param name="minValue">Минимальное значение</param>
		/// <param name="maxValue">Максимальное значение</param>
		/// <param name="colors">упорядоченный набор цветов, полученный после классификации (без сортировки).</param>
		/// <returns>Изображение</returns>
		public static unsafe Bitmap Render(Grid grid, double minValue, double maxValue, params Color[] colors)
		{
			int width = grid.Width;
			int height = grid.Height;
			Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb);

			if (colors.Length == 0)
				throw new System.Exception("Массив colors не должен быть пустым");
			// A single colour fills the whole image and no values are mapped.
			if (colors.Length == 1)
			{
				Graphics g = Graphics.FromImage(image);
				g.Clear(colors[0]);
				g.Dispose();
				return image;
			}

			var imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			int lc = colors.Length - 1;
			// dk turns a value offset into a colour position. Example: three colours with min 0
			// and max 10 give lc 2 and dk 0.2; value 7 gives 1.4, so colours 1 and 2 are blended
			// at 0.4.
			double dk = lc / (maxValue - minValue);

			// Base and delta channels are recomputed only when the colour pair differs from the
			// previous pixel's.
			int lastColorIndex = -1;
			int baseR = 0, baseG = 0, baseB = 0, baseA = 0, deltaR = 0, deltaG = 0, deltaB = 0, deltaA = 0;
			for (int y = 0; y < height; y++)
			{
				// Stride is the byte length of one bitmap row, so rows are addressed through it
				// rather than through width.
				var rowPtr = (int*)((byte*)(void*)imageData.Scan0 + imageData.Stride * (y));
				for (int x = 0; x < width; x++)
				{
					var dz = (float)((grid[y, x] - minValue) * dk);
					// The negated test also sends NaN to the first colour; values at or above
					// maxValue take the last colour.
					if (!(dz >= 0.0))
						rowPtr[x] = colors[0].ToArgb();
					else if (dz >= lc)
						rowPtr[x] = colors[lc].ToArgb();
					else
					{
						int zi = (int)dz;
						dz = dz - zi;
						if (zi != lastColorIndex)
						{
							lastColorIndex = zi;
							var baseColor = colors[zi];
							var targerColor = colors[zi + 1];
							baseR = baseColor.R;
							baseG = baseColor.G;
							baseB = baseColor.B;
							baseA = baseColor.A;
							deltaR = (targerColor.R - baseR);
							deltaG = (targerColor.G - baseG);
							deltaB = (targerColor.B - baseB);
							deltaA = (targerColor.A - baseA);
						}

						// Channels are packed as A<<24 | R<<16 | G<<8 | B, the same layout ToArgb
						// returns.
						rowPtr[x] =
							(((int)(baseA + deltaA * dz) << 24) | ((int)(baseR + deltaR * dz) << 16) | ((int)(baseG + deltaG * dz) << 8) | (int)(baseB + deltaB * dz));
					}
				}
			}
			image.UnlockBits(imageData);

			return image;
		}
		
		/// <summary>
		/// Формирует растровый образ в виде класса Bitmap раскрашивая Grid в градациях указанного цвета.
		/// </summary>
		/// <param name="grid">Классифицируемый грид</param>
		/// <param name="minValue">Минимальное значение</param>
		/// <param name="maxValue">Максимальное значение</param>
		/// <param name="colors">упорядоченный набор цветов, полученный после классификации (без сортировки).</param>
		/// <param name="slopeScale">Масштаб уклона, применяемый при расчёте теневой отмывки</param>
		/// <returns>Изображение</returns>
		public static unsafe Bitmap Render3D(Grid grid, double minValue, double maxValue, double slopeScale, params Color[] colors)
		{
			int width = grid.Width;
			int height = grid.Height;
			Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppRgb);
			var imageData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			int lc = colors.Length - 1;
			double dk = lc / (maxValue - minValue);
			for (int y = 0; y < height; y++)
			{
				var rowPtr = (int*)((byte*)(void*)imageData.Scan0 + imageData.Stride * (y));
				for (int x = 0; x < width; x++)
				{
					// The shade is the right neighbour minus the left plus the next row minus the
					// previous row; at the border the cell's own value stands in for the missing
					// neighbour.
					double shadow = 0;
					if (x + 1 < width)
						shadow += grid[y, x + 1];
					else
						shadow += grid[y, x];
					if (x - 1 >= 0)
						shadow -= grid[y, x - 1];
					else
						shadow -= grid[y, x];
					if (y + 1 < height)
						shadow += grid[y + 1, x];
					else
						shadow += grid[y, x];
					if (y - 1 >= 0)
						shadow -= grid[y - 1, x];
					else
						shadow -= grid[y, x];

					// A flat area gives 0.5; slopeScale stretches the difference, and the result
					// is clamped to [0, 1].
					shadow = 0.5 + (shadow * slopeScale) * 0.5;
					if (shadow < 0)
						shadow = 0;
					else if (shadow > 1)
						shadow = 1;

					var dz = (float)((grid[y, x] - minValue) * dk);
					// Clamped and NaN cells take their colour unshaded.
					if (!(dz >= 0.0))
						rowPtr[x] = colors[0].ToArgb();
					else if (dz >= lc)
						rowPtr[x] = colors[lc].ToArgb();
					else
					{
						int zi = (int)dz;
						dz = dz - zi;
						var baseColor = colors[zi];
						var targerColor = colors[zi + 1];
						// Only RGB is scaled by the shade; this FromArgb overload makes the colour
						// opaque.
						rowPtr[x] = System.Drawing.Color.FromArgb(
							(int)((baseColor.R + (targerColor.R - baseColor.R) * dz) * shadow),
							(int)((baseColor.G + (targerColor.G - baseColor.G) * dz) * shadow),
							(int)((baseColor.B + (targerColor.B - baseColor.B) * dz) * shadow)
							).ToArgb();
					}
				}
			}
			image.UnlockBits(imageData);

			return image;
		}
	}
}
