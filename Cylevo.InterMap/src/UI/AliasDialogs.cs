using System;
using System.Data;
using System.Windows.Forms;
using Cylevo.InterMap.Managers;
using Cylevo.Sys.UI.Windows;

namespace Cylevo.InterMap.UI
{
	/// <summary>
	/// Редактор псевдонимов полей слоя: для каждого поля таблицы слоя задаётся псевдоним.
	/// </summary>
	public class FormAliasEditor : DialogBase
	{
		private readonly AliasManager aliasManager;
		private readonly Layer layer;
		private readonly DataGridView grid;

		public FormAliasEditor(AliasManager aliasManager, Layer layer)
		{
			this.aliasManager = aliasManager;
			this.layer = layer;

			Text = "Псевдонимы полей слоя " + layer.Name;
			ClientSize = new System.Drawing.Size(400, 320);

			grid = new DataGridView();
			grid.AllowUserToAddRows = false;
			grid.AllowUserToDeleteRows = false;
			grid.RowHeadersVisible = false;
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The grid keeps an 8 px margin on three sides and leaves 42 px free below it.
			grid.SetBounds(8, 8, ClientSize.Width - 16, ClientSize.Height - 50);
			grid.Columns.Add("Field", "Поле");
			grid.Columns.Add("Alias", "Псевдоним");
			grid.Columns[0].ReadOnly = true;
			Controls.Add(grid);

			DataTable dataTable = layer.DataTable;
			// A layer without a data table shows an empty grid, and nothing is saved on close.
			if (dataTable != null)
			{
				foreach (DataColumn column in dataTable.Columns)
				{
					// Storage, table and field names are trimmed both here and in OnClosing, so
					// reads and writes use the same keys.
					string fieldName = column.ColumnName.Trim();
					grid.Rows.Add(fieldName, aliasManager.GetFieldAlias(StorageName, dataTable.TableName.Trim(), fieldName));
				}
			}
		}

		private string StorageName
		{
			get { return layer.Storage.Name.Trim(); }
		}

		protected override void OnClosing(DialogClosingEventArgs e)
		{
			// Only OK saves the edits; any other result discards them.
			if (DialogResult != DialogResult.OK || layer.DataTable == null)
				return;

			string tableName = layer.DataTable.TableName.Trim();
			foreach (DataGridViewRow row in grid.Rows)
			{
				string fieldName = (string)row.Cells[0].Value;
				// Convert.ToString turns an empty cell (null) into an empty string.
				string alias = Convert.ToString(row.Cells[1].Value);
				// Only aliases that differ from the stored one are written back.
				if (alias != aliasManager.GetFieldAlias(StorageName, tableName, fieldName))
					aliasManager.SetFieldAlias(StorageName, tableName, fieldName, alias);
			}
		}
	}

	/// <summary>
	/// Просмотр дерева псевдонимов: хранилища, таблицы и поля с их псевдонимами.
	/// </summary>
	public class AliasTreeDialog : DialogBase
	{
		public AliasTreeDialog(AliasManager aliasManager)
		{
			Text = "Псевдонимы";
			ClientSize = new System.Drawing.Size(400, 320);
			ShowCancelButton = false;

			TreeView tree = new TreeView();
			tree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tree.SetBounds(8, 8, ClientSize.Width - 16, ClientSize.Height - 50);
			Controls.Add(tree);

			foreach (AliasManager.AliasStorage storage in aliasManager.Storages)
			{
				TreeNode storageNode = tree.Nodes.Add(_NodeText(storage));
				foreach (AliasManager.AliasTable table in storage.Tables)
				{
					TreeNode tableNode = storageNode.Nodes.Add(_NodeText(table));
					foreach (AliasManager.AliasField field in table.Fields)
						tableNode.Nodes.Add(_NodeText(field));
				}
			}
			tree.ExpandAll();
		}

		private static string _NodeText(AliasManager.AliasObject aliasObject)
		{
			// A node shows just the name when the alias equals it, otherwise "name — alias".
			return aliasObject.Alias == aliasObject.Name ? aliasObject.Name : aliasObject.Name + " — " + aliasObject.Alias;
		}
	}
}
