using System; 
using System.Data; 
using System.Drawing; 
using System.Windows.Forms; 
using Cylevo.Sys; 

namespace Cylevo.Sys.UI.Windows
{
  /// <summary>
  /// Classe New <see cref="DataGridColumnBase" /> est la classe de base de tous les colonnes spéciaux 
  /// pour les datagrids
  /// </summary>
  public abstract class DataGridColumnBase : DataGridColumnStyle
  {
    /// <summary>
    /// Definit la largeur minimum 
    /// pour les datagrids
    /// </summary>
    protected const int MinWidth = 30;
      
    /// <summary>
    /// Marge minimum en pixels pour la longueur de la colonne
    /// </summary>
    protected const int TwoMinHeightMargin = 4;

    /// <summary>
    /// Marge préférée en pixels pour la longueur de la colonne
    /// </summary>
    protected const int TwoPreferredHeightMargin = 4;

    ///<summary>
    /// DataColumn à utiliser pour le column spécial
    ///</summary>
    private DataColumn column;

    ///<summary>
    /// Indique si l'on est en mode edition
    ///</summary>
    private bool isInEdit;

    /// <summary>
    /// Constructeur par défaut
    /// </summary>
    protected DataGridColumnBase() : base()
    {
      isInEdit = false;
      // Every width change goes through OnWidthChanged. Dispose detaches this handler.
      WidthChanged += DataGridColumnBase_WidthChanged;
    }

    /// <summary>
    /// Constructeur par 
    /// </summary>
    /// <param name="dataColumn">Data Column à utiliser</param>
    protected DataGridColumnBase(DataColumn column)
      : this()
    {
      Column = column;
    }

    /// <summary>
    /// L'évènement apparaît quand la column spéciale reçoit une indication de largeur
    /// On le supprime de manière à ne pas diminuer cette largeur avant la limite 
    /// minimum de 30 pixels
    /// Référence Q811563
    /// </summary>
    protected virtual void OnWidthChanged()
    {
      // Setting Width raises WidthChanged again, but then Width equals MinWidth and the clamp
      // stops. For example, a width of 12 becomes 30.
      if (Width < MinWidth)
        Width = MinWidth;
    }

    /// <summary>
    /// Formate un <see cref="System.Windows.Forms.DataGridColumnStyle" />
    /// valeur colonne pour l'affichage
    /// De nombreux column spéciaux on les propres implémentations de <see cref="FormatValue()" />
    /// </summary>
    /// <param name="source">Currency Manager de la source de données</param>
    /// <param name="rowNum">La valeur de ligne de la colonne spéciale à traiter</param>
    ///<returns>Renvoi une chaine formattée pour l'affichage de la colonne spéciale</returns>
    protected virtual string FormatValue(CurrencyManager source, int rowNum)
    {
      object o = GetColumnValueAtRow(source, rowNum);
      return FormatValue(o);
    }

    /// <summary>
    /// Formate un <see cref="System.Windows.Forms.DataGridColumnStyle" />
    /// valeur colonne pour l'affichage
    /// </summary>
    /// <param name="value">La valeur de ligne de la colonne spéciale à traiter</param>
    ///<returns>Renvoi une chaine formattée pour l'affichage de la colonne spéciale</returns>
    protected virtual string FormatValue(object value)
    {
      // Only DBNull.Value maps to NullText; any other value is shown through ToString().
      return (value == DBNull.Value) ? NullText : value.ToString();
    }

    protected virtual int ElementHeight
    {
      get { return FontHeight; }
    }

    /// <summary>
    /// Appel le dispose IDispose.  Surimplémentations devrait mettre vos propres dispositions au code dans cette 
    /// fonction.
    /// </summary>
    /// <param name="isDisposing"></param>
    protected override void Dispose(bool isDisposing)
    {
      if (isDisposing)
      {
        WidthChanged -= DataGridColumnBase_WidthChanged;
      }
      base.Dispose(isDisposing);
    }

    /// <summary>
    /// Met fin à l'édition
    /// </summary>
    /// <param name="rowIndex">Index de la ligne où l'on va mettre fin à l'édition</param>
    protected override void Abort(int rowIndex)
    {
      isInEdit = false;
    }

