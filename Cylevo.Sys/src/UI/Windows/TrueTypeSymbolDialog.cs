using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// Диалог выбора TrueType символа.
    /// </summary>
    public class TrueTypeSymbolDialog : FormBase
    {
        /// <summary>
        /// Количество символов в строке.
        /// </summary>
        private const int COLUMN_COUNT = 16;
        
        /// <summary>
        /// Размер ячейки символа.
        /// </summary>
        private const int CELL_SIZE = 32;
        
        /// <summary>
        /// Размер шрифта в ячейках символов.
        /// </summary>
        private const int FONT_SIZE = 16;
        
        /// <summary>
        /// Код первого символа в списке.
        /// </summary>
        private const int FIRST_CHAR = 0x21;
        
        /// <summary>
        /// Минимальное отношение размера шрифта в ячейках символов к размеру самих ячеек.
        /// </summary>
        private const float MIN_FONT_RATIO = 0.25f;
        
        /// <summary>
        /// Максимальное отношение размера шрифта в ячейках символов к размеру самих ячеек.
        /// </summary>
        private const float MAX_FONT_RATIO = 1.00f;
        
        /// <summary>
        /// Значение положения ползунка установки размера шрифта.
        /// </summary>
        private static int trackBarValue = -1;
        
        /// <summary>
        /// Стиль шрифта.
        /// </summary>
        private FontStyle fontStyle;
        
        /// <summary>
        /// Признак того, что форма подстраивается под параметры.
        /// </summary>
        private bool tuning = false;
        
        /// <summary>
        /// Большой шрифт для окошка предварительного просмотра.
        /// </summary>
        private Font bigFont;
        
        /// <summary>
        /// Маленький шрифт для окошек отображения символов в ячейках списка символов.
        /// </summary>
        private Font smallFont;
        /// <summary>
        /// These are reusable drawing surfaces, one sized to the preview panel and one to a single
        /// cell, each with a Graphics kept open for antialiased drawing.
        /// </summary>
        private Bitmap bigBitmap;
        private Bitmap smallBitmap;
        private Graphics bigGraphics;
        private Graphics smallGraphics;
        /// <summary>
        /// Последняя битовая карта, отданная ячейке списка символов.
        /// </summary>
        private Bitmap cellBitmap;
        
        /// <summary>
        /// Код символа. В случае нуля значение не определено.
        /// </summary>
        public int CharNumber
        {
            get
            {
                // Returns 0 when no cell is selected. MultiSelect is off, so the first selected
                // cell is the only one.
                DataGridViewCell cell = dataGridView.SelectedCells.Count > 0 ? dataGridView.SelectedCells[0] : null;
                if (cell != null)
                    return FIRST_CHAR + (cell.RowIndex * dataGridView.ColumnCount + cell.ColumnIndex);
                else
                    return 0;
            }
            set
            {
                // Valid values run from FIRST_CHAR (0x21) to 0xFFF0. 0x21..0xFFFF is 0xFFDF codes,
                // and 0xFFDF / 16 truncates to 4093 full rows, so the last 15 codes have no cell.
                // Values outside that range index a cell that does not exist.
                int index = value - FIRST_CHAR;
                // Example: 0x41 gives index 32, which is row 2, column 0. This is the inverse of
                // the getter and of dataGridView_CellValueNeeded.
                int row = index / dataGridView.ColumnCount;
                int column = index % dataGridView.ColumnCount;
                dataGridView[column, row].Selected = true;
            }
        }
        
        /// <summary>
        /// Семейство TrueType фонтов. В случае ноля значение не определено.
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                // This is null when nothing is selected. UpdateFonts, CorrectFontStyle and
                // TuneControls call IsStyleAvailable on it without checking.
                return comboBox_Font.SelectedValue as FontFamily;
            }
        }
        
        /// <summary>
        /// Стиль фонта.
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                return fontStyle;
            }
            set
            {
                fontStyle = value;
                // Unsupported flags are dropped before the checkboxes are synchronised, so a
                // caller cannot leave a box checked that the family cannot render.
                CorrectFontStyle();
                TuneControls();
                dataGridView.Refresh();
                panel_Preview.Refresh();
            }
        }
        
        /// <summary>
        /// Текущее отношение размера шрифта в ячейках символов к размеру самих ячеек.
        /// </summary>
        private float FontSizeRatio
        {
            get
            {
                // The trackbar runs from Minimum to Maximum (0..4 here), and this needs Maximum >
                // Minimum. Value 0 gives 0.25, value 4 gives 1.0, and the midpoint 2 gives 0.75 *
                // 0.5 + 0.25 = 0.625.
                float sizeRatioRelation = 1.0f * (trackBar_Size.Value - trackBar_Size.Minimum) / (trackBar_Size.Maximum - trackBar_Size.Minimum);
                return (MAX_FONT_RATIO - MIN_FONT_RATIO) * sizeRatioRelation + MIN_FONT_RATIO;
            }
        }
        
        /// <summary>
        /// Диалог выбора TrueType символа.
        /// </summary>
        public TrueTypeSymbolDialog()
        {
            InitializeComponent();

            // Задёргиваем некоторые чекбоксы.
            checkBox_Bold.Font = new Font(checkBox_Bold.Font, FontStyle.Bold);
            // new Font(font, style) replaces the style rather than adding to it. The underline and
            // strikeout boxes are built from the italic box's font but show only their own effect.
            checkBox_Italic.Font = new Font(checkBox_Italic.Font, FontStyle.Italic);
            checkBox_Underline.Font = new Font(checkBox_Italic.Font, FontStyle.Underline);
            checkBox_Strikeout.Font = new Font(checkBox_Italic.Font, FontStyle.Strikeout);            
            
            // Создаём битовую карту для панели предварительного просмотра.
            bigBitmap = new Bitmap(panel_Preview.ClientSize.Width, panel_Preview.ClientSize.Height);
            // The preview bitmap is sized once from the panel's client area. The form is a
            // FixedDialog, so that size does not change while it is open.
            bigGraphics = Graphics.FromImage(bigBitmap);
            bigGraphics.SmoothingMode = SmoothingMode.HighQuality;
            bigGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            
            // Создаём битовую карту для ячейки списка символов.
            smallBitmap = new Bitmap(CELL_SIZE, CELL_SIZE);
            smallGraphics = Graphics.FromImage(smallBitmap);
            smallGraphics.SmoothingMode = SmoothingMode.HighQuality;
            smallGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            
            // Грузим в комбо-бокс список доступных в ОС TrueTypeфонтов.
            using (Bitmap bitmap = new Bitmap(10, 10))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // GetFamilies needs a Graphics, and the 10 x 10 scratch bitmap exists only to
                // supply one. Both are disposed once the array is bound.
                FontFamily[] fontFamilies = FontFamily.GetFamilies(graphics);
                comboBox_Font.DataSource = fontFamilies;
            }
            
            // Добавляем колонки таблицы символов.
            for(int column = 0; column < COLUMN_COUNT; column++)
            {
                // The grid runs in VirtualMode. Cells hold no data and ask for their images
                // through dataGridView_CellValueNeeded, so Refresh makes them redraw with the
                // current fonts.
                DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
                imageColumn.Width = CELL_SIZE;
                dataGridView.Columns.Add(imageColumn);
            }
            
            // Устанавливаем в таблице высоту ячейки в точках.
            dataGridView.RowTemplate.Height = CELL_SIZE;
            
            // Число строк, это фактически последний возможный символ.
            dataGridView.RowCount = 0xFFDF / dataGridView.ColumnCount;

            // Если у статической переменной нет значения, устанавливаем в середину.
            if (trackBarValue < 0)
                 trackBarValue = trackBar_Size.Maximum / 2;
        }
        
        /// <summary>
        /// Обновить фонты.
        /// </summary>
        private void UpdateFonts()
        {
            // Не забываем убрать использованные ресурсы.
            if (bigFont != null)
                bigFont.Dispose();            
            if (smallFont != null)
                smallFont.Dispose();
            
            // Если текущая комбинация шрифта и накладываемых на него эффектов стиля поддерживается...
            if (FontFamily.IsStyleAvailable(fontStyle))
            {
                // If the style is unavailable, both fields keep the fonts just disposed.
                // CreateBitmap draws text only after the same IsStyleAvailable test passes, and
                // otherwise draws a cross.
                bigFont = new Font(FontFamily, Math.Min(panel_Preview.ClientSize.Width, panel_Preview.ClientSize.Height) * FontSizeRatio, fontStyle);
                // Example at ratio 0.625: 32 * 0.625 gives a 20-point thumbnail font. The preview
                // font scales the same way from the smaller side of the panel's client area.
                smallFont = new Font(FontFamily, CELL_SIZE * FontSizeRatio, fontStyle);
            }
            
            // Перерисовываем.
            dataGridView.Refresh();
            panel_Preview.Refresh();
        }

        /// <summary>
        /// Поправить шрифтовый стиль.
        /// </summary>
        private void CorrectFontStyle()
        {
            // Если семейство шрифтов не поддерживает заданный стиль...
            foreach (FontStyle flag in Enum.GetValues(typeof(FontStyle)))            
                if (!FontFamily.IsStyleAvailable(flag))
                    fontStyle = SetFlag(fontStyle, flag, false);
        }

        /// <summary>
        /// Установить семейство шрифтов по имени.
        /// </summary>
        /// <param name="fontFamilyName">Имя семейства шрифтов.</param>
        public void SetFontFamilyByName(string fontFamilyName)
        {
            // Ничего тут умного, простая деревянная реализация...
            foreach(FontFamily fontFamily in comboBox_Font.DataSource as System.Collections.IEnumerable)
                if (fontFamily.Name == fontFamilyName)                
                {
                    // Assigning SelectedItem raises SelectedIndexChanged, which corrects the style
                    // and rebuilds the fonts. The name match is exact and case-sensitive. With no
                    // match, the current selection stays as it is.
                    comboBox_Font.SelectedItem = fontFamily;
                    return;
                }
        }
        
        /// <summary>
        /// Проверить наличие флага в наборе флагов.
        /// </summary>
        /// <param name="fontStyle">Проверяемый на наличие флагов набор.</param>
        /// <param name="flag">Искомый в наборе флаг.</param>
        /// <returns>Наличие искомого флага в исследуемом наборе.</returns>
        private bool FlagPresents(FontStyle fontStyle, FontStyle flag)
        {
            // FontStyle flags are positive bit values, so any overlap is greater than zero.
            // Checking for Regular (0) always yields false.
            return (fontStyle & flag) > 0;
        }
        
        /// <summary>
        /// Установить флаг в наборе флагов.
        /// </summary>
        /// <param name="fontStyle">Набор флагов.</param>
        /// <param name="flag">Устанавливаемй в наборе флаг.</param>
        /// <param name="set">Прзнак устаноки (true) или снятия (false) флага.</param>
        /// <returns>Новое значение набора флагов.</returns>
        private FontStyle SetFlag(FontStyle fontStyle, FontStyle flag, bool set)
        {
            // Clearing Regular (value 0) leaves the set unchanged. This lets CorrectFontStyle pass
            // every FontStyle value, including Regular.
            if (set)
                return fontStyle | flag;
            else
                return fontStyle & ~flag;
        }

        /// <summary>
        /// Создать битовую карту.
        /// </summary>
        /// <param name="fontFamily">Семейство шрифтов.</param>
        /// <param name="charNumber">Номер символа.</param>
        /// <param name="small">Признак маленького размера. Иначе создаётся большой размер.</param>
        /// <returns>Созданный битмап.</returns>
        private Bitmap CreateBitmap(FontFamily fontFamily, int charNumber, bool small)
        {
            // Данные для создания битовой карты.
            Font font = null;
            Bitmap bitmap = null;
            Graphics graphics = null;
         
            // Определяем параметры для создания битового образа.
            if (small)
            {
                // Малый размер.
                font = smallFont;
                // The small bitmap and its Graphics are a single surface that is redrawn for every
                // grid cell, so the method returns a clone of it. Handing out the surface itself
                // would leave every cell pointing at the last glyph drawn.
                bitmap = smallBitmap;
                graphics = smallGraphics;
            }
            else
            {
                // Большой размер.
                font = bigFont;
                bitmap = bigBitmap;
                graphics = bigGraphics;
            }
            
            // Очищаем.
            graphics.Clear(Color.Empty);
            
            // Если текущее семейство фонтов поддерживает текущий стиль фонтов...
            if (fontFamily.IsStyleAvailable(fontStyle))
            {
                // Преобразуем код в строковое значение.
                string text = ((char)charNumber).ToString();
            
                // Получаем размер текста в пикселах и смещение для центрирования.
                Size size = graphics.MeasureString(text, font).ToSize();            
                // Centres the measured string in the bitmap. Example: a 24 x 30 measure in a 32 x
                // 32 cell draws at (4, 1). A glyph larger than the bitmap gets a negative offset
                // and is clipped on both sides.
                int left = (bitmap.Width - size.Width) / 2;
                int top = (bitmap.Height - size.Height) / 2;            
                
                // Рисуем.
                graphics.DrawString(text, font, SystemBrushes.WindowText, left, top);
            }
            else
            {
                // Рисуем косой крестик.
                int left = 0;
                // Width - 1 and Height - 1 are the last pixel indices, so the lines end exactly in
                // the corners.
                int right = bitmap.Width - 1;
                int top = 0;
                int bottom = bitmap.Height - 1;
                // A diagonal cross marks a cell whose family cannot render the current style, so
                // the grid keeps its layout instead of showing blanks.
                graphics.DrawLine(SystemPens.HotTrack, left, top, right, bottom);
                graphics.DrawLine(SystemPens.HotTrack, right, top, left, bottom);
            }
            
            // Возвращаем копию битового образа объекту-инициатору запроса.
            return bitmap.Clone() as Bitmap;
        }
        
        /// <summary>
        /// Настроить контролы формы.
        /// </summary>
        private void TuneControls()
        {
            // Запускаем флаг показывающий, что форма подстраивается под текущие значения параметров.
            tuning = true;
            
            // Разрешение на редактирование доступности соответствующих флагов.
            checkBox_Bold.Enabled = FontFamily.IsStyleAvailable(FontStyle.Bold);
            checkBox_Italic.Enabled = FontFamily.IsStyleAvailable(FontStyle.Italic);
            checkBox_Strikeout.Enabled = FontFamily.IsStyleAvailable(FontStyle.Strikeout);
            checkBox_Underline.Enabled = FontFamily.IsStyleAvailable(FontStyle.Underline);
            
            // Выставление значений чекбоксам в соответствии с текущими параметрами.
            checkBox_Bold.Checked = FlagPresents(FontStyle, FontStyle.Bold);
            // tuning is set before this point because assigning Checked raises
            // checkBox_FontStyle_CheckedChanged. Without the flag, that handler would rewrite
            // fontStyle from a half-updated set of boxes and re-enter this method.
            checkBox_Italic.Checked = FlagPresents(FontStyle, FontStyle.Italic);
            checkBox_Underline.Checked = FlagPresents(FontStyle, FontStyle.Underline);
            checkBox_Strikeout.Checked = FlagPresents(FontStyle, FontStyle.Strikeout);
            
            // Заканчиваем с подстройкой формы.
            tuning = false;
        }
        
        /// <summary>
        /// Слайдер установки размера шрифта был перемотан пользователем.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void trackBar_Size_Scroll(object sender, System.EventArgs e)
        {
            UpdateFonts();
        }
        
        /// <summary>
        /// Форма была загружена.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void TrueTypeSymbolDialog_Load(object sender, System.EventArgs e)
        {
            // Устанавливаем посление выставленное пользователем значение размера шрифта.
            trackBar_Size.Value = trackBarValue;
            // Scroll is raised only by user interaction, not by assigning Value. That is why the
            // fonts are built explicitly here once the saved position is applied.
            UpdateFonts();
        }
        
        /// <summary>
        /// Форма закрылась.
        /// </summary>
        /// <param name="sender">Источникод события.</param>
        /// <param name="e">Параметры события.</param>
        private void TrueTypeSymbolDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // trackBarValue is static, so the size is shared by every instance of the dialog for
            // the life of the process. It is saved on any close, OK or Cancel. A value of -1 means
            // no dialog has been opened yet, and the constructor then starts at Maximum / 2.
            trackBarValue = trackBar_Size.Value;
        }

        /// <summary>
        /// Состояние чекбокса стилей шрифта было изменено.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        private void checkBox_FontStyle_CheckedChanged(object sender, EventArgs e)
        {
            // Если форма подстраивается под заданные параметры, то нам ловить здесь нечего...
            if (tuning)
                return;
            
            // Согласно измененному состоянию чекбокса выставляем в стиле шрифта его флаг.
            if (sender == checkBox_Bold)            
                fontStyle = SetFlag(fontStyle, FontStyle.Bold, checkBox_Bold.Checked);            
            if (sender == checkBox_Italic)            
                fontStyle = SetFlag(fontStyle, FontStyle.Italic, checkBox_Italic.Checked);
            if (sender == checkBox_Underline)
                fontStyle = SetFlag(fontStyle, FontStyle.Underline, checkBox_Underline.Checked);            
            if (sender == checkBox_Strikeout)            
                fontStyle = SetFlag(fontStyle, FontStyle.Strikeout, checkBox_Strikeout.Checked);            
            
            // Подстраиваемся.
            TuneControls();            
            // Controls are synchronised before the fonts are rebuilt, while tuning keeps the
            // resulting CheckedChanged events from re-entering this handler.
            UpdateFonts();
        }

        /// <summary>
        /// Выделенный символ поменялся.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные события.</param>
        private void dataGridView_SelectionChanged(object sender, System.EventArgs e)
        {
            // Обновляем индикацию номера символа и панель предварительного просмотра.
            label_SymbolNumber.Text = CharNumber.ToString("### ###").Trim();
            // Example: code 4660 is shown as "4 660".
            panel_Preview.Refresh();
        }      
        
        /// <summary>
        /// Запрошена отрисовка панели предварительного просмотра выбранного символа.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные для вывода.</param>
        private void panel_Preview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Очищаем.
            e.Graphics.Clear(SystemColors.Window);
            
            // Создаём битовый образ.
            using (Bitmap bitmap = CreateBitmap(FontFamily, CharNumber, false))

                // Выводим его на панель.
                e.Graphics.DrawImage(bitmap, 0, 0);
        }

        /// <summary>
        /// Запрошены данные по ячейке списка TrueType символов.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные для вывода.</param>
        private void dataGridView_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
        {
            // Какой код символа запрошен?
            int charNumber = FIRST_CHAR + ((e.RowIndex * dataGridView.ColumnCount) + e.ColumnIndex);
            
            // Отдаём битовую карту с нужным символом.
            if (cellBitmap != null)
                cellBitmap.Dispose();
            cellBitmap = CreateBitmap(FontFamily, charNumber, true);
            e.Value = cellBitmap;
        }

        /// <summary>
        /// Выделенный фонт изменен.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные для вывода.</param>
        private void comboBox_Font_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Если подстраивает форму, то и черт с ним.
            if (tuning)
                return;
            
            // Если выбрали фонт, что не поддерживает установленный стиль...
            FontFamily fontFamily = comboBox_Font.SelectedValue as FontFamily;
            // The style is corrected before TuneControls so the checkboxes show only flags the new
            // family supports. UpdateFonts then builds fonts from that corrected style.
            CorrectFontStyle();
            TuneControls();
            UpdateFonts();
        }

        /// <summary>
        /// Форматирование отдельного текстового блока в выпадающем списке.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные для вывода.</param>
        private void comboBox_Font_Format(object sender, ListControlConvertEventArgs e)
        {
            // Выводим имя фонта.
            e.Value = (e.ListItem as FontFamily).Name;
        }

        /// <summary>
        /// Освободить ресурсы, используемые формой.
        /// </summary>
        /// <param name="disposing">Признак необходимости освободить также ссылаемые указатели.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Кнопка "Ok".
        /// </summary>
        private System.Windows.Forms.Button button_Ok;

        /// <summary>
        /// Кнопка "Cancel".
        /// </summary>
        private System.Windows.Forms.Button button_Cancel;

        /// <summary>
        /// Группа ручек...
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox_Font;

        /// <summary>
        /// Текс к комбо-боксу шрифтов.
        /// </summary>
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Комбо-бокс шрифтов.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_Font;

        /// <summary>
        /// Таблица TrueType символов.
        /// </summary>
        private DataGridView dataGridView;

        /// <summary>
        /// Панель предварительного выбора TrueType символов.
        /// </summary>
        private Panel panel_Preview;

        /// <summary>
        /// Текст к метке кода выбранного TrueType симавола.
        /// </summary>
        private Label label2;

        /// <summary>
        /// Метка кода выбранного TrueType символа.
        /// </summary>
        private Label label_SymbolNumber;

        /// <summary>
        /// Признак перечеркнутого TrueType фонта.
        /// </summary>
        private CheckBox checkBox_Strikeout;

        /// <summary>
        /// Признак подчеркнутого TrueType фонта.
        /// </summary>
        private CheckBox checkBox_Underline;

        /// <summary>
        /// Признак наклонного TrueType фонта.
        /// </summary>
        private CheckBox checkBox_Italic;

        /// <summary>
        /// Признак жирного TrueType фонта.
        /// </summary>
        private CheckBox checkBox_Bold;

        /// <summary>
        /// Слайдер установки размера шрифта.
        /// </summary>
        private TrackBar trackBar_Size;

        /// <summary>
        /// Текст к слайдеру установки размера шрифта.
        /// </summary>
        private Label label3;

        /// <summary>
        /// Инициализировать компоненты формы.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_Ok = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.groupBox_Font = new System.Windows.Forms.GroupBox();
            this.checkBox_Strikeout = new System.Windows.Forms.CheckBox();
            this.checkBox_Underline = new System.Windows.Forms.CheckBox();
            this.checkBox_Italic = new System.Windows.Forms.CheckBox();
            this.checkBox_Bold = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox_Font = new System.Windows.Forms.ComboBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.panel_Preview = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label_SymbolNumber = new System.Windows.Forms.Label();
            this.trackBar_Size = new System.Windows.Forms.TrackBar();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox_Font.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_Size)).BeginInit();
            this.SuspendLayout();
            // 
            // button_Ok
            // 
            this.button_Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Ok.Location = new System.Drawing.Point(396, 503);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(75, 23);
            this.button_Ok.TabIndex = 7;
            this.button_Ok.Text = "OK";
            this.button_Ok.UseVisualStyleBackColor = true;
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(477, 503);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 8;
            this.button_Cancel.Text = "Отмена";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // groupBox_Font
            // 
            this.groupBox_Font.Controls.Add(this.checkBox_Strikeout);
            this.groupBox_Font.Controls.Add(this.checkBox_Underline);
            this.groupBox_Font.Controls.Add(this.checkBox_Italic);
            this.groupBox_Font.Controls.Add(this.checkBox_Bold);
            this.groupBox_Font.Controls.Add(this.label1);
            this.groupBox_Font.Controls.Add(this.comboBox_Font);
            this.groupBox_Font.Location = new System.Drawing.Point(178, 12);
            this.groupBox_Font.Name = "groupBox_Font";
            this.groupBox_Font.Size = new System.Drawing.Size(374, 92);
            this.groupBox_Font.TabIndex = 1;
            this.groupBox_Font.TabStop = false;
            this.groupBox_Font.Text = "Шрифт";
            // 
            // checkBox_Strikeout
            // 
            this.checkBox_Strikeout.AutoSize = true;
            this.checkBox_Strikeout.Location = new System.Drawing.Point(141, 69);
            this.checkBox_Strikeout.Name = "checkBox_Strikeout";
            this.checkBox_Strikeout.Size = new System.Drawing.Size(92, 17);
            this.checkBox_Strikeout.TabIndex = 5;
            this.checkBox_Strikeout.Text = "Зачеркнутый";
            this.checkBox_Strikeout.UseVisualStyleBackColor = true;
            this.checkBox_Strikeout.CheckedChanged += new System.EventHandler(this.checkBox_FontStyle_CheckedChanged);
            // 
            // checkBox_Underline
            // 
            this.checkBox_Underline.AutoSize = true;
            this.checkBox_Underline.Location = new System.Drawing.Point(6, 69);
            this.checkBox_Underline.Name = "checkBox_Underline";
            this.checkBox_Underline.Size = new System.Drawing.Size(99, 17);
            this.checkBox_Underline.TabIndex = 4;
            this.checkBox_Underline.Text = "Подчеркнутый";
            this.checkBox_Underline.UseVisualStyleBackColor = true;
            this.checkBox_Underline.CheckedChanged += new System.EventHandler(this.checkBox_FontStyle_CheckedChanged);
            // 
            // checkBox_Italic
            // 
            this.checkBox_Italic.AutoSize = true;
            this.checkBox_Italic.Location = new System.Drawing.Point(141, 46);
            this.checkBox_Italic.Name = "checkBox_Italic";
            this.checkBox_Italic.Size = new System.Drawing.Size(84, 17);
            this.checkBox_Italic.TabIndex = 3;
            this.checkBox_Italic.Text = "Наклонный";
            this.checkBox_Italic.UseVisualStyleBackColor = true;
            this.checkBox_Italic.CheckedChanged += new System.EventHandler(this.checkBox_FontStyle_CheckedChanged);
            // 
            // checkBox_Bold
            // 
            this.checkBox_Bold.AutoSize = true;
            this.checkBox_Bold.Location = new System.Drawing.Point(6, 46);
            this.checkBox_Bold.Name = "checkBox_Bold";
            this.checkBox_Bold.Size = new System.Drawing.Size(69, 17);
            this.checkBox_Bold.TabIndex = 2;
            this.checkBox_Bold.Text = "Жирный";
            this.checkBox_Bold.UseVisualStyleBackColor = true;
            this.checkBox_Bold.CheckedChanged += new System.EventHandler(this.checkBox_FontStyle_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Шрифт:";
            // 
            // comboBox_Font
            // 
            this.comboBox_Font.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Font.FormattingEnabled = true;
            this.comboBox_Font.Location = new System.Drawing.Point(53, 19);
            this.comboBox_Font.Name = "comboBox_Font";
            this.comboBox_Font.Size = new System.Drawing.Size(315, 21);
            this.comboBox_Font.Sorted = true;
            this.comboBox_Font.TabIndex = 1;
            this.comboBox_Font.SelectedIndexChanged += new System.EventHandler(this.comboBox_Font_SelectedIndexChanged);
            this.comboBox_Font.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.comboBox_Font_Format);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.ColumnHeadersVisible = false;
            this.dataGridView.Location = new System.Drawing.Point(12, 178);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView.Size = new System.Drawing.Size(540, 319);
            this.dataGridView.TabIndex = 6;
            this.dataGridView.VirtualMode = true;
            this.dataGridView.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridView_CellValueNeeded);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // panel_Preview
            // 
            this.panel_Preview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel_Preview.Location = new System.Drawing.Point(12, 12);
            this.panel_Preview.Name = "panel_Preview";
            this.panel_Preview.Size = new System.Drawing.Size(160, 160);
            this.panel_Preview.TabIndex = 0;
            this.panel_Preview.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Preview_Paint);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(175, 159);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Символ №:";
            // 
            // label_SymbolNumber
            // 
            this.label_SymbolNumber.AutoSize = true;
            this.label_SymbolNumber.Location = new System.Drawing.Point(244, 159);
            this.label_SymbolNumber.Name = "label_SymbolNumber";
            this.label_SymbolNumber.Size = new System.Drawing.Size(78, 13);
            this.label_SymbolNumber.TabIndex = 5;
            this.label_SymbolNumber.Text = "SymbolNumber";
            // 
            // trackBar_Size
            // 
            this.trackBar_Size.LargeChange = 1;
            this.trackBar_Size.Location = new System.Drawing.Point(275, 110);
            this.trackBar_Size.Maximum = 4;
            this.trackBar_Size.Name = "trackBar_Size";
            this.trackBar_Size.Size = new System.Drawing.Size(277, 45);
            this.trackBar_Size.TabIndex = 3;
            this.trackBar_Size.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackBar_Size.Scroll += new System.EventHandler(this.trackBar_Size_Scroll);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(175, 125);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Размер эскизов:";
            // 
            // TrueTypeSymbolDialog
            // 
            this.AcceptButton = this.button_Ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(564, 538);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.trackBar_Size);
            this.Controls.Add(this.label_SymbolNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel_Preview);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.groupBox_Font);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrueTypeSymbolDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "TrueType символ";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TrueTypeSymbolDialog_FormClosed);
            this.Load += new System.EventHandler(this.TrueTypeSymbolDialog_Load);
            this.groupBox_Font.ResumeLayout(false);
            this.groupBox_Font.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_Size)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Компонент.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
}
