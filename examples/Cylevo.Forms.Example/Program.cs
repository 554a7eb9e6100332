/*
 * Builds a map in code with two virtual layers, a labelled polygon zone and a labelled polyline
 * river, and renders it to a bitmap shown in a window. Buttons let the user edit the zone fill,
 * change the river colour, or save the picture as PNG. Every handler that changes a renderer
 * re-renders the bitmap, because the picture only shows the last render.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.Forms.Example
{
	/// <summary>
	/// Пример библиотек WinForms: карта InterMap (072) из объектов, созданных в коде, редактор
	/// отрисовщика 072 и диалоги Cylevo.Sys (075).
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			// Ошибки обработчиков кнопок показывает окно сообщения об ошибке 075.
			Application.ThreadException += (sender, e) => ErrorReportForm.Show(e.Exception, false);

			// Карта в метрах (EPSG:3857); слои без таблицы источника (виртуальные) хранят объекты,
			// добавленные в их коллекцию программно.
			var map = new Map { CoordSystem = CoordinateSystem.FromCode(3857) };
			// The thematic map holds the layers drawn by the renderer.
			var thematicMap = new ThematicMap();
			map.ThematicMaps.Add(thematicMap);
			var zoneFill = new Renderer_Fill { BrushColor = Color.Orange };
			var zone = new FillSymbol();
			zone.Renderers.Add(zoneFill);
			zone.Renderers.Add(new Renderer_Fill_DynamicText { Value = "[NAME]", FillColor = Color.Black, FontSize = 10 });
			// The NAME attribute feeds the "[NAME]" text renderer, which puts a label on the
			// polygon.
			AddLayer(thematicMap, "Зоны", zone, new MapObject(PrimitiveFactory.Polygon(new PointF(100, 100), new PointF(100, 600), new PointF(600, 600), new PointF(600, 100))) { ["NAME"] = "Зона затопления" });
			var riverLine = new Renderer_Line { PenColor = Color.Blue, PenWidth = 5 };
			var river = new LineSymbol();
			river.Renderers.Add(riverLine);
			river.Renderers.Add(new Renderer_Line_DynamicText { Value = "[NAME]", FillColor = Color.Black, FontSize = 10 });
			AddLayer(thematicMap, "Реки", river, new MapObject(PrimitiveFactory.Polyline(new PointF(0, 750), new PointF(500, 700), new PointF(1000, 850))) { ["NAME"] = "Река" });

			var renderer = new MapRenderer(400, 400) { ThematicMap = thematicMap };
			// The extent 0..1000 covers both objects: the zone spans 100..600 and the river spans
			// x 0..1000 and y 700..850.
			renderer.ViewTransform.ZoomToExtent(new ExtentD(0, 0, 1000, 1000));
			var picture = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.White, Image = renderer.RenderToBitmap() };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			// The client area is 40 pixels taller than the 400-pixel render to leave room for the
			// button strip.
			var form = new Form { Text = "Cylevo: карта и диалоги", ClientSize = new Size(400, 440) };
			// The Fill control is added before the Top panel because WinForms docks the last-added
			// control first, so the picture fills only the space left below the buttons.
			form.Controls.Add(picture);
			form.Controls.Add(buttons);

			AddButton(buttons, "Заливка зоны...", () =>
			{
				// Редактор отрисовщика 072 один на все заливки: он убирается из формы, чтобы не уничтожаться с ней.
				Control editor = zoneFill.UserControl;
				editor.Dock = DockStyle.Fill;
				using (var dialog = new Form { Text = "Заливка зоны", ClientSize = new Size(320, 420) })
				{
					dialog.Controls.Add(editor);
					dialog.ShowDialog(form);
					dialog.Controls.Remove(editor);
				}
				// The editor changes zoneFill directly, so a fresh render is enough to show the
				// result.
				picture.Image = renderer.RenderToBitmap();
			});
			AddButton(buttons, "Цвет реки...", () =>
			{
				using (var dialog = new TransparentColorDialog(riverLine.PenColor))
				{
					// The colour is changed only when the user confirms with OK.
					if (dialog.ShowDialog(form) == DialogResult.OK)
						riverLine.PenColor = dialog.Color;
				}
				picture.Image = renderer.RenderToBitmap();
			});
			AddButton(buttons, "Сохранить карту...", () =>
			{
				var file = new FileConnectionUserControl { Filter = "PNG (*.png)|*.png", DefaultExtension = "png", ConnectionString = "map.png" };
				using (var dialog = new ConnectionDialog(new IConnectionUserControl[] { file }, ConnectionDialog.Mode.Write))
				{
					if (dialog.ShowDialog(form) == DialogResult.OK)
						picture.Image.Save(file.ConnectionString, ImageFormat.Png);
				}
			});
			Application.Run(form);
		}

		private static void AddLayer(ThematicMap thematicMap, string name, Symbol symbol, MapObject mapObject)
		{
			var layer = new Layer { Name = name, Source = new Source("") };
			layer.Geometry.Add(mapObject);
			var objectClass = new ObjectClass { Name = name, Symbol = symbol };
			layer.ObjectClasses.Add(objectClass);
			var thematicLayer = new ThematicLayer { Name = name };
			thematicMap.ThematicLayers.Add(thematicLayer);
			// Running the command ties the thematic layer to the object class, and through it to
			// the layer and its symbol.
			new Cylevo.InterMap.Commands.SetThematicLayerPropertiesCommand { ThematicLayer = thematicLayer, NewObjectClass = objectClass }.Execute();
		}

		private static void AddButton(Control parent, string text, Action click)
		{
			var button = new Button { Text = text, AutoSize = true };
			// Exceptions thrown from the handler reach the Application.ThreadException handler set
			// in Main.
			button.Click += (sender, e) => click();
			parent.Controls.Add(button);
		}
	}
}
