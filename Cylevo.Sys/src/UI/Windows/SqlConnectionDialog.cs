/*
 * Builds a SQL Server connection string from a server, an authentication mode and a database.
 * Servers and databases are listed on demand by background workers, and a test connection is
 * opened before the dialog closes with OK. Saved settings are read at construction and written
 * after a successful test into an encrypted per-user key/value table. Each job disables the
 * controls, shows the marquee and starts a fresh worker. Its completed handler then shows a fixed
 * error and re-arms the reload flag, or fills the list, and finally re-enables the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;

using Cylevo.Sys.Security;

namespace Cylevo.Sys.UI.Windows
{
    /// <summary>
    /// A dialog that lists servers and databases in the background, opens a test connection and
    /// stores the result under a key.
    /// </summary>
    public class SqlConnectionDialog : FormBase
    {
        /// <summary>
        /// This stays null until a connection has opened successfully through OK.
        /// </summary>
        private SqlConnection sqlConnection;

        /// <summary>
        /// Each of these stays null until its first run and is replaced by a new instance on every
        /// later run. buttonCancel_Click checks them for null and IsBusy.
        /// </summary>
        private BackgroundWorker backgroundWorkerGetServers;
        private BackgroundWorker backgroundWorkerGetDataBases;
        private BackgroundWorker backgroundWorkerValidateConnection;

        /// <summary>
        /// True means the next drop-down fetches the list again.
        /// </summary>
        private bool reloadServersList = true;
        /// <summary>
        /// Set again by any edit to the server, user name or password, by a change of
        /// authentication mode, by a server refresh, and by a cancelled or failed database fetch.
        /// </summary>
        private bool reloadDatabases = true;

		/// <summary>
		/// Trimmed in the constructor, so a key made only of spaces behaves like the empty key.
		/// </summary>
		private string connectionStringKey;
        
        
        /// <summary>
        /// The steps run in this order because the controls must exist before LoadConnectionString
        /// fills them. PrepareUserInterface then reads the authentication mode that loading may
        /// have changed.
        /// </summary>
        public SqlConnectionDialog(string key)
        {
            InitializeComponent();
            
            // The key must not be null: Trim on null throws.
            this.connectionStringKey = key.Trim();

            this.LoadConnectionString();

            this.PrepareUserInterface();
            // Database selection needs a server. The list starts empty, so the first drop-down
            // queries the server.
            this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
            this.comboBoxDataBases.Items.Clear();
        }

		/// <summary>
		/// Passes the empty key, so nothing is loaded from or saved to the per-user file.
		/// </summary>
		public SqlConnectionDialog()
			: this(string.Empty)
        {
        }


        #region Helpers

        /// <summary>
        /// The message box is owned by this form, so it opens over the dialog.
        /// </summary>
        private void ShowError(string caption, string message)
        {
            MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Reads control text, so it must run on the UI thread, and the workers reach it through
        /// Invoke. For example, server "SRV", SQL authentication, user "u" and an empty database
        /// box give a string with data source SRV, that user and password, and an empty initial
        /// catalog.
        /// </summary>
        private string GetConnectionString()
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
            b.DataSource = this.comboBoxServers.Text.Trim();
            // The password must survive Open: SaveConnectionString reads it back from the opened
            // connection's ConnectionString, and without this flag the client removes it from that
            // property once connected.
            b.PersistSecurityInfo = true;

            // With Windows authentication no user or password is set on the builder, so the text
            // left in those boxes never reaches the string.
            if (this.winAuthRadioButton.Checked)
            {
                b.IntegratedSecurity = true;
            }
            else
            {
                b.IntegratedSecurity = false;
                b.Password = this.TextBoxPassword.Text;
                b.UserID = this.TextBoxUserName.Text;
            }

            if (this.comboBoxDataBases.Text.Trim() != string.Empty)
            {
                b.InitialCatalog = this.comboBoxDataBases.Text.Trim();
            }
            else
            {
                b.InitialCatalog = string.Empty;
            }

            return b.ConnectionString;
        }

        private void PrepareUserInterface()
        {
            // With Windows authentication the credential boxes keep their text, but
            // GetConnectionString ignores it.
            this.panel_LoginPassword.Enabled = !this.winAuthRadioButton.Checked;
        }

        /// <summary>
        /// Checks run in this order, and only the first failure is shown. The user name is required
        /// only for SQL authentication. An empty password is accepted.
        /// </summary>
        private bool ValidateUserInput()
        {
            // The database is required for OK even though the database fetch itself connects
            // without one.
            if (this.comboBoxServers.Text.Trim() == string.Empty)
            {
                this.ShowError(Application.ProductName, "Выберите сервер");
                return false;
            }
            else if (this.sqlAuthRadioButton.Checked && this.TextBoxUserName.Text.Trim() == string.Empty)
            {
                this.ShowError(Application.ProductName, "Имя пользователя не может быть пустым");
                return false;
            }
            else if (this.comboBoxDataBases.Text.Trim() == string.Empty)
            {
                this.ShowError(Application.ProductName, "Выберите базу данных");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Fills the controls from a connection string. It touches neither the stored data nor the
        /// validated connection, and both LoadConnectionString and the ConnectionString setter use
        /// it.
        /// </summary>
        protected void OnConnectionStringLoaded(string connectionString)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(connectionString);
            this.comboBoxServers.Text = b.DataSource;

            if (b.IntegratedSecurity)
            {
                // The credential boxes are blanked, so a later switch to SQL authentication starts
                // with empty boxes.
                this.TextBoxUserName.Text = string.Empty;
                this.TextBoxPassword.Text = string.Empty;
                // Checking a radio button raises RadioButton_CheckedChanged, which also clears the
                // database list. This is one more reason the catalog is added only at the end.
                this.winAuthRadioButton.Checked = true;
            }
            else
            {
                this.TextBoxUserName.Text = b.UserID;
                this.TextBoxPassword.Text = b.Password;
                // The check box shows whether a password was stored last time.
                this.CheckBoxSavePassword.Checked = this.TextBoxPassword.Text != string.Empty;
                this.sqlAuthRadioButton.Checked = true;
            }

            // This must stay last. Setting the server, user and password texts above raises
            // TextChanged, and each of those events clears the database list. Adding the catalog
            // earlier would lose it.
            if (b.InitialCatalog != string.Empty)
            {
                this.comboBoxDataBases.Items.Add(b.InitialCatalog);
                this.comboBoxDataBases.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The password is removed from the stored copy only. With integrated security it is
        /// already empty.
        /// </summary>
        protected string ModifyConnectionString(string connectionString)
        {
            if (!this.CheckBoxSavePassword.Checked)
            {
                // For example, a string holding User ID=u and Password=p comes back with the user
                // kept and the password empty.
                SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(connectionString);
                b.Password = string.Empty;
                connectionString = b.ConnectionString;
            }

            return connectionString;
        }

        private void LoadConnectionString()
        {
            // An empty key turns off both loading and saving. The parameterless constructor passes
            // an empty key.
            if (connectionStringKey != string.Empty)
            {
                DataSet ds;
                try
                {
                    ds = ConnectionStringDataStore.LoadData();
                }
                catch
                {
                    // Any failure to read or decrypt leaves the controls at their designer
                    // defaults: Windows authentication, with the save-password box checked.
                    return;
                }

                if (ds != null)
                {
                    // Find relies on the "key" primary key that CreateDataSet defines before
                    // ReadXml. Index 1 is the "value" column.
                    DataRow row = ds.Tables[0].Rows.Find(this.connectionStringKey);
                    // A row whose value is empty is treated like a missing row, and the controls
                    // are left untouched.
                    if (row != null && row[1].ToString() != string.Empty)
                        this.OnConnectionStringLoaded(row[1].ToString());
                }
            }
        }

        /// <summary>
        /// Called only from the validation completed handler, after sqlConnection has been set. Any
        /// error during loading or writing is swallowed, so a failed save still lets the dialog
        /// close with OK.
        /// </summary>
        private void SaveConnectionString()
        {
            if (connectionStringKey != string.Empty && sqlConnection != null)
            {
                DataSet ds;
                try
                {
                    // A file that is missing or unreadable is replaced by an empty set, so the
                    // rewritten file then holds only this key.
                    ds = ConnectionStringDataStore.LoadData();
                    if (ds == null)
                        ds = ConnectionStringDataStore.CreateDataSet();
                }
                catch
                {
                    ds = ConnectionStringDataStore.CreateDataSet();
                }

                try
                {
                    // Looking up by key turns saving into an update of this key's row, and rows
                    // stored under other keys are written back unchanged.
                    DataRow row = ds.Tables[0].Rows.Find(this.connectionStringKey);
                    // The field holds the validated connection. With PersistSecurityInfo its
                    // string still contains the password, which ModifyConnectionString keeps or
                    // removes.
                    string connectionString = this.ModifyConnectionString(sqlConnection.ConnectionString);
                    if (row != null)
                    {
                        row[1] = connectionString;
                    }
                    else
                    {
                        ds.Tables[0].Rows.Add(new object[] { this.connectionStringKey, connectionString });
                    }

                    // Writes the whole data set back, replacing the previous file contents.
                    ConnectionStringDataStore.SaveData(ds);
                }
                catch		// Просто игнорируем все ошибки
                {
                }
            }
        }

        #endregion


        #region Background Processes

        #region Delegated Methods
        /// <summary>
        /// Control.Invoke needs a concrete delegate type to call GetConnectionString.
        /// </summary>
        private delegate string GetConnectionStringDelegate();
        #endregion

        #region Get Servers

        /// <summary>
        /// Runs on a pool thread and touches no controls. It blocks until the network enumeration
        /// returns its table of hosts and instances.
        /// </summary>
        private void backgroundWorkerGetServers_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            try
            {
                DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();

                // The flag is checked only after the blocking call returns. CancelAsync cannot
                // interrupt the enumeration; it only makes the completed handler discard the
                // result.
                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                // Result is set even when Cancel is set, but the completed handler never reads it
                // in that case.
                e.Result = dt;
            }
            catch (Exception)
            {
                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                // Failures are returned as the result instead of thrown, so the completed handler
                // can tell them apart by type. Only this fixed message reaches the user.
                e.Result = new Exception("Невозможно получить список серверов");
            }
        }

        private void backgroundWorkerGetServers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Each load creates a new worker, so a completion from a replaced worker is ignored by
            // this comparison. Result is not read when Cancelled is set, because reading it would
            // throw.
            if (this.backgroundWorkerGetServers == sender as BackgroundWorker && !e.Cancelled)
            {
                if (e.Result is Exception)
                {
                    // A failed load sets the flag again, so the next drop-down retries instead of
                    // showing the empty list.
                    this.reloadServersList = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;

                    ShowError(Application.ProductName, (e.Result as Exception).Message);

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                }
                else
                {
                    this.reloadServersList = false;
                    // Old items are removed even when the new table is empty, so a network with no
                    // visible servers shows an empty list.
                    this.comboBoxServers.Items.Clear();

                    DataTable dt = (DataTable)e.Result;
                    if (dt != null)
                    {
                        string comboBoxServersItem = string.Empty;

                        foreach (DataRow row in dt.Rows)
                        {
                            // Column 0 is the host and column 1 is the instance. A default
                            // instance has an empty instance name. For example, "SRV" and
                            // "SQLEXPRESS" give "SRV\SQLEXPRESS", while "SRV" and "" give "SRV".
                            comboBoxServersItem = row[0].ToString();
                            if (row[1].ToString() != string.Empty)
                                comboBoxServersItem += @"\" + row[1].ToString();
                            this.comboBoxServers.Items.Add(comboBoxServersItem);
                        }
                    }

                    // Closing and reopening shows the new items in the open list. The reload flag
                    // was cleared above, so this reopening does not start another enumeration.
                    this.comboBoxServers.DroppedDown = false;
                    this.comboBoxServers.DroppedDown = true;

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                }
            }
        }

        #endregion

        #region Get DataBases

        /// <summary>
        /// Gets the connection string through the UI thread and removes its catalog. It then opens
        /// a connection and reads the "DataBases" schema collection.
        /// </summary>
        private void backgroundWorkerGetDataBases_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;
            SqlConnection sqlConnection;
            DataTable dt = null;

            string connectionString = string.Empty;
            // DoWork runs on a pool thread and GetConnectionString reads control text. Invoke runs
            // it on the UI thread and blocks until it returns.
            if (this.InvokeRequired)
            {				
                GetConnectionStringDelegate d = new GetConnectionStringDelegate(this.GetConnectionString);
                connectionString = (string)this.Invoke(d);
            }
            else
            {
                connectionString = this.GetConnectionString();
            }

            // The catalog is cleared before listing databases, so that a typed name which does not
            // exist on the server cannot make the connection fail.
            SqlConnectionStringBuilder tcb = new SqlConnectionStringBuilder(connectionString);
            tcb.InitialCatalog = string.Empty;
            // The second builder parses the same string again, so b holds the settings of tcb,
            // with the catalog emptied.
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(tcb.ConnectionString);

            sqlConnection = new SqlConnection(b.ConnectionString);
            try
            {
                // An unreachable server or rejected credentials throw here, and the catch turns
                // that into the fixed message shown by the completed handler.
                sqlConnection.Open();
                dt = sqlConnection.GetSchema("DataBases");

                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                e.Result = dt;
            }
            catch (Exception)
            {
                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                e.Result = new Exception("Невозможно получить список баз данных");
            }
            finally
            {
                // Close runs whether Open succeeded or not, so the connection is closed again
                // before the list is returned.
                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Follows the server handler's pattern: it ignores replaced or cancelled runs, re-arms the
        /// flag on failure, and on success fills and reopens the list.
        /// </summary>
        private void backgroundWorkerGetDataBases_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.backgroundWorkerGetDataBases == sender as BackgroundWorker && !e.Cancelled)
            {
                if (e.Result is Exception)
                {
                    this.reloadDatabases = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;

                    ShowError(Application.ProductName, (e.Result as Exception).Message);

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                }
                else
                {
                    this.reloadDatabases = false;
                    this.comboBoxDataBases.Items.Clear();

                    DataTable dt = (DataTable)e.Result;
                    if (dt != null)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Column 0 of the schema table is the database name.
                            this.comboBoxDataBases.Items.Add(row[0].ToString());
                        }
                    }
                    // The list is closed and opened again so the new names show, and the cleared
                    // flag keeps this reopening from starting another fetch.
                    this.comboBoxDataBases.DroppedDown = false;
                    this.comboBoxDataBases.DroppedDown = true;

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                }
            }
        }

        #endregion

        #region Validate and Save Connection String

        /// <summary>
        /// Uses the full string, catalog and credentials included, so a database name the server
        /// does not have fails here even after the list fetch worked.
        /// </summary>
        private void backgroundWorkerValidateConnection_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = (BackgroundWorker)sender;

            string connectionString = string.Empty;
            if (this.InvokeRequired)
            {
                GetConnectionStringDelegate d = new GetConnectionStringDelegate(this.GetConnectionString);
                connectionString = (string)this.Invoke(d);
            }
            else
            {
                connectionString = this.GetConnectionString();
            }

            // A local connection distinct from the field, which is set only by the completed
            // handler when Open succeeded.
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            try
            {
                sqlConnection.Open();

                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                // The finally block closes this connection, so callers receive a closed connection
                // that carries the validated settings.
                e.Result = sqlConnection;
            }
            catch (Exception)
            {
                if (backgroundWorker.CancellationPending)
                    e.Cancel = true;

                e.Result = new Exception("Невозможно установить подключение");
            }
            finally
            {
                sqlConnection.Close();
            }
        }

        /// <summary>
        /// On failure the server items are cleared and the dialog stays open so the user can
        /// correct the input and press OK again.
        /// </summary>
        private void backgroundWorkerValidateConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.backgroundWorkerValidateConnection == sender as BackgroundWorker && !e.Cancelled)
            {
                if (e.Result is Exception)
                {
                    this.comboBoxServers.Items.Clear();
                    this.progressBar.Style = ProgressBarStyle.Blocks;

                    ShowError(Application.ProductName, (e.Result as Exception).Message);

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;
                }
                else
                {
                    // Settings are saved only after Open succeeded, and OK is set only here.
                    this.sqlConnection = e.Result as SqlConnection;
                    this.SaveConnectionString();

                    this.buttonOK.Enabled = true;
                    this.buttonRefreshServersList.Enabled = true;
                    this.comboBoxServers.Enabled = true;
                    this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
                    this.groupBoxAuth.Enabled = true;
                    this.progressBar.Style = ProgressBarStyle.Blocks;

                    // DialogResult OK is the value ShowDialog returns to the caller, and Close
                    // ends the form in either display mode.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
        }

        #endregion

        #endregion


        #region Public Members

        /// <summary>
        /// Null unless the dialog closed with OK.
        /// </summary>
        public SqlConnection SqlConnection
        {
            get
            {
                return sqlConnection;
            }
        }

		/// <summary>
		/// The getter is empty until validation succeeds. The setter only fills the controls and
		/// saves nothing.
		/// </summary>
		public string ConnectionString
		{
			// Returns the validated connection's string, which still holds the password because of
			// PersistSecurityInfo, even when the saved copy had the password removed.
			get
			{
				if (this.sqlConnection != null)
					return this.sqlConnection.ConnectionString;

				return string.Empty;
			}
			// Fills the controls the way the constructor does after loading. sqlConnection is
			// untouched, so the getter still returns the last validated string or empty.
			set
			{
				this.OnConnectionStringLoaded(value);
				this.PrepareUserInterface();
				this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
				this.comboBoxDataBases.Items.Clear();
			}
		}

        #endregion

        #region Events Handlers

        /// <summary>
        /// The database list depends on the server and the credentials, so any change to them makes
        /// the list stale.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
            this.comboBoxDataBases.Items.Clear();
            this.reloadDatabases = true;
        }

        /// <summary>
        /// Unlike the drop-down path, this does not clear the items or the server flag first. The
        /// completed handler clears the items and resets the flag on success.
        /// </summary>
        private void buttonRefreshServersList_Click(object sender, EventArgs e)
        {
            this.buttonOK.Enabled = false;
            this.buttonRefreshServersList.Enabled = false;
            this.comboBoxServers.Enabled = false;
            this.comboBoxDataBases.Enabled = false;
            this.groupBoxAuth.Enabled = false;
            this.progressBar.Style = ProgressBarStyle.Marquee;

            // A worker that is still running is simply replaced. Its completion then fails the
            // sender comparison and is ignored.
            this.backgroundWorkerGetServers = new BackgroundWorker();
            this.backgroundWorkerGetServers.WorkerSupportsCancellation = true;
            this.backgroundWorkerGetServers.DoWork += new DoWorkEventHandler(this.backgroundWorkerGetServers_DoWork);
            this.backgroundWorkerGetServers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerGetServers_RunWorkerCompleted);
            this.backgroundWorkerGetServers.RunWorkerAsync();

            // A new server list makes the current database list stale as well.
            this.reloadDatabases = true;
        }

        private void comboBoxServers_DropDown(object sender, EventArgs e)
        {
            if (this.reloadServersList)
            {
                // The flag is cleared before the worker starts, so reopening the list during a
                // load starts no second load. A failed load sets it back to true.
                this.reloadServersList = false;
                this.comboBoxServers.Items.Clear();
                this.buttonOK.Enabled = false;
                this.buttonRefreshServersList.Enabled = false;
                this.comboBoxDataBases.Enabled = false;
                this.groupBoxAuth.Enabled = false;
                this.progressBar.Style = ProgressBarStyle.Marquee;

                this.backgroundWorkerGetServers = new BackgroundWorker();
                this.backgroundWorkerGetServers.WorkerSupportsCancellation = true;
                this.backgroundWorkerGetServers.DoWork += new DoWorkEventHandler(this.backgroundWorkerGetServers_DoWork);
                this.backgroundWorkerGetServers.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerGetServers_RunWorkerCompleted);
                this.backgroundWorkerGetServers.RunWorkerAsync();
            }
        }

        /// <summary>
        /// DoWork reads the server and credentials the controls hold when the fetch starts, so the
        /// list matches those values.
        /// </summary>
        private void comboBoxDataBases_DropDown(object sender, EventArgs e)
        {
            if (this.reloadDatabases)
            {
                this.reloadDatabases = false;
                this.comboBoxDataBases.Items.Clear();
                this.buttonOK.Enabled = false;
                this.buttonRefreshServersList.Enabled = false;
                this.comboBoxServers.Enabled = false;
                this.groupBoxAuth.Enabled = false;
                this.progressBar.Style = ProgressBarStyle.Marquee;

                this.backgroundWorkerGetDataBases = new BackgroundWorker();
                this.backgroundWorkerGetDataBases.WorkerSupportsCancellation = true;
                this.backgroundWorkerGetDataBases.DoWork += new DoWorkEventHandler(this.backgroundWorkerGetDataBases_DoWork);
                this.backgroundWorkerGetDataBases.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerGetDataBases_RunWorkerCompleted);
                this.backgroundWorkerGetDataBases.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Raised by both radio buttons on each switch, once for the button losing the check and
        /// once for the one gaining it.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.PrepareUserInterface();
            this.comboBoxDataBases.Items.Clear();
            this.reloadDatabases = true;
        }

        /// <summary>
        /// KeyPreview lets the form see keys first. The Marquee style is the busy marker, and keys
        /// are swallowed while it is on.
        /// </summary>
        private void SqlConnectionDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // The marquee is set only while a background job runs and is reset to Blocks when the
            // job completes or is cancelled.
            if (this.progressBar.Style == ProgressBarStyle.Marquee)
            {
                e.SuppressKeyPress = true;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The worker runs only after the local checks pass. Until it completes, the field
            // sqlConnection keeps its previous value.
            if (this.ValidateUserInput())
            {
                this.buttonOK.Enabled = false;
                this.buttonRefreshServersList.Enabled = false;
                this.comboBoxServers.Enabled = false;
                this.comboBoxDataBases.Enabled = false;
                this.groupBoxAuth.Enabled = false;
                this.progressBar.Style = ProgressBarStyle.Marquee;

                this.backgroundWorkerValidateConnection = new BackgroundWorker();
                this.backgroundWorkerValidateConnection.WorkerSupportsCancellation = true;
                this.backgroundWorkerValidateConnection.DoWork += new DoWorkEventHandler(this.backgroundWorkerValidateConnection_DoWork);
                this.backgroundWorkerValidateConnection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerValidateConnection_RunWorkerCompleted);
                this.backgroundWorkerValidateConnection.RunWorkerAsync();
            }
            else
            {
                // None keeps the form open after a failed check.
                this.DialogResult = DialogResult.None;
            }
        }
        
        /// <summary>
        /// The button's designer DialogResult is Cancel, so a click would close the form unless the
        /// handler changes DialogResult to None.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            bool buttonCancelClick = true;

            // A first click while work is running only requests cancellation, and DialogResult
            // None below keeps the form open. A click when nothing is busy closes it with Cancel.
            if (this.backgroundWorkerGetServers != null && this.backgroundWorkerGetServers.IsBusy && !this.backgroundWorkerGetServers.CancellationPending)
            {
                this.backgroundWorkerGetServers.CancelAsync();
                // The cancelled result is discarded, so the flag is set again to make the next
                // drop-down fetch the list once more.
                this.reloadServersList = true;
                buttonCancelClick = false;
            }

            if (this.backgroundWorkerGetDataBases != null && this.backgroundWorkerGetDataBases.IsBusy && !this.backgroundWorkerGetDataBases.CancellationPending)
            {
                this.backgroundWorkerGetDataBases.CancelAsync();
                this.reloadDatabases = true;
                buttonCancelClick = false;
            }

            if (this.backgroundWorkerValidateConnection != null && this.backgroundWorkerValidateConnection.IsBusy && !this.backgroundWorkerValidateConnection.CancellationPending)
            {
                this.backgroundWorkerValidateConnection.CancelAsync();
                buttonCancelClick = false;
            }

            // Controls are enabled again at once, before the cancelled workers stop. When they do
            // stop, their completed handlers skip everything, because DoWork reports Cancelled.
            this.buttonOK.Enabled = true;
            this.buttonRefreshServersList.Enabled = true;
            this.comboBoxServers.Enabled = true;
            this.comboBoxDataBases.Enabled = this.comboBoxServers.Text.Trim() != string.Empty;
            this.groupBoxAuth.Enabled = true;
            this.progressBar.Style = ProgressBarStyle.Blocks;

            if (!buttonCancelClick)
            {
                this.DialogResult = DialogResult.None;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        #endregion


        #region Windows Forms Designer Generated Code

        /// <summary>
        /// Disposes the designer container's components before the base form runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.RadioButton winAuthRadioButton;
        private System.Windows.Forms.Label databaseNameLabel;
        private System.Windows.Forms.TextBox TextBoxPassword;
        private System.Windows.Forms.TextBox TextBoxUserName;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.RadioButton sqlAuthRadioButton;
        private System.Windows.Forms.Label serveNameLabel;
        private System.Windows.Forms.CheckBox CheckBoxSavePassword;
        private ComboBox comboBoxDataBases;
        private ComboBox comboBoxServers;
        private Button buttonRefreshServersList;
        private GroupBox groupBoxAuth;
        private ProgressBar progressBar;
        private PictureBox pictureBox1;
        private Panel panel_LoginPassword;

        /// <summary>
        /// In the designer layout Windows authentication and the save-password box both start
        /// checked. Server, user and password edits all go to TextBox_TextChanged, and KeyPreview
        /// sends keys to the form first.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlConnectionDialog));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.winAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.databaseNameLabel = new System.Windows.Forms.Label();
            this.TextBoxPassword = new System.Windows.Forms.TextBox();
            this.TextBoxUserName = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.sqlAuthRadioButton = new System.Windows.Forms.RadioButton();
            this.serveNameLabel = new System.Windows.Forms.Label();
            this.CheckBoxSavePassword = new System.Windows.Forms.CheckBox();
            this.comboBoxDataBases = new System.Windows.Forms.ComboBox();
            this.comboBoxServers = new System.Windows.Forms.ComboBox();
            this.buttonRefreshServersList = new System.Windows.Forms.Button();
            this.groupBoxAuth = new System.Windows.Forms.GroupBox();
            this.panel_LoginPassword = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBoxAuth.SuspendLayout();
            this.panel_LoginPassword.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(134, 295);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(215, 295);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // winAuthRadioButton
            // 
            this.winAuthRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.winAuthRadioButton.AutoSize = true;
            this.winAuthRadioButton.Checked = true;
            this.winAuthRadioButton.Location = new System.Drawing.Point(6, 19);
            this.winAuthRadioButton.Name = "winAuthRadioButton";
            this.winAuthRadioButton.Size = new System.Drawing.Size(232, 17);
            this.winAuthRadioButton.TabIndex = 0;
            this.winAuthRadioButton.TabStop = true;
            this.winAuthRadioButton.Text = "Интегрированная (средствами Windows)";
            this.winAuthRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // databaseNameLabel
            // 
            this.databaseNameLabel.AutoSize = true;
            this.databaseNameLabel.Location = new System.Drawing.Point(11, 271);
            this.databaseNameLabel.Name = "databaseNameLabel";
            this.databaseNameLabel.Size = new System.Drawing.Size(75, 13);
            this.databaseNameLabel.TabIndex = 5;
            this.databaseNameLabel.Text = "База данных:";
            this.databaseNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // TextBoxPassword
            // 
            this.TextBoxPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxPassword.Location = new System.Drawing.Point(115, 30);
            this.TextBoxPassword.Name = "TextBoxPassword";
            this.TextBoxPassword.PasswordChar = '*';
            this.TextBoxPassword.Size = new System.Drawing.Size(150, 20);
            this.TextBoxPassword.TabIndex = 5;
            this.TextBoxPassword.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // TextBoxUserName
            // 
            this.TextBoxUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxUserName.Location = new System.Drawing.Point(115, 4);
            this.TextBoxUserName.Name = "TextBoxUserName";
            this.TextBoxUserName.Size = new System.Drawing.Size(150, 20);
            this.TextBoxUserName.TabIndex = 3;
            this.TextBoxUserName.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(61, 33);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(48, 13);
            this.passwordLabel.TabIndex = 4;
            this.passwordLabel.Text = "Пароль:";
            this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Location = new System.Drawing.Point(3, 7);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(106, 13);
            this.userNameLabel.TabIndex = 2;
            this.userNameLabel.Text = "Имя пользователя:";
            this.userNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sqlAuthRadioButton
            // 
            this.sqlAuthRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sqlAuthRadioButton.AutoSize = true;
            this.sqlAuthRadioButton.Location = new System.Drawing.Point(6, 42);
            this.sqlAuthRadioButton.Name = "sqlAuthRadioButton";
            this.sqlAuthRadioButton.Size = new System.Drawing.Size(145, 17);
            this.sqlAuthRadioButton.TabIndex = 1;
            this.sqlAuthRadioButton.Text = "Средствами SQL Server";
            this.sqlAuthRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // serveNameLabel
            // 
            this.serveNameLabel.AutoSize = true;
            this.serveNameLabel.Location = new System.Drawing.Point(11, 95);
            this.serveNameLabel.Name = "serveNameLabel";
            this.serveNameLabel.Size = new System.Drawing.Size(47, 13);
            this.serveNameLabel.TabIndex = 1;
            this.serveNameLabel.Text = "Сервер:";
            this.serveNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // CheckBoxSavePassword
            // 
            this.CheckBoxSavePassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CheckBoxSavePassword.Checked = true;
            this.CheckBoxSavePassword.CheckState = System.Windows.Forms.CheckState.Checked;
            this.CheckBoxSavePassword.Location = new System.Drawing.Point(115, 56);
            this.CheckBoxSavePassword.Name = "CheckBoxSavePassword";
            this.CheckBoxSavePassword.Size = new System.Drawing.Size(266, 17);
            this.CheckBoxSavePassword.TabIndex = 6;
            this.CheckBoxSavePassword.Text = "Запомнить пароль";
            // 
            // comboBoxDataBases
            // 
            this.comboBoxDataBases.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxDataBases.DropDownWidth = 100;
            this.comboBoxDataBases.FormattingEnabled = true;
            this.comboBoxDataBases.Location = new System.Drawing.Point(92, 268);
            this.comboBoxDataBases.Name = "comboBoxDataBases";
            this.comboBoxDataBases.Size = new System.Drawing.Size(196, 21);
            this.comboBoxDataBases.TabIndex = 6;
            this.comboBoxDataBases.DropDown += new System.EventHandler(this.comboBoxDataBases_DropDown);
            // 
            // comboBoxServers
            // 
            this.comboBoxServers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxServers.DropDownWidth = 100;
            this.comboBoxServers.FormattingEnabled = true;
            this.comboBoxServers.Location = new System.Drawing.Point(64, 92);
            this.comboBoxServers.Name = "comboBoxServers";
            this.comboBoxServers.Size = new System.Drawing.Size(143, 21);
            this.comboBoxServers.Sorted = true;
            this.comboBoxServers.TabIndex = 2;
            this.comboBoxServers.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
            this.comboBoxServers.DropDown += new System.EventHandler(this.comboBoxServers_DropDown);
            // 
            // buttonRefreshServersList
            // 
            this.buttonRefreshServersList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefreshServersList.Location = new System.Drawing.Point(213, 90);
            this.buttonRefreshServersList.Name = "buttonRefreshServersList";
            this.buttonRefreshServersList.Size = new System.Drawing.Size(75, 23);
            this.buttonRefreshServersList.TabIndex = 3;
            this.buttonRefreshServersList.Text = "Обновить";
            this.buttonRefreshServersList.UseVisualStyleBackColor = true;
            this.buttonRefreshServersList.Click += new System.EventHandler(this.buttonRefreshServersList_Click);
            // 
            // groupBoxAuth
            // 
            this.groupBoxAuth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAuth.Controls.Add(this.panel_LoginPassword);
            this.groupBoxAuth.Controls.Add(this.winAuthRadioButton);
            this.groupBoxAuth.Controls.Add(this.sqlAuthRadioButton);
            this.groupBoxAuth.Location = new System.Drawing.Point(14, 119);
            this.groupBoxAuth.Name = "groupBoxAuth";
            this.groupBoxAuth.Size = new System.Drawing.Size(274, 139);
            this.groupBoxAuth.TabIndex = 4;
            this.groupBoxAuth.TabStop = false;
            this.groupBoxAuth.Text = "Аутентификация";
            // 
            // panel_LoginPassword
            // 
            this.panel_LoginPassword.Controls.Add(this.userNameLabel);
            this.panel_LoginPassword.Controls.Add(this.passwordLabel);
            this.panel_LoginPassword.Controls.Add(this.TextBoxPassword);
            this.panel_LoginPassword.Controls.Add(this.TextBoxUserName);
            this.panel_LoginPassword.Controls.Add(this.CheckBoxSavePassword);
            this.panel_LoginPassword.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_LoginPassword.Location = new System.Drawing.Point(3, 61);
            this.panel_LoginPassword.Name = "panel_LoginPassword";
            this.panel_LoginPassword.Size = new System.Drawing.Size(268, 75);
            this.panel_LoginPassword.TabIndex = 7;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressBar.Location = new System.Drawing.Point(0, 60);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(300, 10);
            this.progressBar.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(300, 60);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // SqlConnectionDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(300, 330);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.groupBoxAuth);
            this.Controls.Add(this.buttonRefreshServersList);
            this.Controls.Add(this.comboBoxServers);
            this.Controls.Add(this.comboBoxDataBases);
            this.Controls.Add(this.databaseNameLabel);
            this.Controls.Add(this.serveNameLabel);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlConnectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Соединение с SQL Server";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SqlConnectionDialog_KeyDown);
            this.groupBoxAuth.ResumeLayout(false);
            this.groupBoxAuth.PerformLayout();
            this.panel_LoginPassword.ResumeLayout(false);
            this.panel_LoginPassword.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion


        #region Connection String Data Store

		/// <summary>
		/// Static helpers that keep a two-column key/value table in an encrypted file per Windows
		/// user. The file is encrypted through DataProtection with the user store, and the private
		/// constructor prevents instances.
		/// </summary>
		internal class ConnectionStringDataStore
		{
			private const string FILE_NAME_TEMPLATE = @"CS.{0}.config";

			private ConnectionStringDataStore()
			{
			}
			
			/// <summary>
			/// Serialises the whole set to XML in memory, encrypts the bytes and overwrites the
			/// file. Write errors propagate to the caller, and the dialog ignores them.
			/// </summary>
			public static void SaveData(DataSet data)
			{
				MemoryStream memoryStream = new MemoryStream();
				data.WriteXml(memoryStream);
				
				DataProtection DP = new DataProtection(ProtectedDataStore.UserStore);
				byte[] Buffer = DP.Encrypt(memoryStream.ToArray());

				FileStream fileStream = null;
				// There is one file per Windows user name, in the application folder. For example,
				// the user "user1" gets "CS.user1.config". FileMode.Create overwrites the whole
				// file.
				string fileName = Application.StartupPath + @"\" + string.Format(FILE_NAME_TEMPLATE, Environment.UserName);
				try
				{
					fileStream = new FileStream(fileName, FileMode.Create);
					fileStream.Write(Buffer, 0, Buffer.Length);
				}
				finally
				{
					if (fileStream != null)
						fileStream.Close();
				}
			}
			
			/// <summary>
			/// Reads the whole file, decrypts it and loads the XML into a fresh schema. Read and
			/// decrypt errors propagate: LoadConnectionString then keeps its defaults, and
			/// SaveConnectionString starts from an empty set.
			/// </summary>
			public static DataSet LoadData()
			{
				DataProtection DP = new DataProtection(ProtectedDataStore.UserStore);
				string fileName = Application.StartupPath + @"\" + string.Format(FILE_NAME_TEMPLATE, Environment.UserName);
				// A missing file yields null, and callers treat null as no stored settings.
				if (!File.Exists(fileName))
					return null;
				
				FileStream fileStream	= null;
				byte[] dataBytes		= null;
				try
				{
					fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
					dataBytes = new byte[fileStream.Length];
					fileStream.Read(dataBytes, 0, (int)fileStream.Length);
				}
				finally
				{
					if (fileStream != null)
						fileStream.Close();
				}

				MemoryStream memoryStream = null;
				// The schema is created before ReadXml, so the key column stays the primary key
				// and Find works.
				DataSet dataSet = ConnectionStringDataStore.CreateDataSet();
				try
				{
					memoryStream = new MemoryStream(DP.Decrypt(dataBytes));
					dataSet.ReadXml(memoryStream);
				}
				finally
				{
					if (memoryStream != null)
						memoryStream.Close();
				}
				return dataSet;
			}

	        /// <summary>
	        /// Because "key" is the primary key, adding a second row with the same key throws, so
	        /// SaveConnectionString calls Find before Add.
	        /// </summary>
	        public static DataSet CreateDataSet()
	        {
				// Stored files use these element names. After renaming them, old rows no longer
				// load into this table.
				DataSet csoDataSet = new DataSet("ConnectionSettings");
				DataTable csoDataTable = csoDataSet.Tables.Add("CS");
				csoDataTable.PrimaryKey = new DataColumn[] {
					csoDataTable.Columns.Add("key")
				};
				// Column order is fixed: index 0 is the key and index 1 is the value.
				csoDataTable.Columns.Add("value");
	            return csoDataSet;
	        }
		}

        #endregion
    }
}
