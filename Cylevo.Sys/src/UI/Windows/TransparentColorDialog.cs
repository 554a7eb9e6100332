using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cylevo.Sys.Utilities;

namespace Cylevo.Sys.UI.Windows
{
  // Окно выбора цвета
  public partial class TransparentColorDialog : FormBase
  {
    // Текущий выбранный цвет (поле)
    private Color color = Color.Empty;

    // Текущий выбранный цвет; при изменении цвета Color производится перерисовка всех полей ввода
    public Color Color
    {
      get
      {
        return color;
      }
      set
      {
        if (color != value)
        {
          color = value;
          // Changing Color redraws every box and slider. Refresh sets the four number boxes, so
          // the refreshing flag stops their ValueChanged handler from writing back into Color.
          Refresh();
        }
      }
    }

    // Событие срабатывает, когда нажата кнопка "Применить"
    [Description("Событие срабатывает, когда нажата кнопка 'Применить'")]
    public event EventHandler Apply;

    // Инициализирует новый экземпляр класса
    public TransparentColorDialog()
     : this(Color.Empty)
    {
    }

    // Инициализирует новый экземпляр класса, используя заданный цвет
    // color - Начальный цвет для окна
    public TransparentColorDialog(Color color)
    {
      // Инициализуем графические элементы
      InitializeComponent();

      // Выбираем цвет
      this.color = color;

      // Перерисовываем окно
      Refresh();
      numericUpDown_R.BackColor = Painting.MixColors(numericUpDown_R.BackColor, Painting.MixColors(numericUpDown_R.BackColor, Color.Red));
      numericUpDown_G.BackColor = Painting.MixColors(numericUpDown_G.BackColor, Painting.MixColors(numericUpDown_G.BackColor, Color.Green));
      numericUpDown_B.BackColor = Painting.MixColors(numericUpDown_B.BackColor, Painting.MixColors(numericUpDown_B.BackColor, Color.Blue));

      // Рисуем шкалу яркости и основной спектр цветов
      DrawBlackWhite();
      // Both scales are drawn once and do not depend on color. The pick methods need them before
      // the first mouse event.
      DrawColors();
    }

    // Нарисовать черно-белый градиент
    private void DrawBlackWhite()
    {
      // Новый черно-белый градиент
      Bitmap bitmap = new Bitmap(pictureBox_BlackWhite.ClientSize.Width, pictureBox_BlackWhite.ClientSize.Height);

      // Рисуем
      using (Graphics g = Graphics.FromImage(bitmap))
      using (SolidBrush brush = new SolidBrush(color))
      {
        for (int y = 0; y < bitmap.Height; y += W)
        {
          // Bands are W rows high. For a height of 128, y runs 0, 6, … 126, and t = y / 122 passes
          // 1 at y = 126, so the Min clamps it. The top band is white (255) and the last band is
          // black (0). The height must exceed W.
          float t = (float)y / (bitmap.Height - W);
          t = Math.Min(255 * t, 255);
          t = 255 - t;
          brush.Color = Color.FromArgb((int)t, (int)t, (int)t);
          g.FillRectangle(brush, 0, y, bitmap.Width, W);
        }
      }

      // Выводим
      pictureBox_BlackWhite.Image = bitmap;
    }

