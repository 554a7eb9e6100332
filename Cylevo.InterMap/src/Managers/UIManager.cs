/*
 * Collects static WinForms helpers used across the UI: building icon bitmaps on a chosen
 * background, refitting image lists, greying images, validating text boxes, tinting colours by
 * geometry type, saving images and showing messages. The class holds no fields, so its methods can
 * be called in any order. Image saving starts in the public SaveImage, which asks for a file name
 * and hands off to a private overload that picks an encoder from the extension. Exception display
 * sends access exceptions to a logged message box and everything else to the error report form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using Cylevo.Diagnostics;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Helpers;
using Cylevo.InterMap.Resources;
using Cylevo.InterMap.Security;
using Cylevo.Sys;
using Cylevo.Sys.UI.Windows;
using Cylevo.Sys.Utilities;

namespace Cylevo.InterMap.Managers
{
    public static class UIManager
    {
        /// <summary>
        /// Values run explicitly from 0 to 15, and GetTypedBitmap maps each member to one resource
        /// image, so adding a member means adding a case there too.
        /// </summary>
        public enum ImageType
        {
            Storage = 0,
            Layer_Fill = 1,
            Layer_Line = 2,
            Layer_Point = 3,
            ObjectClass = 4,
            Map = 5,
            ThematicMap = 6,
            ThematicLayer = 7,
            Point = 8,
            Line = 9,
            Polygon = 10,
            Properties = 11,
            CoordSystemGeodetic = 12,
            CoordSystemProjected = 13,
            FolderOpen = 14,
            FolderClose = 15
        }

        #region UIMethods
        /// <summary>
        /// Renders the chosen resource icon onto a new bitmap of the same size whose background is
        /// first filled with backColor, so the icon's transparent pixels come out in that colour;
        /// the returned bitmap is a new object owned by the caller.
        /// </summary>
        public static Bitmap GetTypedBitmap(ImageType imageType, Color backColor)
        {
            Bitmap image = null;
            switch (imageType)
            {
                case ImageType.Storage:
                    image = Images.Type_Storage;
                    break;

                case ImageType.Layer_Fill:
                    image = Images.Layer_Fill;
                    break;

                case ImageType.Layer_Line:
                    image = Images.Layer_Line;
                    break;

                case ImageType.Layer_Point:
                    image = Images.Layer_Point;
                    break;

                case ImageType.ObjectClass:
                    image = Images.Type_ObjectClass;
                    break;

                case ImageType.Map:
                    image = Images.Type_Map;
                    break;

                case ImageType.ThematicMap:
                    image = Images.Type_ThematicMap;
                    break;

                case ImageType.ThematicLayer:
                    image = Images.Type_ThematicObject;
                    break;

                case ImageType.Point:
                    image = Images.Point;
                    break;

                case ImageType.Line:
                    image = Images.Line;
                    break;

                case ImageType.Polygon:
                    image = Images.Polygon;
                    break;

                case ImageType.Properties:
                    image = Images.Properties;
                    break;

                case ImageType.CoordSystemGeodetic:
                    image = Images.CoordSystem_Geodetic;
                    break;

                case ImageType.CoordSystemProjected:
                    image = Images.CoordSystem_Projected;
                    break;

                case ImageType.FolderOpen:
                    image = Images.FolderOpen;
                    break;

                case ImageType.FolderClose:
                    image = Images.FolderClose;
                    break;
            }

            // Source and destination rectangles both cover the whole image, so the icon is copied
            // pixel for pixel with no scaling.
            Rectangle srcRect = new Rectangle(0, 0, image.Width, image.Height);
            Rectangle dstRect = new Rectangle(0, 0, image.Width, image.Height);
            Bitmap bmp = new Bitmap(image.Width, image.Height);

            Graphics bufGr = Graphics.FromImage(bmp);
            // Clearing before drawing is what replaces transparency: the icon's alpha is blended
            // over backColor instead of over an empty bitmap.
            bufGr.Clear(backColor);
            bufGr.DrawImage(image, srcRect, dstRect, GraphicsUnit.Pixel);
            bufGr.Dispose();

            image.Dispose();
            return bmp;
        }

        /// <summary>
        /// Rebuilds the target list from the source, removing the target's previous images first.
        /// Each source image is centred on a new bitmap of the target's ImageSize over backColor,
        /// so images of a different size are padded or cropped rather than stretched.
        /// </summary>
        public static void FillImageList(ImageList from, ImageList to, Color backColor)
        {
            // Only 32-bit source lists are accepted; any other colour depth throws
            // ArgumentException before the target is touched.
            if (from.ColorDepth != ColorDepth.Depth32Bit)
                throw new ArgumentException();

            to.Images.Clear();

            Bitmap bmp;
            for (int i = 0; i < from.Images.Count; i++)
            {
                bmp = new Bitmap(to.ImageSize.Width, to.ImageSize.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.TuneGraphics();
                    g.Clear(backColor);
                    Image currImage = from.Images[i];

                    // The centring offset is half the size difference: a 16x16 image in a 20x20
                    // target lands at (2, 2), while a 24x24 image gives (-2, -2) and loses two
                    // pixels from each edge.
                    g.DrawImage(
                        currImage,
                        (bmp.Width - currImage.Width) / 2,
                        (bmp.Height - currImage.Height) / 2);
                }
                to.Images.Add(bmp);
            }
        }

        /// <summary>
        /// Returns a new bitmap the size of the input holding the greyed rendering that
        /// ControlPaint produces, on a transparent background.
        /// </summary>
        public static Bitmap CreateDisabledImage(Image image)
        {
            Bitmap bmp = new Bitmap(image.Width, image.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                ControlPaint.DrawImageDisabled(g, image, 0, 0, Color.Transparent);
            }
            return bmp;
        }

        /// <summary>
        /// <para xml:lang="ru">Выводит сообщение об ошибке.</para>
        /// <para xml:lang="en">Displays an error message.</para>
        /// </summary>
        /// <param name="control">
        /// <para xml:lang="ru">Элемент управления, вызвавший сообщение.</para>
        /// <para xml:lang="en">A control that caused the message.</para>
        /// </param>
        /// <param name="message">
        /// <para xml:lang="ru">Сообщение об ошибке.</para>
        /// <para xml:lang="en">Error message.</para>
        /// </param>
        public static void ShowErrorMessage(Control control, string message)
        {
            // The balloon is parented to the control that raised the error so that it appears next
            // to it; its title comes from the Messages resources.
            var mes = new MessageBalloon();
            mes.Parent = control;
            mes.TitleIcon = TooltipIcon.Error;
            mes.Title = Messages.Str_UIManager_ErrorMessageHeader;
            mes.Text = message;
            mes.HasButton = true;
            mes.ShowTime = 5000;
            mes.Show();

            // Focus and selection go back to the control after the balloon is shown, so the user
            // can correct the value straight away.
            control.Focus();
            control.Select();
        }

        /// <summary>
        /// <para xml:lang="ru">Проверяет значение в текстовом поле.</para>
        /// <para xml:lang="en">Checks the value in a text box.</para>
        /// </summary>
        /// <param name="textBox">
        /// <para xml:lang="ru">Текстовое поле.</para>
        /// <para xml:lang="en">Textbox.</para>
        /// </param>
        /// <param name="type">
        /// <para xml:lang="ru">Тип значения.</para>
        /// <para xml:lang="en">Type of value.</para>
        /// </param>
        /// <param name="minValue">
        /// <para xml:lang="ru">Допустимое минимальное значение.</para>
        /// <para xml:lang="en">Acceptable minimum value.</para>
        /// </param>
        /// <param name="maxValue">
        /// <para xml:lang="ru">Допустимое максимальное значение.</para>
        /// <para xml:lang="en">Maximum value.</para>
        /// </param>
        /// <param name="canBeEmpty">
        /// <para xml:lang="ru">Значение может быть пустым.</para>
        /// <para xml:lang="en">The value can be empty.</para>
        /// </param>
        /// <returns>
        /// <para xml:lang="ru">Истинно, если ошибок не найдено; ложно, если найдена ошибка.</para>
        /// <para xml:lang="en">True if no errors were found; false if an error was found.</para>
        /// </returns>
        public static bool CheckTextBox(TextBox textBox, Type type, float minValue, float maxValue, bool canBeEmpty)
        {
            // Only an exact String type takes the text branch, and every other type goes to the
            // numeric constraint. minValue and maxValue matter only on the numeric branch, and
            // canBeEmpty only on the string branch.
            if (type == typeof(String))
            {
                StringBoxConstraint constraint = new StringBoxConstraint(textBox);
                constraint.AllowNull = canBeEmpty;
                string message = constraint.GetErrorMessage();
                // An empty message means the value passed. On failure the whole text is selected,
                // so typing replaces it, and the constraint shows its own error before false is
                // returned.
                if (message != String.Empty)
                {
                    textBox.Focus();
                    textBox.Select();
                    textBox.SelectAll();
                    constraint.ShowError();
                }
                return message == String.Empty;
            }
            else
            {
                NumberBoxConstraint constraint = new NumberBoxConstraint(textBox);
                constraint.Min = minValue;
                constraint.Max = maxValue;

                // The three checks are independent tests on exact types; any type other than
                // Int32, Single or Double leaves Type at the constraint's own default.
                if (type == typeof(Int32))
                    constraint.Type = NumberBoxConstraint.ValueType.Int;
                if (type == typeof(Single))
                    constraint.Type = NumberBoxConstraint.ValueType.Float;
                if (type == typeof(Double))
                    constraint.Type = NumberBoxConstraint.ValueType.Double;

                // Pass and fail are handled as in the string branch: an empty message returns
                // true, otherwise the text is focused and selected and the error is shown.
                string message = constraint.GetErrorMessage();
                if (message != String.Empty)
                {
                    textBox.Focus();
                    textBox.Select();
                    textBox.SelectAll();
                    constraint.ShowError();
                }
                return message == String.Empty;
            }
        }

        /// <summary>
        /// <para xml:lang="ru">Отображает окно ошибки.</para>
        /// <para xml:lang="en">Displays a window of errors.</para>
        /// </summary>
        /// <param name="exc">
        /// <para xml:lang="ru">Исключение.</para>
        /// <para xml:lang="en">Exception.</para>
        /// </param>
        /// <param name="message">
        /// <para xml:lang="ru">Сообщение об ошибке.</para>
        /// <para xml:lang="en">Error message.</para>
        /// </param>
        public static void ShowException(Exception exc, string message)
        {
            // An AccessException is shown as a logged warning message instead of the error report
            // window; a null exc fails the is check and falls through.
            if (exc is AccessException)
            {
                ShowAccessException(exc as AccessException);
                return;
            }
            // When exc is null a new Exception carrying the message is built, so the report form
            // always receives an exception object.
            ErrorReportForm.Show(message, Application.ProductName, exc ?? new Exception(message), false);
        }

        /// <summary>
        /// Tidies a menu in place and recursively. Disabled items are hidden, and among the
        /// remaining enabled items, separators at the start, at the end or next to another
        /// separator are hidden too. Example: enabled items [Sep, Open, Sep, Sep, Save, Sep] end up
        /// showing only Open, Sep, Save.
        /// </summary>
        public static void HideUnwantedToolStripItems(ToolStripItemCollection itemCollection)
        {
            var enabledItems = new System.Collections.Generic.List<ToolStripItem>();
            var itemsWithInnerEnabledItems = new System.Collections.Generic.List<ToolStripItem>();
            var separators = new System.Collections.Generic.List<ToolStripItem>();

            // In a single pass, every item goes to enabledItems whatever its state and separators
            // are made visible. Only enabled items go to itemsWithInnerEnabledItems, which all
            // later separator checks use, so disabled items never count as content between
            // separators.
            for (int i = 0; i < itemCollection.Count; i++)
            {
                var currItem = itemCollection[i];
                enabledItems.Add(currItem);
                if (currItem is ToolStripSeparator)
                {
                    separators.Add(currItem);
                    currItem.Visible = true;
                }

                if (currItem.Enabled)
                    itemsWithInnerEnabledItems.Add(currItem);
            }

            // Visibility now follows Enabled for every item, overriding the earlier Visible = true
            // for separators, so a disabled separator ends up hidden.
            foreach (var currItem in enabledItems)
            {
                currItem.Visible = currItem.Enabled;
            }

            // Hides separators at the head of the enabled list, stopping at the first
            // non-separator.
            foreach (var currItem in itemsWithInnerEnabledItems)
            {
                if (!(currItem is ToolStripSeparator))
                    break;
                currItem.Visible = false;
            }

            // For each adjacent separator pair in the enabled list the first one is hidden, so a
            // run of separators collapses to its last one. The bound Count - 2 stops before the
            // final pair, which the trailing pass below hides if both are separators.
            for (int i = 0; i < itemsWithInnerEnabledItems.Count - 2; i++)
            {
                if (itemsWithInnerEnabledItems[i] is ToolStripSeparator &&
                   itemsWithInnerEnabledItems[i + 1] is ToolStripSeparator)
                    itemsWithInnerEnabledItems[i].Visible = false;
            }

            // Hides trailing separators, walking backwards from the end until a non-separator is
            // met.
            for (int i = itemsWithInnerEnabledItems.Count - 1; i >= 0; i--)
            {
                if (!(itemsWithInnerEnabledItems[i] is ToolStripSeparator))
                    break;
                itemsWithInnerEnabledItems[i].Visible = false;
            }

            // Recurses only into enabled ToolStripMenuItems that have drop-down items; submenus of
            // disabled items are left as they were.
            for (int i = 0; i < itemsWithInnerEnabledItems.Count; i++)
            {
                if (itemsWithInnerEnabledItems[i] is ToolStripMenuItem)
                {
                    ToolStripMenuItem item = (ToolStripMenuItem)itemsWithInnerEnabledItems[i];
                    if (item.DropDownItems.Count > 0)
                        HideUnwantedToolStripItems(item.DropDownItems);
                }
            }
        }

        /// <summary>
        /// <para xml:lang="ru">Возвращает цвет отрисовки объекта в зависимости от его примитива.</para>
        /// <para xml:lang="en">Returns the color of the object depending on its primitive.</para>
        /// </summary>
        /// <param name="sourceColor">
        /// <para xml:lang="ru">Исходный цвет.</para>
        /// <para xml:lang="en">Source color.</para>
        /// </param>
        /// <param name="primitiveType">
        /// <para xml:lang="ru">Тип примитива.</para>
        /// <para xml:lang="en">Primitive type.</para>
        /// </param>
        public static Color GetTypedColor(Color sourceColor, GeometryType primitiveType)
        {
            // The tint keeps one or two channels at 0xFF and the rest at 0xE0 before it is mixed
            // with sourceColor: Polygon uses (255, 224, 224), Line (224, 224, 255), Point (224,
            // 255, 224) and MapFrame (255, 255, 224).
            int lightParam = 0xFF;
            int darkParam = 0xE0;

            int xR = darkParam;
            int xG = darkParam;
            int xB = darkParam;

            switch (primitiveType)
            {
                case GeometryType.Polygon:
                    xR = lightParam;
                    break;

                case GeometryType.Line:
                    xB = lightParam;
                    break;

                case GeometryType.Point:
                    xG = lightParam;
                    break;

                case GeometryType.MapFrame:
                    xR = lightParam;
                    xG = lightParam;
                    break;

                // Any other geometry type gets sourceColor back with no tint mixed in.
                default:
                    return sourceColor;
            }
            return Painting.MixColors(sourceColor, Color.FromArgb(xR, xG, xB));
        }
        #endregion

        #region FunctionMethods
        /// <summary>
        /// Writes image to fileName in a format chosen from the extension, falling back to the
        /// image's own RawFormat when the extension is missing or unmatched. Errors are logged as
        /// warnings and shown in a message box but not rethrown, so callers cannot tell success
        /// from failure.
        /// </summary>
        private static void SaveImage(Image image, string fileName)
        {
            try
            {
                ImageFormat format = image.RawFormat;

                FileInfo info = new FileInfo(fileName);

                string ext = info.Extension;
                // The extension is lower-cased and its leading dot dropped before matching, so
                // "Map.TIFF" gives "tiff" and selects Tiff; a name without an extension leaves ext
                // empty and no case matches.
                if (ext != String.Empty)
                    ext = ext.ToLower().Substring(1);

                switch (ext)
                {
                    case "bmp": format = ImageFormat.Bmp; break;

                    case "jpg": format = ImageFormat.Jpeg; break;
                    case "jpeg": format = ImageFormat.Jpeg; break;

                    case "tif": format = ImageFormat.Tiff; break;
                    case "tiff": format = ImageFormat.Tiff; break;

                    case "png": format = ImageFormat.Png; break;

                    case "gif": format = ImageFormat.Gif; break;

                    case "emf": format = ImageFormat.Emf; break;

                    case "wmf": format = ImageFormat.Emf; break;
                }

                // Metafiles skip the format choice entirely and are written by
                // MetaFileManager.SaveMetafile.
                if (image is Metafile)
                {
                    Metafile mt = image as Metafile;
                    MetaFileManager.SaveMetafile(mt, fileName);
                }
                else
                {
                    // The image is encoded into memory first, so an encoding failure throws before
                    // the file is created or truncated. Only then are the bytes written with
                    // FileMode.Create, which replaces any existing file, while FileShare.None
                    // keeps other openers out during the write.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        image.Save(ms, format);
                        byte[] tiff = ms.ToArray();
                        using (FileStream fs = new FileStream(
                            fileName,
                            FileMode.Create,
                            FileAccess.Write,
                            FileShare.None))
                        {
                            fs.Write(tiff, 0, tiff.Length);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                exc.LogWarning();
                ShowMessage(exc.Message);
            }
        }
        #endregion

        #region SaveMethods
        /// <summary>
        /// <para xml:lang="ru">Сохраняет изображение.</para>
        /// <para xml:lang="en">Saves the image.</para>
        /// </summary>
        /// <param name="bitmap">
        /// <para xml:lang="ru">Растровое изображение.</para>
        /// <para xml:lang="en">Raster image.</para>
        /// </param>
        public static void SaveImage(Bitmap bitmap)
        {
            // Asks the user for a target file and saves only on OK; the using block disposes the
            // dialog in either case.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                // The tif default is appended when the user types a name without an extension, so
                // the private overload then selects Tiff.
                dlg.DefaultExt = "tif";
                dlg.Filter =
                    "TIFF-файлы|*.tif;*.tiff|" +
                    "BMP-файлы|*.bmp|" +
                    "JPEG-файлы|*.jpg;*.jpeg|" +
                    "PNG-файлы|*.png|" +
                    "GIF-файлы|*.gif|" +
                    "Все графические файлы|*.tif;*.tiff;*.bmp;*.jpg;*.jpeg;*.png;*.gif|" +
                    "Все файлы|*.*";
                dlg.Title = "Сохранение изображения";
                if (dlg.ShowDialog() == DialogResult.OK)
                    SaveImage(bitmap, dlg.FileName);
            }
        }
        #endregion

        #region MessageMethods
        /// <summary>
        /// Выводит сообщение об ошибке доступа AccessException и записывает его в журнал.
        /// </summary>
        /// <param name="exc">
        /// <para xml:lang="ru">Исключительная ситуация.</para>
        /// <para xml:lang="en">An exceptional situation.</para>
        /// </param>
        public static void ShowAccessException(AccessException exc)
        {
            // Logs the access denial as a warning with the exception attached, then shows its
            // message with the exclamation icon through ShowMessage.
            Log.Warn(exc, "Отказано в доступе");
            ShowMessage(exc.Message);
        }

        /// <summary>
        /// <para xml:lang="ru">Выводит сообщение с указанной иконкой.</para>
        /// <para xml:lang="en">Displays a message with the specified icon.</para>
        /// </summary>
        /// <param name="message">
        /// <para xml:lang="ru">Сообщение.</para>
        /// <para xml:lang="en">Message.</para>
        /// </param>
        /// <param name="messageBoxIcon">
        /// <para xml:lang="ru">Иконка.</para>
        /// <para xml:lang="en">Icon.</para>
        /// </param>
        public static void ShowMessage(string message, MessageBoxIcon messageBoxIcon)
        {
            MessageBox.Show(
                message,
                Application.ProductName,
                MessageBoxButtons.OK,
                messageBoxIcon);
        }

        /// <summary>
        /// <para xml:lang="ru">Выводит информационное сообщение.</para>
        /// <para xml:lang="en">Displays the information message.</para>
        /// </summary>
        /// <param name="message">
        /// <para xml:lang="ru">Сообщение.</para>
        /// <para xml:lang="en">Message.</para>
        /// </param>
        public static void ShowMessage(string message)
        {
            ShowMessage(message, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// <para xml:lang="ru">Запрашивает у пользователя то или иное действие.</para>
        /// <para xml:lang="en">Requests a user for one action or another.</para>
        /// </summary>
        /// <param name="message">
        /// <para xml:lang="ru">Сообщение.</para>
        /// <para xml:lang="en">Message.</para>
        /// </param>
        public static DialogResult ShowDialog(string message)
        {
            // Yes/No prompt whose default is the second button, No, so pressing Enter declines.
            return MessageBox.Show(
                    message,
                    Application.ProductName,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button2);
        }
        #endregion
    }
}