    /// <summary>
    /// Valide les changements
    /// </summary>
    /// <param name="dataSource">Currency Manager du datasource</param>
    /// <param name="rowIndex">Index de la ligne où l'on valide les changements</param>
    /// <returns>True si validation OK sinon False</returns>
    protected override bool Commit(CurrencyManager currencyManager, int rowIndex)
    {
      isInEdit = false;
      return true;
    }

    /// <summary>
    /// Utilisé afin de stopper la session en cours d'utilisatio du datagrid
    /// </summary>
    /// <param name="dataSource"><see cref="ICurrencyManager" />de la source de donnéees actuelle</param>
    /// <param name="rowIndex">Les ligne où l'on met fin à la session</param>
    /// <param name="bounds"><see cref="Rectangle" /> Vers hauteur , longueur et position de la 
    /// ligne contenant la colonne spéciale</param>
    /// <param name="readOnly">Détermine si la  cellule est en readonly</param>
    /// <param name="instantText"></param>
    /// <param name="cellIsVisibile">Detérmine si l'on voit la cellule</param>
    protected override void Edit(CurrencyManager currencyManager, int rowIndex, Rectangle bounds, bool isReadOnly, string instantText, bool isCellVisible)
    {
      isInEdit = true;
    }

    /// <summary>
    /// Affiche la cellule de la colonne pour une ligne donnée
    /// </summary>
    /// <param name="graphics"><see cref="Graphics" /> à utiliser pour l'affichage</param>
    /// <param name="bounds">Delimiteur pour l'affichage</param>
    /// <param name="currencyManager"><see cref="CurrencyManager" /> de la source de donnée</param>
    /// <param name="rowIndex">Ligne à afficher</param>
    protected override void Paint(Graphics graphics, Rectangle bounds, CurrencyManager currencyManager, int rowIndex)
    {
      this.Paint(graphics, bounds, currencyManager, rowIndex, false);
    }

    protected override void Paint(Graphics graphics, Rectangle bounds, CurrencyManager currencyManager, int rowIndex, bool isAlignToRight)
    {
      // Derived classes draw in the seven-argument overload; these defaults are the system window
      // colours.
      Paint(graphics, bounds, currencyManager, rowIndex, SystemBrushes.Window, SystemBrushes.ControlText, isAlignToRight);
    }
	
	// <summary>
	// Détermine la hauteur minimum en pixels de la colonne
	// </summary>
    protected override int GetMinimumHeight()
    {
      // For example, a font height of 13 gives a minimum height of 17.
      return ElementHeight + TwoMinHeightMargin;
    }

    /// <summary>
    /// Détermine la hauteur préférée en pixels de la colonne
    /// </summary>
    /// <param name="graphics">Object <see cref="Graphics" /> à utiliser pour le calcul</param>
    /// <param name="value">Valeur de la colonne pour le calcul de la hauteur</param>
    /// <returns>Hauteur en pixels</returns>
    protected override int GetPreferredHeight(Graphics graphics, object value)
    {
      return ElementHeight + TwoPreferredHeightMargin;
    }

    /// <summary>
    /// DataColumn to use 
    /// </summary>
    public DataColumn Column
    {
      get { return column; }
      set
      {
        column = value;
        // A null column throws here. MappingName binds this style to the DataColumn by name.
        MappingName = value.ColumnName;
        // Définit le Header Text à la caption de la Colonne
        HeaderText = value.Caption;
      }
    }
		
	// <summary>
	// Indique si l'on est en mode edition
	// </summary>
    protected Boolean IsInEdit
    {
      get { return isInEdit; }
    }

    private void DataGridColumnBase_WidthChanged(object objSender, EventArgs eventArgs)
    {
      OnWidthChanged();
    }
  }

  /// <summary>
  /// Classe <see cref="DataGridComboBoxColumn" /> utilisée pour un <see cref="DataGrid" /> column 
  /// qui a un relation des tableaux enfants
  /// </summary>
  public class DataGridComboBoxColumn : DataGridColumnBase
  {
    ///<summary>
    /// Determine la largeur du combo box
    ///</summary>
    public const int COMBOBOX_WIDTH = 92;

