/*
 * Rasterises metafiles by drawing them enlarged into one shared scratch bitmap and averaging
 * blocks of its pixels into a new bitmap. LoadEmf draws at three times the target size and
 * averages disjoint 3 by 3 blocks; LoadEmfDoubleQuality returns twice the given size and averages
 * overlapping 4 by 4 windows. Overloads without a size use the metafile's own.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Cylevo.InterMap
{
	public static class EmfLoader
	{
		private const int BLOCK_SIDE = 3;
		private const int BLOCK_SIDE_DQ = 2;

		/// <summary>
		/// _Sync guards _Bitmap, which each rasterising call clears, draws into and reads.
		/// </summary>
		static object _Sync;

		static Bitmap _Bitmap;

		static EmfLoader()
		{
			_Sync = new object();
			
		}

		/// <summary>
		/// Grows but never shrinks the scratch bitmap; a short side at least doubles. Example: 300
		/// by 150 asked for 402 by 202 becomes 600 by 300.
		/// </summary>
		private static void _EnsureBitmapSize(int width, int height)
		{
			if (_Bitmap == null)
			{
				_Bitmap = new Bitmap(width, height);
			}
			else
			{
				if ((_Bitmap.Width >= width) && (_Bitmap.Height >= height))
					return;

				int nw = _Bitmap.Width;
				int nh = _Bitmap.Height;
				
				if (nw < width)
					nw = Math.Max(width, nw * 2);
				if (nh < height)
					nh = Math.Max(height, nh * 2);

				_Bitmap.Dispose();
				_Bitmap = new Bitmap(nw, nh);
			}
		}

		public static Bitmap LoadEmf(string fileName)
		{
			using (var metafile = new Metafile(fileName))
			{
				return LoadEmf(metafile);
			}
		}

		public static Bitmap LoadEmfDoubleQuality(string fileName)
		{
			using (var metafile = new Metafile(fileName))
			{
				return LoadEmfDoubleQuality(metafile);
			}
		}

		unsafe public static Bitmap LoadEmf(Metafile metafile, Size destSize)
		{
			lock (_Sync)
			{
				// Example: a 100 by 50 target draws into a 300 by 150 region; the whole buffer is
				// cleared first so leftovers from larger earlier calls stay transparent.
				_EnsureBitmapSize(destSize.Width * BLOCK_SIDE, destSize.Height * BLOCK_SIDE);

				using (Graphics g = Graphics.FromImage(_Bitmap))
				{
					g.Clear(Color.FromArgb(0, 0, 0, 0));
					RectangleF dest = new RectangleF(0, 0, destSize.Width * BLOCK_SIDE, destSize.Height * BLOCK_SIDE);
					RectangleF source = new RectangleF(0, 0, metafile.Width, metafile.Height);

					g.InterpolationMode = InterpolationMode.NearestNeighbor;

					g.DrawImage(metafile, dest, source, GraphicsUnit.Pixel);
				}

				Bitmap res = new Bitmap(destSize.Width, destSize.Height);

				BitmapData srcData = _Bitmap.LockBits(new Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				BitmapData dstData = res.LockBits(new Rectangle(0, 0, res.Width, res.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

				uint* src = (uint*)srcData.Scan0;
				uint* dst = (uint*)dstData.Scan0;

				int srcStride = srcData.Stride / 4;
				int dstStride = dstData.Stride / 4;

				long n = BLOCK_SIDE * BLOCK_SIDE;

				for (int dy = 0; dy < destSize.Height; dy++)
				{
					for (int dx = 0; dx < destSize.Width; dx++)
					{
						uint r = 0, g = 0, b = 0, a = 0;
						for (int sy = 0; sy < BLOCK_SIDE; sy++)
						{
							for (int sx = 0; sx < BLOCK_SIDE; sx++)
							{
								// Each pixel reads as a uint with blue in the low byte and alpha
								// in the high byte; nine channel values sum to at most 2295, and
								// integer division rounds the average down.
								uint p = src[(dy * BLOCK_SIDE + sy) * srcStride + dx * BLOCK_SIDE + sx];
								b += (p & 0x000000FF);
								g += ((p & 0x0000FF00) >> 8);
								r += ((p & 0x00FF0000) >> 16);
								a += ((p & 0xFF000000) >> 24);
							}
						}

						dst[dy * dstStride + dx] = (uint)((b / n) + ((g / n) * 256) + ((r / n) * 65536) + ((a / n) * 16777216));
					}
				}

				_Bitmap.UnlockBits(srcData);
				res.UnlockBits(dstData);

				return res;
			}
		}

		unsafe public static Bitmap LoadEmfDoubleQuality(Metafile metafile, Size normalSize)
		{

			lock (_Sync)
			{
				Size destSize = new Size(normalSize.Width * BLOCK_SIDE_DQ, normalSize.Height * BLOCK_SIDE_DQ);

				// The extra row and column give room for the overlapping window: normal size 100
				// by 50 gives destSize 200 by 100, a 400 by 200 drawing and a buffer of at least
				// 402 by 202, so dx 199 reads columns 398 to 401.
				_EnsureBitmapSize((destSize.Width + 1) * BLOCK_SIDE_DQ, (destSize.Height + 1) * BLOCK_SIDE_DQ);

				using (Graphics g = Graphics.FromImage(_Bitmap))
				{
					g.Clear(Color.FromArgb(0, 0, 0, 0));
					RectangleF dest = new RectangleF(0, 0, destSize.Width * BLOCK_SIDE_DQ, destSize.Height * BLOCK_SIDE_DQ);
					RectangleF source = new RectangleF(0, 0, metafile.Width, metafile.Height);

					g.InterpolationMode = InterpolationMode.NearestNeighbor;

					g.DrawImage(metafile, dest, source, GraphicsUnit.Pixel);
				}

				Bitmap res = new Bitmap(destSize.Width, destSize.Height);

				BitmapData srcData = _Bitmap.LockBits(new Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				BitmapData dstData = res.LockBits(new Rectangle(0, 0, res.Width, res.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

				uint* src = (uint*)srcData.Scan0;
				uint* dst = (uint*)dstData.Scan0;

				int srcStride = srcData.Stride / 4;
				int dstStride = dstData.Stride / 4;

				// Each window starts at twice the output coordinates, so neighbours share two
				// pixels per axis and edge windows take in transparent pixels; n is 16.
				int kernelSide = BLOCK_SIDE_DQ * 2;
				long n = kernelSide * kernelSide;

				for (int dy = 0; dy < destSize.Height; dy++)
				{
					for (int dx = 0; dx < destSize.Width; dx++)
					{
						uint r = 0, g = 0, b = 0, a = 0;
						for (int sy = 0; sy < kernelSide; sy++)
						{
							for (int sx = 0; sx < kernelSide; sx++)
							{
								uint p2 = src[(dy * BLOCK_SIDE_DQ + sy) * srcStride + dx * BLOCK_SIDE_DQ + sx];

								// Each byte is averaged on its own and written back to the same
								// byte position.
								a += (p2 & 0x000000FF);
								b += ((p2 & 0x0000FF00) >> 8);
								g += ((p2 & 0x00FF0000) >> 16);
								r += ((p2 & 0xFF000000) >> 24);
							}
						}
						dst[dy * dstStride + dx] = (uint)((a / n) + ((b / n) * 256) + ((g / n) * 65536) + ((r / n) * 16777216));
					}
				}

				_Bitmap.UnlockBits(srcData);
				res.UnlockBits(dstData);

				return res;
			}
		}

		public static Bitmap LoadEmf(Metafile metafile)
		{
			return LoadEmf(metafile, metafile.Size);
		}

		public static Bitmap LoadEmfDoubleQuality(Metafile metafile)
		{
			return LoadEmfDoubleQuality(metafile, metafile.Size);
		}
	}
}
