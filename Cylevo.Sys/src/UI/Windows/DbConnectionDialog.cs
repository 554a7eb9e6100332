/*
 * Base dialog that checks a database connection in the background before accepting OK, and
 * remembers the accepted connection string under a key. Derived dialogs supply the connection and
 * schema provider through virtual methods and react through the On... hooks. Validation and
 * catalog listing each run through a delegate's BeginInvoke. The callback ends the call, drops the
 * result if the delegate field no longer holds that call, and marshals to the UI thread with
 * Invoke. Neither operation starts while the other runs, and controls stay locked during either.
 * Stored strings live in an encrypted per-user file as a one-table DataSet keyed by the connection
 * string key.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using Cylevo.Sys.Data;
using Cylevo.Sys.Security;
using Cylevo.Sys.UI.Windows.Resources;

namespace Cylevo.Sys.UI.Windows
{
	public class DbConnectionDialog : Cylevo.Sys.UI.Windows.DialogBase
	{
		#region Constants

		protected const string CONNECTION_STRING_SECTION_NAME = "ConnectionStringSection";

		#endregion

		#region Members

		private System.Windows.Forms.PictureBox keysPictureBox;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Extra validators, run only after the default validator passes.
		/// </summary>
		private DbConnectionValidatorCollection validators = null;
		/// <summary>
		/// The pending validation call. Callbacks compare against it, so setting it to null or
		/// replacing it discards the earlier call's result.
		/// </summary>
		private ValidateConnectionDelegate validateConnectionDelegate = null;
		private FillCatalogListDelegate fillCatalogListDelegate = null;
		/// <summary>
		/// Busy flags; both start methods return early while either one is set.
		/// </summary>
		private bool isValidatingConnection = false;
		private bool isFillingCatalogList = false;
		private bool isValidatedConnection = false;
		/// <summary>
		/// Set on the worker by FillCatalogList and read on the UI thread to choose between the
		/// result hook and the error box.
		/// </summary>
		private Exception fillDatabasesNamesException = null;
		private DefaultConnectionValidator defaultConnectionValidator = null;
		/// <summary>
		/// Errors from the last validation, filled on the worker under lock(this) and joined into
		/// the error message.
		/// </summary>
		private ArrayList exceptions = null;
		/// <summary>
		/// The connection that passed validation, exposed through DBConnection only while
		/// DialogResult is OK.
		/// </summary>
		private IDbConnection validatedConection = null;
		/// <summary>
		/// Trimmed key; when empty, nothing is loaded or saved.
		/// </summary>
		private string connectionStringKey = null;

		#endregion

		#region Constructors

		public DbConnectionDialog (string key) 
		{
			InitializeComponent ();

			// key must not be null, since Trim is called on it.
			this.connectionStringKey = key.Trim();

			SetDefaultParameters ();
		}

		public DbConnectionDialog () : this (string.Empty)
		{
		}
		
		#endregion

		#region Abstract methods

		/// <summary>
		/// The base returns null. If AcquireCatalogList runs with that, FillCatalogListRecurs fails
		/// on the null provider and the error box is shown.
		/// </summary>
		protected virtual DataSchemaProvider CreateDataSourceSchemaProvider ()
		{
			return null;
		}

		/// <summary>
		/// Called on the UI thread. The returned connection is validated on a worker and, if it
		/// passes, becomes DBConnection.
		/// </summary>
		protected virtual IDbConnection CreateDBConnection ()
		{
			return null;
		}

		protected virtual void OnCatalogListAcquired (string[] result)
		{
		}

		protected virtual void OnConnectionValidated ()
		{
		}

		/// <summary>
		/// Called when a background operation starts, and UnlockControls when it ends or is
		/// cancelled; the base only toggles the OK button.
		/// </summary>
		protected virtual void LockControls ()
		{
			EnableOkButton = false;
		}

		protected virtual void UnlockControls ()
		{
			EnableOkButton = true;
		}

		protected virtual void ShowError (string caption, string message)
		{
			MessageBox.Show (this, message, caption, MessageBoxButtons.OK, 
							 MessageBoxIcon.Exclamation);
		}

		public virtual void ClearUserInput ()
		{
		}

		protected  virtual void OnConnectionStringLoaded (string connectionString)
		{
		}

		protected virtual string ModifyConnectionString (string connectionString) 
		{
			return connectionString;
		}

		#endregion

		#region Overriden methods

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Leaving with any result other than OK while work runs cancels that work and keeps the
		/// dialog open. OK before validation starts validation if ValidateUserInput passes, and the
		/// dialog stays open either way; the outcome arrives in OnConnectionValidatedCore. OK after
		/// validation resets the state and saves the string.
		/// </summary>
		protected override void OnClosing (DialogClosingEventArgs e)
		{
			base.OnClosing (e);

			bool cancel = false;

			if (this.DialogResult != DialogResult.OK)
			{
				if (isFillingCatalogList)
				{
					CancelAcquireCatalogList ();
					cancel = true;
				}
				else if (isValidatingConnection)
				{
					CancelValidateConnection ();
					cancel = true;
				}
			}
			else if (!isValidatedConnection)
			{
				if (ValidateUserInput ())
					ValidateConnectionAsync ();
				cancel = true;
			}
			else
			{
				// SaveConnectionString depends on DialogResult and the stored connection, not on
				// the flags reset here.
				SetDefaultParameters ();
				SaveConnectionString ();
			}

			e.Cancel = cancel;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			LoadConnectionString ();
		}
	
		#endregion

		#region Public methods

		/// <summary>
		/// Feeds the same hook as a string loaded from the file.
		/// </summary>
		public void SetConnectionString (string connectionString)
		{
			OnConnectionStringLoaded (connectionString);
		}

		#endregion

		#region Private methods

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbConnectionDialog));
			this.keysPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.keysPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(139, 289);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(221, 289);
			// 
			// keysPictureBox
			// 
			this.keysPictureBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
			this.keysPictureBox.BackColor = System.Drawing.SystemColors.Window;
			this.keysPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("keysPictureBox.Image")));
			this.keysPictureBox.InitialImage = (System.Drawing.Image)null;
			this.keysPictureBox.Location = new System.Drawing.Point(0, 0);
			this.keysPictureBox.Name = "keysPictureBox";
			this.keysPictureBox.Size = new System.Drawing.Size(306, 65);
			this.keysPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.keysPictureBox.TabIndex = 0;
			this.keysPictureBox.TabStop = false;
			// 
			// DbConnectionDialog
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(306, 322);
			this.Controls.Add(this.keysPictureBox);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DbConnectionDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Соединение с базой данных";
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.btnApply, 0);
			this.Controls.SetChildIndex(this.keysPictureBox, 0);
			((System.ComponentModel.ISupportInitialize)(this.keysPictureBox)).EndInit();
			this.ResumeLayout(false);

		}

		private void SetDefaultParameters ()
		{
			fillDatabasesNamesException = null;
			isValidatingConnection = false;
			isFillingCatalogList = false;
			isValidatedConnection = false;

			if (validators == null)
				validators = new DbConnectionValidatorCollection ();
			if (exceptions == null)
				exceptions = new ArrayList ();
			if (defaultConnectionValidator == null)
				defaultConnectionValidator = new DefaultConnectionValidator ();
		}

		/// <summary>
		/// Runs on a worker thread. Errors are cleared first so only this run's errors are
		/// reported. If the default validator fails the others are skipped; otherwise every
		/// validator runs and all their errors are collected.
		/// </summary>
		private bool ValidateConnection (IDbConnection connection)
		{
			bool result = true;
			
			lock (this)
			{
				exceptions.Clear ();
				if (!defaultConnectionValidator.Validate (connection))
				{
					exceptions.AddRange (defaultConnectionValidator.GetErrors ());
					result = false;
				}
				else
				{
					foreach (IDbConnectionValidator validator in validators)
					{
						if (!validator.Validate (connection))
						{
							exceptions.AddRange (validator.GetErrors ());
							result = false;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Runs on a worker thread. Any exception is stored in fillDatabasesNamesException and an
		/// empty array is returned, so the callback can tell a failure from an empty list.
		/// </summary>
		private string[] FillCatalogList (DataSchemaProvider dataSchemaProvider)
		{
			string[] result;
			ArrayList list = new ArrayList ();

			lock (this)
			{
				try
				{
					FillCatalogListRecurs (dataSchemaProvider, list);
					result = (string[])list.ToArray (typeof(string));
					this.fillDatabasesNamesException = null;
				}
				catch (Exception ex)
				{
					this.fillDatabasesNamesException = ex;
					result = new string[] {};
				}
			}

			return result;
		}

		/// <summary>
		/// Depth-first, parent before children, collecting names of Catalog nodes; a server node
		/// with catalog children A and B yields [A, B].
		/// </summary>
		private void FillCatalogListRecurs (DataSchemaProvider dataSchemaProvider, ArrayList databases)
		{
			if (dataSchemaProvider.DataSchemaType == DataSchemaType.Catalog)
				databases.Add (dataSchemaProvider.Name);

			for (int i = 0; i < dataSchemaProvider.Count; i++)
				FillCatalogListRecurs (dataSchemaProvider.GetChildSchema (i), databases);
		}

		/// <summary>
		/// Called from OnLoad and from the key setter. A missing file, an unreadable file, a
		/// missing row or an empty value all leave the inputs untouched.
		/// </summary>
		private void LoadConnectionString ()
		{
			if (connectionStringKey != string.Empty)
			{
				DataSet data = null;
				try
				{
					data = ConnectionStringDataStore.LoadData ();
				}
				catch
				{
					return;
				}

				if (data != null)
				{
					// Find works because CreateDataSet makes column "key" the primary key; column
					// 1 holds the value.
					DataRow row = data.Tables[0].Rows.Find (new object[] {connectionStringKey});
					if (row != null && row[1].ToString() != string.Empty)
						OnConnectionStringLoaded (row[1].ToString());
				}
			}
		}

		private void SaveConnectionString ()
		{
			// DBConnection is non-null only when DialogResult is OK and a validated connection was
			// stored.
			if (this.connectionStringKey != string.Empty && DBConnection != null)
			{
				DataSet data = null;

				try
				{
					data = ConnectionStringDataStore.LoadData ();

					// A missing or unreadable file is replaced by an empty data set, so saving
					// overwrites a file that could not be read.
					if (data == null)
						data = ConnectionStringDataStore.CreateDataSet();
				}
				catch
				{
					data = ConnectionStringDataStore.CreateDataSet();
				}

				try
				{
					DataRow row = data.Tables[0].Rows.Find (connectionStringKey);
					// An existing row is updated in place, and a new key adds a row; any error
					// while saving is ignored.
					string connectionString = ModifyConnectionString (DBConnection.ConnectionString);

					if (row != null)
						row[1] = connectionString;
					else
						data.Tables[0].Rows.Add (new object[] {connectionStringKey, connectionString});

					ConnectionStringDataStore.SaveData (data);
				}
				catch
				{
				}
			}
		}

		[OneWay ()]
		private void ValidateConnectionCallBack (IAsyncResult ar)
		{
			// обработка результата
			ValidateConnectionDelegate caller = (ValidateConnectionDelegate)((AsyncResult)ar).AsyncDelegate;
			// EndInvoke is called even for cancelled or replaced calls; the result is then dropped
			// unless this call is still the current one.
			bool result = caller.EndInvoke (ar);
			if (caller != validateConnectionDelegate)
				return;
			//
			// сама обработка результата
			// 
			if (this.InvokeRequired)
			{
				// Invoke takes args as its parameter array. Its single element is the pair
				// (result, connection), because the WaitCallback handler takes one object. The
				// connection comes from AsyncState, the state passed to BeginInvoke.
				object[] args = new object[1];
				object[] states = new object[2];
				states[0] = result;
				states[1] = ar.AsyncState;
				args[0] = states;

				WaitCallback del = new WaitCallback (this.OnConnectionValidatedCore);
				try
				{
					this.Invoke (del, args);
				}
				catch (Exception error)
				{
					// Errors from Invoke, for example when the form's handle no longer exists, are
					// shown in a message box instead of escaping on the worker thread.
					MessageBox.Show (error.Message);
				}
			}
			else
				OnConnectionValidatedCore (new object[] {result, ar.AsyncState});
		}

		/// <summary>
		/// Runs on the UI thread. On success it sets the validated flag and DialogResult OK and
		/// hides the dialog. On failure, DialogResult None keeps the dialog open and the collected
		/// errors are shown one per line.
		/// </summary>
		private void OnConnectionValidatedCore (object result)
		{
			isValidatingConnection = false;
			UnlockControls ();
			object[] states = (object[])result;

			if ((bool)states[0])
			{
				OnConnectionValidated ();
				this.isValidatedConnection = true;
				this.DialogResult = DialogResult.OK;

				validatedConection = (IDbConnection)states[1];
				Hide ();
			}
			else
			{
				DialogResult = DialogResult.None;
				validatedConection = null;
				string message = string.Empty;
				foreach (Exception e in this.exceptions)
				{
					message += e.Message + Environment.NewLine;
				}
				ShowError (	Exceptions.Str_DbConnectionDialog_ConnectionErrorCaption,
							Exceptions.Str_DbConnectionDialog_ConnectionErrorText +
							Environment.NewLine +
							message);
			}
		}

		private void ValidateConnectionAsync ()
		{
			if (isFillingCatalogList || isValidatingConnection)
				return;

			isValidatingConnection = true;
			LockControls ();

			validateConnectionDelegate = new ValidateConnectionDelegate (this.ValidateConnection);

			AsyncCallback callBack = new AsyncCallback (this.ValidateConnectionCallBack);
			IDbConnection connection = CreateDBConnection ();
			// The connection is passed both as the argument and as the async state, so the
			// callback keeps the same object that was validated.
			validateConnectionDelegate.BeginInvoke (connection , callBack, connection);
		}

		/// <summary>
		/// Only drops the delegate reference; the worker keeps running. Its callback then ends the
		/// call and drops the result.
		/// </summary>
		private void CancelValidateConnection ()
		{
			validateConnectionDelegate = null;
			isValidatingConnection = false;
			UnlockControls ();
		}

		[OneWay()]
		private void FillCatalogListCallBack (IAsyncResult ar)
		{
			FillCatalogListDelegate caller = (FillCatalogListDelegate)((AsyncResult)ar).AsyncDelegate;
			string[] result = caller.EndInvoke (ar);
			// Same discard rule as for validation, but here an exception from Invoke is not
			// caught.
			if (caller != fillCatalogListDelegate)
				return;

			// обработка результата.
			if (this.InvokeRequired)
			{
				object[] args = new object[1];
				args[0] = result;

				//Выполняет указанный делегат в потоке того же контекста, что и поток, в котором был вызван.
				WaitCallback del = new WaitCallback(this.OnCatalogListAcquiredCore);
				this.Invoke(del, args);
			}
			else
				OnCatalogListAcquiredCore (result);
		}

		/// <summary>
		/// Runs on the UI thread; the list reaches the hook only when the worker stored no
		/// exception.
		/// </summary>
		private void OnCatalogListAcquiredCore (object result)
		{
			isFillingCatalogList = false;
			UnlockControls ();

			if (fillDatabasesNamesException == null)
			{
				OnCatalogListAcquired ((string[])result);
			}
			else
			{
				ShowError (	Exceptions.Str_DbConnectionDialog_ConnectionErrorCaption,
							Exceptions.Str_DbConnectionDialog_ConnectionErrorText +
							fillDatabasesNamesException.Message);
			}
		}

		/// <summary>
		/// Entry point for derived dialogs. The schema provider is created on the UI thread before
		/// the worker starts, and no async state is passed.
		/// </summary>
		protected void AcquireCatalogList ()
		{
			if (isFillingCatalogList || isValidatingConnection)
				return;

			isFillingCatalogList = true;
			LockControls ();

			fillCatalogListDelegate = new FillCatalogListDelegate (this.FillCatalogList);

			AsyncCallback callBack = new AsyncCallback (this.FillCatalogListCallBack);
			fillCatalogListDelegate.BeginInvoke (CreateDataSourceSchemaProvider(), callBack, null);
		}

		/// <summary>
		/// Drops the delegate so the callback discards the list when it arrives; the worker itself
		/// keeps running.
		/// </summary>
		protected void CancelAcquireCatalogList ()
		{
			this.fillCatalogListDelegate = null;
			isFillingCatalogList = false;
			UnlockControls ();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Null unless DialogResult is OK, so nothing is returned after Cancel.
		/// </summary>
		public IDbConnection DBConnection
		{
			get
			{
				if (this.DialogResult == DialogResult.OK)
					return this.validatedConection;

				return null;
			}
		}

		public DbConnectionValidatorCollection Validators
		{
			get
			{
				return validators;
			}
		}

		protected bool IsValidatingConnection
		{
			get
			{
				return isValidatingConnection;
			}
		}

		protected bool IsFillingCatalogList
		{
			get
			{
				return isFillingCatalogList;
			}
		}

		public string ConnectionStringKey
		{
			// Setting the key reloads at once, so OnConnectionStringLoaded can run before the form
			// is shown; a null value throws on Trim.
			set
			{
				connectionStringKey = value.Trim();

				LoadConnectionString ();
			}
			get
			{
				return connectionStringKey;
			}
		}

		#endregion

		#region Nested delegates

		private delegate bool ValidateConnectionDelegate (IDbConnection connection);
		private delegate string[] FillCatalogListDelegate (DataSchemaProvider dataSchemaProvider);
		
		#endregion

		#region Nested ConnectionStringDataStore class

		/// <summary>
		/// Static helpers for the per-user connection string file; the private constructor prevents
		/// instances.
		/// </summary>
		internal class ConnectionStringDataStore
		{
			#region Constants

			/// <summary>
			/// Filled with the Windows user name, giving CS.&lt;user&gt;.config in the
			/// application's startup folder.
			/// </summary>
			private const string FILE_NAME_TEMPLATE = "CS.{0}.config";

			#endregion

			#region Constructors

			private ConnectionStringDataStore ()
			{
			}

			#endregion

			#region Methods

			/// <summary>
			/// Writes the data set as XML, encrypts the bytes and replaces the whole file, since
			/// FileMode.Create truncates an existing one.
			/// </summary>
			public static void SaveData (DataSet data)
			{
				MemoryStream mStream = new MemoryStream ();
				data.WriteXml (mStream);
				
				// Uses user-store protection, so only the account that wrote the file can decrypt it.
				DataProtection dataProtection = new DataProtection (ProtectedDataStore.UserStore);
				byte[] protectedStream = dataProtection.Encrypt (mStream.ToArray());
				
				FileStream fStream = null;
				string fileName = Application.StartupPath + 
								  @"\" + 
								  String.Format (FILE_NAME_TEMPLATE, Environment.UserName);
			
				try
				{
					fStream = new FileStream (fileName, FileMode.Create);
					fStream.Write (protectedStream, 0, protectedStream.Length);
				}
				finally
				{
					if (fStream != null)
						fStream.Close ();
				}
			}

			public static DataSet LoadData ()
			{
				DataProtection dataProtection = new DataProtection (ProtectedDataStore.UserStore);
				string fileName = Application.StartupPath + 
								  @"\" + 
								  String.Format (FILE_NAME_TEMPLATE, Environment.UserName);
			
				if (!File.Exists (fileName))
					return null;

				FileStream fStream = null;
				byte[] buff = null;

				try
				{
					fStream = new FileStream (fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
					buff = new byte[fStream.Length];
					// Reads the whole file in a single call sized to its length.
					fStream.Read (buff, 0, (int)fStream.Length);
				}
				finally
				{
					if (fStream != null)
						fStream.Close ();
				}

				MemoryStream mStream = null;
				// Reading into the schema from CreateDataSet keeps the primary key that Rows.Find
				// needs. Decryption or XML errors propagate to the caller.
				DataSet result = CreateDataSet ();

				try
				{
					mStream = new MemoryStream (dataProtection.Decrypt (buff));
					result.ReadXml (mStream);
				}
				finally
				{
					if (mStream != null)
						mStream.Close ();
				}

				return result;
			}

			/// <summary>
			/// One table "CS" with primary-key column "key" at index 0 and "value" at index 1;
			/// callers access rows by these indexes.
			/// </summary>
			public static DataSet CreateDataSet ()
			{
				DataSet result = new DataSet ("ConnectionSettings");
				DataTable table = result.Tables.Add ("CS");
				DataColumn column = table.Columns.Add ("key");
				table.PrimaryKey = new DataColumn[] { column };
				table.Columns.Add ("value");
				return result;
			}

			#endregion
		}

		#endregion
	}
}