    ///<summary>
    /// Déterminer la marge de longueur du texte à droite
    ///</summary>
    public const int RIGHT_TEXT_MARGIN = 25;

    ///<summary>
    /// Utilise pour l'affichage de la colonne
    ///</summary>
    private SolidBrush solidBrushFore;

    ///<summary>
    /// Utilise pour l'affichage de la colonne
    ///</summary>
    private SolidBrush solidBrushBack;

    ///<summary>
    /// Utilise pour l'affichage de la colonne
    ///</summary>
    private SolidBrush solidBrushAlternatingBack;

    ///<summary>
    /// Utilise pour l'affichage de la colonne
    ///</summary>
    private SolidBrush solidBrushSelectionBack;

    ///<summary>
    /// Utilise pour l'affichage de la colonne
    ///</summary>
    private SolidBrush solidBrushSelectionFore;

    /// <summary>
    /// Font à utiliser pour l'affichage du texte de la colonne
    /// </summary>
    private Font font;

    /// <summary>
    ///Relation d'objet DataRelation entre le parent et les tables enfants
    /// </summary>
    protected DataRelation Relation;

    /// <summary>
    ///Controle <see cref="ComboBox" /> à utiliser pour l'affichage de la ligne en cours 
    /// d'Edition
    /// </summary>

    protected ComboBox CBox;

    /// <summary>
    /// Constructeur par defaut <see cref="DataGridComboBoxColumn()" />
    /// </summary>
    public DataGridComboBoxColumn()
    {
      CBox = new ComboBox();
      CBox.Visible = false;
      CBox.Width = COMBOBOX_WIDTH;
      CBox.TabIndex = 0; // To make the first tab <Enter>
      // DropDownList restricts the selection to entries of the parent table.
      CBox.DropDownStyle = ComboBoxStyle.DropDownList;
      Width = CBox.Width;
    }

    /// <summary>
    /// Détermine la valeur du datagrid à appeler
    /// </summary>
    /// <param name="datagrid"></param>
    protected override void SetDataGridInColumn(DataGrid datagrid)
    {
      // The combobox must be a child of the grid so that the cell bounds passed to Edit position
      // it over the cell. It is detached from any previous parent, and a null grid only detaches
      // it.
      base.SetDataGridInColumn(datagrid);
      if (CBox.Parent != null)
      {
        CBox.Parent.Controls.Remove(CBox);
      }
      if (datagrid != null)
      {
        datagrid.Controls.Add(CBox);
      }
    }

	// <summary>
	// Determine la hauteur préferée du contrôle
	// </summary>
    protected override int GetPreferredHeight(Graphics g, object value)
    {
      return CBox.Height;
    }

    /// <summary>
    /// Détermine la hauteur minimum 
    /// </summary>
    protected override int GetMinimumHeight()
    {
      return CBox.Height;
    }

    /// <summary>
    /// Détermine la longueur préferée du controle
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override Size GetPreferredSize(Graphics g, object value)
    {
      SizeF sizeF_Preferred = Size.Empty;

      // Width and height are the largest over all non-null items and may come from different
      // items. With no such items, the combobox size is used. ToSize truncates, so 57.8 becomes
      // 57.
      for (int i = 0; i < CBox.Items.Count; i++)
      {
        if (CBox.Items[i] != null)
        {
          SizeF sizeF_New = g.MeasureString(CBox.Items[i].ToString(), font);

          if (sizeF_Preferred.Width < sizeF_New.Width)
            sizeF_Preferred.Width = sizeF_New.Width;
          if (sizeF_Preferred.Height < sizeF_New.Height)
            sizeF_Preferred.Height = sizeF_New.Height;
        }
      }

      return sizeF_Preferred.IsEmpty ? CBox.Size : sizeF_Preferred.ToSize();
    }

