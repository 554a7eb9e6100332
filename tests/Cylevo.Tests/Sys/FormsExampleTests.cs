using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Cylevo.Sys.UI.Windows;
using Xunit;

namespace Cylevo.Tests.Sys
{
    public class FormsExampleTests
    {
        /// <summary>
        /// Пример библиотеки WinForms: окно сообщения об ошибке, диалог выбора файла проекта,
        /// TreeComboBox и поле цвета открываются под X (xvfb), снимок окон сохраняется в /tmp/cylevo-sys-forms.png.
        /// </summary>
        [Fact]
        public void OpensErrorReportConnectionDialogAndTreeComboBox()
        {
            var error = new ErrorReportForm("Не удалось открыть проект.", "Ошибка", new InvalidOperationException("Пример ошибки"), true);
            var files = new FileConnectionUserControl();
            files.ConnectionString = Path.Combine(Path.GetTempPath(), "project.imp");
            var connection = new ConnectionDialog(new IConnectionUserControl[] { files }, ConnectionDialog.Mode.Read);
            var treeForm = new Form { Text = "TreeComboBox", ClientSize = new Size(260, 80) };
            var tree = new TreeComboBox { Location = new Point(10, 10), Width = 240 };
            TreeNode root = tree.TreeDropDown.Nodes.Add("Карта");
            root.Nodes.Add("Реки").Tag = "rivers";
            root.Nodes.Add("Дороги").Tag = "roads";
            treeForm.Controls.Add(tree);
            // Поле цвета рисует полупрозрачный цвет на шахматном фоне (Painting.DrawCheckedRect).
            treeForm.Controls.Add(new ColorControl { Location = new Point(10, 45), Size = new Size(60, 24), Color = Color.FromArgb(128, Color.Red) });
            Form[] forms = { error, connection, treeForm };
            try
            {
                foreach (Form form in forms)
                {
                    form.Show();
                }
                tree.SelectByTag("roads");
                Application.DoEvents();

                Assert.Equal("Дороги", tree.Text);
                Assert.Same(files, connection.SelectedUserControl);
                Assert.Equal(Path.Combine(Path.GetTempPath(), "project.imp"), files.ConnectionString);

                // Снимок экрана с каждым окном по очереди (в левом верхнем углу), окна друг под другом.
                int width = 0, height = 0;
                foreach (Form form in forms)
                {
                    width = Math.Max(width, form.Width);
                    height += form.Height;
                    form.Hide();
                }
                using (var shot = new Bitmap(width, height))
                using (Graphics graphics = Graphics.FromImage(shot))
                {
                    int y = 0;
                    foreach (Form form in forms)
                    {
                        form.Location = Point.Empty;
                        form.Show();
                        Application.DoEvents();
                        graphics.CopyFromScreen(form.Location, new Point(0, y), form.Size);
                        form.Hide();
                        y += form.Height;
                    }
                    shot.Save(Path.Combine(Path.GetTempPath(), "cylevo-sys-forms.png"), ImageFormat.Png);
                }
            }
            finally
            {
                // Dispose без Close: при закрытии окно ошибки пишет в журнал событий и при сбое
                // показывает модальное сообщение, которого в тесте некому закрыть.
                foreach (Form form in forms)
                {
                    form.Dispose();
                }
            }
        }
    }
}
