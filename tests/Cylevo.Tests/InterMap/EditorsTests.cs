/*
 * Shows a fill renderer's editor control in a form and checks that its only button applies the
 * editor's command to the renderer. It then opens the non-public coordinate-system dialog and
 * checks that its datum list has items.
 */
using System;
using System.Drawing;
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
                // DoEvents processes pending window messages so the controls are created and laid
                // out before they are used.
                Application.DoEvents();

                // Редактор показывает команду свойств заливки; "Применить" выполняет её.
                ((SetRenderer_FillPropertiesCommand)editor.Command).NewBrushColor = Color.Blue;
                // Single() requires the editor to hold exactly one direct Button child.
                editor.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal(Color.Blue, renderer.BrushColor);

                // Редактор один на все отрисовщики этого типа: он не уничтожается вместе с формой.
                form.Controls.Remove(editor);
            }

            // The dialog type is not public, so it is looked up by name in the assembly holding
            // ThematicMap and created through its non-public constructor.
            Type dialogType = typeof(ThematicMap).Assembly.GetType("Cylevo.InterMap.GeodeticCoordSysDialog");
            using (var dialog = (Form)Activator.CreateInstance(dialogType, true))
            {
                dialog.Show();
                Application.DoEvents();
                // Список датумов заполнен из справочника ProjectEngine.
                Assert.True(dialog.Controls.Find("listBox_Datum", true).OfType<ListBox>().Single().Items.Count > 0);
            }
        }
    }
}
