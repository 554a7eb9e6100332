/*
 * A focusable swatch control that holds one Color and draws it into a bitmap shown by a docked
 * PictureBox. It raises ColorChanged when the user changes the color. The value can come from the
 * Color property, a context menu of presets, the clipboard, a color dialog (double-click, Enter or
 * Space), the mouse wheel for alpha, or a left-button drag that samples a screen pixel. Most paths
 * end in ShowColor, which rebuilds the whole bitmap, so resizing, enable changes and picker
 * previews all redraw the same way.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using Cylevo.Sys.Utilities;

namespace Cylevo.Sys.UI.Windows
{
	public class ColorControl: UserControl
	{
		public ColorControl()
		{
			// Selectable plus TabStop let the control take focus. The KeyDown shortcuts and the
			// focus rectangle drawn in ShowColor depend on that.
			SetStyle(ControlStyles.Selectable, true);
			TabStop = true;
			
			InitializeComponent();
			MouseWheel += ColorSelect_UserControl_MouseWheel;
			Resize += ColorControl_Resize;

			// This first draw works because InitializeComponent has already given the control its
			// 270x215 designer size.
			ShowColor();
		}

		private PictureBox pictureBox;

		[Description("Событие, возникающее при изменении цвета")]
		[Category("ColorControl")]
		public event EventHandler ColorChanged;

		/// <summary>
		/// Color.Empty has all ARGB bits zero, so a fresh control fills with nothing and shows only
		/// what Painting.DrawCheckedRect drew.
		/// </summary>
		private Color color = Color.Empty;
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				// System.Drawing color equality also compares names. Assigning Color.FromArgb(255,
				// 0, 0) over Color.Red therefore counts as a change and still raises ColorChanged.
				if (color != value)
				{
					color = value;
					OnColorChanged();
					ShowColor();
				}
			}
		}

		private void ShowColor(Color clr)
		{
			// Bitmap rejects a zero width or height, so a collapsed control keeps its previous
			// image.
			if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
			    return;
			
			Bitmap bm = new Bitmap(ClientSize.Width, ClientSize.Height);
			using (Graphics graphics = Graphics.FromImage(bm))
			{
				Painting.DrawCheckedRect(graphics);

				Rectangle rect = new Rectangle(Point.Empty, bm.Size);

				// The fill is drawn after DrawCheckedRect, so a color with alpha below 255 lets
				// that background show through.
				using (SolidBrush br = new SolidBrush(clr))
				    graphics.FillRectangle(br, rect);

				if (ContainsFocus)
				    ControlPaint.DrawFocusRectangle(graphics, rect);
			}

			// A disabled control shows a grayed copy of the bitmap, and the colored original is
			// disposed once it has been copied.
			if (!Enabled)
			{
				Bitmap newbm = new Bitmap(bm.Width, bm.Height);
				using (Graphics g = Graphics.FromImage(newbm))
				    ControlPaint.DrawImageDisabled(g, bm, 0, 0, Color.Transparent);
				bm.Dispose();
				bm = newbm;
			}

			// The old image is disposed only after the PictureBox holds the new one, so the box
			// never displays a disposed bitmap.
			Image oldimg = pictureBox.Image;
			pictureBox.Image = bm;
			if (oldimg != null)
			    oldimg.Dispose();
		}

		/// <summary>
		/// pickerColor is the live sample while the left button is held. pickerMode is set by
		/// BeginPicker and cleared by EndPicker when the button is released.
		/// </summary>
		private Color pickerColor = Color.Empty;
		private bool pickerMode;

		private void BeginPicker()
		{
			pickerMode = true;
			pickerColor = color;
			Cursor = Cursors.Cross;
		}

		private void EndPicker()
		{
			Cursor = Cursors.Default;
			pickerMode = false;

			// The sample is written to the field directly, bypassing the setter. ColorChanged is
			// raised without an equality check, and the display already shows pickerColor from the
			// last move.
			color = pickerColor;
			OnColorChanged();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ColorControl));
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mi_Copy = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_Paste = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mi_PredefinedColors = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_Color_Black = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_Color_White = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mi_Color_Red = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_Color_Green = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_Color_Blue = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.mi_Color_Transparent = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_SelectColor = new System.Windows.Forms.ToolStripMenuItem();
			this.mi_BlackWhite = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox.ContextMenuStrip = this.contextMenuStrip;
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Location = new System.Drawing.Point(0, 0);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(270, 215);
			this.pictureBox.TabIndex = 2;
			this.pictureBox.TabStop = false;
			this.pictureBox.DoubleClick += new System.EventHandler(this.ColorSelect_UserControl_DoubleClick);
			this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
			this.pictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ColorControl_MouseMove);
			this.pictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColorControl_MouseUp);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.mi_Copy,
									this.mi_Paste,
									this.toolStripSeparator1,
									this.mi_PredefinedColors,
									this.mi_BlackWhite,
									this.toolStripSeparator4,
									this.mi_SelectColor});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(191, 148);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// mi_Copy
			// 
			this.mi_Copy.Image = ((System.Drawing.Image)(resources.GetObject("mi_Copy.Image")));
			this.mi_Copy.Name = "mi_Copy";
			this.mi_Copy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.mi_Copy.Size = new System.Drawing.Size(190, 22);
			this.mi_Copy.Text = "Копировать";
			this.mi_Copy.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_Paste
			// 
			this.mi_Paste.Image = ((System.Drawing.Image)(resources.GetObject("mi_Paste.Image")));
			this.mi_Paste.Name = "mi_Paste";
			this.mi_Paste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.mi_Paste.Size = new System.Drawing.Size(190, 22);
			this.mi_Paste.Text = "Вставить";
			this.mi_Paste.Click += new System.EventHandler(this.mi_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
			// 
			// mi_PredefinedColors
			// 
			this.mi_PredefinedColors.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.mi_Color_Black,
									this.mi_Color_White,
									this.toolStripSeparator2,
									this.mi_Color_Red,
									this.mi_Color_Green,
									this.mi_Color_Blue,
									this.toolStripSeparator3,
									this.mi_Color_Transparent});
			this.mi_PredefinedColors.Name = "mi_PredefinedColors";
			this.mi_PredefinedColors.Size = new System.Drawing.Size(190, 22);
			this.mi_PredefinedColors.Text = "Выбрать цвет";
			// 
			// mi_Color_Black
			// 
			this.mi_Color_Black.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Black.Image")));
			this.mi_Color_Black.Name = "mi_Color_Black";
			this.mi_Color_Black.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_Black.Text = "Черный";
			this.mi_Color_Black.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_Color_White
			// 
			this.mi_Color_White.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_White.Image")));
			this.mi_Color_White.Name = "mi_Color_White";
			this.mi_Color_White.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_White.Text = "Белый";
			this.mi_Color_White.Click += new System.EventHandler(this.mi_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
			// 
			// mi_Color_Red
			// 
			this.mi_Color_Red.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Red.Image")));
			this.mi_Color_Red.Name = "mi_Color_Red";
			this.mi_Color_Red.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_Red.Text = "Красный";
			this.mi_Color_Red.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_Color_Green
			// 
			this.mi_Color_Green.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Green.Image")));
			this.mi_Color_Green.Name = "mi_Color_Green";
			this.mi_Color_Green.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_Green.Text = "Зеленый";
			this.mi_Color_Green.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_Color_Blue
			// 
			this.mi_Color_Blue.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Blue.Image")));
			this.mi_Color_Blue.Name = "mi_Color_Blue";
			this.mi_Color_Blue.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_Blue.Text = "Синий";
			this.mi_Color_Blue.Click += new System.EventHandler(this.mi_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(149, 6);
			// 
			// mi_Color_Transparent
			// 
			this.mi_Color_Transparent.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Transparent.Image")));
			this.mi_Color_Transparent.Name = "mi_Color_Transparent";
			this.mi_Color_Transparent.Size = new System.Drawing.Size(152, 22);
			this.mi_Color_Transparent.Text = "Прозрачный";
			this.mi_Color_Transparent.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_SelectColor
			// 
			this.mi_SelectColor.Name = "mi_SelectColor";
			this.mi_SelectColor.Size = new System.Drawing.Size(190, 22);
			this.mi_SelectColor.Text = "Настроить цвет...";
			this.mi_SelectColor.Click += new System.EventHandler(this.mi_Click);
			// 
			// mi_BlackWhite
			// 
			this.mi_BlackWhite.Image = ((System.Drawing.Image)(resources.GetObject("mi_BlackWhite.Image")));
			this.mi_BlackWhite.Name = "mi_BlackWhite";
			this.mi_BlackWhite.Size = new System.Drawing.Size(190, 22);
			this.mi_BlackWhite.Text = "Оттенок черно-белого";
			this.mi_BlackWhite.Click += new System.EventHandler(this.mi_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(187, 6);
			// 
			// ColorControl
			// 
			this.Controls.Add(this.pictureBox);
			this.Name = "ColorControl";
			this.Size = new System.Drawing.Size(270, 215);
			this.DoubleClick += new System.EventHandler(this.ColorSelect_UserControl_DoubleClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ColorControl_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ColorControl_MouseUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColorSelect_UserControl_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
		
		#region Color Sample

		private void SelectColor()
		{
			// dialog_Apply receives intermediate colors while the dialog is open, and OK assigns
			// the final one through the setter.
			using (var dialog = new TransparentColorDialog(color))
			{
				dialog.Apply += dialog_Apply;
				if (dialog.ShowDialog() == DialogResult.OK)
				    Color = dialog.Color;
			}
		}
		
		private void Copy()
		{
			// Passing true keeps the color on the clipboard after the application exits. CanPaste
			// and Paste look the value up by the Color type.
			Clipboard.SetDataObject(color, true);
		}
		
		private bool CanPaste()
		{
			return Clipboard.GetDataObject().GetDataPresent(typeof(Color));
		}
		
		private void Paste()
		{
			// Unlike the setter, this writes the field directly and redraws before raising
			// ColorChanged, and only when the value differs.
			Color clr = (Color)Clipboard.GetDataObject().GetData(typeof(Color));
			if (clr != color)
			{
				color = clr;
				ShowColor();
				OnColorChanged();
			}
		}
		
		private void ShowColor()
		{
			ShowColor(color);
		}
		
		protected void OnColorChanged()
		{
			if (ColorChanged != null)
			    ColorChanged(this, new EventArgs());
		}
		
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			ShowColor();
		}
		
		private void dialog_Apply(object sender, EventArgs e)
		{
			// Expects the dialog to raise Apply with the boxed Color as sender.
			Color = (Color)sender;
		}
		
		private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mi_Paste.Enabled = CanPaste();
		}

		private void mi_Click(object sender, EventArgs e)
		{
			if (sender == mi_SelectColor)
			    SelectColor();

			if (sender == mi_Copy)
			    Copy();

			if (sender == mi_Paste)
			    Paste();

			if (sender == mi_Color_Black)
			    Color = Color.Black;

			if (sender == mi_Color_White)
			    Color = Color.White;

			if (sender == mi_Color_Red)
			    Color = Color.FromArgb(255, 0, 0);

			if (sender == mi_Color_Green)
			    Color = Color.FromArgb(0, 255, 0);

			if (sender == mi_Color_Blue)
			    Color = Color.FromArgb(0, 0, 255);

			if (sender == mi_Color_Transparent)
			    Color = Color.Transparent;
			
			if (sender == mi_BlackWhite)
			{
				// Maps the color's length in RGB space onto a gray level. max is about 441.67, so
				// pure red (255, 0, 0) gives val 255 and diff (int)(255 * 255 / 441.67) = 147. The
				// result is gray 147 with the original alpha kept.
				double max = Math.Sqrt(255 * 255 * 3);
				double val = Math.Sqrt(Color.R * Color.R + Color.G * Color.G + Color.B * Color.B);
				int diff = (int)(255 * val / max);
				Color = Color.FromArgb(Color.A, diff, diff, diff);
			}
		}

		private void ColorControl_Resize(object sender, EventArgs e)
		{
			ShowColor();
		}

		private void ColorControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (pickerMode)
			{
				// While picking, a pointer inside the control shows the committed Color. Outside
				// it, the pixel under the pointer is read after converting to screen coordinates.
				if (e.X >= 0 && e.X < Width && e.Y >= 0 && e.Y < Height)
				{
					pickerColor = Color;
				}
				else
				{
					Point pt = new Point(e.X, e.Y);
					pt = PointToScreen(pt);
					pickerColor = ScreenPicker.GetPixel(pt.X, pt.Y);
				}
				ShowColor(pickerColor);
			}
			else
			{
				// A plain click does not start the picker; the first move with the left button
				// held does.
				if (e.Button == MouseButtons.Left)
				    BeginPicker();
			}
		}

		private void ColorControl_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && pickerMode)
			    EndPicker();
		}
		
		private void ColorSelect_UserControl_DoubleClick(object sender, EventArgs e)
		{
			SelectColor();
		}
		
		private void panel_MouseDown(object sender, MouseEventArgs e)
		{
			// Taking focus here lets the keyboard shortcuts reach KeyDown.
			Focus();
			Select();
		}

		private ContextMenuStrip contextMenuStrip;
		private System.ComponentModel.IContainer components;
		private ToolStripMenuItem mi_Copy;
		private ToolStripMenuItem mi_Paste;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem mi_PredefinedColors;
		private ToolStripMenuItem mi_Color_Black;
		private ToolStripMenuItem mi_Color_White;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem mi_Color_Red;
		private ToolStripMenuItem mi_Color_Green;
		private ToolStripMenuItem mi_Color_Blue;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem mi_Color_Transparent;
		private ToolStripMenuItem mi_SelectColor;
		private ToolStripMenuItem mi_BlackWhite;
		private ToolStripSeparator toolStripSeparator4;
		
		private void ColorSelect_UserControl_MouseWheel(object sender, MouseEventArgs e)
		{
			// Each 120-unit wheel notch moves alpha by 8, and smaller deltas truncate to 0. From
			// alpha 250, one notch up gives 258, clamped to 255. From 10, two notches down gives
			// -6, clamped to 0.
			int diff = e.Delta / 120;
			int a = Color.A + 8 * diff;

			if (a < 0)
			    a = 0;
			if (a > 255)
			    a = 255;

			Color = Color.FromArgb(a, Color);
			ShowColor();
			OnColorChanged();
		}

		private void ColorSelect_UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
			    SelectColor();
			if (e.Control && e.KeyCode == Keys.C)
			    Copy();
			// CanPaste is checked first, so a clipboard without a Color does nothing.
			if (e.Control && e.KeyCode == Keys.V && CanPaste())
			    Paste();
			
		}
		#endregion
		
		/// <summary>
		/// Reads single screen pixels through GDI. The class is abstract with only static members,
		/// so it is never instantiated.
		/// </summary>
		private abstract class ScreenPicker
		{
			[System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "ReleaseDC", CharSet = CharSet.Auto)]
			private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

			[System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "GetPixel", CharSet = CharSet.Auto)]
			private static extern int GetPixel(IntPtr ptr, int x, int y);

			[System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "GetDC", CharSet = CharSet.Auto)]
			private static extern IntPtr GetDC(IntPtr hDC);
			
			public static Color GetPixel(int x, int y)
			{
				// GetDC with a null window returns a context for the whole screen, so x and y are
				// screen coordinates. The context is released before the Win32 color value is
				// converted.
				IntPtr DC = GetDC(IntPtr.Zero);
				int color = GetPixel(DC, x, y);
				ReleaseDC(IntPtr.Zero, DC);
				return ColorTranslator.FromWin32(color);
			}
		}
	}
}
