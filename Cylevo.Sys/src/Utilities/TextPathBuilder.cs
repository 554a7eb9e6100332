/*
 * Lays out a string character by character with a chosen font, wrapping lines at spaces within a
 * width. It can report the size of the wrapped block, build a GraphicsPath of glyph outlines, or
 * draw the glyphs directly. Measure, BuildPath and DrawText all go through _Process, which
 * computes each character's position and passes it to an optional callback. Font-dependent state
 * is filled lazily and discarded by _Reset whenever the family, size or style changes. This state
 * includes cached character sizes, the space width, the padding width, the calibration offset, the
 * regularity flag and the Font object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Cylevo.Sys.Utilities
{
	public class TextPathBuilder
	{
		/// <summary>
		/// Spaces are measured as this character, and every character is measured between two
		/// copies of it so the padding MeasureString adds can be subtracted.
		/// </summary>
		private const char  SPACE_CHARACTER_SUBSTITUTE    = 'o';
		/// <summary>
		/// Used as an effectively unbounded width or height, so no wrapping or height cut-off
		/// happens.
		/// </summary>
		private const float BIG_SIZE                      = 1000000;
		private const string OFFSET_CALIBRATION_TEXT           = " H ";
		private const string FONT_OFFSET_REGULARITY_TEST_TEXT  = " O ";
		/// <summary>
		/// Maximum difference, in pixels per axis, between the two calibration offsets for the font
		/// to count as regular.
		/// </summary>
		private const double FONT_OFFSET_REGULARITY_TOLERANCE = 0.5;

		/// <summary>
		/// Measured size of each character seen so far for the current font; cleared by _Reset.
		/// </summary>
		private Dictionary<char, SizeF> _CharSizes = new Dictionary<char, SizeF>();

		private Bitmap   _TempBitmap   = null;
		private Graphics _TempGraphics = null;

		private float      _FontSize    = 10;
		private FontFamily _FontFamily  = FontFamily.GenericSansSerif;
		/// <summary>
		/// Zero means not yet measured; _Process checks this to refill _SpaceWidth and _LineHeight.
		/// </summary>
		private float      _SpaceWidth;
		private float      _LineHeight;
		/// <summary>
		/// MeasureString width of two substitute characters, including its leading and trailing
		/// padding; zero means not yet measured.
		/// </summary>
		private float      _TailAndHeadWidth;
		private FontStyle  _FontStyle = FontStyle.Regular;
		private Font       _Font;

		/// <summary>
		/// (0,0) is treated as "not calibrated", so a font whose true offset is exactly zero is
		/// recalibrated on each DrawText call.
		/// </summary>
		private PointF  _Offset;
		/// <summary>
		/// Null until _CheckFontOffsetRegularity has run for the current font.
		/// </summary>
		private bool?   _IsFontOffsetRegular;

		public FontFamily FontFamily
		{
			get                               {return _FontFamily;}
			set
			{
				// Unchanged values return early so the measured caches are kept.
				if(value.Equals(_FontFamily))
					return;

				_FontFamily = value;
				_Reset();
			}
		}
		public float FontSize
		{
			get                               {return _FontSize;}
			set
			{
				if(value==_FontSize)
					return;

				_FontSize = value;
				_Reset();
			}
		}
		public FontStyle FontStyle
		{
			get                               {return _FontStyle;}
			set
			{
				if(value==_FontStyle)
					return;

				_FontStyle = value;
				_Reset();
			}
		}

		/// <summary>
		/// Defaults to Near, the enum's zero value; Center and Far need the full block width, so
		/// the location overloads measure the text first.
		/// </summary>
		public StringAlignment StringAlignment {get; set;}

		/// <summary>
		/// Extra gap after each character, in multiples of the space width; 0.5 adds half a space
		/// between neighbours.
		/// </summary>
		public float Space      {get; set;}

		public void SetFont(Font font)
		{
			// Sizes are treated as points elsewhere (the Font is recreated with GraphicsUnit.Point
			// and converted via DpiY/72), so other units are rejected.
			if(font.Unit != GraphicsUnit.Point)
				throw new NotSupportedException("Единица измерения шрифта должна быть GraphicsUnit.Point");

			// Each setter calls _Reset only if its value changed, so setting an equal font keeps
			// the caches.
			this.FontFamily = font.FontFamily;
			this.FontSize   = font.Size;
			this.FontStyle  = font.Style;
		}


		public SizeF Measure(string text, SizeF maxSize)
		{
			return _Process(text, maxSize);
		}
		public SizeF Measure(string text)
		{
			return _Process(text, new SizeF(BIG_SIZE, BIG_SIZE));
		}


		/// <summary>
		/// Создает путь для указанного текста
		/// </summary>
		/// <param name="rect">
		/// Прямоугольник, в котором будет расположен текст
		/// Размер этого прямоугольника определяет максимально возможные значения ширины и высоты текста
		/// Положение этого прямоугольника определяет смещение возвращенного пути от начала координат
		/// </param>
		public GraphicsPath BuildPath(string text, RectangleF rect)
		{
			if(_TempGraphics == null)
			{
				_TempBitmap = new Bitmap(1, 1);
				_TempGraphics = Graphics.FromImage(_TempBitmap);
				_TempGraphics.PageUnit = GraphicsUnit.Pixel;
			}

			float emSize;
			// Converts points to pixels for AddString: at 96 DPI, 12 pt gives 96 * 12 / 72 = 16
			// px.
			lock(_TempGraphics)    {emSize = _TempGraphics.DpiY * _FontSize / 72;}

			GraphicsPath path = new GraphicsPath();


			// On Unix each glyph is added at the origin and then moved by a matrix, instead of
			// passing its position to AddString.
			if(Environment.OSVersion.Platform == PlatformID.Unix) // костыль для Mono
			{
				using(Matrix charTransform = new Matrix())
				{
					_Process(text, rect.Size, (x, y, ch) => 
						{
							using(GraphicsPath p = new GraphicsPath())
							{
								// The matrix is shared across callbacks, and Translate
								// accumulates, so it must be reset before each character.
								charTransform.Reset();
								charTransform.Translate(rect.X + x, rect.Y + y);
								p.AddString(ch.ToString(), _FontFamily, (Int32)_FontStyle, emSize, new PointF(0, 0), StringFormat.GenericTypographic);
								p.Transform(charTransform);
								// Passing false keeps each glyph as separate figures instead of
								// joining it to the previous one.
								path.AddPath(p, false);
							}
						}
					);
				}
			}
			else
			{
				_Process(text, rect.Size, (x, y, ch) => 
					{
						path.AddString(ch.ToString(), _FontFamily, (Int32)_FontStyle, emSize, new PointF(rect.X + x, rect.Y + y), StringFormat.GenericTypographic);
					}
				);
			}


			return path;
		}




		/// <summary>
		/// Создает путь для указанного текста
		/// </summary>
		/// <param name="location">Положение возвращенного пути</param>
		public GraphicsPath BuildPath(string text, PointF location)
		{
			if(_TempGraphics == null)
			{
				_TempBitmap = new Bitmap(1, 1);
				_TempGraphics = Graphics.FromImage(_TempBitmap);
				_TempGraphics.PageUnit = GraphicsUnit.Pixel;
			}

			float emSize;
			lock(_TempGraphics)    {emSize = _TempGraphics.DpiY * _FontSize / 72;}


			SizeF size;

			// With Near alignment the x position does not depend on the width, so the text is laid
			// out unbounded. Other alignments first measure the block so each line is aligned
			// within the widest line's width.
			if(StringAlignment == StringAlignment.Near)    {size = new SizeF(BIG_SIZE, BIG_SIZE);}
			else                                                {size = _Process(text, new SizeF(BIG_SIZE, BIG_SIZE));}


			GraphicsPath path = new GraphicsPath();


			if(Environment.OSVersion.Platform == PlatformID.Unix) // костыль для Mono
			{
				using(Matrix charTransform = new Matrix())
				{
					_Process(text, size, (x, y, ch) => 
						{
							using(GraphicsPath p = new GraphicsPath())
							{
								charTransform.Reset();
								charTransform.Translate(location.X + x, location.Y + y);
								p.AddString(ch.ToString(), _FontFamily, (Int32)_FontStyle, emSize, new PointF(0, 0), StringFormat.GenericTypographic);
								p.Transform(charTransform);
								path.AddPath(p, false);
							}
						}
					);
				}
			}
			else
			{
				_Process(text, size, (x, y, ch) => 
					{
						path.AddString(ch.ToString(), _FontFamily, (Int32)_FontStyle, emSize, new PointF(location.X + x, location.Y + y), StringFormat.GenericTypographic);
					}
				);
			}

			return path;
		}

		public void DrawText(Graphics graphics, string text, Brush brush, RectangleF rect)
		{
			// Calibration renders a test string twice and is done once per font; _Reset clears it.
			if(_Offset.X == 0 && _Offset.Y == 0)
				_Offset = _CalcOffset(OFFSET_CALIBRATION_TEXT);

			// Regular and Bold are always drawn with DrawString. Other styles are filled as an
			// anti-aliased path unless their DrawString offset matches the calibration offset.
			if(_FontStyle != FontStyle.Regular && _FontStyle != FontStyle.Bold && !_CheckFontOffsetRegularity())
			{
				using(GraphicsPath path = BuildPath(text, rect))
				{
					// The caller's smoothing mode is restored after filling.
					SmoothingMode saveSmoothingMode = graphics.SmoothingMode;
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					graphics.FillPath(brush, path);
					graphics.SmoothingMode = saveSmoothingMode;
				}
			}
			else
			{
				_EnsureFontCreated();

				_Process(text, rect.Size, (x, y, ch) => 
					{
						// Positions are rounded to whole pixels after adding the calibration
						// offset, so DrawString glyphs land where the path glyphs would.
						graphics.DrawString(ch.ToString(), _Font, brush, new PointF((float)Math.Round(rect.X + x + _Offset.X), 
																				(float)Math.Round(rect.Y + y + _Offset.Y)
																			)
											);
					}
				);
			}
		}

		public void DrawText(Graphics graphics, string text, Brush brush, PointF location)
		{
			if(_Offset.X == 0 && _Offset.Y == 0)
				_Offset = _CalcOffset(OFFSET_CALIBRATION_TEXT);

			SizeF size;

			if(StringAlignment == StringAlignment.Near)    {size = new SizeF(BIG_SIZE, BIG_SIZE);}
			else                                                {size = _Process(text, new SizeF(BIG_SIZE, BIG_SIZE));}


			if(_FontStyle != FontStyle.Regular && _FontStyle != FontStyle.Bold && !_CheckFontOffsetRegularity())
			{
				// The rectangle's size is the measured block, so BuildPath wraps and aligns
				// exactly as measured.
				using(GraphicsPath path = BuildPath(text, new RectangleF(location.X, location.Y, size.Width, size.Height)))
				{
					SmoothingMode saveSmoothingMode = graphics.SmoothingMode;
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					graphics.FillPath(brush, path);
					graphics.SmoothingMode = saveSmoothingMode;
				}
			}
			else
			{
				_EnsureFontCreated();

				_Process(text, size, (x, y, ch) => 
					{			
						graphics.DrawString(ch.ToString(), _Font, brush, new PointF((float)(Math.Round(location.X + x + _Offset.X)), 
																				(float)(Math.Round(location.Y + y + _Offset.Y))
																			)
											);
					}
				);
			}
		}

		private SizeF _Process(string text, SizeF maxSize, Action<float, float, char> action = null)
		{
			// First call after a reset: the substitute's size gives the space width and line
			// height, and it is stored as the size of ' '.
			if(_SpaceWidth == 0)
			{
				SizeF size = _MeasureChar(SPACE_CHARACTER_SUBSTITUTE);
				_SpaceWidth = size.Width;
				_LineHeight = size.Height;

				_CharSizes[' '] = size;
			}

			int lineStart = 0;
			float lineY   = 0;	// нижняя граница текущей строки
			float textWidth = 0;

			while(lineStart < text.Length)
			{
				bool wrapped = false;
				bool spaceStarted = false;

				float wrapPointWidth = 0;
				int wrapPoint = -1;

				int pos = lineStart;
				// Starts at the padding MeasureString adds. For example, if "oo" measures 20 and
				// each 'o' adds 8, the width starts at 20 - 16 = 4.
				float LineWidth = _TailAndHeadWidth - _SpaceWidth * 2;

				while(true)
				{
					if(text[pos] == '\n')
						break;

					char ch = text[pos];
					bool isSpace = ch == ' ';

					// A wrap point is a space directly after a non-space, and the width before it
					// is remembered so the line can be cut there.
					if(ch == ' ' && spaceStarted)
					{
						wrapPoint = pos;
						wrapPointWidth = LineWidth;
					}

					spaceStarted = !isSpace;

					SizeF size;
					if(!_CharSizes.TryGetValue(ch, out size))
					{
						size = _MeasureChar(ch);
						_CharSizes[ch] = size;
					}

					// Overflow counts only after the first character of a line. A character wider
					// than the box still takes its own line, so the loop always advances.
					if(LineWidth + size.Width > maxSize.Width && pos > lineStart)
					{
						if(wrapPoint != -1)
						{
							// Backs up to the last wrap point; without one, the line breaks before
							// the character that overflowed, splitting the word.
							pos = wrapPoint;
							LineWidth = wrapPointWidth;
						}

						wrapped = true;
						break;
					}

					pos++;

					LineWidth += size.Width + Space * _SpaceWidth;

					if(pos >= text.Length || text[pos] == '\n')
						break;
				}

				// Removes the spacing added after the line's last character, so it does not count
				// toward the width.
				LineWidth -= Space * _SpaceWidth;
				if(action == null)
				{
					lineStart = pos;
				}
				else
				{
					float charX;

					// Near starts at half the padding; Center adds half the free width; Far pushes
					// the line right by all of it. A 60 px line in a 100 px box shifts 20 for
					// Center and 40 for Far.
					if(StringAlignment == StringAlignment.Near)	{charX = (_TailAndHeadWidth - _SpaceWidth * 2) * 0.5f;}
					else if(StringAlignment == StringAlignment.Center)	{charX = (_TailAndHeadWidth - _SpaceWidth * 2) * 0.5f + (maxSize.Width - LineWidth) * 0.5f;}
					else if(StringAlignment == StringAlignment.Far)		{charX = maxSize.Width - LineWidth + (_TailAndHeadWidth - _SpaceWidth * 2) * 0.5f;}
					else throw new Exception();

					// When the line was cut at a wrap point, pos sits on that space, so the space
					// is not emitted.
					while(lineStart < pos)
					{
						char ch = text[lineStart];
						SizeF sizeOfChar = _CharSizes[ch];
						action(charX, lineY, ch);
						charX += sizeOfChar.Width;
						charX += Space * _SpaceWidth;

						lineStart++;
					}
				}

				if(lineStart < text.Length && text[lineStart] == '\n')
					lineStart++;

				if(wrapped)
				{
					// After a wrap, leading spaces of the next line are skipped, so the next line
					// starts at its first visible character.
					while(lineStart < text.Length && text[lineStart] == ' ')
						lineStart++;
				}

				if(LineWidth > textWidth)
					textWidth = LineWidth;

				// The line that reaches maxSize.Height is still laid out: 15 px lines in a 40 px
				// box stop after the third line, returning height 45.
				lineY += _LineHeight;
				if(lineY >= maxSize.Height)
					break;
			}

			textWidth += 0.5f;		// округление до большего целого
			
			if(textWidth > maxSize.Width)
				textWidth = maxSize.Width;

			// Empty text skips the loop and returns width 0.5 and height 0.
			return new SizeF(textWidth, lineY);
		}

		private bool _CheckFontOffsetRegularity()
		{
			if(!_IsFontOffsetRegular.HasValue)
			{
				PointF offsetTest = _CalcOffset(FONT_OFFSET_REGULARITY_TEST_TEXT);
				// Compares the main calibration offset with the offset of a second test string; if
				// both axes differ by at most 0.5 px, the font is treated as regular.
				_IsFontOffsetRegular = Math.Abs(_Offset.X - offsetTest.X) <= FONT_OFFSET_REGULARITY_TOLERANCE
									&& Math.Abs(_Offset.Y - offsetTest.Y) <= FONT_OFFSET_REGULARITY_TOLERANCE;
			}
			return _IsFontOffsetRegular.Value;
		}

		/// <summary>
		/// Renders str twice, once with ClearType DrawString and once as an anti-aliased path, and
		/// returns how far the ink centroid moves between them. DrawText adds this offset to
		/// DrawString positions to match the path output.
		/// </summary>
		private PointF _CalcOffset(string str)
		{
			if(_TempGraphics == null)
			{
				_TempBitmap = new Bitmap(1, 1);
				_TempGraphics = Graphics.FromImage(_TempBitmap);
				_TempGraphics.PageUnit = GraphicsUnit.Pixel;
			}

			_EnsureFontCreated();

			Size textSize; 		// Размер битмапа для теста
			// The test bitmap is sized to the string's measured bounds, rounded up to whole
			// pixels.
			lock(_TempGraphics)    {textSize = Size.Ceiling(_TempGraphics.MeasureString(str, _Font));}

			using(Bitmap bitmap = new Bitmap(textSize.Width, textSize.Height))
			{
				using(Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);
					graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
					graphics.DrawString(str, _Font, Brushes.Black, 0, 0);
				}

				PointF centerNormal = _FindCenter(bitmap);

				using(Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);

					// Mono
					float emSize = graphics.DpiY * _FontSize / 72;

					GraphicsPath path = new GraphicsPath();
					path.AddString(str, _FontFamily, (Int32)_FontStyle, emSize, new PointF(0, 0), StringFormat.GenericTypographic);

					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					graphics.FillPath(Brushes.Black, path);
				}

				PointF centerAa = _FindCenter(bitmap);

				return new PointF(centerAa.X - centerNormal.X, centerAa.Y - centerNormal.Y);
			}
		}

		/// <summary>
		/// Measures size of a single charracter, placed between two substitute characters.
		/// </summary>
		/// <param name="ch">A charater</param>
		/// <returns>Size of written charater</returns>
		private SizeF _MeasureChar(char ch)
		{
			if(_TempGraphics == null)
			{
				_TempBitmap = new Bitmap(1, 1);
				_TempGraphics = Graphics.FromImage(_TempBitmap);
				_TempGraphics.PageUnit = GraphicsUnit.Pixel;
			}

			lock(_TempGraphics)
			{
				_EnsureFontCreated();

				// The padding width is measured once per font and reused for every character.
				if(_TailAndHeadWidth == 0)
				{
					_TailAndHeadWidth = _TempGraphics.MeasureString(SPACE_CHARACTER_SUBSTITUTE.ToString() + SPACE_CHARACTER_SUBSTITUTE.ToString(), _Font).Width;
				}

				SizeF charSize = _TempGraphics.MeasureString(SPACE_CHARACTER_SUBSTITUTE.ToString() + ch.ToString() + SPACE_CHARACTER_SUBSTITUTE.ToString(), _Font);
				// Removing the two substitutes' width leaves the character's own advance plus its
				// effect on spacing.
				charSize.Width -= _TailAndHeadWidth;
				return charSize;
			}
		}

		/// <summary>
		/// Returns the ink centroid: each pixel is weighted by 255 minus its low byte (blue in
		/// 32bppArgb), so black weighs 255 and white 0.
		/// </summary>
		private unsafe PointF _FindCenter(Bitmap bitmap)
		{
			Rectangle bitmapRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			BitmapData bitmapData = bitmap.LockBits(bitmapRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			double sumX = 0, sumY = 0, total = 0;
			for(int y = 0; y < bitmapData.Height; y++)
			{
				Int32* row = (Int32*)((byte*)bitmapData.Scan0 + y * bitmapData.Stride);
				for(int x = 0; x < bitmapData.Width; x++)
				{
					Int32 bgr = row[x];
					Int32 inv = 255 - (bgr & 0xff);
					sumX += x * inv;
					sumY += y * inv;
					total += inv;
				}
			}
			bitmap.UnlockBits(bitmapData);

			return new PointF((float)(sumX / total), (float)(sumY / total));
		}

		private void _EnsureFontCreated()
		{
			if(_Font == null)
				_Font = new Font(_FontFamily, _FontSize, _FontStyle, GraphicsUnit.Point);
		}

		/// <summary>
		/// _LineHeight is not cleared here because it is refilled together with _SpaceWidth once
		/// that becomes zero; the Font is disposed and recreated on demand.
		/// </summary>
		private void _Reset()
		{
			_CharSizes.Clear();
			_SpaceWidth = 0;
			_TailAndHeadWidth = 0;
			_IsFontOffsetRegular = null;
			_Offset = new PointF(0, 0);

			if(_Font != null)
			{
				_Font.Dispose();
				_Font = null;
			}
		}
	}
}
