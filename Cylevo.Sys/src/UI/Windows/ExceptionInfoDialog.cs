/*
 * Shows an exception and its chain of inner exceptions in a dialog. The constructor builds a tree
 * with one nested node per exception. Selecting a node shows that exception's type, message and
 * stack trace in the read-only text box. That text comes from the static ExceptionInfo, which
 * other code can also call.
 */
namespace Cylevo.Sys.UI.Windows
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Resources;

	#region ExceptionInfoDialog

	internal class ExceptionInfoDialog : DialogBase
	{
		#region "Constructor"
		public ExceptionInfoDialog(Exception exception)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must run after InitializeComponent, since it fills the tree view which that method
			// creates.
			FillTreeView(exception);
		}
		#endregion

		#region "FillTreeView"

		private void FillTreeView(Exception exception)
		{
			// Suppresses redraws while the nodes are rebuilt; EndUpdate below turns them back on.
			treeView.BeginUpdate();
			treeView.Nodes.Clear();

			TreeNodeCollection nodes = treeView.Nodes;
			// Each inner exception becomes the only child of the node above it, so a chain of
			// three exceptions gives a three-level path with the outermost at the root and the
			// innermost deepest.
			for (Exception current = exception; current != null; current = current.InnerException)
			{
				TreeNode node = new TreeNode(current.GetType().ToString());
				// The exception is kept in Tag so treeView_AfterSelect can format it when the node
				// is selected.
				node.Tag = current;

				nodes.Add(node);
				nodes = node.Nodes;
			}

			treeView.EndUpdate();
		}
		#endregion

		#region "Clean up any resources being used."
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit Dispose, not during
			// finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region "ExceptionInfo"
		public static string ExceptionInfo(Exception exc)
		{
			// A null exception yields an empty string, which clears the text box when no node is
			// selected.
			if(exc == null)
			{
				return string.Empty;
			}

			string nl = Environment.NewLine;

			string description = "Exception: " + exc.GetType();
			description += nl + nl + "Message: " + exc.Message;

			// An exception that was never thrown has no stack trace, so that section is left out.
			if(exc.StackTrace != null)
			{
				description += nl + nl +  "StackTrace: " + nl + exc.StackTrace;
			}
			return description;
		}
		#endregion

		#region Vars

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TreeView treeView;

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeView = new System.Windows.Forms.TreeView();
			this.textBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(549, 415);
			this.btnOK.Name = "btnOK";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(-1000, 133);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(86, 23);
			// 
			// btnApply
			// 
			this.btnApply.Location = new System.Drawing.Point(-1000, 286);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(86, 23);
			// 
			// treeView
			// 
			this.treeView.HideSelection = false;
			this.treeView.ImageIndex = -1;
			this.treeView.Location = new System.Drawing.Point(10, 28);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = -1;
			this.treeView.Size = new System.Drawing.Size(614, 94);
			this.treeView.TabIndex = 0;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
			// 
			// textBox
			// 
			this.textBox.Location = new System.Drawing.Point(10, 140);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox.Size = new System.Drawing.Size(614, 264);
			this.textBox.TabIndex = 9999;
			this.textBox.Text = "";
			this.textBox.WordWrap = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(10, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 17);
			this.label1.TabIndex = 10000;
			this.label1.Text = "Структура исключения:";
			// 
			// ExceptionInfoDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(634, 448);
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.label1);
			this.Name = "ExceptionInfoDialog";
			this.ShowCancelButton = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Информация об исключении";
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.treeView, 0);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.textBox, 0);
			this.ResumeLayout(false);

		}
		#endregion

		#region "Events"

		private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			Exception exc = null;

			if(treeView.SelectedNode != null)
			{
				exc = treeView.SelectedNode.Tag as Exception;
			}

			textBox.Text = ExceptionInfo(exc);
		}
		#endregion
	}
	#endregion
}