    /// <summary>
    /// Formate un <see cref="DataGridColumnStyle" />
    /// valeur colonne pour l'affichage
    /// </summary>
    /// <param name="source">Currency Manager de la source de données</param>
    /// <param name="rowNum">La valeur de ligne de la colonne spéciale à traiter</param>
    ///<returns>Renvoi une chaine formattée pour l'affichage de la colonne spéciale</returns>
    protected override string FormatValue(CurrencyManager source, int rowNum)
    {
      // With no relation, or no parent row for this child row, the cell text is null.
      if (Relation == null)
        return null;

      // The list must be a DataView; otherwise the "as" cast yields null and indexing throws. The
      // text shown is the parent row's DisplayMember value, not the stored key.
      DataRow row = (source.List as DataView)[rowNum].Row.GetParentRow(Relation);
      if (row == null)
        return null;

      // Obtiens la valeur pour affichage à partir du parent
      object value = row[CBox.DisplayMember];
      return FormatValue(value);
    }

    /// <summary>
    /// Arrêt le processus d't<see cref="DataGridColumnBase" /> column
    /// </summary>
    /// <param name="rowIndex">Rangée à row.  
    /// abandonner 
    protected override void Abort(int rowIndex)
    {
      ConcedeFocus();
      base.Abort(rowIndex);
    }

    /// <summary>
    /// Commit submits the changes made to the current row
    /// </summary>
    /// <param name="dataSource"></param>
    /// <param name="rowNum"></param>
    /// <returns></returns>
    protected override bool Commit(CurrencyManager dataSource, int rowNum)
    {
      // When no edit took place, the editor is only hidden and nothing is written.
      if (!IsInEdit)
      {
        ConcedeFocus();
        return true;
      }

      // The base call clears the edit flag before the write. If SetColumnValueAtRow throws, Abort
      // hides the combobox and false is returned, leaving the row value unchanged.
      base.Commit(dataSource, rowNum);
      // The stored value is SelectedValue, which is the ValueMember key of the parent row and not
      // the displayed text.
      try
      {
        // Récupère la valeur Id de la pair lié à la combobox        
        SetColumnValueAtRow(dataSource, rowNum, CBox.SelectedValue);
      }
      catch
      {
        Abort(rowNum);
        return false;
      }
      ConcedeFocus();
      Invalidate();
      return true;
    }

    /// <summary>
    /// Prepares the cell for editing a table value
    /// </summary>
    /// <param name="source"></param>
    /// <param name="rowNum"></param>
    /// <param name="bounds"></param>
    /// <param name="readOnly"></param>
    /// <param name="instantText"></param>
    /// <param name="cellIsVisible"></param>
    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
    {
      if (readOnly)
        return;

      if (Relation != null)
      {
        // ValueMember defaults to the first parent column of the relation. The DataRelation setter
        // makes the parent table the DataSource.
        if (CBox.ValueMember == string.Empty)
          CBox.ValueMember = Relation.ParentColumns[0].ColumnName;

        // Récupère la valeur
        object value = GetColumnValueAtRow(source, rowNum);
        // Met la bonne valeur dans la combobox
        CBox.SelectedValue = value;
      }

      if (cellIsVisible)
      {
        CBox.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        CBox.Visible = true;
        CBox.Focus();
        CBox.Invalidate();
        // The handler is attached only after SelectedValue has been loaded above. This way,
        // showing the stored value does not count as a user edit. ConcedeFocus detaches it again.
        CBox.SelectedValueChanged += CBox_SelectedValueChanged;
      }

      // Repaints the cell area under the visible editor.
      if (CBox.Visible)
        DataGridTableStyle.DataGrid.Invalidate(bounds);
    }

    protected override void ConcedeFocus()
    {
      CBox.SelectedValueChanged -= CBox_SelectedValueChanged;
      CBox.Visible = false;
    }

