/*
 * Shows a set of connection user controls, one per button on the left tool strip, and puts the
 * checked one into the client panel. The constructor gives every control the dialog's mode, builds
 * the buttons, and then clicks the first one to select it. OK asks the selected control to finish
 * with Done(mode) and keeps the dialog open when it fails. A control's Accept event takes the same
 * OK path, and these subscriptions are removed when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cylevo.Sys.UI.Windows
{
    public partial class ConnectionDialog : FormBase
    {
        readonly IConnectionUserControl[]           userControls;
        readonly ConnectionDialog.Mode              mode;

        public IConnectionUserControl SelectedUserControl
        {
            get
            {
                // Returns the control tagged on the first checked button, or null if none is
                // checked.
                foreach ( ToolStripButton button in toolStrip_Places.Items )
                {
                    if ( button.Checked )
                    {
                        return button.Tag as Windows.IConnectionUserControl;
                    }
                }
                return null;
            }
            set
            {
                SuspendLayout();

                // Clearing first keeps at most one control in the panel; a value matching no
                // button leaves the panel empty with nothing checked.
                panel_Client.Controls.Clear();
                foreach ( ToolStripButton button in toolStrip_Places.Items )
                {
                    button.Checked = button.Tag == value;
                    if ( button.Tag == value )
                    {
                        panel_Client.Controls.Add( button.Tag as UserControl );
                    }
                }

                ResumeLayout();
            }
        }

        public ConnectionDialog( IConnectionUserControl[] userControls, Mode mode )
        {
            InitializeComponent();

            // An empty array would make Items[0] below fail, so it is rejected here.
            if ( userControls.Length == 0 )
            {
                throw new ArgumentException();
            }

            foreach ( IConnectionUserControl uc in userControls )
            {
                uc.Mode = mode;
            }
            this.userControls = userControls;
            this.mode = mode;

            FillToolBar();

            // PerformClick raises Place_Click, which selects the first control.
            toolStrip_Places.Items[0].PerformClick();
        }

        void FillToolBar()
        {
            toolStrip_Places.Items.Clear();

            // The foreach casts each element to UserControl, so every element must be a
            // UserControl.
            foreach ( UserControl userConrol in userControls )
            {
                IConnectionUserControl iUserConrol = userConrol as IConnectionUserControl;
                ToolStripButton button = new ToolStripButton( iUserConrol.Image );
                button.Text = iUserConrol.PlaceName.Trim();
                button.ToolTipText = iUserConrol.Description.Trim();
                button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                button.TextImageRelation = TextImageRelation.ImageAboveText;

                userConrol.Dock = DockStyle.Fill;

                button.Tag = userConrol;
                button.Click += new EventHandler( Place_Click );

                toolStrip_Places.Items.Add( button );


                iUserConrol.Accept += new EventHandler( connectionUserControl_Done );
            }
        }

        void InsertUserControl( UserControl userControl )
        {
            userControl.Dock = DockStyle.Fill;
            panel_Client.Controls.Add( userControl );
        }

        void button_Ok_Click( object sender, EventArgs e )
        {
            // The OK button has already set DialogResult.OK, so resetting it to None stops the
            // form from closing.
            if ( !SelectedUserControl.Done( mode ) )
            {
                DialogResult = DialogResult.None;
            }
        }

        void ConnectionDialog_FormClosed( object sender, FormClosedEventArgs e )
        {
            foreach ( IConnectionUserControl userConrol in userControls )
            {
                userConrol.Accept -= connectionUserControl_Done;
            }
        }

        void Place_Click( object sender, EventArgs e )
        {
            SelectedUserControl = ( sender as ToolStripItem ).Tag as IConnectionUserControl;
        }

        void connectionUserControl_Done( object sender, EventArgs e )
        {
            // Goes through button_Ok_Click, so Accept is checked by Done(mode) just like a real OK
            // click.
            button_Ok.PerformClick();
        }

        public enum Mode
        {
            Read,
            Write
        }
    }
}
