using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cylevo.InterMap;
using Cylevo.InterMap.Commands;
using Cylevo.InterMap.UI;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class EditorsTests
    {
        private static void SaveScreenshot(Form form, string name)
        {
            // Снимок экрана X (под Mono DrawToBitmap не рисует дочерние элементы).
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            using (var bitmap = new Bitmap(form.Width, form.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(form.Location, Point.Empty, form.Size);
                bitmap.Save(Path.Combine(Path.GetTempPath(), name));
            }
        }

        [Fact]
        public void RendererEditorAppliesCommandAndCoordSysDialogOpens()
        {
            var renderer = new Renderer_Fill { BrushColor = Color.Red };
            var editor = (RendererEditorControl)renderer.UserControl;
            using (var form = new Form { Text = "Заливка", ClientSize = new Size(320, 420) })
            {
                editor.Dock = DockStyle.Fill;
                form.Controls.Add(editor);
                form.Show();
                Application.DoEvents();

                // Редактор показывает команду свойств заливки; "Применить" выполняет её.
                ((SetRenderer_FillPropertiesCommand)editor.Command).NewBrushColor = Color.Blue;
                editor.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal(Color.Blue, renderer.BrushColor);

                SaveScreenshot(form, "intermap-renderer-editor.png");
                // Редактор один на все отрисовщики этого типа: он не уничтожается вместе с формой.
                form.Controls.Remove(editor);
            }

            Type dialogType = typeof(ThematicMap).Assembly.GetType("Cylevo.InterMap.GeodeticCoordSysDialog");
            using (var dialog = (Form)Activator.CreateInstance(dialogType, true))
            {
                dialog.Show();
                Application.DoEvents();
                // Список датумов заполнен из справочника ProjectEngine.
                Assert.True(dialog.Controls.Find("listBox_Datum", true).OfType<ListBox>().Single().Items.Count > 0);
                SaveScreenshot(dialog, "intermap-geodetic-dialog.png");
            }
        }
    }
}