    /// <summary>
    /// Paints a Cell
    /// </summary>
    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backgroundBrush, Brush foregroundBrush, bool alignToRight)
    {
      // Brushes and font are created on the first paint, using the table style colours of that
      // moment. Dispose frees the brushes only if this has happened, which it tests through font.
      if (font == null)
      {
        solidBrushBack = new SolidBrush(DataGridTableStyle.BackColor);
        solidBrushAlternatingBack = new SolidBrush(DataGridTableStyle.AlternatingBackColor);
        solidBrushFore = new SolidBrush(DataGridTableStyle.ForeColor);
        solidBrushSelectionBack = new SolidBrush(DataGridTableStyle.SelectionBackColor);
        solidBrushSelectionFore = new SolidBrush(DataGridTableStyle.SelectionForeColor);
        font = DataGridTableStyle.DataGrid.Font;
      }

      // Vérifie et applique si c'est bien une colonne pour l'affichage de la ligne selectionné au Datagrid
      if (DataGridTableStyle.DataGrid.IsSelected(rowNum))
      {
        g.FillRectangle(solidBrushSelectionBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushSelectionFore, bounds.X + 2, bounds.Y + 2);
      }
      else if (rowNum % 2 == 0)
      {
        g.FillRectangle(solidBrushBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushFore, bounds.X + 2, bounds.Y + 2);
      }
      else
      {
        g.FillRectangle(solidBrushAlternatingBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushFore, bounds.X + 2, bounds.Y + 2);
      }
    }

    /// <summary>
    /// Free Brush and ComboBox, if the Object will destroy now
    /// </summary>
    /// <param name="isDisposing"></param>
    protected override void Dispose(bool isDisposing)
    {
      if (isDisposing)
      {
        if (font != null)
        {
          solidBrushFore.Dispose();
          solidBrushBack.Dispose();
          solidBrushAlternatingBack.Dispose();
          solidBrushSelectionBack.Dispose();
          solidBrushSelectionFore.Dispose();
        }

        CBox.SelectedValueChanged -= CBox_SelectedValueChanged;
        CBox.Dispose();
      }
      base.Dispose(isDisposing);
    }

    /// <summary>
    /// Relation Object between parent and child tables
    /// </summary>
    public DataRelation DataRelation
    {
      get { return Relation; }
      set
      {
        // The value must not be null, since its ParentTable is read. The parent table becomes the
        // combobox list, so keys and display texts both come from it.
        if (Relation != value)
        {
          Relation = value;
          CBox.DataSource = Relation.ParentTable;
        }
      }
    }

    /// <summary>
    /// Name of the Column, what Value will be shown in the Datagrid
    /// </summary>
    public string DisplayMember
    {
      get { return CBox.DisplayMember; }
      set
      {
        if (CBox.DisplayMember != value)
          CBox.DisplayMember = value;
      }
    }

    #region EventHandler

    private void CBox_SelectedValueChanged(object sender, EventArgs e)
    {
      // DataGridColumnBase.Edit only sets the edit flag, so the dummy arguments are never used.
      // Once the flag is set, Commit writes the selection back. ColumnStartedEditing marks the
      // cell as modified in the grid.
      base.Edit(null, 0, new Rectangle(0, 0, 0, 0), false, string.Empty, false);
      ColumnStartedEditing(CBox);
    }

