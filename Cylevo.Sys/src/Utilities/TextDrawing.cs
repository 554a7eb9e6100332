using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Cylevo.Sys.Utilities
{
	/// <summary>
	/// Построение контура текста и измерение символов для подписей на карте.
	/// </summary>
	public static class TextDrawing
	{
		/// <summary>
		/// Контур текста шрифтом <paramref name="font"/>, повёрнутый на <paramref name="angle"/> градусов
		/// вокруг начала координат. Размер шрифта переводится в точки экрана (96 точек на дюйм).
		/// </summary>
		/// <param name="centered">
		/// Истина: центр контура совмещается с началом координат (условный знак);
		/// ложь: начало координат остаётся в левом верхнем углу строки (буква подписи).
		/// </param>
		public static GraphicsPath CreateStringPath(string text, Font font, float angle, bool centered = true)
		{
			GraphicsPath path = new GraphicsPath();
			float emSize = font.SizeInPoints * 96F / 72F;
			path.AddString(text, font.FontFamily, (int)font.Style, emSize, PointF.Empty, StringFormat.GenericTypographic);
			using (Matrix matrix = new Matrix())
			{
				if (centered)
				{
					RectangleF bounds = path.GetBounds();
					matrix.Translate(-(bounds.Left + bounds.Width / 2), -(bounds.Top + bounds.Height / 2), MatrixOrder.Append);
				}
				if (angle != 0)
				{
					matrix.Rotate(angle, MatrixOrder.Append);
				}
				path.Transform(matrix);
			}
			return path;
		}

		/// <summary>
		/// Размер символа без полей, которые MeasureString добавляет по краям строки.
		/// </summary>
		public static SizeF MeasureChar(char ch, Font font, Graphics graphics)
		{
			return graphics.MeasureString(ch.ToString(), font, PointF.Empty, StringFormat.GenericTypographic);
		}
	}
}
