using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry;
using Cylevo.Sys;

namespace Cylevo.InterMap.MapCore
{
	/// <summary>
	/// Class для освобождения и выделения памяти для растров
	/// </summary>
	public static class BitmapPool
	{
		/// <summary>
		/// Указатели на растры
		/// </summary>
		private static Stack<Bitmap> _Pool = new Stack<Bitmap>();

		private static int _Width;
		private static int _Height;

		/// <summary>
		/// Выделить растр
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static Bitmap AllocateBitmap(int width, int height)
		{
			lock (_Pool)
			{
				// Only the top bitmap is checked, and it is reused only when its size matches
				// exactly; otherwise a new bitmap is made.
				if (_Pool.Count > 0 && _Pool.Peek().Width == width && _Pool.Peek().Height == height)
				{
					return _Pool.Pop();
				}
				else
				{
					return new Bitmap(width, height);
				}
			}
		}

		/// <summary>
		/// Освободить растр
		/// </summary>
		/// <param name="bitmap"></param>
		public static void FreeBitmap(Bitmap bitmap)
		{
			lock (_Pool)
			{
				// The pool holds one size at a time: returning a bitmap of a new size disposes all
				// pooled ones first.
				if (_Width != bitmap.Width || _Height != bitmap.Height)
				{
					Clear();
					_Width = bitmap.Width;
					_Height = bitmap.Height;
				}
				_Pool.Push(bitmap);
			}
		}

		/// <summary>
		/// Очистить память
		/// </summary>
		public static void Clear()
		{
			lock (_Pool)
			{
				while (_Pool.Count > 0)
				{
					Bitmap b = _Pool.Pop();
					b.Dispose();
				}
			}
		}
	}
}
