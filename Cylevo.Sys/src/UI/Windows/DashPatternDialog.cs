/*
 * Lets the user edit a custom pen dash pattern as a row of square cells, where a filled cell is a
 * dash and an empty cell is a gap. On load, the float pattern is expanded into the bool array
 * dots, and currentLength marks how many cells count. Clicks on the cell row toggle cells, and
 * dragging on the strip below it sets currentLength. After every edit the first used cell is
 * forced to a dash and the last to a gap, and DashPatternByDots rebuilds dashPattern as run
 * lengths, which the preview panel draws with a custom-dash pen. The cell row, ruler and length
 * strip are all laid out in BRICK_SIZE steps so their x coordinates line up.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
	public class DashPatternDialog : DialogBase
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel;
		/// <summary>
		/// Side of one cell in pixels. Cell i spans x from i*BRICK_SIZE, and hit testing, ruler
		/// ticks, the length strip and the size of dots all multiply or divide by it.
		/// </summary>
		private int BRICK_SIZE = 12;
		private System.Windows.Forms.Panel panel_Rule;
		private System.Windows.Forms.Panel panel_Length;
		private System.Windows.Forms.Panel panel_Preview;
		/// <summary>
		/// Run lengths that alternate dash and gap, starting with a dash; each edit replaces it
		/// with a new array.
		/// </summary>
		private float[] dashPattern;
		// отрисовывать точку/штрих
		private bool[] dots;
		// сколько элементов в массиве dots имеют смысл
		private int currentLength;
		private System.Windows.Forms.Label label1;

		#region Свойства
		/// <summary>
		/// The array is stored by reference, not copied. After an edit it returns the array rebuilt
		/// from the cells. Before any edit it returns what was set, or {1,1} once the dialog has
		/// loaded with a null or one-entry array.
		/// </summary>
		public float[] DashPattern
		{
			set
			{
				if (dashPattern!=value)
				{
					dashPattern = value;
				}
			}
			get
			{
				return dashPattern;
			}
		}

		#endregion

		#region Контруктор

		public DashPatternDialog()
		{
			InitializeComponent();
		}

		public DashPatternDialog(float[] dashPattern):this()
		{
			this.DashPattern = dashPattern;
		}
		#endregion

		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Код генерированный Дизайнером форм

		private void InitializeComponent()
		{
			this.panel = new System.Windows.Forms.Panel();
			this.panel_Rule = new System.Windows.Forms.Panel();
			this.panel_Length = new System.Windows.Forms.Panel();
			this.panel_Preview = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel.Location = new System.Drawing.Point(10, 20);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(616, 18);
			this.panel.TabIndex = 6;
			this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
			this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
			// 
			// panel_Rule
			// 
			this.panel_Rule.Location = new System.Drawing.Point(10, 10);
			this.panel_Rule.Name = "panel_Rule";
			this.panel_Rule.Size = new System.Drawing.Size(616, 8);
			this.panel_Rule.TabIndex = 3;
			this.panel_Rule.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Rule_Paint);
			// 
			// panel_Length
			// 
			this.panel_Length.Location = new System.Drawing.Point(10, 38);
			this.panel_Length.Name = "panel_Length";
			this.panel_Length.Size = new System.Drawing.Size(616, 17);
			this.panel_Length.TabIndex = 2;
			this.panel_Length.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Length_Paint);
			this.panel_Length.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_Length_MouseMove);
			this.panel_Length.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_Length_MouseDown);
			// 
			// panel_Preview
			// 
			this.panel_Preview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel_Preview.Location = new System.Drawing.Point(326, 67);
			this.panel_Preview.Name = "panel_Preview";
			this.panel_Preview.Size = new System.Drawing.Size(300, 69);
			this.panel_Preview.TabIndex = 1;
			this.panel_Preview.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Preview_Paint);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 67);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 69);
			this.label1.TabIndex = 0;
			this.label1.Text = "Щелкните мышью на квадратах, чтобы установить или убрать точки.  Первая точка в " +
				"линии должна быть установлена, а последняя - открыта. Длину массива точек можно" +
				" установить перетаскиванием треугольника.";
			// 
			// DashPatternDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(637, 180);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel_Preview);
			this.Controls.Add(this.panel_Length);
			this.Controls.Add(this.panel_Rule);
			this.Controls.Add(this.panel);
			this.Name = "DashPatternDialog";
			this.ShowInTaskbar = false;
			this.Text = "Настраиваемая линия";
			this.Load += new System.EventHandler(this.DashPatternDialog_Load);
			this.Controls.SetChildIndex(this.panel, 0);
			this.Controls.SetChildIndex(this.panel_Rule, 0);
			this.Controls.SetChildIndex(this.panel_Length, 0);
			this.Controls.SetChildIndex(this.panel_Preview, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.ResumeLayout(false);

		}
		#endregion

		#region Отрисовка
		/// <summary>
		/// Draws cell i at x = i*BRICK_SIZE: a grid-colored outline one cell across and a fill
		/// inset by one pixel, in the dash color when fill is set. Disabled cells average each
		/// color channel with the Control color, so channels of 255 and 240 give 247.
		/// </summary>
		private void DrawBrick(Graphics gr, int i, bool fill, bool enabled)
		{
			Color backColor = Color.FromKnownColor(KnownColor.Window);
			Color gridColor = Color.FromKnownColor(KnownColor.Control);
			Color fillColor = Color.FromKnownColor(KnownColor.WindowText);

			if (!enabled)
			{
				Color disColor = Color.FromKnownColor(KnownColor.Control);
				backColor = Color.FromArgb((backColor.R + disColor.R) / 2,
								 (backColor.G + disColor.G) / 2,
								 (backColor.B + disColor.B) / 2);
				gridColor = Color.FromArgb((gridColor.R + disColor.R) / 2,
								 (gridColor.G + disColor.G) / 2,
								 (gridColor.B + disColor.B) / 2);
				fillColor = Color.FromArgb((fillColor.R + disColor.R) / 2,
								 (fillColor.G + disColor.G) / 2,
								 (fillColor.B + disColor.B) / 2);
			}

			Pen p = new Pen(gridColor);
			gr.DrawRectangle(p, i * BRICK_SIZE, 0, BRICK_SIZE - 1, BRICK_SIZE - 1);
			p.Dispose();
			SolidBrush brush;
			if (fill) brush = new SolidBrush(fillColor);
				else brush = new SolidBrush(backColor);
			gr.FillRectangle(brush, i * BRICK_SIZE + 1, 1, BRICK_SIZE - 2, BRICK_SIZE - 2);
			brush.Dispose();
		}

		#endregion

		#region Модификации параметра Length
		/// <summary>
		/// Keeps the rule that the used run starts with a dash and ends with a gap, so the first
		/// pattern entry is a dash length. It must run before DashPatternByDots, which reads dots.
		/// </summary>
		private void NewLength()
		{
			dots[0] = true;
			dots[currentLength - 1] = false;
			DashPatternByDots();
			panel.Refresh();
			panel_Length.Refresh();
			panel_Preview.Refresh();
		}

		/// <summary>
		/// The length strip starts one cell left of the cell row, so one cell is subtracted: x = 60
		/// gives 60/12 - 1 = 4 cells. The result is clamped to 2..dots.Length; 2 is the smallest
		/// length where the forced first dash and last gap fall on different cells.
		/// </summary>
		private void SetLengthByMouse(int mouseX)
		{
			float val = (float)mouseX / BRICK_SIZE - 1;
			val = Math.Max(2, (int)Math.Round(val));
			val = Math.Min(val, dots.Length);
			if (val!=currentLength)
			{
				currentLength = (int)val;
				NewLength();
			}
		}
		#endregion

		#region Преобразования форматов

		// пересоздание строки представляющей шаблон линии, по массиву точек
		private void DashPatternByDots()
		{
			// сначала надо определить величину массива dashPattern
			int size = 1;
			// Counts runs of equal cells in the used part, one run plus one per change; T,T,F,T,F
			// gives 4.
			bool its_dot = dots[0];
			for (int i = 1; i < currentLength; ++i)
			if (dots[i] != its_dot)
			{
				size++;
				its_dot = dots[i];
			}
			dashPattern = new float[size];
			// теперь заполняем элементы массива
			int o = 0;
			bool ds = dots[o];

			// Each pass moves o to the last cell of one run, stores that run's length, then steps
			// to the next run's first cell. On T,T,F,T,F, o stops at 1, 2, 3 and 4, giving
			// {2,1,1,1}.
			for (int i = 0; i < size; ++i)
			{
				int l = 1;
				while ((o < currentLength - 1) && (dots[o + 1] == ds))
				{
					o++;
					l++;
				}
				dashPattern[i] = l;
				o++;
				// Stops after the final run so dots[o] is never read at or past currentLength,
				// which also guards the array end when currentLength equals dots.Length.
				if (o >= currentLength) break;
				ds = dots[o];
			}
		}

		#endregion

		#region Обработка событий
		// точки рисуем
		private void panel_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.Clear(Color.FromKnownColor(KnownColor.Window));
			// Cells past currentLength keep their state and are drawn disabled.
			for (int i = 0; i < dots.Length; ++i)
			DrawBrick(e.Graphics, i, dots[i], (i < currentLength));
		}

		private void panel_Preview_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.Clear(Color.FromKnownColor(KnownColor.Window));
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			Pen p = new Pen(Color.FromKnownColor(KnownColor.WindowText));
			p.DashStyle = DashStyle.Custom;
			// Dash lengths are in units of pen width, so with this 1-pixel pen each cell becomes
			// one pixel of dash or gap.
			p.DashPattern = dashPattern;
			// рисуем 3 контрольные линии разных длин
			int right = panel_Preview.ClientSize.Width;
			int bottom = panel_Preview.ClientSize.Height;
			// Three equal lines, inset one cell from each side, at a quarter, half and three
			// quarters of the height.
			e.Graphics.DrawLine(p, BRICK_SIZE, bottom / 4, right - BRICK_SIZE, bottom / 4);
			e.Graphics.DrawLine(p, BRICK_SIZE, bottom / 2, right - BRICK_SIZE, bottom / 2);
			e.Graphics.DrawLine(p, BRICK_SIZE, bottom - bottom / 4, right - BRICK_SIZE, bottom - bottom / 4);
			p.Dispose();
		}

		private void panel_Rule_Paint(object sender, PaintEventArgs e)
		{
			int cw = panel_Rule.ClientSize.Width;
			int ch = panel_Rule.ClientSize.Height;
			Pen p = new Pen(Color.FromKnownColor(KnownColor.ControlDark), 1);
			for (int i = 0; i < cw / BRICK_SIZE; ++i)
			{
				int x = i * BRICK_SIZE;
				int top = 0;
				// Ticks fall on every cell boundary; every fifth one (i = 0, 5, 10, ...) runs full
				// height and the rest run half height.
				if (i % 5 != 0) top = ch / 2;
				e.Graphics.DrawLine(p, x, top, x, ch);
			}
			p.Dispose();
		}

		private void DashPatternDialog_Load(object sender, System.EventArgs e)
		{
			// Grows the cell row by its border thickness so its client area is exactly one cell
			// high, then puts the length strip directly beneath it.
			panel.Height = BRICK_SIZE + panel.Height - panel.ClientSize.Height;
			panel_Length.Height = BRICK_SIZE;
			panel_Length.Top = panel.Top + panel.Height;

			// Shifts the ruler by half the border width to match the cell row's client area. The
			// length strip is widened by one cell on each side, so its x = BRICK_SIZE is cell 0's
			// left edge.
			panel_Rule.Left = panel.Left + (panel.Width - panel.ClientSize.Width) / 2;
			panel_Length.Left = panel.Left - BRICK_SIZE;
			panel_Length.Width = panel.Width + 2 * BRICK_SIZE;

			// A pattern with fewer than two entries becomes {1,1}: a one-cell dash and a one-cell
			// gap.
			if ((dashPattern == null) || (dashPattern.Length < 2))
			{
				dashPattern = new float[2];
				dashPattern[0] = 1;
				dashPattern[1] = 1;
			}
			// Инициализируем параметры
			dots = new bool[panel.ClientSize.Width / BRICK_SIZE];
			for (int i = 0; i < dots.Length; ++i)
			{
				dots[i] = false;
			}
			// затем заполняем
			bool its_dot = true;
			// Loading neither applies the first/last rule nor rebuilds dashPattern; the given
			// array stays in use until the first edit.
			currentLength = 0;

			// Each pattern entry is expanded into that many cells, switching between dash and gap
			// for each entry. Fractional lengths round up: 1.5 fills 2 cells. Cells beyond dots,
			// which holds one entry per whole cell of panel width, are dropped.
			for (int i = 0; i < dashPattern.Length; ++i)
			{
				for (int p = 0; p < dashPattern[i] && currentLength < dots.Length; ++p)
				{
					dots[currentLength] = its_dot;
					currentLength++;
				}
				its_dot = !its_dot;
			}
		}

		private void panel_Length_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			SolidBrush b = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight));
			// The bar starts at the left edge of cell 0 and spans currentLength cells, and
			// triangles mark both ends. With length 4 the right marker sits at 12 + 48 = 60, which
			// SetLengthByMouse maps back to 4.
			e.Graphics.FillRectangle(b, BRICK_SIZE, BRICK_SIZE / 4, currentLength * BRICK_SIZE, BRICK_SIZE / 2);
			b.Dispose();
			Point[] points = new Point[3];
			b = new SolidBrush(Color.FromKnownColor(KnownColor.ControlText));
			points[0] = new Point(BRICK_SIZE, 0);
			points[1] = new Point(points[0].X - BRICK_SIZE / 2, BRICK_SIZE);
			points[2] = new Point(points[0].X + BRICK_SIZE / 2, BRICK_SIZE);
			e.Graphics.FillPolygon(b, points);
			points[0] = new Point(BRICK_SIZE + currentLength * BRICK_SIZE, 0);
			points[1] = new Point(points[0].X - BRICK_SIZE / 2, BRICK_SIZE);
			points[2] = new Point(points[0].X + BRICK_SIZE / 2, BRICK_SIZE);
			e.Graphics.FillPolygon(b, points);
			b.Dispose();
		}

		private void panel_Length_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) SetLengthByMouse(e.X);
		}

		private void panel_Length_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only moves made with the left button held change the length, so this acts as
			// dragging.
			if (e.Button == MouseButtons.Left) SetLengthByMouse(e.X);
		}

		private void panel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only cells inside the used length toggle. The first/last rule is reapplied
			// afterwards, so clicking cell 0 or the last used cell changes nothing. The length
			// strip is not refreshed because the length has not changed.
			int i = e.X / BRICK_SIZE;
			if (i < currentLength)
			{
				dots[i] = !dots[i];
				dots[0] = true;
				dots[currentLength - 1] = false;
				DashPatternByDots();

				panel.Refresh();
				panel_Preview.Refresh();
			}
		}

		#endregion
	}
}
