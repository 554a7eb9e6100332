using System;
using System.Windows.Forms;
using Cylevo.InterMap.Commands;

namespace Cylevo.InterMap.UI
{
	/// <summary>
	/// Редактор свойств отрисовщика: новые значения свойств задаются в таблице свойств команды
	/// установки свойств отрисовщика, кнопка "Применить" выполняет команду (команду можно
	/// отменить через стек команд приложения).
	/// </summary>
	public class RendererEditorControl : UserControl
	{
		private Renderer renderer;
		private SetRendererPropertiesCommand command;
		private readonly PropertyGrid propertyGrid;
		private readonly Button btnApply;

		public RendererEditorControl()
		{
			propertyGrid = new PropertyGrid();
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.ToolbarVisible = false;
			propertyGrid.PropertySort = PropertySort.Alphabetical;

			btnApply = new Button();
			btnApply.Dock = DockStyle.Bottom;
			btnApply.Text = "Применить";
			btnApply.Click += new EventHandler(btnApply_Click);

			Controls.Add(propertyGrid);
			Controls.Add(btnApply);
			Size = new System.Drawing.Size(300, 400);
		}

		/// <summary>
		/// Редактируемый отрисовщик.
		/// </summary>
		public Renderer Renderer
		{
			get { return renderer; }
			set
			{
				renderer = value;
				_PrepareCommand();
			}
		}

		/// <summary>
		/// Команда, выполняемая кнопкой "Применить".
		/// </summary>
		public SetRendererPropertiesCommand Command
		{
			get { return command; }
		}

		/// <summary>
		/// Создаёт команду установки свойств для отрисовщика. Наследники создают команду,
		/// соответствующую типу отрисовщика.
		/// </summary>
		protected virtual SetRendererPropertiesCommand CreateCommand(Renderer renderer)
		{
			return new SetRendererPropertiesCommand { Renderer = renderer };
		}

		private void _PrepareCommand()
		{
			command = renderer == null ? null : CreateCommand(renderer);
			if (command != null)
				command.Error += new EventHandler<Sys.ErrorEventArgs>(command_Error);
			propertyGrid.SelectedObject = command;
			btnApply.Enabled = command != null;
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			if (command == null)
				return;

			command.Execute();
			// Следующее изменение выполняется новой командой, чтобы выполненную можно было отменить.
			_PrepareCommand();
		}

		private void command_Error(object sender, Sys.ErrorEventArgs e)
		{
			MessageBox.Show(this, e.Exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