    // Нарисовать основные цвета
    private void DrawColors()
    {
      // Новый холст
      Bitmap bitmap = new Bitmap(pictureBox_Colors.ClientSize.Width, pictureBox_Colors.ClientSize.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
      using (SolidBrush brush = new SolidBrush(color))
      {
        for (int y = 0; y < bitmap.Height; y += W)
        {
          // Saturation falls from 1 on the top row toward 0 at the bottom. Since x < Width, the
          // hue stays below 360.
          float t = (float)y / (bitmap.Height - 1);
          t = 1 - t;
          for (int x = 0; x < bitmap.Width; x += W)
          {
            float p = (float)x / bitmap.Width;
            brush.Color = Painting.FromHueSaturation(360 * p, t, 1);
            g.FillRectangle(brush, x, y, W, W);
          }
        }
      }
      pictureBox_Colors.Image = bitmap;
    }

    // Взять компонент цвета
    // x - Позиция на компоненте
    // picturebox - Компонент
    private Color PickColorComponent(int x, PictureBox pictureBox)
    {
      // Доля позиции на компоненте
      float t = (float)x / (pictureBox.ClientSize.Width - 1);
      // The clamp keeps drags outside the control within 0..255. For a client width of 227, x =
      // 113 gives t = 0.5, and the value truncates to 127.
      t = Math.Max(0, Math.Min(t, 1));
      int value = (int)(255 * t);
      if (pictureBox == pictureBox_Alpha)
      {
        return Color.FromArgb(value, Color.R, Color.G, Color.B);
      }
      if (pictureBox == pictureBox_Red)
      {
        return Color.FromArgb(Color.A, value, Color.G, Color.B);
      }
      if (pictureBox == pictureBox_Green)
      {
        return Color.FromArgb(Color.A, Color.R, value, Color.B);
      }
      if (pictureBox == pictureBox_Blue)
      {
        return Color.FromArgb(Color.A, Color.R, Color.G, value);
      }
      // A sender other than the four sliders leaves the colour unchanged.
      return Color;
    }

    // Взять цвет из сетки
    private Color PickColor(int x, int y)
    {
      // The colour is read back from the drawn palette bitmap, so Image must already be set by
      // DrawColors. The point is clamped because a drag can leave the control with negative or
      // too-large coordinates.
      Bitmap bitmap = pictureBox_Colors.Image as Bitmap;
      int px = Math.Min(Math.Max(0, x), bitmap.Width - 1);
      int py = Math.Min(Math.Max(0, y), bitmap.Height - 1);
      // Only RGB comes from the palette; the current alpha is kept.
      return Color.FromArgb(Color.A, bitmap.GetPixel(px, py));
    }

    // Взять монохромный цвет
    private Color PickBlackWhite(int y)
    {
      Bitmap bitmap = pictureBox_BlackWhite.Image as Bitmap;
      int py = Math.Min(Math.Max(0, y), bitmap.Height - 1);
      // Each grey band spans the full width, so the middle column stands for the whole row.
      return Color.FromArgb(Color.A, bitmap.GetPixel(bitmap.Width / 2, py));
    }

    // Нарисовать preview
    private void DrawPreview()
    {
      // Новый холст
      Bitmap bitmap = new Bitmap(pictureBox_Preview.ClientSize.Width, pictureBox_Preview.ClientSize.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        // The checkerboard goes first so a translucent colour shows it through.
        Painting.DrawCheckedRect(g);
        using (SolidBrush brush = new SolidBrush(color))
        {
          g.FillRectangle(brush, g.ClipBounds);
        }
      }
      pictureBox_Preview.Image = bitmap;
    }

    // Указывает, производится ли в данный момент обновление дочерних полей ввода
    private bool refreshing;

    // Выполняет перерисовку
    public override void Refresh()
    {
      // Базовый метод
      base.Refresh();

      // Начать обновление
      refreshing = true;

      // Перерисовываем регуляторы
      numericUpDown_A.Value = color.A;
      numericUpDown_R.Value = color.R;
      numericUpDown_G.Value = color.G;
      numericUpDown_B.Value = color.B;

      // Перерисовываем preview
      DrawPreview();

      // Перерисовываем ползунки компонентов
      DrawComponents();

      // Завершить обновление
      refreshing = false;
    }

    // Размер ячейки компонента RGB
    private const int W = 6;

    // Ширина курсора компонента RGB
    private const float CURSOR_WIDTH = 2f;

    // Нарисовать компонент
    private void DrawComponent(Graphics graphics, PictureBox pictureBox, SolidBrush brush)
    {
      // Нарисовать шкалу градиента компонента
      for (int x = 0; x < pictureBox.ClientSize.Width; x += W)
      {
        // Вычислить долю позиции
        float t = (float)x / (pictureBox.ClientSize.Width - 1);
        int value = (int)(255 * t);

        // Нарисовать шкалу компонента
        if (pictureBox == pictureBox_Alpha)
        {
          // Only the alpha scale varies transparency and is drawn over the checkerboard. The R, G
          // and B scales are opaque, so their gradient stays visible whatever the alpha.
          brush.Color = Color.FromArgb(value, Color.R, Color.G, Color.B);
        }
        if (pictureBox == pictureBox_Red)
        {
          brush.Color = Color.FromArgb(value, Color.G, Color.B);
        }
        if (pictureBox == pictureBox_Green)
        {
          brush.Color = Color.FromArgb(Color.R, value, Color.B);
        }
        if (pictureBox == pictureBox_Blue)
        {
          brush.Color = Color.FromArgb(Color.R, Color.G, value);
        }
        graphics.FillRectangle(brush, x, 0, W, pictureBox.ClientSize.Height);
      }

      // Получить значение компонента
      int component = Color.A;
      if (pictureBox == pictureBox_Red)
      {
        component = Color.R;
      }
      if (pictureBox == pictureBox_Green)
      {
        component = Color.G;
      }
      if (pictureBox == pictureBox_Blue)
      {
        component = Color.B;
      }

      // Вычислить позицию курсора на компоненте
      int cx = (int)((float)(pictureBox.ClientSize.Width - 1) * component / 255);

      // Нарисовать курсор
      using (SolidBrush invert = new SolidBrush(Color.FromArgb(255 - Color.R, 255 - Color.G, 255 - Color.B)))
      {
        // The cursor uses the inverse of the current RGB to stand out, and it is inset
        // CURSOR_WIDTH from the top and bottom. For a width of 227 and a component of 128, cx =
        // 226 * 128 / 255 = 113.
        graphics.FillRectangle(invert, cx - CURSOR_WIDTH / 2, CURSOR_WIDTH, CURSOR_WIDTH, pictureBox.ClientSize.Height - CURSOR_WIDTH * 2);
      }
    }

    // Нарисовать компоненты
    private void DrawComponents()
    {
      // Кисть для рисования
      using (SolidBrush brush = new SolidBrush(Color.Empty))
      {
        // Альфа-компонент
        Bitmap bitmap = new Bitmap(pictureBox_Alpha.ClientSize.Width, pictureBox_Alpha.ClientSize.Height);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
          Painting.DrawCheckedRect(g);
          // One brush serves all four sliders; DrawComponent resets its colour for every cell.
          DrawComponent(g, pictureBox_Alpha, brush);
        }
        pictureBox_Alpha.Image = bitmap;

        // Красный компонент
        bitmap = new Bitmap(pictureBox_Red.ClientSize.Width, pictureBox_Red.ClientSize.Height);
        using (var g = Graphics.FromImage(bitmap))
        {
          DrawComponent(g, pictureBox_Red, brush);
        }
        pictureBox_Red.Image = bitmap;

        // Зеленый компонент
        bitmap = new Bitmap(pictureBox_Green.ClientSize.Width, pictureBox_Green.ClientSize.Height);
        using (var g = Graphics.FromImage(bitmap))
        {
          DrawComponent(g, pictureBox_Green, brush);
        }
        pictureBox_Green.Image = bitmap;

        // Синий компонент
        bitmap = new Bitmap(pictureBox_Blue.ClientSize.Width, pictureBox_Blue.ClientSize.Height);
        using (var g = Graphics.FromImage(bitmap))
        {
          DrawComponent(g, pictureBox_Blue, brush);
        }
        pictureBox_Blue.Image = bitmap;
      }
    }

