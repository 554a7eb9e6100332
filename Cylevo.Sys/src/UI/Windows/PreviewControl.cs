/*
 * Shows a bitmap centered and scaled inside a docked picture box, over a checkered backdrop filled
 * with a semi-transparent background colour. Every redraw goes through the overridden Refresh,
 * which renders into a fresh ARGB bitmap and swaps it into the picture box; scale, colour and size
 * changes all end by calling Refresh. The background colour and its change event are static, so
 * all instances share one colour. A single context-menu handler dispatches scale, save, colour and
 * refresh commands by comparing the sender against each menu item. The mouse wheel changes the
 * background alpha, and clicks ask the host for a new image through ImageRequired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Cylevo.Sys.Utilities;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// Класс для просмотра картинок
    /// </summary>
    public class PreviewControl : UserControl
    {
        /// <summary>
        /// Container passed to the context menu when it is built, so disposing it in Dispose also
        /// releases the menu.
        /// </summary>
        private IContainer components;
        private PictureBox pictureBox;
        /// <summary>
        /// Its filter offers TIFF, BMP, JPEG and all files; SaveToFile picks the format from the
        /// chosen extension, not from the filter index.
        /// </summary>
        private SaveFileDialog saveFileDialog;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem mi_Scale;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mi_Save;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mi_BkColor;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mi_Refresh;
        private ToolStripMenuItem mi_Scale_Increase;
        private ToolStripMenuItem mi_Scale_Decrease;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem mi_Scale_50;
        private ToolStripMenuItem mi_Scale_100;
        private ToolStripMenuItem mi_Scale_200;
        private ToolStripMenuItem mi_Color_Black;
        private ToolStripMenuItem mi_Color_White;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mi_Color_Red;
        private ToolStripMenuItem mi_Color_Green;
        private ToolStripMenuItem mi_Color_Blue;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mi_Color_Transparent;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem mi_Color_Select;

        #region Внутренние константы

        /// <summary>
        /// Константа, определяющая шаг изменения масштаба
        /// </summary>
        private const float SCALE_CHANGE = 1.5f;
        /// <summary>
        /// Константа, определяющая максимальный масштаб
        /// </summary>
        private const float MAX_SCALE = 10;
        /// <summary>
        /// Константа, определяющая минимальный масштаб
        /// </summary>
        private const float MIN_SCALE = 0.1f;

        #endregion


        #region События

        /// <summary>
        /// Срабатывает, когда требуется изображение для просмотра
        /// </summary>
        [Description("Срабатывает, когда требуется изображение для просмотра")]
        public event EventHandler ImageRequired;
        /// <summary>
        /// Срабатывает, когда меняется цвет заливки заднего фона
        /// </summary>
        [Description("Срабатывает, когда меняется цвет заливки заднего фона")]
        public static event EventHandler BkColorChanged = null;

        #endregion


        #region Внутренние атрибуты

        /// <summary>
        /// Цвет заливки заднего фона элемента управления
        /// </summary>
        private static Color bkColor = Color.FromArgb(128, Color.White);
        /// <summary>
        /// Вызывать событие ImageRequired при нажатии левой кнопки мыши
        /// </summary>
        private bool repaintOnClick = true;
        /// <summary>
        /// Масштаб, используемый при просмотре
        /// </summary>
        private float scale = 1;
        /// <summary>
        /// Изображение для просмотра
        /// </summary>
        private Bitmap image;

        #endregion


        #region Свойства

        /// <summary>
        /// Цвет заливки заднего фона элемента управления
        /// </summary>
        public static Color BkColor
        {
            set
            {
                // Comparing first means BkColorChanged is raised only on a real change; it is
                // raised with a null sender because the property is static.
                if (value != bkColor)
                {
                    bkColor = value;
                    if (BkColorChanged != null)
                        BkColorChanged(null, EventArgs.Empty);
                }
            }
            get
            {
                return bkColor;
            }
        }

        /// <summary>
        /// Вызывать событие ImageRequired при нажатии левой кнопки мыши
        /// </summary>
        [Category("PreviewControl")]
        [Description("Вызывать событие ImageRequired при нажатии левой кнопки мыши")]
        [DefaultValue(true)]
        public bool RepaintOnClick
        {
            set
            {
                // Only gates the left-click path in OnMouseClick; the Refresh menu item still
                // raises ImageRequired when this is false.
                repaintOnClick = value;
            }
            get
            {
                return repaintOnClick;
            }
        }

        /// <summary>
        /// Ширина участка, предназначенного для отображения изображения
        /// </summary>
        public int PreviewWidth
        {
            get
            {
                // Reads the picture box client area, which is the size Refresh renders into.
                return pictureBox.ClientSize.Width;
            }
        }

        /// <summary>
        /// Высота участка, предназначенного для отображения изображения
        /// </summary>
        public int PreviewHeight
        {
            get
            {
                return pictureBox.ClientSize.Height;
            }
        }

        /// <summary>
        /// Отображаемое изображение
        /// </summary>
        public Bitmap Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                // Redraws at once with the current scale and colour. The previous bitmap is not
                // disposed here; Dispose releases whichever bitmap is held at that time.
                Refresh();
            }
        }

        #endregion


        #region Конструкторы

        /// <summary>
        /// Класс для просмотра картинок
        /// </summary>
        public PreviewControl()
        {
            InitializeComponent();

            // The picture box is docked to fill the control and covers it, so wheel events are
            // taken from both the control and the picture box.
            SizeChanged += new EventHandler(Preview_SizeChanged);
            MouseWheel += Preview_MouseWheel;
            pictureBox.MouseWheel += Preview_MouseWheel;
        }

        #endregion


        #region Внутренние методы

        /// <summary>
        /// Используемый при нажатии на элемент управления
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // The base call comes first so MouseClick subscribers are notified even when the
            // repaint checks below return early. ImageRequired is raised with null event args.
            base.OnMouseClick(e);

            // Если не требуется перерисовываться при нажатии, то выход
            if (!repaintOnClick) return;

            // Если режим проектирования, то ничего не делать
            if (DesignMode)
                return;

            // Если нажата левая кнопка, то сработает событие ImageRequired
            if ((e.Button == MouseButtons.Left) && (ImageRequired != null))
                ImageRequired(this, null);
        }

        /// <summary>
        /// Перерисовывается при доступности
        /// </summary>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Redraws so that Refresh can apply or remove the disabled look according to Enabled.
            Refresh();
        }

        /// <summary>
        /// Вызывать диалог задания режима прозрачности
        /// </summary>
        private void SelectBkColor()
        {
            using (TransparentColorDialog dlg = new TransparentColorDialog(BkColor))
            {
                // dialog_Apply casts its sender to Color, so the dialog must raise Apply with the
                // colour as sender. Confirming with OK applies dlg.Color through the same handler.
                dlg.Apply += new EventHandler(dialog_Apply);
                if (dlg.ShowDialog() == DialogResult.OK)
                    dialog_Apply(dlg.Color, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Сохранить изображение в файл
        /// </summary>
        private void SaveToFile()
        {
            // Сохранить в файл
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Определить необходимый формат
                System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Tiff;
                // The extension is read before any ".tif" is appended. Comparison is lower-cased,
                // so ".JPG" selects JPEG, while any other extension such as ".png" keeps TIFF
                // encoding under that name.
                FileInfo fileInfo = new FileInfo(saveFileDialog.FileName);
                if ((fileInfo.Extension.ToLower() == ".jpg") || (fileInfo.Extension.ToLower() == ".jpeg"))
                    format = System.Drawing.Imaging.ImageFormat.Jpeg;
                if (fileInfo.Extension.ToLower() == ".bmp")
                    format = System.Drawing.Imaging.ImageFormat.Bmp;

                // Если расширения не было, то добавить его
                if (fileInfo.Extension.Trim() == String.Empty)
                    saveFileDialog.FileName += ".tif";

                // Сохранить в файл
                FileStream fs = null;
                try
                {
                    // FileMode.Create overwrites an existing file. Any exception from opening or
                    // encoding is caught and shown as a warning, and nothing is rethrown.
                    fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write);
                    image.Save(fs, format);
                }
                catch (Exception)
                {
                    // The resource string is formatted with the file name, and the dialog title is
                    // reused as the caption.
                    MessageBox.Show(String.Format(Sys.UI.Windows.Resources.Exceptions.Str_PreviewControl_SaveToFileException, saveFileDialog.FileName),
                        saveFileDialog.Title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                finally
                {
                    // Closing here runs after both success and failure; fs stays null if the
                    // constructor threw.
                    if (fs != null)
                        fs.Close();
                }
            }
        }

        /// <summary>
        /// Установить масштаб 50%
        /// </summary>
        private void Scale50()
        {
            // Sets one of the three exact values that contextMenuStrip_Opening compares against to
            // disable the matching item.
            scale = 0.5f;
            Refresh();
        }
        /// <summary>
        /// Установить масштаб 100%
        /// </summary>
        private void Scale100()
        {
            scale = 1;
            Refresh();
        }
        /// <summary>
        /// Установить масштаб 200%
        /// </summary>
        private void Scale200()
        {
            scale = 2;
            Refresh();
        }
        /// <summary>
        /// Уменьшить масштаб
        /// </summary>
        private void ScaleDecrease()
        {
            // Each step divides by 1.5, and the result is clamped to 0.1. Starting from 1, five
            // steps give about 0.132 and the sixth, about 0.088, is raised to 0.1.
            scale /= SCALE_CHANGE;
            if (scale < MIN_SCALE)
                scale = MIN_SCALE;
            Refresh();
        }
        /// <summary>
        /// Увеличить масштаб
        /// </summary>
        private void ScaleIncrease()
        {
            // Each step multiplies by 1.5, and the result is clamped to 10. Starting from 1, five
            // steps give about 7.59 and the sixth, about 11.39, is capped at 10, which disables
            // the Increase item.
            scale *= SCALE_CHANGE;
            if (scale > MAX_SCALE)
                scale = MAX_SCALE;
            Refresh();
        }

        /// <summary>
        /// Освободить использованные ресурсы
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components holds the context menu. The current image is disposed too, so an
                // assigned bitmap belongs to the control once it is disposed.
                if (components != null)
                    components.Dispose();

                if (image != null)
                    image.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Обработчики событий

        private void pictureBox_DoubleClick(object sender, EventArgs e)
        {
            // Forwards picture-box events as the control's own, because the docked picture box
            // receives every click.
            OnDoubleClick(e);
        }
        private void pictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            OnMouseClick(e);
        }

        private void dialog_Apply(object sender, EventArgs e)
        {
            // sender carries the colour itself rather than the source object; going through
            // BkColor raises BkColorChanged.
            BkColor = (Color)sender;
            Refresh();
        }

        private void contextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before each display of the menu. Refresh needs an ImageRequired subscriber,
            // while save and scale need an image.
            mi_Refresh.Enabled = (ImageRequired != null);
            mi_Save.Enabled = (image != null);
            mi_Scale.Enabled = (image != null);
            // The exact float comparisons work because the fixed-scale methods assign these
            // literal values.
            mi_Scale_50.Enabled = (scale != 0.5f);
            mi_Scale_100.Enabled = (scale != 1);
            mi_Scale_200.Enabled = (scale != 2);
            mi_Scale_Increase.Enabled = (scale < MAX_SCALE);
            mi_Scale_Decrease.Enabled = (scale > MIN_SCALE);
        }

        /// <summary>
        /// Shared Click handler for every menu item. Each branch compares the sender by reference,
        /// so exactly one action runs per click.
        /// </summary>
        private void mi_Click(object sender, EventArgs e)
        {
            // Обновить изображения
            if ((sender == mi_Refresh) && (ImageRequired != null))
                ImageRequired(this, null);
            // Сохранить изображение в файл
            if ((sender == mi_Save) && (image != null))
                SaveToFile();

            if (sender == mi_Scale_50)
                Scale50();
            if (sender == mi_Scale_100)
                Scale100();
            if (sender == mi_Scale_200)
                Scale200();
            if (sender == mi_Scale_Increase)
                ScaleIncrease();
            if (sender == mi_Scale_Decrease)
                ScaleDecrease();
            // The picker item also sits under mi_BkColor, so after the dialog closes the colour
            // block below runs and refreshes again.
            if (sender == mi_Color_Select)
                SelectBkColor();

            // Установить цвета
            if ((sender as ToolStripMenuItem).OwnerItem == mi_BkColor)
            {
                // Only the colour submenu reaches this block, because the cast sender's OwnerItem
                // must be mi_BkColor. Scale items refresh themselves inside their own methods.
                if (sender == mi_Color_Black)
                    BkColor = Color.Black;
                if (sender == mi_Color_White)
                    BkColor = Color.White;

                if (sender == mi_Color_Red)
                    BkColor = Color.FromArgb(255, 0, 0);
                if (sender == mi_Color_Green)
                    BkColor = Color.FromArgb(0, 255, 0);
                if (sender == mi_Color_Blue)
                    BkColor = Color.FromArgb(0, 0, 255);

                if (sender == mi_Color_Transparent)
                    BkColor = Color.Transparent;

                Refresh();
            }
        }

        private void Preview_MouseWheel(object sender, MouseEventArgs e)
        {
            // Uses integer division by 120. A delta of 240 gives two clicks and +16 alpha, while a
            // delta of 60 gives zero and changes nothing.
            if (DesignMode) return;

            // Получить число щелчков колеса
            int wheelClick = e.Delta / 120;
            // Вычислить новую прозрачность
            int newAlpha = BkColor.A + 8 * wheelClick;
            // The result is clamped to 0..255. For example, alpha 128 with delta -240 gives 112,
            // and alpha 250 with delta +120 gives 258, which is clamped to 255.
            if (newAlpha < 0)
                newAlpha = 0;
            if (newAlpha > 255)
                newAlpha = 255;
            // Writes the static field directly, keeping the RGB part of the colour, so
            // BkColorChanged is not raised for wheel changes.
            bkColor = Color.FromArgb(newAlpha, bkColor);
            Refresh();
        }

        private void Preview_SizeChanged(object sender, EventArgs e)
        {
            // Re-renders because the bitmap is sized to the picture box client area.
            Refresh();
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Builds the menu tree (scale, save, background colour, refresh) and routes every item's
        /// Click to mi_Click. The picture box fills the control and carries the context menu.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewControl));
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_Scale = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Scale_Increase = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Scale_Decrease = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Scale_50 = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Scale_100 = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Scale_200 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Save = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_BkColor = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Color_Black = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Color_White = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Color_Red = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Color_Green = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_Color_Blue = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Color_Transparent = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Color_Select = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_Refresh = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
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
            this.pictureBox.Size = new System.Drawing.Size(150, 150);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            this.pictureBox.DoubleClick += new System.EventHandler(this.pictureBox_DoubleClick);
            this.pictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseClick);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_Scale,
            this.toolStripSeparator1,
            this.mi_Save,
            this.toolStripSeparator3,
            this.mi_BkColor,
            this.toolStripSeparator2,
            this.mi_Refresh});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(191, 110);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // mi_Scale
            // 
            this.mi_Scale.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_Scale_Increase,
            this.mi_Scale_Decrease,
            this.toolStripSeparator7,
            this.mi_Scale_50,
            this.mi_Scale_100,
            this.mi_Scale_200});
            this.mi_Scale.Name = "mi_Scale";
            this.mi_Scale.Size = new System.Drawing.Size(190, 22);
            this.mi_Scale.Text = "Масштаб";
            // 
            // mi_Scale_Increase
            // 
            this.mi_Scale_Increase.Image = ((System.Drawing.Image)(resources.GetObject("mi_Scale_Increase.Image")));
            this.mi_Scale_Increase.Name = "mi_Scale_Increase";
            this.mi_Scale_Increase.Size = new System.Drawing.Size(142, 22);
            this.mi_Scale_Increase.Text = "Увеличить";
            this.mi_Scale_Increase.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Scale_Decrease
            // 
            this.mi_Scale_Decrease.Image = ((System.Drawing.Image)(resources.GetObject("mi_Scale_Decrease.Image")));
            this.mi_Scale_Decrease.Name = "mi_Scale_Decrease";
            this.mi_Scale_Decrease.Size = new System.Drawing.Size(142, 22);
            this.mi_Scale_Decrease.Text = "Уменьшить";
            this.mi_Scale_Decrease.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(139, 6);
            // 
            // mi_Scale_50
            // 
            this.mi_Scale_50.Name = "mi_Scale_50";
            this.mi_Scale_50.Size = new System.Drawing.Size(142, 22);
            this.mi_Scale_50.Text = "50%";
            this.mi_Scale_50.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Scale_100
            // 
            this.mi_Scale_100.Image = ((System.Drawing.Image)(resources.GetObject("mi_Scale_100.Image")));
            this.mi_Scale_100.Name = "mi_Scale_100";
            this.mi_Scale_100.Size = new System.Drawing.Size(142, 22);
            this.mi_Scale_100.Text = "100%";
            this.mi_Scale_100.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Scale_200
            // 
            this.mi_Scale_200.Name = "mi_Scale_200";
            this.mi_Scale_200.Size = new System.Drawing.Size(142, 22);
            this.mi_Scale_200.Text = "200%";
            this.mi_Scale_200.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(187, 6);
            // 
            // mi_Save
            // 
            this.mi_Save.Image = ((System.Drawing.Image)(resources.GetObject("mi_Save.Image")));
            this.mi_Save.Name = "mi_Save";
            this.mi_Save.Size = new System.Drawing.Size(190, 22);
            this.mi_Save.Text = "Сохранить в файл...";
            this.mi_Save.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(187, 6);
            // 
            // mi_BkColor
            // 
            this.mi_BkColor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_Color_Black,
            this.mi_Color_White,
            this.toolStripSeparator4,
            this.mi_Color_Red,
            this.mi_Color_Green,
            this.mi_Color_Blue,
            this.toolStripSeparator5,
            this.mi_Color_Transparent,
            this.toolStripSeparator6,
            this.mi_Color_Select});
            this.mi_BkColor.Name = "mi_BkColor";
            this.mi_BkColor.Size = new System.Drawing.Size(190, 22);
            this.mi_BkColor.Text = "Цвет фона";
            // 
            // mi_Color_Black
            // 
            this.mi_Color_Black.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Black.Image")));
            this.mi_Color_Black.Name = "mi_Color_Black";
            this.mi_Color_Black.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Black.Text = "Черный";
            this.mi_Color_Black.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Color_White
            // 
            this.mi_Color_White.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_White.Image")));
            this.mi_Color_White.Name = "mi_Color_White";
            this.mi_Color_White.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_White.Text = "Белый";
            this.mi_Color_White.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(165, 6);
            // 
            // mi_Color_Red
            // 
            this.mi_Color_Red.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Red.Image")));
            this.mi_Color_Red.Name = "mi_Color_Red";
            this.mi_Color_Red.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Red.Text = "Красный";
            this.mi_Color_Red.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Color_Green
            // 
            this.mi_Color_Green.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Green.Image")));
            this.mi_Color_Green.Name = "mi_Color_Green";
            this.mi_Color_Green.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Green.Text = "Зеленый";
            this.mi_Color_Green.Click += new System.EventHandler(this.mi_Click);
            // 
            // mi_Color_Blue
            // 
            this.mi_Color_Blue.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Blue.Image")));
            this.mi_Color_Blue.Name = "mi_Color_Blue";
            this.mi_Color_Blue.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Blue.Text = "Синий";
            this.mi_Color_Blue.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(165, 6);
            // 
            // mi_Color_Transparent
            // 
            this.mi_Color_Transparent.Image = ((System.Drawing.Image)(resources.GetObject("mi_Color_Transparent.Image")));
            this.mi_Color_Transparent.Name = "mi_Color_Transparent";
            this.mi_Color_Transparent.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Transparent.Text = "Прозрачный";
            this.mi_Color_Transparent.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(165, 6);
            // 
            // mi_Color_Select
            // 
            this.mi_Color_Select.Name = "mi_Color_Select";
            this.mi_Color_Select.Size = new System.Drawing.Size(168, 22);
            this.mi_Color_Select.Text = "Выбрать цвет...";
            this.mi_Color_Select.Click += new System.EventHandler(this.mi_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(187, 6);
            // 
            // mi_Refresh
            // 
            this.mi_Refresh.Image = ((System.Drawing.Image)(resources.GetObject("mi_Refresh.Image")));
            this.mi_Refresh.Name = "mi_Refresh";
            this.mi_Refresh.Size = new System.Drawing.Size(190, 22);
            this.mi_Refresh.Text = "Обновить";
            this.mi_Refresh.Click += new System.EventHandler(this.mi_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "TIFF|*.tif;*.tiff|BMP|*.bmp|JPEG|*.jpg;*.jpeg|Все файлы|*.*";
            this.saveFileDialog.Title = "Сохранение изображения в файл";
            // 
            // PreviewControl
            // 
            this.Controls.Add(this.pictureBox);
            this.Name = "PreviewControl";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion


        #region Публичные методы

        /// <summary>
        /// Выполняет перерисовывание элемента управления
        /// </summary>
        public override void Refresh()
        {
            // Вызвать базовый метод
            base.Refresh();
            // A zero-sized area would make the Bitmap constructor throw, so rendering stops here.
            if ((PreviewWidth <= 0) || (PreviewHeight <= 0))
                return;

            // Создать необходимый битмап
            Bitmap bitmap = new Bitmap(PreviewWidth, PreviewHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Отрисовать полупрозрачный задний фон
                Painting.DrawCheckedRect(graphics);
                // Drawn in order: checkered pattern, then the colour fill, then the image, so the
                // alpha channel of bkColor decides how much of the pattern shows through.
                if (bkColor != Color.Transparent)
                    using(SolidBrush brush = new SolidBrush(bkColor))
                        graphics.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);

                // Если есть изображение, то отрисовать его по центру
                if (image != null)
                {
                    // The target rectangle is the scaled image centered in the area. For example,
                    // a 200x100 area and a 100x50 image at scale 0.5 give 50x25 at (75, 37.5).
                    // Larger images get negative offsets and are cut equally on both sides.
                    float width = scale * image.Width;
                    float height = scale * image.Height;
                    float x = (bitmap.Width - width) / 2;
                    float y = (bitmap.Height - height) / 2;
                    RectangleF destRect = new RectangleF(x, y, width, height);
                    RectangleF srcRect = new RectangleF(0, 0, image.Width, image.Height);
                    // Установить область отображения
                    graphics.DrawImage(image, destRect, srcRect, GraphicsUnit.Pixel);
                }
            }

            // Если элемент управления недоступен, то преобразовать битовую матрицу
            if (!Enabled)
                bitmap = Painting.CreateDisabledImage(bitmap);

            // Сохранить ссылку на битмап
            Image oldImage = pictureBox.Image;
            // The new bitmap is assigned before the old one is disposed, so the picture box never
            // holds a disposed image.
            pictureBox.Size = bitmap.Size;
            pictureBox.Image = bitmap;
            // Освободить старый битмап
            if (oldImage != null)
                oldImage.Dispose();
        }

        #endregion
    }
}
