/*
 * Lets the user edit a dash pattern, an array of run lengths that alternate on and off and start
 * with an on run, as a row of clickable cells. The pattern is expanded into one bool per cell
 * across the middle panel, and only the first currentLength cells are in use. Clicks on cells and
 * drags on the lower strip change the cells, which are folded back into a new pattern array before
 * PatternChanged is raised. Start sizes the panels and the cell array from brickSize and must run
 * before any expansion, so changing BrickSize reruns it. Each panel paints through an off-screen
 * bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Cylevo.Sys.Utilities;

namespace Cylevo.Sys.UI.Windows {
  /// <summary>
  /// Визуальное представление числового массива
  /// </summary>
  /// <remarks>
  ///  Используется, например, для изменения пользователем шаблона штриховки рисунка
  /// </remarks>
  public class PatternControl : UserControl {
    /// <summary>
    /// Strip below the cells whose drag sets how many cells are in use; it starts one brick left of
    /// the cell panel, an offset both the mouse and paint code rely on.
    /// </summary>
    private Panel panel_Length;
    /// <summary>
    /// Ruler above the cells, shifted right by one side's border width of the cell panel so its
    /// ticks meet the cell edges.
    /// </summary>
    private Panel panel_Rule;
    /// <summary>
    /// Row of cells, one brick high inside its 3D border.
    /// </summary>
    private Panel panel;
    /// <summary>Состояние каждого бита данных (true = "включен")</summary>
    private bool[] dots;
    /// <summary> Число битов данных, "включенных" в данный момент(первые n)</summary>
    private int currentLength;

    #region Свойства

    /// <summary>Числовой массив</summary>
    private float[] pattern = new float[0];
    /// <summary>
    /// Числовой массив (должен содержать хотя бы 2 элемента)
    /// </summary>
    /// <remarks>
    /// Каждый элемент массива представляет собой длину "включенного" или "выключенного" движка (первый - включен)
    /// Например: {1, 3} - включенный битый участок длиной 1, выключенный - длиной 3;
    /// </remarks>
    [Browsable(false)]
    public float[] Pattern {
      get {
        return pattern;
      }
      set {
        // The check compares references, so assigning the same array again after editing its
        // elements leaves the cells unchanged; this setter does not raise PatternChanged.
        if (pattern != value) {
          pattern = value;
          SetDotsFromPattern();
          Refresh();
        }
      }
    }

    /// <summary> Размер "кирпичика" (по умолчанию - 12) </summary>
    private int brickSize = 12;
    /// <summary>Размер "кирпичика"</summary>
    [Description("Размер одного 'кирпичика'")]
    public int BrickSize {
      get {
        return brickSize;
      }
      set {
        if (brickSize != value) {
          brickSize = value;
          // Start rebuilds the cell array for the new brick size before the pattern is expanded
          // into it.
          Start();
          SetDotsFromPattern();
          Refresh();
        }
      }
    }

    #endregion

    /// <summary>
    /// Событие, возникающее при изменении свойства Pattern
    /// </summary>
    [Description("Событие, возникающее при изменении свойства Pattern")]
    public event EventHandler PatternChanged; 
    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    /// <remarks>
    /// Инициальизация всего
    /// </remarks>
    public PatternControl() {
      InitializeComponent();
      Start();
    } //PatternControl

    private void Start() {
      // Размещаем Панели
      panel.Height = brickSize + (panel.Height - panel.ClientSize.Height);
      panel_Length.Height = brickSize;
      panel_Length.Top = panel.Top + panel.Height;
      panel_Rule.Left = panel.Left + (panel.Width - panel.ClientSize.Width) / 2;
      // The strip reaches one brick past the cell panel on each side, leaving room for the head
      // and tail markers.
      panel_Length.Left = panel.Left - brickSize;
      panel_Length.Width = panel.Width + 2 * brickSize;
      // Если еще нет шаблона, сделаем "1-пусто-1"
      if ((pattern == null) || (pattern.Length < 2)) {
        pattern = new float[] { 1, 1 };
      }
      // Создаем массив, представляющий поведение каждого бита данных
      dots = new bool[panel.ClientSize.Width / brickSize];
      for (int i = 0; i < dots.Length; i++) {
        dots[i] = false;
      }
      SetDotsFromPattern();
    }

    /// <summary>
    /// Создает массив битов на основании шаблона 
    /// </summary>
    private void SetDotsFromPattern() {
      // Each element fills that many cells, rounding a fraction up because j < 1.5 admits 0 and 1,
      // and runs alternate starting with on; e.g. {2, 1} gives on, on, off and currentLength 3.
      // Expansion stops once the cells run out, so currentLength never exceeds dots.Length, and
      // cells past it keep their old values.
      bool on = true;
      currentLength = 0;
      for (int i = 0; i < pattern.Length; i++) {
        for (int j = 0; j < pattern[i]; j++) {
          dots[currentLength] = on;
          currentLength++;
          if (currentLength == dots.Length) return;
        }
        on = !on;
      }
    } //SetDotsFromPattern

    /// <summary>
    /// Рисует кирпичик
    /// </summary>
    private void DrawBrick (Graphics gr, int i, bool fill, bool enabled) {
      Color bodyColor = SystemColors.Window;
      Color borderColor = SystemColors.Control;
      Color dotColor = SystemColors.WindowText;
      // Cells beyond the used length are drawn with every color blended toward the control color.
      if (!enabled) {
        Color fadeColor = Color.FromKnownColor(KnownColor.Control);
        bodyColor = Painting.MixColors(bodyColor, fadeColor);
        borderColor = Painting.MixColors(borderColor, fadeColor);
        dotColor = Painting.MixColors(dotColor, fadeColor);
      }
      // Width and height are brickSize - 1 so the outline drawn around the rectangle ends within
      // this brick's own cell.
      Rectangle r = new Rectangle(i * brickSize, 0, brickSize - 1, brickSize - 1);

      Brush brush;
      if (fill) {
        brush = new SolidBrush(dotColor);
      }
      else {
        brush = new SolidBrush(bodyColor);
      }
      gr.FillRectangle(brush, r);
      brush.Dispose();
      using (Pen pen = new Pen(borderColor)) {
        gr.DrawRectangle(pen, r);
      }
    } //DrawBrick


    /// <summary>
    /// Forcing the first cell on and the last used cell off keeps the rebuilt pattern starting with
    /// an on run and ending with an off run, so it has at least two elements.
    /// </summary>
    private void NewLength() {
      dots[0] = true;        // Голова длины всегда "включена"
      dots[currentLength - 1] = false; //Хвост длины всегда "пустой"
      GetPatternFromDots();
      Refresh();
    }

    private void SetLengthByMouse(int mouseX) {
      // The length strip starts one brick left of the cells, hence the minus one; e.g. brickSize
      // 12 and mouseX 60 give 4 cells. The result is then clamped between 2 and the number of
      // cells.
      float newValue = (float)mouseX / (float)brickSize - 1;
      newValue = Math.Max(2, (int)Math.Round(newValue));
      newValue = Math.Min(newValue, dots.Length);
      if (newValue != currentLength) {
        currentLength = (int)newValue;
        NewLength();
        if (PatternChanged != null) {
          PatternChanged(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Создает шаблон на основании массива битов
    /// </summary>
    private void GetPatternFromDots() {
      // First pass counts runs as one plus the number of value changes among the used cells.
      int patternLength = 1; //подсчитываем длину шаблона
      bool showThis = dots[0];
      for (int i = 1; i < currentLength; i++) {
        if (dots[i] != showThis) {
          patternLength++;
          showThis = dots[i];
        }
      }
      pattern = new float[patternLength];
      int j = 0;
      int currentPos = 0;
      bool currentShow = dots[currentPos];
      // Second pass measures each run by advancing while the next cell matches; e.g. on, on, off,
      // on, off, off gives {2, 1, 1, 2}.
      for (; j < patternLength; j++) {
        int cnt = 1;
        while (currentPos < currentLength - 1 && dots[currentPos + 1] == currentShow) {
          currentPos++;
          cnt++;
        }
        pattern[j] = cnt;
        currentPos++;
        if (currentPos >= currentLength) break;
        currentShow = dots[currentPos];
      }
    } //GetPatternFromDots

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Designer generated code

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    private void InitializeComponent() {
      this.panel_Length = new System.Windows.Forms.Panel();
      this.panel_Rule = new System.Windows.Forms.Panel();
      this.panel = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // panel_Length
      // 
      this.panel_Length.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panel_Length.Location = new System.Drawing.Point(8, 40);
      this.panel_Length.Name = "panel_Length";
      this.panel_Length.Size = new System.Drawing.Size(616, 17);
      this.panel_Length.TabIndex = 5;
      this.panel_Length.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Length_Paint);
      this.panel_Length.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_Length_MouseMove);
      this.panel_Length.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_Length_MouseDown);
      // 
      // panel_Rule
      // 
      this.panel_Rule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panel_Rule.Location = new System.Drawing.Point(8, 8);
      this.panel_Rule.Name = "panel_Rule";
      this.panel_Rule.Size = new System.Drawing.Size(616, 8);
      this.panel_Rule.TabIndex = 6;
      this.panel_Rule.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Rule_Paint);
      // 
      // panel
      // 
      this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panel.Location = new System.Drawing.Point(8, 16);
      this.panel.Name = "panel";
      this.panel.Size = new System.Drawing.Size(616, 18);
      this.panel.TabIndex = 7;
      this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
      this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
      // 
      // PatternControl
      // 
      this.Controls.Add(this.panel_Length);
      this.Controls.Add(this.panel_Rule);
      this.Controls.Add(this.panel);
      this.Name = "PatternControl";
      this.Size = new System.Drawing.Size(632, 64);
      this.ResumeLayout(false);

    } //InitializeComponent

    #endregion

    private void panel_MouseDown(object sender, MouseEventArgs e) {
      Focus();
      // Only cells inside the used length respond to clicks.
      int pos = e.X / brickSize;
      if (pos < currentLength) {
        dots[pos] = !dots[pos];
        // Head and tail are reset after the toggle, so clicking the first or last used cell
        // changes nothing but still raises PatternChanged.
        dots[0] = true;
        dots[currentLength - 1] = false;
        GetPatternFromDots();
        Refresh();
        if (PatternChanged != null) {
          PatternChanged(this, null);
        }
      }
    }

    private void panel_Length_MouseDown(object sender, MouseEventArgs e) {
      Focus();
      if (e.Button == MouseButtons.Left) {
        SetLengthByMouse(e.X);
      }
    }

    private void panel_Length_MouseMove(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        SetLengthByMouse(e.X);
      }
    }

    private void panel_Paint(object sender, PaintEventArgs e) {
      Panel panel = sender as Panel;
      // The cells are drawn into a bitmap the size of the client area and copied in one step.
      Bitmap buffer = new Bitmap(panel.ClientSize.Width, panel.ClientSize.Height);
      using (Graphics gr = Graphics.FromImage(buffer)) {
        gr.Clear(SystemColors.Window);
        for (int i = 0; i < dots.Length; i++) {
          // The fourth argument fades cells past currentLength.
          DrawBrick(gr, i, dots[i], i < currentLength);
        }
      }
      if (!Enabled) {
        buffer = Painting.CreateDisabledImage(buffer);
      }
      e.Graphics.DrawImageUnscaled(buffer, 0, 0);
      buffer.Dispose();
    }

    private void panel_Rule_Paint(object sender, PaintEventArgs e) {
      int width = panel_Rule.ClientSize.Width;
      int height = panel_Rule.ClientSize.Height;
      Bitmap buffer = new Bitmap(width, height);
      using (Graphics gr = Graphics.FromImage(buffer)) {
        using (Pen pen = new Pen(SystemColors.ControlDark)) {
          for (int i = 0; i < width / brickSize; i++) {
            int x = i * brickSize;
            int y = 0;
            // Every fifth tick, counting from the first, spans the full height; the others start
            // halfway down, e.g. with brickSize 12 the full ticks sit at x = 0, 60, 120.
            if (i % 5 != 0) y = height / 2;
            gr.DrawLine(pen, x, y, x, height);
          }
        }
      }
      if (!Enabled) {
        buffer = Painting.CreateDisabledImage(buffer);
      }
      e.Graphics.DrawImageUnscaled(buffer, 0, 0);
      buffer.Dispose();
    }

    private void panel_Length_Paint(object sender, PaintEventArgs e) {
      Panel panel = sender as Panel;
      Bitmap buffer = new Bitmap(panel.ClientSize.Width, panel.ClientSize.Height);
      using (Graphics gr = Graphics.FromImage(buffer)) {
        gr.SmoothingMode = SmoothingMode.HighQuality;
        // The bar starts one brick in, where the cells begin, and spans currentLength bricks in
        // the middle half of the strip's height.
        gr.FillRectangle(SystemBrushes.Highlight,
          brickSize, brickSize / 4,
          currentLength * brickSize, brickSize / 2);
        // Head
        using (GraphicsPath path = new GraphicsPath()) {
          Point[] pts = new Point[3];
          // Head triangle points up at x = brickSize, the left edge of the first cell, with its
          // base one brick wide.
          pts[0] = new Point(brickSize, 0);
          pts[1] = new Point(pts[0].X - brickSize / 2, brickSize);
          pts[2] = new Point(pts[0].X + brickSize / 2, brickSize);
          path.AddPolygon(pts);
          gr.FillPath(SystemBrushes.ControlText, path);
          // Tail
          using (Matrix trans = new Matrix()) {
            // The same triangle is moved to the end of the used cells; e.g. brickSize 12 and
            // currentLength 4 put its tip at x = 60, where SetLengthByMouse also reads 4.
            trans.Translate((float)(currentLength * brickSize), 0);
            path.Transform(trans);
          }
          gr.FillPath(SystemBrushes.ControlText, path);
        }
      }
      if (!Enabled) {
        buffer = Painting.CreateDisabledImage(buffer);
      }
      e.Graphics.DrawImageUnscaled(buffer, 0, 0);
      buffer.Dispose();
    }
  }
}