    // Сообщить о нажатии кнопки "Применить"
    private void OnApply()
    {
      if (Apply != null)
      {
        // The sender is the boxed current Color, not the dialog, so handlers must cast sender to
        // Color.
        Apply(Color, EventArgs.Empty);
      }
    }
    private void button_Invert_Click(object sender, EventArgs e)
    {
      // Inversion keeps alpha.
      Color = Color.FromArgb(Color.A, 255 - Color.R, 255 - Color.G, 255 - Color.B);
    }

    // Обработчик выбора значения компонента мышью
    // picturebox - Компонент-источник события
    private void pictureBox_Component_MouseMove(object sender, MouseEventArgs e)
    {
      // Цвет выбирается, только если нажата кнопка мыши
      if (e.Button != MouseButtons.None)
      {
        // This one handler is shared by the four slider boxes; the sender selects the channel.
        Color = PickColorComponent(e.X, sender as PictureBox);
      }
    }
    private void pictureBox_Component_MouseDown(object sender, MouseEventArgs e)
    {
      // Picking on MouseDown lets a plain click work without moving the mouse.
      Color = PickColorComponent(e.X, sender as PictureBox);
    }

    // Обработчик событий ввода значения через щелчок по монохромной шкале
    private void pictureBox_BlackWhite_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.None)
      {
        Color = PickBlackWhite(e.Y);
      }
    }
    private void pictureBox_BlackWhite_MouseDown(object sender, MouseEventArgs e)
    {
      Color = PickBlackWhite(e.Y);
    }

    // Обработчик событий ввода значения через щелчок по палитре
    private void pictureBox_Colors_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.None)
      {
        Color = PickColor(e.X, e.Y);
      }
    }
    private void pictureBox_Colors_MouseDown(object sender, MouseEventArgs e)
    {
      Color = PickColor(e.X, e.Y);
    }
    private void button_Apply_Click(object sender, EventArgs e)
    {
      // Сообщить об Apply
      OnApply();
    }
    private void numericUpDown_ValueChanged(object sender, EventArgs e)
    {
      // Не срабатывать, если обновление отображения компонентов производится из кода
      if (refreshing)
      {
        // Refresh sets A, R, G and B one at a time. Without this return, setting A would build a
        // colour from the new A and the old R, G and B, overwrite color, and start a nested
        // Refresh.
        return;
      }

      // Обновить color
      Color = Color.FromArgb((int)numericUpDown_A.Value, (int)numericUpDown_R.Value,
       (int)numericUpDown_G.Value, (int)numericUpDown_B.Value);
    }
  }
}