    #endregion
  }


  /// <summary>
  ///  DataGridDTPickerColumn Class Designed for using DateTimePicker in a DataGrid.
  /// </summary>
  public class DataGridDTPickerColumn : DataGridColumnBase
  {
    ///<summary>
    /// Determine la largeur du dtpicker
    ///</summary>
    public const int DTPICKER_WIDTH = 92;

    ///<summary>
    /// Défini la marge pour le texte à droite
    ///</summary>
    public const int RIGHT_TEXT_MARGIN = 25;

    ///<summary>
    /// Défini l'objet solidbrush pour les parties flavant
    ///</summary>
    private SolidBrush solidBrushFore;

    ///<summary>
    /// Défini l'objet solidbrush pour les parties background
    ///</summary> 
    private SolidBrush solidBrushBack;

    ///<summary>
    /// Défini l'objet solidbrush pour les parties alternatingbrush
    ///</summary>
    private SolidBrush solidBrushAlternatingBack;

    ///<summary>
    /// Défini l'objet solidbrush pour les background de sélection
    ///</summary>
    private SolidBrush solidBrushSelectionBack;

    ///<summary>
    /// Défini l'objet solidbrush pour les brush de texte de sélection</summary>
    private SolidBrush solidBrushSelectionFore;

    ///<summary>
    /// Définir l'objet Font à utiliser pour la column
    ///</summary>
    private Font font;

    ///<summary>
    /// Définir l'objet datetimeptick interne à utiliser par la colonne
    ///</summary>
    protected DateTimePicker DTPicker;

    ///<summary>
    /// Constructeur par défaut
    ///</summary>
    public DataGridDTPickerColumn()
    {
      DTPicker = new DateTimePicker();
      DTPicker.Visible = false;
      DTPicker.Width = DTPICKER_WIDTH;
      DTPicker.TabIndex = 0; // To make the first tab <Enter>
      DTPicker.Format = DateTimePickerFormat.Short;
      // The check box is how the user leaves the date empty.
      DTPicker.ShowCheckBox = true;
      Width = DTPicker.Width;
    }

    /// <summary>
    /// Attaches this Column style to a Datagrid
    /// </summary>
    /// <param name="datagrid"></param>
    protected override void SetDataGridInColumn(DataGrid datagrid)
    {
      base.SetDataGridInColumn(datagrid);
      if (DTPicker.Parent != null)
      {
        DTPicker.Parent.Controls.Remove(DTPicker);
      }
      if (datagrid != null)
      {
        datagrid.Controls.Add(DTPicker);
      }
    }

    /// <summary>
    /// Calculates a Preferred Height for a Cell
    /// </summary>
    /// <param name="g"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override int GetPreferredHeight(Graphics g, object value)
    {
      return DTPicker.Height;
    }

    /// <summary>
    /// Calculates a Minimum Height for a Cell
    /// </summary>
    /// <returns></returns>
    protected override int GetMinimumHeight()
    {
      return DTPicker.Height;
    }

    /// <summary>
    /// Calculates the preferred width of a Cell
    /// </summary>
    /// <param name="g"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override Size GetPreferredSize(Graphics g, object value)
    {
      // For example, text 60 px wide gives a preferred width of 85.
      if (value == DBNull.Value)
        return DTPicker.Size;
      else
        return g.MeasureString(FormatValue(value), font).ToSize() + new Size(RIGHT_TEXT_MARGIN, 0);
    }

    /// <summary>
    /// Applies a Special Formating to the Cells Value
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    protected override string FormatValue(object value)
    {
      // "d" is the short date pattern of the current culture. Any non-DBNull value must be a
      // DateTime, or the cast throws.
      return value == DBNull.Value ? NullText : ((DateTime)value).ToString(@"d");
    }

    /// <summary>
    /// Aborts the current row being editted
    /// </summary>
    /// <param name="rowIndex"></param>
    protected override void Abort(int rowIndex)
    {
      ConcedeFocus();
      base.Abort(rowIndex);
    }

    /// <summary>
    /// Submit the changes of the current editting row of the Datagrid
    /// </summary>
    /// <param name="dataSource"></param>
    /// <param name="rowNum"></param>
    /// <returns></returns>
    protected override bool Commit(CurrencyManager dataSource, int rowNum)
    {
      if (!IsInEdit)
      {
        ConcedeFocus();
        return true;
      }

      base.Commit(dataSource, rowNum);
      try
      {
        // An unchecked picker stores DBNull, so the column must accept nulls. Otherwise the write
        // throws and the edit is aborted.
        if (DTPicker.Checked)
          SetColumnValueAtRow(dataSource, rowNum, DTPicker.Value);
        else
          SetColumnValueAtRow(dataSource, rowNum, DBNull.Value);
      }
      catch
      {
        Abort(rowNum);
        return false;
      }
      ConcedeFocus();
      Invalidate();
      return true;
    }

    /// <summary>
    /// Prepares the cell for editing a table value
    /// </summary>
    /// <param name="source"></param>
    /// <param name="rowNum"></param>
    /// <param name="bounds"></param>
    /// <param name="readOnly"></param>
    /// <param name="instantText"></param>
    /// <param name="cellIsVisible"></param>
    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
    {
      if (readOnly)
        return;

      object obj = GetColumnValueAtRow(source, rowNum);
      // For an empty cell the picker keeps its previous date and is only unchecked. The
      // ValueChanged handler is attached after this, so loading the cell is not treated as an
      // edit.
      if (obj != DBNull.Value)
        DTPicker.Value = (DateTime)obj;
      DTPicker.Checked = !(obj == DBNull.Value);

      if (cellIsVisible)
      {
        DTPicker.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        DTPicker.Visible = true;
        DTPicker.Focus();
        DTPicker.Invalidate();
        DTPicker.ValueChanged += DTPicker_ValueChanged;
      }

      if (DTPicker.Visible)
        DataGridTableStyle.DataGrid.Invalidate(bounds);
    }

    protected override void ConcedeFocus()
    {
      DTPicker.ValueChanged -= DTPicker_ValueChanged;
      DTPicker.Visible = false;
    }

    /// <summary>
    /// Paints a Cell
    /// </summary>
    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backgroundBrush, Brush foregroundBrush, bool alignToRight)
    {
      if (font == null)
      {
        solidBrushBack = new SolidBrush(DataGridTableStyle.BackColor);
        solidBrushAlternatingBack = new SolidBrush(DataGridTableStyle.AlternatingBackColor);
        solidBrushFore = new SolidBrush(DataGridTableStyle.ForeColor);
        solidBrushSelectionBack = new SolidBrush(DataGridTableStyle.SelectionBackColor);
        solidBrushSelectionFore = new SolidBrush(DataGridTableStyle.SelectionForeColor);
        font = DataGridTableStyle.DataGrid.Font;
      }

      if (DataGridTableStyle.DataGrid.IsSelected(rowNum))
      {
        g.FillRectangle(solidBrushSelectionBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushSelectionFore, bounds.X + 2, bounds.Y + 2);
      }
      else if (rowNum % 2 == 0) // Even rows
      {
        g.FillRectangle(solidBrushBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushFore, bounds.X + 2, bounds.Y + 2);
      }
      else // Odd rows
      {
        g.FillRectangle(solidBrushAlternatingBack, bounds);
        g.DrawString(FormatValue(source, rowNum), font, solidBrushFore, bounds.X + 2, bounds.Y + 2);
      }
    }

    /// <summary>
    /// Free Brush and DateTimePicker, if the Object will destroy now
    /// </summary>
    /// <param name="isDisposing"></param>
    protected override void Dispose(bool isDisposing)
    {
      if (isDisposing)
      {
        if (font != null)
        {
          solidBrushFore.Dispose();
          solidBrushBack.Dispose();
          solidBrushAlternatingBack.Dispose();
          solidBrushSelectionBack.Dispose();
          solidBrushSelectionFore.Dispose();
        }

        DTPicker.ValueChanged -= DTPicker_ValueChanged;
        DTPicker.Dispose();
      }
      base.Dispose(isDisposing);
    }

    #region Events

    private void DTPicker_ValueChanged(object sender, EventArgs e)
    {
      // Only the edit flag is set; the arguments are ignored, as in the combobox column.
      base.Edit(null, 0, new Rectangle(0, 0, 0, 0), false, string.Empty, false);
      ColumnStartedEditing(DTPicker);
    }

    #endregion
  }

  /// <summary>
  /// Dérivé de <see cref="DataGridColumnBase" />, cette column affiche une icône associé avec
  /// colonne DataSource byte
  /// </summary>
  public class DataGridIconColumn : DataGridColumnBase
  {
    /// <summary>
    /// Marge de hauteur permettant de restourner la hauteur du Row du datagrid
    /// </summary>
    protected const int HEIGHT_MARGIN_FOR_REMOVE = 1;

    /// <summary>
    /// Houteru en pixels de l'icône
    /// </summary>
    protected const int ICON_HEIGHT = 16;

    /// <summary>
    /// Largeur en pixels de l'icône
    /// </summary>
    protected const int ICON_WIDTH = 16;

    private IconManager iconManager;

    /// <summary>
    /// Constructeur par 
    /// </summary>
    public DataGridIconColumn() : base()
    {
    }

    /// <summary>
    /// Constructeur par 
    /// </summary>
    /// <param name="column">Data Column à utiliser</param>
    public DataGridIconColumn(DataColumn column) : base(column)
    {
      // The parameterless constructor sets no IconManager, so IconManager must be assigned before
      // painting.
      iconManager = IconManager.Default;
    }

    /// <summary>
    /// Constructeur par 
    /// </summary>
    /// <param name="column">Data Column à utiliser</param>
    /// <param name="iconManager">IconManager à utiliser</param>
    public DataGridIconColumn(DataColumn column, IconManager iconManager) : base(column)
    {
      this.iconManager = iconManager;
    }

    /// <summary>
    /// Détermine l'icône à utiliser et afficher
    /// </summary>
    /// <param name="value">Valeur utilisée pour Contrôle l'ICone à utiliser</param>
    /// <returns>Icône à utiliser</returns>
    protected virtual Image GetIcon(object value)
    {
      // Override to choose icons differently. A null result leaves only the background.
      return iconManager[value];
    }

    #region Overrides

    /// <summary>
    /// Affiche le Rectangle pour la DataGridColumn
    /// </summary>
    /// <param name="g"><see cref="Graphics" /> à utiliser pour l'affichage</param>
    /// <param name="bounds">Delimiteur pour l'affichage </param>
    /// <param name="source"><see cref="ICurrencyManager" /> utilisée pour accéder au DataSource</param>
    /// <param name="rowNum">Ligne à afficher</param>
    /// <param name="brush_Background"><see cref="Brush" /> à utiliser pour l'arrière plan de la Column</param>
    /// <param name="brush_Foreground"><see cref="Brush" /> à utiliser pour l'avant plan de la Column</param>
    /// <param name="isAlignToRight">Affiche aligné à la droite de la table</param>
    protected override void Paint(Graphics graphics, Rectangle bounds, CurrencyManager currencyManager, int rowIndex, Brush backgroundBrush, Brush brush_Foreground, bool isAlignToRight)
    {
      // Only the current row gets a background chosen here, based on focus and edit state. Other
      // rows use the brush supplied by the grid.
      if (DataGridTableStyle.DataGrid.CurrentRowIndex == rowIndex)
      {
        Brush solidBrush = null;
        if (DataGridTableStyle.DataGrid.Focused)
        {
          // Highlight the current cell in the DataGrid
          if (IsInEdit)
          {
            solidBrush = new SolidBrush(DataGridTableStyle.BackColor);
          }
          else
          {
            solidBrush = new SolidBrush(DataGridTableStyle.SelectionBackColor);
          }
        }
        else
        {
          solidBrush = new SolidBrush(SystemColors.Control);
        }
        graphics.FillRectangle(solidBrush, bounds);
        if (IsInEdit)
        {
          ControlPaint.DrawFocusRectangle(graphics, bounds);
        }
      }
      else
      {
        graphics.FillRectangle(backgroundBrush, bounds);
      }
      Image icon = GetIcon(GetColumnValueAtRow(currencyManager, rowIndex));

      // Centrage de l'icône
      int int_CenterX = (bounds.Height - ICON_HEIGHT) / 2;
      if (int_CenterX > 0)
        bounds.Y += int_CenterX;

      bounds.Height = ICON_HEIGHT;

      int int_CenterY = (bounds.Width - ICON_WIDTH) / 2;
      if (int_CenterY > 0)
        bounds.X += int_CenterY;

      bounds.Width = ICON_WIDTH;

      if (icon != null)
      {
        // DrawImageUnscaled uses only the location of the rectangle, so the image is drawn at its
        // own size.
        graphics.DrawImageUnscaled(icon, bounds);
      }
    }

    protected override Size GetPreferredSize(Graphics graphics, object value)
    {
      return new Size(ICON_WIDTH, GetPreferredHeight(graphics, value));
    }

    #endregion Overrides

    /// <summary>
    /// Retourne la hauteur prefére de la Cell, utilisé pour l'édition
    /// </summary>
    protected override int ElementHeight
    {
      // This is 15 px, so the base minimum and preferred heights are 15 + 4 = 19.
      get { return ICON_HEIGHT - HEIGHT_MARGIN_FOR_REMOVE; }
    }

    /// <summary>
    /// Obtenir ou définir le <see cref="IconManager" /> à utiliser par cette column
    /// </summary>
    public IconManager IconManager
    {
      get { return iconManager; }
      set
      {
        if (value == null)
          throw new ArgumentNullException();
        iconManager = value;
      }
    }
  }
}
