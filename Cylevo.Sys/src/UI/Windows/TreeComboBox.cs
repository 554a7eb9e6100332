using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Provides a combobox that shows a dropdown tree.
	/// </summary>
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(TreeComboBox))]
	[Designer(typeof(TreeComboBoxDesigner))]
	public class TreeComboBox : Control
	{
		/// <summary>
		/// Base class for strategies that abstract most of the actual
		/// drawing of the control.
		/// </summary>
		protected abstract class ComboBoxPaintStrategy : Disposable
		{
			/// <summary>
			/// Called when a drop down button gets painted.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="state">Current state of control.</param>
			public abstract void PaintDropdownButton(Graphics g,
				Rectangle bounds, ButtonState state);

			/// <summary>
			/// Called when an icon for text box part of control gets painted.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="image">Image that should be painted.</param>
			public abstract void PaintTextIcon(Graphics g,
				Rectangle bounds, Image image);

			/// <summary>
			/// Called when edit will be painted.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="size">Control size.</param>
			/// <param name="state">Current state of control.</param>
			public abstract void PaintBorder(Graphics g, Size size, ButtonState state);

			/// <summary>
			/// Called when text in TextBox gets painted.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="text">Text that should be painted.</param>
			/// <param name="font">Font used for drawing.</param>
			/// <param name="focused">Whether the control currently has focus.</param>
			/// <param name="enabled">Whether the control is enabled.</param>
			public abstract void PaintText(Graphics g, Rectangle bounds,
				string text, Font font, bool focused, bool enabled);

			/// <summary>
			/// Gets border width.
			/// </summary>
			public abstract int BorderWidth { get; }
		}

		/// <summary>
		/// Paints a control in 3D style.
		/// </summary>
		protected class ComboBox3DPaintStrategy : ComboBoxPaintStrategy
		{
			private const int BORDER_WIDTH = 2;
			private const int BUTTON_WIDTH = 16;

			/// <summary>
			/// Creates a new ComboBox3DPaintStrategy.
			/// </summary>
			public ComboBox3DPaintStrategy()
			{
				// Do Nothing
			}

			/// <summary>
			/// Paint a drop down button in 3D style.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="state">Current state of buton.</param>
			public override void PaintDropdownButton(Graphics g, Rectangle bounds, ButtonState state)
			{
				if (bounds.Height <= 0)
					return;

				ControlPaint.DrawComboButton(g, bounds, state);
			}

			/// <summary>
			/// Paints icon for control part of control.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="image">Image that should be painted.</param>
			public override void PaintTextIcon(Graphics g, Rectangle bounds, Image image)
			{
				if (null != image)
				{
					g.DrawImage(image, bounds);
				}
			}

			/// <summary>
			/// Paints border around edit control and control itself.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="size">Control size.</param>
			/// <param name="state">Current state of control.</param>
			public override void PaintBorder(Graphics g, Size size, ButtonState state)
			{
				ControlPaint.DrawBorder3D(g, 0, 0, size.Width, size.Height, Border3DStyle.Sunken, Border3DSide.All);
				g.FillRectangle(SystemBrushes.Window, 2, 2, size.Width - 4, size.Height - 4);
			}

			/// <summary>
			/// Called when text in TextBox gets painted.
			/// </summary>
			/// <param name="g">Graphics used for painting.</param>
			/// <param name="bounds">Area used for painting.</param>
			/// <param name="text">Text that should be painted.</param>
			/// <param name="font">Font used for drawing.</param>
			/// <param name="focused">Whether the control currently has focus.</param>
			/// <param name="enabled">Whether the control is enabled.</param>
			public override void PaintText(Graphics g, Rectangle bounds,
				string text, Font font, bool focused, bool enabled)
			{
				Brush bgBrush = enabled ? (focused ? SystemBrushes.Highlight : SystemBrushes.Window) : SystemBrushes.Control;
				Brush fgBrush;

				if (!enabled) {
					fgBrush = SystemBrushes.FromSystemColor(SystemColors.GrayText);
				}
				else {
					fgBrush = focused ? SystemBrushes.HighlightText
						: SystemBrushes.WindowText;
				}

				g.FillRectangle(bgBrush, bounds);
				g.DrawString(text, font, fgBrush, bounds);
			}

			/// <summary>
			/// Gets border width.
			/// </summary>
			public override int BorderWidth
			{
				get { return BORDER_WIDTH; }
			}
		}

		private const int BUTTON_WIDTH = 16;

		private TreeView						m_tree;
		private TextBox							m_editbox;
		private Rectangle						m_clickButton;

		private ToolStripControlHost			m_treeViewHost;
		private ToolStripDropDown				m_dropDown;

		private ComboBoxPaintStrategy			paintStrategy;
		private bool							m_ButtonPush;
		private FlatStyle						m_FlatStyle = FlatStyle.Flat;
		private bool							m_AutoHeight;
		private bool							m_bHover = false;
		private Point							m_lastPoint = new Point(0, 0);
		private TreeNode						m_SelectedNode;
		private SolidBrush						m_brushSelected;
		protected bool							m_bCanInvalidate = true;
		private bool							m_bHighlight = false;
		private bool							m_bOwnValuePaint = false;
		/// <summary>
		/// This is the exact tree height, or the upper bound when AutoHeight is on.
		/// </summary>
		private int								m_iDropDownHeight = 120;
		private StringFormat					m_strFormat;

		/// <summary>
		/// Gets or sets a value indicating how the combobox looks like.
		/// </summary>
		[DefaultValue(FlatStyle.Flat)]
		public FlatStyle FlatStyle
		{
			get { return m_FlatStyle; }
			set 
			{ 
				m_FlatStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether tree height should recalculated when showing.
		/// </summary>
		[Description("Автоматически подбирать высоту выпадающего дерева")]
		[DefaultValue(false)]
		public bool AutoHeight
		{
			get { return m_AutoHeight; }
			set { m_AutoHeight = value; }
		}

		/// <summary>
		/// Gets or sets the current text in the editbox part of the combobox.
		/// </summary>
		public override string Text
		{
			// Text is routed to Value, so setting it updates the tree selection and raises
			// ValueChanged.
			get { return Value; }
			set { Value = value; }
		}

		/// <summary>
		/// Gets or sets dropdown height.
		/// </summary>
		[DefaultValue(120)]
		public int DropDownHeight
		{
			get { return m_iDropDownHeight; }
			set
			{
				if (value != m_iDropDownHeight)
				{
					m_iDropDownHeight = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the combobox is showing its dropdown portion.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public bool DroppedDown
		{
			get
			{
				return m_dropDown.Visible;
			}
			set
			{
				// Assigning the current state does nothing, so no duplicate shown or hidden events
				// are raised.
				if (value == m_dropDown.Visible)
				{
					return;
				}

				if (value)
				{
					_ShowDropDownForm();
				}
				else
				{
					_HideDropDownForm();
				}
			}
		}

		/// <summary>
		/// Gets or sets the current value of the combobox editbox part.
		/// </summary>
		[DefaultValue("")]
		public string Value
		{
			get
			{
				return m_editbox.Text;
			}
			set
			{
				m_editbox.Text = value;
				// Value is read back here rather than the argument, so a null argument reaches the
				// search as the text box's empty text. If no node matches, the tree selection is
				// cleared but the text is kept. ValueChanged is raised on every assignment, even
				// when the text is unchanged.
				m_SelectedNode = m_tree.SelectedNode = _FindNodeByText(m_tree.Nodes, Value);
				Invalidate();
				OnValueChanged();
			}
		}

		/// <summary>
		/// Gets or sets whether the value of this combobox can be modified.
		/// </summary>
		[DefaultValue(false)]
		public bool ReadOnly
		{
			get
			{
				return m_editbox.ReadOnly;
			}
			set
			{
				if (value != m_editbox.ReadOnly)
				{
					m_editbox.ReadOnly = value;
					OnReadOnlyStateChanged();
					// m_bCanInvalidate lets derived classes suppress these repaints. OnMouseDown
					// and the Value setter repaint regardless of it.
					if (m_bCanInvalidate)
					{
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Gets the displayed treeview.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TreeView TreeDropDown
		{
			get
			{
				return m_tree;
			}
		}

		/// <summary>
		/// Gets or sets hover state.
		/// </summary>
		public bool Hover
		{
			get { return m_bHover; }
			set { m_bHover = value; }
		}

		/// <summary>
		/// Occurs when dropdown should be shown.
		/// </summary>
		public event EventHandler DropDownShown;

		/// <summary>
		/// Occurs when dropdown should be hided.
		/// </summary>
		public event EventHandler DropDownHided;

		/// <summary>
		/// Occurs when value in control is changed.
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Initializes a new instance of the TreeComboBox class.
		/// </summary>
		public TreeComboBox()
		{
			paintStrategy = new ComboBox3DPaintStrategy();
			// The hover and open colour is 70/255 of Highlight blended over Window.
			m_brushSelected = new SolidBrush(_CalculateColor(SystemColors.Highlight, SystemColors.Window, 70));

			// FixedHeight stops the height from being set freely; OnResize derives it from the
			// font. The control is not selectable while the edit box is shown, so focus goes to
			// the edit box.
			ControlStyles styles = ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.FixedHeight |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer;

			SetStyle(styles, true);
			SetStyle(ControlStyles.Selectable, false);

			m_editbox = new TextBox();
			m_editbox.BorderStyle = BorderStyle.None;
			m_editbox.MouseEnter += new EventHandler(OnEditMouseEnter);
			m_editbox.Leave += new EventHandler(OnEditLeave);
			m_editbox.Enter += new EventHandler(OnEditEnter);

			m_tree = new TreeView();
			m_tree.BorderStyle = BorderStyle.None;
			m_tree.KeyDown += new KeyEventHandler(OnDropDownControlKeyDown);
			m_tree.MouseDown += new MouseEventHandler(m_tree_MouseDown);
			m_tree.MouseMove += new MouseEventHandler(m_tree_MouseMove);
			m_tree.LostFocus += new EventHandler(m_tree_LostFocus);

			m_treeViewHost = new ToolStripControlHost(m_tree);
			m_dropDown = new ToolStripDropDown();
			m_dropDown.Padding = new Padding(1);
			m_dropDown.Items.Add(m_treeViewHost);
			m_dropDown.Closed += new ToolStripDropDownClosedEventHandler(m_dropDown_Closed);
			
			m_strFormat = new StringFormat();
			m_strFormat.Alignment = StringAlignment.Near;
			m_strFormat.LineAlignment = StringAlignment.Center;
			m_strFormat.FormatFlags = StringFormatFlags.LineLimit;

			// Setting the width triggers OnResize, which also fixes the height from the font.
			Width = 120;
		}

		#region Event handlers

		/// <summary>
		/// Event handle for m_tree lost focus.
		/// </summary>
		private void m_tree_LostFocus(object sender, EventArgs e)
		{
			// Closing here runs m_dropDown_Closed, which updates the button state.
			m_dropDown.Close(ToolStripDropDownCloseReason.AppClicked);
		}

		/// <summary>
		/// Event handler for creation of combobox.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			m_editbox.Parent = this;

			// This is the initial placement. OnResize and painting reposition the edit box
			// afterwards.
			int top = (ClientRectangle.Height - m_editbox.Height) / 2;
			m_editbox.Location = new Point(ClientRectangle.X+2, ClientRectangle.Y + top);
			m_editbox.Size = new Size(ClientRectangle.Width-20, ClientRectangle.Height - 4);
		}

		/// <summary>
		/// Event handler for mouse enter event at combobox control. 
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnMouseEnter(EventArgs e)
		{
			m_bHighlight = true;
			
			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for mouse leave event at combobox control.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnMouseLeave(EventArgs e)
		{
			m_bHighlight = false;
			
			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for mouse enter event at edit control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnEditMouseEnter(object sender, EventArgs e)
		{
			m_bHighlight = true;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for leave event at combobox edit control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnEditLeave(object sender, EventArgs e)
		{
			m_bHighlight = false;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for enter event at combobox edit
		/// control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnEditEnter(object sender, EventArgs e)
		{
			m_bHighlight = true;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for got focus event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnGotFocus(EventArgs e)
		{
			m_bHighlight = true;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for lost focus event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLostFocus(EventArgs e)
		{
			m_bHighlight = false;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for dropdown closed event.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void m_dropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			// The mouse position at close decides m_ButtonPush. When the drop-down closes because
			// the button was clicked, the flag stays true, so the mouse-down that follows only
			// clears it instead of opening the drop-down again.
			Point p = PointToClient(Control.MousePosition);

			if (_IsButtonClick(p))
				m_ButtonPush = true;
			else
				m_ButtonPush = false;

			if (m_bCanInvalidate)
				Invalidate();
		}

		/// <summary>
		/// Event handler for key down event at dropdown control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnDropDownControlKeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes without committing, so m_SelectedNode keeps the previous choice for
			// the next opening. SuppressKeyPress keeps both keys from being handled further by the
			// tree.
			if (e.KeyCode == Keys.Escape)
			{
				DroppedDown = false;
				e.SuppressKeyPress = true;
			}
			else if (e.KeyCode == Keys.Return)
			{
				_SetValue();
				DroppedDown = false;
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Event handler for mouse move event at tree.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void m_tree_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_bHover)
			{
				// MouseMove can fire without the pointer moving. Comparing with the last point
				// keeps such events from reselecting. A hovered node is only highlighted here; it
				// is committed by a click or Return.
				if (!e.Location.Equals(m_lastPoint))
				{
					m_lastPoint = e.Location;

					if (m_tree.Bounds.Contains(m_lastPoint))
					{
						TreeNode hoverNode = m_tree.GetNodeAt(m_lastPoint);
						if (null != hoverNode)
						{
							// Nodes with children open on hover so a branch can be entered without
							// clicking.
							if (hoverNode.Nodes.Count > 0)
								hoverNode.Expand();

							m_tree.SelectedNode = hoverNode;
						}
					}
				}
			}
		}

		/// <summary>
		/// Event handler for mouse down event at tree.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void m_tree_MouseDown(object sender, MouseEventArgs e)
		{
			Point p = e.Location;

			if (m_tree.Bounds.Contains(p))
			{
				TreeNode hoverNode = m_tree.GetNodeAt(p);
				if (null != hoverNode)
				{
					// Only a click on the node's label commits. Clicks on the indentation or the
					// expand glyph leave the drop-down open so branches can still be expanded.
					if (hoverNode.Bounds.Contains(p))
					{
						m_tree.SelectedNode = hoverNode;
						_SetValue();
						DroppedDown = false;
					}
				}
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Select item by tag.
		/// </summary>
		/// <param name="tag">Tag.</param>
		public void SelectByTag(object tag)
		{
			// If no node carries the tag, the selection becomes null and _SetValue leaves the text
			// unchanged.
			m_SelectedNode = m_tree.SelectedNode = _FindNodeByTag(m_tree.Nodes, tag);
			_SetValue();
		}

		/// <summary>
		/// Draws the combobox inside the specified graphics at the specified size.
		/// </summary>
		/// <param name="g">The graphics to draw within.</param>
		protected void DoPaint(Graphics g)
		{
			Rectangle textBounds = _GetTextBounds();
			paintStrategy.PaintBorder(g, Size, ButtonState.Normal);
			paintStrategy.PaintTextIcon(g, _GetTextIconBounds(), _GetTextIcon());
			paintStrategy.PaintText(g, textBounds, Text, Font, Focused, Enabled);
			if (m_ButtonPush)
				paintStrategy.PaintDropdownButton(g, _GetDropdownButtonBounds(), ButtonState.Pushed);
			else
				paintStrategy.PaintDropdownButton(g, _GetDropdownButtonBounds(), ButtonState.Normal);
		}

		/// <summary>
		/// Raises the DropDownShown event.
		/// </summary>
		protected virtual void OnDropDownShown()
		{
			if (null != DropDownShown)
			{
				DropDownShown(this, new EventArgs());
			}
		}

		/// <summary>
		/// Raises the DropDownHided event.
		/// </summary>
		protected virtual void OnDropDownHided()
		{
			if (null != DropDownHided)
			{
				DropDownHided(this, new EventArgs());
			}
		}

		/// <summary>
		/// Raises the ValueChange event.
		/// </summary>
		protected virtual void OnValueChanged()
		{
			if (null != ValueChanged)
			{
				ValueChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Raises the Dispose event.
		/// </summary>
		/// <param name="disposing">Determine controls which should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			m_tree.Dispose();
			m_editbox.Dispose();
			if (disposing)
			{
				m_dropDown.Dispose();
				m_brushSelected.Dispose();
				m_strFormat.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Recalculate height when fontchanged.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			// Height is the font height plus 8 pixels, rounded. A 15.2-pixel font gives 23.
			Height = (int)Math.Round(Font.GetHeight() + 8);
			
			Rectangle editBounds = _GetTextBounds();
			m_editbox.SetBounds(editBounds.X, editBounds.Y, editBounds.Width, editBounds.Height);
			m_tree.Font = Font;
		}

		/// <summary>
		/// Recalculate height when update.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnResize(EventArgs e)
		{
			// Re-applying the font-derived height on every resize keeps the height fixed. Once it
			// matches, the assignment changes nothing.
			Height = (int)Math.Round(Font.GetHeight() + 8);
			
			// With BorderWidth 2, Width 120 and no icon, the text area starts at x 2 and is 100
			// wide. With 16-pixel images it starts at x 20 and is 82 wide.
			Rectangle editBounds = _GetTextBounds();
			m_editbox.SetBounds(editBounds.X, editBounds.Y, editBounds.Width, editBounds.Height);
			base.OnResize (e);
		}

		/// <summary>
		/// Is readonly.
		/// </summary>
		protected virtual void OnReadOnlyStateChanged()
		{
			if (m_editbox.ReadOnly)
			{
				// In read-only mode the edit box is hidden, the control paints the value itself
				// and must be selectable to take focus on its own.
				m_bOwnValuePaint = true;
				m_editbox.Visible = false;
				SetStyle(ControlStyles.Selectable, true);
			}
			else
			{
				m_bOwnValuePaint = false;
				m_editbox.Visible = true;
				SetStyle(ControlStyles.Selectable, false);
			}
		}

		/// <summary>
		/// Determine whether user has clicked in a button area.
		/// </summary>
		/// <param name="point">Point that is tested.</param>
		/// <returns>Click state.</returns>
		private bool _IsButtonClick(Point point)
		{
			if (_GetDropdownButtonBounds().Contains(point) ||
				(m_editbox.ReadOnly && ClientRectangle.Contains(point)))
				return true;
			return false;
		}

		/// <summary>
		/// Event handler for mouse down event at combobox control.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Toggles the button. If the drop-down has just been closed by this click,
			// m_ButtonPush is true and only gets cleared. Otherwise the drop-down opens and the
			// button is drawn pushed.
			if (_IsButtonClick(e.Location))
			{
				if (m_ButtonPush)
					m_ButtonPush = false;
				else
				{
					DroppedDown = true;
					m_ButtonPush = true;
				}
			}
			Invalidate();
			base.OnMouseDown (e);
		}

		/// <summary>
		/// Event handler for paint event at combobox control.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Only Flat is painted here. Every other style goes through the paint strategy.
			if (m_FlatStyle == FlatStyle.Flat)
			{
				_PaintBackground(e);
				_PaintComboButton(e);
				_PaintEditItem(e);
				OnPaintCustomData(e);
			}
			else
					DoPaint(e.Graphics);
		}

		/// <summary>
		/// Paints a combo button.
		/// </summary>
		/// <param name="pevent"></param>
		private void _PaintComboButton(PaintEventArgs pevent)
		{
			Graphics g = pevent.Graphics;

			Rectangle clientRectangle = ClientRectangle;
			int buttonWidth = BUTTON_WIDTH;

			// For a 120-pixel client area the button is at x 102 and 16 wide. The arrow points
			// land at x 109, 115 and 112, with the tip 3 pixels below.
			int xButtonRect = clientRectangle.Right - buttonWidth - 2;
			int yButtonRect = clientRectangle.Top + 2;
			int wButtonRect = buttonWidth;
			int hButtonRect = clientRectangle.Height - 4;

			m_clickButton = new Rectangle(xButtonRect, yButtonRect, wButtonRect, hButtonRect);

			Point[] pts = new Point[3];
			pts[0] = new Point(xButtonRect + buttonWidth / 2 - 1, yButtonRect + hButtonRect / 2 - 1);
			pts[1] = new Point(xButtonRect + buttonWidth / 2 + 5, yButtonRect + hButtonRect / 2 - 1);
			pts[2] = new Point(xButtonRect + buttonWidth / 2 + 2, yButtonRect + hButtonRect / 2 - 1 + 3);

			
			
			if (!Enabled)
			{
				g.FillPolygon(SystemBrushes.ControlDark, pts);
			}
			else 
			{
				if (m_ButtonPush)
				{
					g.FillPolygon(Brushes.White, pts);
				}
				else
				{					
					g.FillPolygon(Brushes.Black, pts);
				}
			}
		}

		/// <summary>
		/// Paints a control background.
		/// </summary>
		/// <param name="pevent"></param>
		private void _PaintBackground(PaintEventArgs pevent)
		{
			Graphics g = pevent.Graphics;
			Rectangle clientRectangle = ClientRectangle;

			g.FillRectangle(Enabled ? SystemBrushes.Window : SystemBrushes.Control, clientRectangle);
			// A frame is drawn while highlighted or open in the highlight colour, and in gray
			// while disabled.
			if (m_bHighlight || m_dropDown.Visible || !Enabled)
			{
				g.DrawRectangle(Enabled ? SystemPens.Highlight : SystemPens.GrayText, 
					clientRectangle.X, 
					clientRectangle.Y, 
					clientRectangle.Width - 1, 
					clientRectangle.Height - 1);
			}
			
			if (m_bHighlight || m_dropDown.Visible)
			{
				g.FillRectangle(m_brushSelected, clientRectangle.Right - 15, clientRectangle.Y + 1, BUTTON_WIDTH, clientRectangle.Height - 2);
				g.DrawRectangle(SystemPens.Highlight, clientRectangle.Right - BUTTON_WIDTH, clientRectangle.Y, 15, clientRectangle.Height-1);
				return;
			}

			g.FillRectangle(SystemBrushes.Control, clientRectangle.Right - 15, clientRectangle.Y + 1, BUTTON_WIDTH-2, clientRectangle.Height - 2);
		}
		
		/// <summary>
		/// Paints an edit control.
		/// </summary>
		/// <param name="pevent"></param>
		private void _PaintEditItem(PaintEventArgs pevent)
		{
			Graphics g = pevent.Graphics;
			
			Rectangle clientRectangle = ClientRectangle;

			// The edit box is repositioned on every paint so it moves aside when a node icon
			// appears. In read-only mode the value is drawn from the top inset instead of being
			// centred.
			int yLoc = ClientRectangle.Y + ((ClientRectangle.Height - m_editbox.Height) / 2);
			if (m_bOwnValuePaint) 
				yLoc = ClientRectangle.Y + 2;

			int xLoc = ClientRectangle.X + 2;			
			// For a 120-pixel client area this is 102. With 16-pixel images the edit box shifts to
			// x 20 and narrows to 84.
			int editWidth = ClientRectangle.Width - BUTTON_WIDTH - 2;
			int editHeight = ClientRectangle.Height - 4;

			if (null != m_SelectedNode && null != m_tree.ImageList)
			{
				int iw = m_tree.ImageList.ImageSize.Width + 2;
				xLoc += iw;
				editWidth -= iw;

				Rectangle imageRect = new Rectangle(clientRectangle.X + 2, clientRectangle.Y + 2, m_tree.ImageList.ImageSize.Width, clientRectangle.Height - 4);
				int pic = m_SelectedNode.ImageIndex;
				// An ImageIndex of -1 falls back to the first image. An index past the end of the
				// list draws no icon.
				if (m_tree.ImageList.Images.Count > pic && m_tree.ImageList.Images.Count > 0)
				{
					if (pic < 0) pic = 0;
					Image image = m_tree.ImageList.Images[pic];
					g.DrawImage(image, imageRect);
				}
			}

			// paint control edit
			m_editbox.Location = new Point(xLoc, yLoc);
			m_editbox.Size = new Size(editWidth, editHeight);
			if (m_bOwnValuePaint)
			{
				Rectangle valueRect = new Rectangle(xLoc, yLoc, editWidth, editHeight);
				SolidBrush br = new SolidBrush(ForeColor);
				g.DrawString(Value, Font, br, valueRect, m_strFormat);
				br.Dispose();
			}
		}

		/// <summary>
		/// Called when paint event in combobox control.
		/// </summary>
		protected virtual void OnPaintCustomData(PaintEventArgs pevent)
		{
		}

		/// <summary>
		/// Get icon for textbox.
		/// </summary>
		private Image _GetTextIcon()
		{
			// This applies the same index rules as the flat painting: -1 maps to image 0, and an
			// out-of-range index gives no icon.
			if (null != m_SelectedNode && null != m_tree.ImageList 
				&& m_tree.ImageList.Images.Count > m_SelectedNode.ImageIndex 
				&& m_tree.ImageList.Images.Count > 0)
			{
				int pic = m_SelectedNode.ImageIndex;
				if (m_SelectedNode.ImageIndex < 0)
					pic = 0;

				return m_tree.ImageList.Images[pic];
			}
			return null;
		}

		/// <summary>
		/// Get icon bounds for textbox.
		/// </summary>
		private Rectangle _GetTextIconBounds()
		{
			int iw = 0;
			if (null != m_SelectedNode && null != m_tree.ImageList)
			{
				iw = m_tree.ImageList.ImageSize.Width + 2;
			}
			return new Rectangle(paintStrategy.BorderWidth, paintStrategy.BorderWidth, 
				iw - 2,
				Height - paintStrategy.BorderWidth * 2 - 2);
		}
		
		/// <summary>
		/// Get the bounds determining where to paint the text.
		/// </summary>
		private Rectangle _GetTextBounds()
		{
			int iw = 0;
			if (null != m_SelectedNode && null != m_tree.ImageList)
			{
				iw = m_tree.ImageList.ImageSize.Width + 2;
			}
			// iw is 0 unless a node is selected and the tree has an image list. It reserves the
			// image width plus a 2-pixel gap.
			return new Rectangle(paintStrategy.BorderWidth + iw, paintStrategy.BorderWidth, 
				Width - BUTTON_WIDTH - paintStrategy.BorderWidth * 2 - iw,
				Height - paintStrategy.BorderWidth * 2);
		}



		/// <summary>
		/// Get button bounds.
		/// </summary>
		private Rectangle _GetDropdownButtonBounds()
		{
			// For Width 120 and BorderWidth 2 the button spans x 102 to 118, inset 2 pixels from
			// the top and bottom.
			return new Rectangle(Width - BUTTON_WIDTH - paintStrategy.BorderWidth, paintStrategy.BorderWidth, 
				BUTTON_WIDTH, 
				Height - paintStrategy.BorderWidth * 2);
		}

		/// <summary>
		/// Find a tree node by text.
		/// </summary>
		private TreeNode _FindNodeByText(TreeNodeCollection nodes, string value)
		{
			TreeNode n = null;
			foreach(TreeNode node in nodes)
			{
				// The match ignores case (ToLower uses the current culture). The search is
				// depth-first in node order, so among duplicate texts the first one found wins.
				if (node.Text.ToLower() == value.ToLower())
					return node;

				if (node.Nodes.Count > 0)
				{
					if ((n = _FindNodeByText(node.Nodes, value)) != null)
						return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Find a tree node by tag.
		/// </summary>
		private TreeNode _FindNodeByTag(TreeNodeCollection nodes, object tag)
		{
			TreeNode n = null;
			foreach(TreeNode node in nodes)
			{
				// Tags are compared with object ==, which is reference equality. Boxed value
				// types, or equal strings held in separate instances, do not match. A null tag
				// matches the first node whose Tag is null.
				if (node.Tag == tag)
					return node;

				if (node.Nodes.Count > 0)
				{
					if ((n = _FindNodeByTag(node.Nodes, tag)) != null)
						return n;
				}
			}
			return null;
		}

		/// <summary>
		/// Calculate color.
		/// </summary>
		/// <param name="front">Front color.</param>
		/// <param name="back">Back color.</param>
		/// <param name="alpha">Alpha value.</param>
		/// <returns></returns>
		private Color _CalculateColor(Color front, Color back, int alpha)
		{
			// Alpha is forced to 255 so only the RGB channels take part in the blend, and the
			// result is always opaque.
			Color frontColor = Color.FromArgb(255, front);
			Color backColor = Color.FromArgb(255, back);
			
			float fr = frontColor.R;
			float fg = frontColor.G;
			float fb = frontColor.B;

			float br = backColor.R;
			float bg = backColor.G;
			float bb = backColor.B;

			// Blends each channel as front*alpha/255 + back*(255-alpha)/255, truncated to a byte.
			// With alpha 70, front 51 and back 255 this gives 14 + 185 = 199. Alpha must stay
			// within 0..255 for the sum to fit a byte.
			byte r = (byte) ((fr * alpha / 255f) + (br * ((255 - alpha) / 255f)));
			byte g = (byte) ((fg * alpha / 255f) + (bg * ((255 - alpha) / 255f)));
			byte b = (byte) ((fb * alpha / 255f) + (bb * ((255 - alpha) / 255f)));

			return Color.FromArgb(255, r, g, b);
		}
		
		/// <summary>
		/// Calculate height of tree.
		/// </summary>
		/// <param name="nodes">Tree nodes.</param>
		/// <returns></returns>
		private int _CalculateHeight(TreeNodeCollection nodes)
		{
			int result = 0;
			foreach(TreeNode node in nodes) 
			{
				result += node.TreeView.ItemHeight;
				// Children of collapsed nodes are not visible, so they add no height.
				if(node.Nodes.Count > 0 && node.IsExpanded) 
				{
					result += _CalculateHeight(node.Nodes);
				}
			}
			return result;
		}

		/// <summary>
		/// Show dropdown form.
		/// </summary>
		private void _ShowDropDownForm()
		{
			if (m_AutoHeight)
			{
				// With AutoHeight, the height is the count of visible rows times ItemHeight,
				// capped at DropDownHeight. With ItemHeight 16 and five visible rows the tree is
				// 80 pixels. Ten rows would give 160, which is capped to 120. An empty tree gets
				// height 0.
				int iHeight = _CalculateHeight(m_tree.Nodes);
				if (iHeight <= m_iDropDownHeight) 
					m_tree.Height = iHeight;
				else
					m_tree.Height = m_iDropDownHeight;
			}
			else
				m_tree.Height = m_iDropDownHeight;

			// Together with the 1-pixel padding on each side of the drop-down, this makes the
			// drop-down as wide as the control.
			m_tree.Width = Width - 2;
			// Client coordinates (0, Height) place the drop-down directly under the control.
			m_dropDown.Show(this, 0, Height);

			// Empty text is not looked up, so an empty value leaves no node chosen.
			if (null == m_SelectedNode && m_editbox.Text != string.Empty)
				m_SelectedNode = _FindNodeByText(m_tree.Nodes, Value);
			
			// Assigning null clears any selection left from an earlier opening.
			m_tree.SelectedNode = m_SelectedNode;
			
			// Focus moves to the tree so Escape and Return reach OnDropDownControlKeyDown, and so
			// leaving the tree closes the drop-down through m_tree_LostFocus.
			m_tree.Focus();

			OnDropDownShown();
		}

		/// <summary>
		/// Hide dropdown form.
		/// </summary>
		private void _HideDropDownForm()
		{
			m_dropDown.Hide();

			if (m_bCanInvalidate)
				Invalidate();

			OnDropDownHided();
		}

		/// <summary>
		/// Set value.
		/// </summary>
		private void _SetValue()
		{
			// With no selected node the text is left unchanged and no event is raised, yet
			// m_SelectedNode is still cleared below. A commit raises ValueChanged even if the same
			// node is chosen again.
			if (null != m_tree.SelectedNode)
			{
				m_editbox.Text = m_tree.SelectedNode.Text;
				Invalidate();
				OnValueChanged();
			}
			m_SelectedNode = m_tree.SelectedNode;
		}
		#endregion
	}
}
