namespace Cylevo.Sys.UI.Windows
{
  partial class TransparentColorDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.pictureBox_Preview = new System.Windows.Forms.PictureBox();
      this.button_Ok = new System.Windows.Forms.Button();
      this.button_Apply = new System.Windows.Forms.Button();
      this.button_Cancel = new System.Windows.Forms.Button();
      this.pictureBox_Colors = new System.Windows.Forms.PictureBox();
      this.label3 = new System.Windows.Forms.Label();
      this.numericUpDown_A = new System.Windows.Forms.NumericUpDown();
      this.numericUpDown_R = new System.Windows.Forms.NumericUpDown();
      this.numericUpDown_G = new System.Windows.Forms.NumericUpDown();
      this.numericUpDown_B = new System.Windows.Forms.NumericUpDown();
      this.pictureBox_BlackWhite = new System.Windows.Forms.PictureBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.pictureBox_Red = new System.Windows.Forms.PictureBox();
      this.pictureBox_Green = new System.Windows.Forms.PictureBox();
      this.pictureBox_Blue = new System.Windows.Forms.PictureBox();
      this.pictureBox_Alpha = new System.Windows.Forms.PictureBox();
      this.button_Invert = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Preview)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Colors)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_A)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_R)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_G)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_B)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_BlackWhite)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Red)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Green)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Blue)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Alpha)).BeginInit();
      this.SuspendLayout();
      // 
      // pictureBox_Preview
      // 
      this.pictureBox_Preview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Preview.Location = new System.Drawing.Point(12, 12);
      this.pictureBox_Preview.Name = "pictureBox_Preview";
      this.pictureBox_Preview.Size = new System.Drawing.Size(98, 98);
      this.pictureBox_Preview.TabIndex = 2;
      this.pictureBox_Preview.TabStop = false;
      // 
      // button_Ok
      // 
      this.button_Ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.button_Ok.Location = new System.Drawing.Point(245, 254);
      this.button_Ok.Name = "button_Ok";
      this.button_Ok.Size = new System.Drawing.Size(75, 23);
      this.button_Ok.TabIndex = 8;
      this.button_Ok.Text = "OK";
      this.button_Ok.UseVisualStyleBackColor = true;
      // 
      // button_Apply
      // 
      this.button_Apply.Location = new System.Drawing.Point(326, 254);
      this.button_Apply.Name = "button_Apply";
      this.button_Apply.Size = new System.Drawing.Size(75, 23);
      this.button_Apply.TabIndex = 9;
      this.button_Apply.Text = "Применить";
      this.button_Apply.UseVisualStyleBackColor = true;
      this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
      // 
      // button_Cancel
      // 
      this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button_Cancel.Location = new System.Drawing.Point(407, 254);
      this.button_Cancel.Name = "button_Cancel";
      this.button_Cancel.Size = new System.Drawing.Size(75, 23);
      this.button_Cancel.TabIndex = 10;
      this.button_Cancel.Text = "Отмена";
      this.button_Cancel.UseVisualStyleBackColor = true;
      // 
      // pictureBox_Colors
      // 
      this.pictureBox_Colors.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Colors.Cursor = System.Windows.Forms.Cursors.Cross;
      this.pictureBox_Colors.Location = new System.Drawing.Point(50, 116);
      this.pictureBox_Colors.Name = "pictureBox_Colors";
      this.pictureBox_Colors.Size = new System.Drawing.Size(432, 132);
      this.pictureBox_Colors.TabIndex = 9;
      this.pictureBox_Colors.TabStop = false;
      this.pictureBox_Colors.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Colors_MouseDown);
      this.pictureBox_Colors.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Colors_MouseMove);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(128, 14);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(43, 13);
      this.label3.TabIndex = 0;
      this.label3.Text = "Альфа:";
      // 
      // numericUpDown_A
      // 
      this.numericUpDown_A.Location = new System.Drawing.Point(177, 12);
      this.numericUpDown_A.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
      this.numericUpDown_A.Name = "numericUpDown_A";
      this.numericUpDown_A.Size = new System.Drawing.Size(68, 20);
      this.numericUpDown_A.TabIndex = 1;
      this.numericUpDown_A.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
      // 
      // numericUpDown_R
      // 
      this.numericUpDown_R.Location = new System.Drawing.Point(177, 38);
      this.numericUpDown_R.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
      this.numericUpDown_R.Name = "numericUpDown_R";
      this.numericUpDown_R.Size = new System.Drawing.Size(68, 20);
      this.numericUpDown_R.TabIndex = 3;
      this.numericUpDown_R.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
      // 
      // numericUpDown_G
      // 
      this.numericUpDown_G.Location = new System.Drawing.Point(177, 64);
      this.numericUpDown_G.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
      this.numericUpDown_G.Name = "numericUpDown_G";
      this.numericUpDown_G.Size = new System.Drawing.Size(68, 20);
      this.numericUpDown_G.TabIndex = 5;
      this.numericUpDown_G.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
      // 
      // numericUpDown_B
      // 
      this.numericUpDown_B.Location = new System.Drawing.Point(177, 90);
      this.numericUpDown_B.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
      this.numericUpDown_B.Name = "numericUpDown_B";
      this.numericUpDown_B.Size = new System.Drawing.Size(68, 20);
      this.numericUpDown_B.TabIndex = 7;
      this.numericUpDown_B.ValueChanged += new System.EventHandler(this.numericUpDown_ValueChanged);
      // 
      // pictureBox_BlackWhite
      // 
      this.pictureBox_BlackWhite.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_BlackWhite.Cursor = System.Windows.Forms.Cursors.Cross;
      this.pictureBox_BlackWhite.Location = new System.Drawing.Point(12, 116);
      this.pictureBox_BlackWhite.Name = "pictureBox_BlackWhite";
      this.pictureBox_BlackWhite.Size = new System.Drawing.Size(32, 132);
      this.pictureBox_BlackWhite.TabIndex = 18;
      this.pictureBox_BlackWhite.TabStop = false;
      this.pictureBox_BlackWhite.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_BlackWhite_MouseDown);
      this.pictureBox_BlackWhite.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_BlackWhite_MouseMove);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(116, 40);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(55, 13);
      this.label1.TabIndex = 2;
      this.label1.Text = "Красный:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(116, 66);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(55, 13);
      this.label2.TabIndex = 4;
      this.label2.Text = "Зеленый:";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(130, 92);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(41, 13);
      this.label7.TabIndex = 6;
      this.label7.Text = "Синий:";
      // 
      // pictureBox_Red
      // 
      this.pictureBox_Red.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Red.Location = new System.Drawing.Point(251, 38);
      this.pictureBox_Red.Name = "pictureBox_Red";
      this.pictureBox_Red.Size = new System.Drawing.Size(231, 20);
      this.pictureBox_Red.TabIndex = 19;
      this.pictureBox_Red.TabStop = false;
      this.pictureBox_Red.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseDown);
      this.pictureBox_Red.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseMove);
      // 
      // pictureBox_Green
      // 
      this.pictureBox_Green.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Green.Location = new System.Drawing.Point(251, 64);
      this.pictureBox_Green.Name = "pictureBox_Green";
      this.pictureBox_Green.Size = new System.Drawing.Size(231, 20);
      this.pictureBox_Green.TabIndex = 20;
      this.pictureBox_Green.TabStop = false;
      this.pictureBox_Green.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseDown);
      this.pictureBox_Green.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseMove);
      // 
      // pictureBox_Blue
      // 
      this.pictureBox_Blue.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Blue.Location = new System.Drawing.Point(251, 90);
      this.pictureBox_Blue.Name = "pictureBox_Blue";
      this.pictureBox_Blue.Size = new System.Drawing.Size(231, 20);
      this.pictureBox_Blue.TabIndex = 21;
      this.pictureBox_Blue.TabStop = false;
      this.pictureBox_Blue.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseDown);
      this.pictureBox_Blue.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseMove);
      // 
      // pictureBox_Alpha
      // 
      this.pictureBox_Alpha.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pictureBox_Alpha.Location = new System.Drawing.Point(251, 12);
      this.pictureBox_Alpha.Name = "pictureBox_Alpha";
      this.pictureBox_Alpha.Size = new System.Drawing.Size(231, 20);
      this.pictureBox_Alpha.TabIndex = 22;
      this.pictureBox_Alpha.TabStop = false;
      this.pictureBox_Alpha.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseDown);
      this.pictureBox_Alpha.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Component_MouseMove);
      // 
      // button_Invert
      // 
      this.button_Invert.Location = new System.Drawing.Point(12, 254);
      this.button_Invert.Name = "button_Invert";
      this.button_Invert.Size = new System.Drawing.Size(98, 23);
      this.button_Invert.TabIndex = 23;
      this.button_Invert.Text = "Инвертировать";
      this.button_Invert.UseVisualStyleBackColor = true;
      this.button_Invert.Click += new System.EventHandler(this.button_Invert_Click);
      // 
      // TransparentColorDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(494, 288);
      this.Controls.Add(this.button_Invert);
      this.Controls.Add(this.pictureBox_Alpha);
      this.Controls.Add(this.pictureBox_Blue);
      this.Controls.Add(this.pictureBox_Green);
      this.Controls.Add(this.pictureBox_Red);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.pictureBox_BlackWhite);
      this.Controls.Add(this.numericUpDown_B);
      this.Controls.Add(this.numericUpDown_G);
      this.Controls.Add(this.numericUpDown_R);
      this.Controls.Add(this.numericUpDown_A);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.pictureBox_Colors);
      this.Controls.Add(this.button_Cancel);
      this.Controls.Add(this.button_Apply);
      this.Controls.Add(this.button_Ok);
      this.Controls.Add(this.pictureBox_Preview);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "TransparentColorDialog";
      this.ShowInTaskbar = false;
      this.Text = "Цвет";
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Preview)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Colors)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_A)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_R)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_G)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_B)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_BlackWhite)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Red)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Green)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Blue)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Alpha)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.PictureBox pictureBox_Preview;
    private System.Windows.Forms.Button button_Ok;
    private System.Windows.Forms.Button button_Apply;
    private System.Windows.Forms.Button button_Cancel;
    private System.Windows.Forms.PictureBox pictureBox_Colors;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.NumericUpDown numericUpDown_A;
    private System.Windows.Forms.NumericUpDown numericUpDown_R;
    private System.Windows.Forms.NumericUpDown numericUpDown_G;
    private System.Windows.Forms.NumericUpDown numericUpDown_B;
    private System.Windows.Forms.PictureBox pictureBox_BlackWhite;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.PictureBox pictureBox_Red;
    private System.Windows.Forms.PictureBox pictureBox_Green;
    private System.Windows.Forms.PictureBox pictureBox_Blue;
    private System.Windows.Forms.PictureBox pictureBox_Alpha;
    private System.Windows.Forms.Button button_Invert;
  }
}
