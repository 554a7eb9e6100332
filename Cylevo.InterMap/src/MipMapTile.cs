using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Pyramid (http://en.wikipedia.org/wiki/Pyramid_%28image_processing%29) of layers, resized with antialiasing.
	/// </summary>
	class MipMapTile : IDisposable
	{
		/// <summary>
		/// Level 0 is full size and each next level is half as large, rounded up; every bitmap has
		/// a one-pixel border on each side.
		/// </summary>
		private Bitmap[] _Levels;

		public MipMapTile( Bitmap bitmap )
		{
			Bitmap srcBitmap = bitmap;

			// Только 32bpp работают. Надо по другому клонировать.
			if( bitmap.PixelFormat != PixelFormat.Format32bppArgb )
			{
				srcBitmap = CloneBitmap32bpp( srcBitmap );
			}

			int numLevels = CalcNumLevels( srcBitmap.Width, srcBitmap.Height );
			_Levels = new Bitmap[ numLevels ];

			var srcBitmapData = Helpers.BitmapLocker.Lock( srcBitmap, ImageLockMode.ReadOnly );

			// Ширина и высота подуровней пирамиды
			int width = srcBitmap.Width;
			int height = srcBitmap.Height;
			// Ширина и высота предыдущего подуровня пирамиды
			int prevWidth = width;
			int prevHeight = height;

			// Перебираем подуровни пирамиды
			for( int level = 0; level < numLevels; level++ )
			{
				// Создать подуровеь. Лишние полпикселя по краям, чтобы не было проблем с интерполяцией если вдруг будет нужно.
				Bitmap bitmap32pp = new Bitmap( 1 + width + 1, 1 + height + 1, PixelFormat.Format32bppArgb );
				var bitmapData32pp = Helpers.BitmapLocker.Lock( bitmap32pp );

				// Заполняем верхний уровень
				if( level == 0 )
				{
					// Копируем картинку прямо так
					CopyPixels( bitmapData32pp, 1, 1, srcBitmapData, 0, 0, width, height );
				}
				else
				{
					// Масштабируем с плавным переходом
					CopyHalfScaled( bitmapData32pp, 1, 1, srcBitmapData, 1, 1, prevWidth, prevHeight );
				}

				// Рамочка - две линии слева, справа, сверху и снизу, чтобы не было проблем с интерполяцией.
				ProcessBorder( bitmapData32pp );

				_Levels[ level ] = bitmap32pp;

				// Подготовка к расчету следующего уровня
				srcBitmapData.Unlock( srcBitmap );
				if( level == 0 && srcBitmap != bitmap )
					srcBitmap.Dispose();
				srcBitmap = bitmap32pp;
				srcBitmapData = bitmapData32pp;

				prevWidth = width;
				prevHeight = height;

				// Половинка с округлением вверх
				width = ( width + 1 ) / 2;
				height = ( height + 1 ) / 2;
			}

			srcBitmapData.Unlock( srcBitmap );
		}

		private Bitmap CloneBitmap32bpp( Bitmap bitmap )
		{
			Bitmap newBitmap = new Bitmap( bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb );

			using( Graphics gr = Graphics.FromImage( newBitmap ) )
			{
				gr.DrawImage( bitmap,
					new RectangleF( 0, 0, bitmap.Width, bitmap.Height ),
					new RectangleF( 0, 0, bitmap.Width, bitmap.Height ),
					GraphicsUnit.Pixel );
			}

			return newBitmap;
		}

		private void CopyHalfScaled( Helpers.BitmapLocker destBitmapData, int destX, int destY, Helpers.BitmapLocker srcBitmapData, int srcX, int srcY, int srcWidth, int srcHeight )
		{
			// Округленно вниз (на половину) копируем все какие есть
			for( int y = 0; y < srcHeight / 2; y++ )
			{
				for( int x = 0; x < srcWidth / 2; x++ )
				{
					Color p0 = srcBitmapData.GetPixel( x * 2 + srcX, y * 2 + srcY );
					Color p1 = srcBitmapData.GetPixel( x * 2 + srcX + 1, y * 2 + srcY );
					Color p2 = srcBitmapData.GetPixel( x * 2 + srcX, y * 2 + srcY + 1 );
					Color p3 = srcBitmapData.GetPixel( x * 2 + srcX + 1, y * 2 + srcY + 1 );

					Color newPixel = Color.FromArgb(
						( p0.A + p1.A + p2.A + p3.A ) / 4,
						( p0.R + p1.R + p2.R + p3.R ) / 4,
						( p0.G + p1.G + p2.G + p3.G ) / 4,
						( p0.B + p1.B + p2.B + p3.B ) / 4 );

					destBitmapData.SetPixel( x + destX, y + destY, newPixel );
				}
			}

			// Если нечетное по высоте, то копируем крайний ряд
			if( srcHeight % 2 == 1 )
			{
				for( int x = 0; x < srcWidth / 2; x++ )
				{
					Color p0 = srcBitmapData.GetPixel( x * 2 + srcX, srcHeight - 1 + srcY );
					Color p1 = srcBitmapData.GetPixel( x * 2 + srcX + 1, srcHeight - 1 + srcY );

					Color newPixel = Color.FromArgb(
						( p0.A + p1.A ) / 2,
						( p0.R + p1.R ) / 2,
						( p0.G + p1.G ) / 2,
						( p0.B + p1.B ) / 2 );

					destBitmapData.SetPixel( x + destX, srcHeight / 2 + destY, newPixel );
				}
			}

			// Если нечетное по ширине, то копируем крайний ряд
			if( srcWidth % 2 == 1 )
			{
				// Если и высота нечетная, то одну точку по диагонали
				if( srcHeight % 2 == 1 )
				{
					// The corner pixel with no neighbours to average is copied as is.
					Color p0 = srcBitmapData.GetPixel( srcWidth - 1 + srcX, srcHeight - 1 + srcY );

					destBitmapData.SetPixel( srcWidth / 2 + destX, srcHeight / 2 + destY, p0 );
				}

				// Крайняя колонка
				for( int y = 0; y < srcHeight / 2; y++ )
				{
					Color p0 = srcBitmapData.GetPixel( srcWidth - 1 + srcX, y * 2 + srcY );
					Color p1 = srcBitmapData.GetPixel( srcWidth - 1 + srcX, y * 2 + 1 + srcY );

					Color newPixel = Color.FromArgb(
						( p0.A + p1.A ) / 2,
						( p0.R + p1.R ) / 2,
						( p0.G + p1.G ) / 2,
						( p0.B + p1.B ) / 2 );

					destBitmapData.SetPixel( srcWidth / 2 + destX, y + destY, newPixel );
				}
			}
		}

		private void CopyPixels( Helpers.BitmapLocker destBitmapData, int destX, int destY, Helpers.BitmapLocker srcBitmapData, int srcX, int srcY, int width, int height )
		{
			for( int y = 0; y < height; y++ )
			{
				for( int x = 0; x < width; x++ )
				{
					Color p = srcBitmapData.GetPixel( x + srcX, y + srcY );

					destBitmapData.SetPixel( x + destX, y + destY, p );
				}
			}
		}

		/// <summary>
		/// Copies the row or column next to each edge onto the edge, so bilinear sampling near the
		/// edge does not blend in blank pixels.
		/// </summary>
		private void ProcessBorder( Helpers.BitmapLocker bitmapData )
		{
			// Слишком мелкие тоже не проверяем
			if( bitmapData.Width < 2 || bitmapData.Height < 2 )
				return;

			int rightIndex = bitmapData.Width - 1;
			int bottomIndex = bitmapData.Height - 1;
			// По горизонтали
			for( uint x = 0; x < bitmapData.Width; x++ )
			{
				// По горизонтали
				bitmapData.SetPixel( (int)x, 0, bitmapData.GetPixel( (int)x, 1 ) );
				bitmapData.SetPixel( (int)x, bottomIndex, bitmapData.GetPixel( (int)x, bottomIndex - 1 ) );
			}
			// По вертикали
			for( uint y = 0; y < bitmapData.Height; y++ )
			{
				// По вертикали
				bitmapData.SetPixel( 0, (int)y, bitmapData.GetPixel( 1, (int)y ) );
				bitmapData.SetPixel( rightIndex, (int)y, bitmapData.GetPixel( rightIndex - 1, (int)y ) );
			}
		}

		/// <summary>
		/// Counts halvings, rounded up, until both sides reach 1, including level 0; for 5x3 the
		/// sizes are 5x3, 3x2, 2x1, 1x1, giving 4.
		/// </summary>
		private int CalcNumLevels( int width, int height )
		{
			int curWidth = width;
			int curHeight = height;
			int count = 1;

			while( curWidth > 1 || curHeight > 1 )
			{
				curWidth = ( curWidth + 1 ) / 2;
				curHeight = ( curHeight + 1 ) / 2;
				count++;
			}

			return count;
		}

		public void Draw( Graphics gr, RectangleF destRect )
		{
			// Область, выключая рамку
			int srcWidth = _Levels[ 0 ].Width - 2;
			int srcHeight = _Levels[ 0 ].Height - 2;

			// Масштаб
			double scale = (double)srcWidth / (double)destRect.Width;
			// Выбираем уровень пирамиды оптимальный для данного масштаба
			int level = CalcOptimalLevel( scale );

			// Коэффициент приведения клиентских координат к пиксельным координатам текущего уровня
			double widthInv = ( (double)srcWidth / (double)destRect.Width ) / ( 1 << level );
			double heightInv = ( (double)srcHeight / (double)destRect.Height ) / ( 1 << level );
			// Смещение
			double dx = -destRect.Left * widthInv;
			double dy = -destRect.Top * heightInv;

			// Дополнительное возможное округление, для достижения большей четкости изображения
			RectangleF dest = RectangleF.FromLTRB(
				(float)Math.Round( destRect.Left ) + 0.5f,
				(float)Math.Round( destRect.Top ) + 0.5f,
				(float)Math.Round( destRect.Right ) + 0.5f,
				(float)Math.Round( destRect.Bottom ) + 0.5f );

			// Видимая область Mip уровня на который будет нарисована картинка
			RectangleF source = RectangleF.FromLTRB(
				(float)( 0.5 + dest.Left * widthInv + dx ),
				(float)( 0.5 + dest.Top * heightInv + dy ),
				(float)( 0.5 + dest.Right * widthInv + dx ),
				(float)( 0.5 + dest.Bottom * heightInv + dy ) );
			
			// Оптди с оптимальным качеством
			var oldInterpolationMode = gr.InterpolationMode;
			gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			
			// Отрисовка
			gr.DrawImage( _Levels[ level ], dest, source, GraphicsUnit.Pixel );

			// Восстановление старого режима интерполяции
			gr.InterpolationMode = oldInterpolationMode;
		}

		/// <summary>
		/// Picks the first level whose upper bound covers the scale, with bounds 1.5, 3, 6 and so
		/// on; scale 2 picks level 1, and the result never exceeds the last level.
		/// </summary>
		private int CalcOptimalLevel( double scale )
		{
			int n = 0;
			double minScale = 1.5;
			while( n < _Levels.Length - 1 )
			{
				if( minScale >= scale )
				{
					break;
				}
				minScale *= 2;
				n++;
			}
			return n;
		}

		public void Dispose()
		{
			foreach( Bitmap bitmap in _Levels )
				bitmap.Dispose();
		}
	}
}
