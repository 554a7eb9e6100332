/*
 * Provides a file-choosing panel for a connection dialog. The path text box and Browse button open
 * the standard open or save dialog depending on Mode. A list-and-tree browser walks local folders
 * and, through CompEnum and ShareCollection, network domains, computers and their disk shares.
 * FillFiles handles folders, while FillDomainNames, FillWorkstationsAtDomain and
 * FillNetworkComputerFolders handle network levels; each one refills the list view, records the
 * new position in isNetworkPath, networkDomainName, networkComputerName and currentDirectoryInfo,
 * and then calls FillPlaces_TreeComboBox to rebuild the drop-down tree from that state. A static
 * selectedPath carries the last listed folder into the next instance, and ConnectionString and
 * Done read the chosen path from the text box.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Cylevo.Sys.IO.Networking;
using Cylevo.Sys.UI.Windows.Resources;

namespace Cylevo.Sys.UI.Windows
{
	public class FileConnectionUserControl : UserControl, IConnectionUserControl
	{
		/// <summary>
		/// Indexes into imageList, used by both the list view and the tree drop-down; they must
		/// match the key order set in InitializeComponent.
		/// </summary>
		private const int IMAGE_INDEX_DIRECTORY = 0;
		private const int IMAGE_INDEX_FILE = 2;
		private const int IMAGE_INDEX_DISK = 3;
		private const int IMAGE_INDEX_OKRUZHENIE = 4;
		private const int IMAGE_INDEX_DOMAIN = 5;
		private const int IMAGE_INDEX_WORKSTATION = 6;
		private const int IMAGE_INDEX_ITMFILE = 7;
		/// <summary>
		/// Compared with Sv101_type of a double-clicked network entry: a match means a domain or
		/// workgroup whose workstations are listed next, and anything else is treated as a computer
		/// whose shares are listed.
		/// </summary>
		private const int COMPUTERTYPE_DOMAIN = unchecked((int)0x80001008);
		private const int COMPUTERTYPE_WORKGROUP = unchecked((int)0x80001000);
		/// <summary>
		/// Used both as the text and as the Tag of the root network node;
		/// treeComboBox_Directory_ValueChanged recognises that node by comparing its Tag with this
		/// same constant.
		/// </summary>
		private const string MY_NETWORK_ENVIRONMENT = "Мое сетевое окружение";
		/// <summary>
		/// True while a network level or a UNC folder is shown; FillFiles clears it only for a
		/// folder path that does not start with two backslashes.
		/// </summary>
		private bool isNetworkPath = false;
		/// <summary>
		/// Set while the tree or the filter combo box is filled by code, so their change handlers
		/// do not start navigation in the middle of a rebuild.
		/// </summary>
		private bool refreshing = false;
		/// <summary>
		/// Static, so it is shared by every instance in the process; FillFiles writes it after each
		/// successful listing and the constructor reopens it if it still exists.
		/// </summary>
		private static string selectedPath = String.Empty;
		/// <summary>
		/// Null while a domain list, a workstation list or a share list is shown; Refresh, the
		/// up-level button and the tree builder branch on this.
		/// </summary>
		private DirectoryInfo currentDirectoryInfo;
		/// <summary>
		/// Selects the open or the save dialog in button_Browse_Click; Done takes its mode as an
		/// argument and does not read this field.
		/// </summary>
		private ConnectionDialog.Mode mode;

		#region UI
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton toolStripButton_PrevLevel;
		private System.Windows.Forms.ToolStripButton toolStripButton_Delete;
		private System.Windows.Forms.ToolStripButton toolStripButton_CreateNewFolder;
		private System.IO.FileSystemWatcher fileSystemWatcher;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.Button button_Browse;
		private System.Windows.Forms.TextBox textBox_ConnectionString;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		/// <summary>
		/// Created at field initialisation instead of in InitializeComponent, so the constructor
		/// configures it and adds it to the toolbar by hand.
		/// </summary>
		private Cylevo.Sys.UI.Windows.Controls.TreeComboBoxStripItem tsiTreeComboBox_Directory = new Cylevo.Sys.UI.Windows.Controls.TreeComboBoxStripItem();
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ComboBox comboBox_Filter;
		#endregion

		#region CachedData
		/// <summary>
		/// With isNetworkPath these give the network position: both empty means the domain list, a
		/// domain alone means its workstation list, and a computer name means its share list or a
		/// folder below it.
		/// </summary>
		private string networkDomainName = string.Empty;
		private string networkComputerName = string.Empty;

		/// <summary>
		/// Filter in the pipe-separated "name|mask|name|mask" form of the file dialogs; GetMaskFrom
		/// splits it into Mask entries.
		/// </summary>
		private string filter = string.Empty;
		private string defaultExtention = string.Empty;
		#endregion

		#region Constructor

		public FileConnectionUserControl()
		{
			// Must run first, because the tree item setup below uses imageList and toolStrip.
			InitializeComponent();

			this.tsiTreeComboBox_Directory.Control.Hover = true;
			this.tsiTreeComboBox_Directory.Name = "tsiTreeComboBox_Directory";
			this.tsiTreeComboBox_Directory.Control.ReadOnly = true;
			this.tsiTreeComboBox_Directory.Control.Size = new System.Drawing.Size(228, 20);
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.ImageIndex = 0;
			// Sharing the list view's image list lets the IMAGE_INDEX constants serve the tree
			// nodes as well.
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.ImageList = this.imageList;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.LineColor = System.Drawing.Color.Empty;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.Location = new System.Drawing.Point(0, 0);
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.Name = "";
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedImageIndex = 0;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.ShowPlusMinus = false;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.ShowRootLines = false;
			this.tsiTreeComboBox_Directory.Control.TreeDropDown.TabIndex = 0;
			this.tsiTreeComboBox_Directory.Control.ValueChanged += new System.EventHandler(this.treeComboBox_Directory_ValueChanged);
			// Index 1 puts the tree combo box right after the "Папка:" label and before the
			// separator and buttons.
			this.toolStrip.Items.Insert(1, this.tsiTreeComboBox_Directory);

			// Reopens the folder from the last session if it still exists, and otherwise starts in
			// the Personal folder; FillFiles then lists it and builds the tree.
			if (FileConnectionUserControl.selectedPath != string.Empty && Directory.Exists(FileConnectionUserControl.selectedPath) == true)
			{
				this.currentDirectoryInfo = new DirectoryInfo(FileConnectionUserControl.selectedPath);
			}
			else
			{
				this.currentDirectoryInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			}
			this.FillFiles(this.currentDirectoryInfo);
		}

		#endregion

		#region Event

		public event System.EventHandler Accept;

		#endregion

		#region Code
		/// <summary>
		/// Compares the first three characters, case-insensitively, with each logical drive root:
		/// "c:\data\a.txt" gives "c:\" and matches "C:\", while "\\srv\x" gives "\\s" and matches
		/// none. Null or shorter than three characters returns false.
		/// </summary>
		public bool IsLocalFilePathValid(string fullFileName)
		{
			if (fullFileName == null || fullFileName.Length < 3)
			{
				return false;
			}
			string strPath = fullFileName.Substring(0, 3);
			bool bLocalPath = false;
			foreach (string strLogicalDrive in Directory.GetLogicalDrives())
			{
				if (strPath.ToLower() == strLogicalDrive.ToLower())
				{
					bLocalPath = true;
					break;
				}
			}

			return bLocalPath;
		}

		/// <summary>
		/// Заполняет listView именами доменов сети. 
		/// </summary>
		private void FillDomainNames()
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.listView.BeginUpdate();
				this.listView.Items.Clear();

				// A null domain together with SV_TYPE_DOMAIN_ENUM asks for the domains themselves;
				// each item keeps its NetworkComputers entry in Tag so a double-click can read its
				// type.
				CompEnum compEnum = new CompEnum(CompEnum.ServerType.SV_TYPE_DOMAIN_ENUM, null);
				for (int i = 0; i <= compEnum.Length - 1; i++)
				{
					CompEnum.NetworkComputers networkComputer = compEnum[i];
					ListViewItem newItem = new ListViewItem(networkComputer.Name);
					newItem.Tag = networkComputer;
					newItem.ImageIndex = IMAGE_INDEX_DOMAIN;
					this.listView.Items.Add(newItem);
				}

				this.listView.EndUpdate();
				// Moves to the root network level: both names are cleared and there is no current
				// folder, so the tree rebuild selects the root network node.
				this.isNetworkPath = true;
				this.networkDomainName = string.Empty;
				this.networkComputerName = string.Empty;
				this.currentDirectoryInfo = null;
				this.FillPlaces_TreeComboBox();
			}
			finally
			{
				// Refresh in finally updates the toolbar buttons and restores the cursor even if
				// the enumeration throws; the exception itself still reaches the caller.
				this.Refresh();
				this.Cursor = Cursors.Default;
			}
		}
		/// <summary>
		/// Заполняет listView именами компьютеров в домене domainName.
		/// </summary>
		/// <param name="domainName">Имя домена.</param>
		private void FillWorkstationsAtDomain(string domainName)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.listView.BeginUpdate();
				this.listView.Items.Clear();

				// Lists workstations of the given domain; the Tag again holds the NetworkComputers
				// entry for double-click handling.
				CompEnum compEnum = new CompEnum(CompEnum.ServerType.SV_TYPE_WORKSTATION, domainName);
				for (int i = 0; i <= compEnum.Length - 1; i++)
				{
					CompEnum.NetworkComputers networkComputer = compEnum[i];
					ListViewItem newItem = new ListViewItem(networkComputer.Name);
					newItem.Tag = networkComputer;
					newItem.ImageIndex = IMAGE_INDEX_WORKSTATION;
					this.listView.Items.Add(newItem);
				}
				this.isNetworkPath = true;
				// Records the domain and clears the computer, so the up-level button from here
				// goes back to the domain list.
				this.networkDomainName = domainName;
				this.networkComputerName = string.Empty;
				this.currentDirectoryInfo = null;
				this.FillPlaces_TreeComboBox();
			}
			finally
			{
				this.listView.EndUpdate();
				this.Refresh();
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Заполняет listView именами ресурсов компьютера networkComputer.
		/// </summary>
		/// <param name="networkComputer">Имя компьютера.</param>
		private void FillNetworkComputerFolders(string networkComputer)
		{
			// If the computer reports no shares, a message is shown and the method returns before
			// touching the list or the navigation state.
			Cylevo.Sys.IO.Networking.ShareCollection shareCollection = new Cylevo.Sys.IO.Networking.ShareCollection(networkComputer);
			if (shareCollection.Count == 0)
			{
				MessageBox.Show(string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_NetworkPathNotFound, networkComputer, Environment.NewLine),
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			this.listView.BeginUpdate();
			this.listView.Items.Clear();

			string directoryName = string.Empty;
			System.Collections.ArrayList sortedList = new System.Collections.ArrayList();
			foreach (Share share in shareCollection)
			{
				// Only disk-tree shares that have a Root are kept, and the wwwroot$ and print$
				// shares are dropped by a case-insensitive name check.
				if (share.ShareType == ShareType.STYPE_DISKTREE && share.Root != null)
				{
					directoryName = share.Root.Name;
					if (directoryName.ToLower() != "wwwroot$" && directoryName.ToLower() != "print$")
					{
						sortedList.Add(share);
					}
				}
			}
			// ArrayList.Sort orders the shares by each element's own IComparable implementation.
			sortedList.Sort();

			foreach (Share share in sortedList)
			{
				directoryName = share.Root.Name;
				ListViewItem newItem = new ListViewItem(directoryName);
				// The double-click handler reads this Tag as a FileSystemInfo, so opening a share
				// goes through FillFiles like a normal folder.
				newItem.Tag = share.Root;
				newItem.ImageIndex = IMAGE_INDEX_DIRECTORY;
				this.listView.Items.Add(newItem);
			}
			this.listView.EndUpdate();

			this.isNetworkPath = true;
			// networkDomainName is left unchanged, so a computer reached from a domain still sits
			// under that domain node in the tree.
			this.networkComputerName = networkComputer;
			this.currentDirectoryInfo = null;
			
			this.FillPlaces_TreeComboBox();
			this.Refresh();
		}
		/// <summary>
		/// Получает массив имен "стандартных" папок
		/// </summary>
		/// <returns></returns>
		private string[] GetStandartFolders()
		{
			// Personal and Desktop are always added to the tree as top-level nodes, and
			// Folder.ToString gives them display names.
			return new string[]{
								   Environment.GetFolderPath(Environment.SpecialFolder.Personal),
								   Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
							   };
		}

		/// <summary>
		/// Заполняет список папок
		/// </summary>
		private void FillPlaces_TreeComboBox()
		{
			// Suppresses treeComboBox_Directory_ValueChanged so the SelectByTag calls below only
			// mark a node and do not navigate again.
			this.refreshing = true;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes.Clear();
				TreeNode computerNameTreeNode = null;
				TreeNode domainNameTreeNode = null;

				#region CreateMyNetworkEnviroment

				// Builds the network branch: root node, then an optional domain node, then an
				// optional computer node. The "DomainName" and "ComputerName" tags are markers
				// only, and the real names are read from the fields when the node is chosen.
				TreeNode myNetworkEnviromentTreeNode = new TreeNode(MY_NETWORK_ENVIRONMENT);
				myNetworkEnviromentTreeNode.SelectedImageIndex = myNetworkEnviromentTreeNode.StateImageIndex = myNetworkEnviromentTreeNode.ImageIndex = IMAGE_INDEX_OKRUZHENIE;
				myNetworkEnviromentTreeNode.Tag = MY_NETWORK_ENVIRONMENT;

				if (this.isNetworkPath == true)
				{
					if (this.networkDomainName != string.Empty)
					{
						domainNameTreeNode = new TreeNode(this.networkDomainName);
						domainNameTreeNode.Tag = "DomainName";
						domainNameTreeNode.SelectedImageIndex = domainNameTreeNode.StateImageIndex = domainNameTreeNode.ImageIndex = IMAGE_INDEX_DOMAIN;

						if (this.networkComputerName != string.Empty)
						{
							computerNameTreeNode = new TreeNode(this.networkComputerName);
							computerNameTreeNode.Tag = "ComputerName";
							computerNameTreeNode.SelectedImageIndex = computerNameTreeNode.StateImageIndex = computerNameTreeNode.ImageIndex = IMAGE_INDEX_WORKSTATION;
							domainNameTreeNode.Nodes.Add(computerNameTreeNode);
						}
						myNetworkEnviromentTreeNode.Nodes.Add(domainNameTreeNode);
					}
					else if (this.networkComputerName != string.Empty)
					{
						computerNameTreeNode = new TreeNode(this.networkComputerName);
						computerNameTreeNode.Tag = "ComputerName";
						computerNameTreeNode.SelectedImageIndex = computerNameTreeNode.StateImageIndex = computerNameTreeNode.ImageIndex = IMAGE_INDEX_WORKSTATION;
						myNetworkEnviromentTreeNode.Nodes.Add(computerNameTreeNode);
					}
				}
				this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes.Add(myNetworkEnviromentTreeNode);

				#endregion

				#region CreateMyLocalComputer

				#region Папки на диске

				// One top-level node per logical drive, each tagged with a Folder for its root.
				string[] drives = Directory.GetLogicalDrives();
				for (int i = 0; i < drives.Length; i++)
				{
					FileConnectionUserControl.Folder folder = new FileConnectionUserControl.Folder(drives[i]);

					TreeNode node = new System.Windows.Forms.TreeNode(folder.Directory.Name);
					node.StateImageIndex = node.SelectedImageIndex = node.ImageIndex = IMAGE_INDEX_DISK;
					node.Tag = folder;
					this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes.Add(node);
				}

				#endregion
				
				#region Папки которые наиболее вероятно будут использоваться

				// If the current folder is one of the standard folders, that node is selected and
				// the ancestor chain below is not built.
				bool standardDirectoriesCameFromCurrentDirectoryInfo = false;
				string[] standardFolders = this.GetStandartFolders();
				for (int i = 0; i < standardFolders.Length; i++)
				{
					FileConnectionUserControl.Folder folder = new FileConnectionUserControl.Folder(standardFolders[i]);
					TreeNode node = new TreeNode(folder.Directory.Name);
					node.StateImageIndex = node.SelectedImageIndex = node.ImageIndex = IMAGE_INDEX_DIRECTORY;
					node.Tag = folder;
					this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes.Add(node);
					if (this.currentDirectoryInfo != null && this.currentDirectoryInfo.FullName.ToLower() == (folder.Directory.FullName.ToLower()))
					{
						standardDirectoriesCameFromCurrentDirectoryInfo = true;
						this.tsiTreeComboBox_Directory.Control.SelectByTag(folder);
					}
				}

				#endregion

				#region Папки из CurrentDirectoryInfo
				if (standardDirectoriesCameFromCurrentDirectoryInfo == false)
				{
					ArrayList directoryList = new ArrayList();
					// Walks from the current folder up through its parents, creating a node for
					// each level that is not already a top-level node. For C:\Data\Maps with a
					// drive node for C:\, the list becomes Maps, Data, and C:\ is skipped.
					for (DirectoryInfo di = this.currentDirectoryInfo; di != null; di = di.Parent)
					{
						FileConnectionUserControl.Folder folder = new FileConnectionUserControl.Folder(di.FullName);
						TreeNode node = new TreeNode(di.Name);
						node.SelectedImageIndex = node.StateImageIndex = node.ImageIndex = IMAGE_INDEX_DIRECTORY;
						node.Tag = folder;
						bool exists = false;
						foreach (TreeNode tNode in this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes)
						{
							if (tNode.Tag is FileConnectionUserControl.Folder && (tNode.Tag as FileConnectionUserControl.Folder).Directory.FullName.ToLower() == (folder.Directory.FullName.ToLower()))
							{
								exists = true;
								break;
							}
						}
						if (exists == false)
						{
							directoryList.Add(node);
						}
					}
					//Были ли добавлены в выпадающий список олцентации нужные папки.
					//Если да, то строим дерево.
					if (directoryList.Count > 0)
					{
						// Hangs each node under the next one in the list, so list[0] is the
						// current folder at the bottom and the last entry is the topmost new
						// ancestor; in the example Maps goes under Data, and Data becomes tn.
						for (int i = 0; i <= directoryList.Count - 2; i++)
						{
							TreeNode node = directoryList[i] as TreeNode;
							(directoryList[i + 1] as TreeNode).Nodes.Add(node);
						}
						TreeNode tn = directoryList[directoryList.Count - 1] as TreeNode;
						// The deepest node is the current folder and is selected once the chain is
						// attached.
						FileConnectionUserControl.Folder selectedFolder = (directoryList[0] as TreeNode).Tag as FileConnectionUserControl.Folder;

						// A UNC folder reached through a known computer hangs its chain under that
						// computer node in the network branch.
						if (this.isNetworkPath == true && computerNameTreeNode != null)
						{
							computerNameTreeNode.Nodes.Add(tn);
						}
						else
						{
							// Otherwise the chain is attached to the top-level node whose path
							// equals tn's parent, such as Data going under the C:\ drive node, and
							// only top-level nodes are searched. If none matches, tn becomes a new
							// top-level node.
							TreeNode parentNode = null;
							if ((tn.Tag as FileConnectionUserControl.Folder).Directory.Parent != null)
							{
								string parentDirectoryName = (tn.Tag as FileConnectionUserControl.Folder).Directory.Parent.FullName.ToLower();
								string aexistingDirectoryName = string.Empty;
								foreach (TreeNode aexistingNode in this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes)
								{
									if (aexistingNode.Tag is FileConnectionUserControl.Folder)
									{
										aexistingDirectoryName = (aexistingNode.Tag as FileConnectionUserControl.Folder).Directory.FullName.ToLower();
										if (parentDirectoryName == aexistingDirectoryName)
										{
											parentNode = aexistingNode;
											break;
										}
									}
								}
							}
							if (parentNode != null)
							{
								parentNode.Nodes.Add(tn);
							}
							else
							{
								this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes.Add(tn);
							}
						}
						//Выбираем селектед-папку
						this.tsiTreeComboBox_Directory.Control.SelectByTag(selectedFolder);
					}
					//Если текущей папки не указано, то выбираем доступное что-нибудь.
					if (this.currentDirectoryInfo == null)
					{
						// At a network level, the node for the deepest known level is selected:
						// the root when neither name is set, the computer node whenever it exists,
						// and otherwise the domain node.
						if (this.isNetworkPath == true)
						{
							if ((domainNameTreeNode == null) && (computerNameTreeNode == null))
								this.tsiTreeComboBox_Directory.Control.SelectByTag(MY_NETWORK_ENVIRONMENT);
							if ((domainNameTreeNode == null) && (computerNameTreeNode != null))
								this.tsiTreeComboBox_Directory.Control.SelectByTag("ComputerName");
							if ((domainNameTreeNode != null) && (computerNameTreeNode == null))
								this.tsiTreeComboBox_Directory.Control.SelectByTag("DomainName");
							if ((domainNameTreeNode != null) && (computerNameTreeNode != null))
								this.tsiTreeComboBox_Directory.Control.SelectByTag("ComputerName");
						}
					}
					else if (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode == null)
					{
						// Covers a current folder that is itself a top-level node, such as a drive
						// root, where the chain is empty and nothing was selected; the node is
						// found by case-insensitive full path.
						string currentDirectoryName = this.currentDirectoryInfo.FullName.ToLower();
						string nodeDirectoryName = string.Empty;
						TreeNode selectedNode = null;
						foreach (TreeNode node in this.tsiTreeComboBox_Directory.Control.TreeDropDown.Nodes)
						{
							if (node.Tag is FileConnectionUserControl.Folder)
							{
								nodeDirectoryName = (node.Tag as FileConnectionUserControl.Folder).Directory.FullName.ToLower();
								if (currentDirectoryName == nodeDirectoryName)
								{
									selectedNode = node;
									break;
								}
							}
						}
						if (selectedNode != null)
						{
							this.tsiTreeComboBox_Directory.Control.SelectByTag(selectedNode.Tag);
						}
					}
				}
				#endregion

				#endregion

				// Plus/minus buttons are hidden, so the tree is always shown fully expanded.
				this.tsiTreeComboBox_Directory.Control.TreeDropDown.ExpandAll();
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			// Cleared after the finally block, so an exception thrown while building the tree
			// leaves it set.
			this.refreshing = false;
		}

		private void FillFiles(DirectoryInfo newCurrentDirectoryInfo)
		{
			string directoryName = string.Empty;
			// A network level has no folder to list, so there is nothing to refresh.
			if (newCurrentDirectoryInfo == null)
			{
				return;
			}
			try
			{
				// Probes access before any state changes. On failure a message is shown and the
				// tree is rebuilt from the unchanged state, which reselects the previous location.
				newCurrentDirectoryInfo.GetDirectories();
			}
			catch (UnauthorizedAccessException)
			{
				MessageBox.Show(string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_UnauthorizedAccessException, newCurrentDirectoryInfo.FullName),
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.FillPlaces_TreeComboBox();
				return;
			}
			catch (Exception)
			{
				MessageBox.Show(string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_AccessException, newCurrentDirectoryInfo.FullName),
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.FillPlaces_TreeComboBox();
				return;
			}
			// The new folder is committed only after the probe succeeds.
			this.currentDirectoryInfo = newCurrentDirectoryInfo;
			bool isSystemFile = false;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				DirectoryInfo[] directories = this.currentDirectoryInfo.GetDirectories();
				this.listView.BeginUpdate();
				this.listView.Items.Clear();
				#region Directories
				// Hidden and system directories are left out of the list.
				foreach (DirectoryInfo directory in directories)
				{
					directoryName = directory.Name;
					bool isHiddenFile = (directory.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
					isSystemFile = (directory.Attributes & FileAttributes.System) == FileAttributes.System;
					if (isHiddenFile == false && isSystemFile == false)
					{
						ListViewItem newItem = new ListViewItem(directoryName);
						newItem.Tag = directory;
						newItem.ImageIndex = IMAGE_INDEX_DIRECTORY;
						this.listView.Items.Add(newItem);
					}
				}
				#endregion
				#region Files
				// Files come from GetFilesByMask, so the mask selected in comboBox_Filter applies
				// here.
				FileInfo[] files = this.GetFilesByMask();
				foreach (FileInfo file in files)
				{
					ListViewItem newItem = new ListViewItem(file.Name);
					newItem.Tag = file;
					// Files with the .itm extension, in any case, get their own icon.
					if (file.Extension.ToLower() != ".itm")
					{
						newItem.ImageIndex = IMAGE_INDEX_FILE;
					}
					else
					{
						newItem.ImageIndex = IMAGE_INDEX_ITMFILE;
					}

					//Информация о размере файла в мегабайтах/килобайтах/байтах
					long size = 0;
					string sizeType = " ";
					// Size is shown in bytes below 1024, in whole kilobytes below 1024*1024, and
					// in whole megabytes above that, always rounded down: 1536 bytes shows as 1 K
					// and 5000000 bytes as 4 M.
					if (file.Length < 1024)
					{
						size = file.Length;
						sizeType = " ";
					}
					else if (file.Length < 1024 * 1024)
					{
						size = file.Length / 1024;
						sizeType = "K";
					}
					else
					{
						size = file.Length / (1024 * 1024);
						sizeType = "M";
					}
					newItem.ToolTipText = string.Format("Размер: {0} {1}байт", size.ToString(), sizeType);

					this.listView.Items.Add(newItem);
				}
				#endregion

				// The watcher follows the listed folder, and selectedPath is updated only after
				// this listing has succeeded.
				this.fileSystemWatcher.Path = this.currentDirectoryInfo.FullName;
				FileConnectionUserControl.selectedPath = this.currentDirectoryInfo.FullName;
				// A UNC path keeps the network flag so the tree hangs it under the computer node;
				// a local path clears the flag but leaves the domain and computer names as they
				// were.
				if (this.currentDirectoryInfo.FullName.StartsWith("\\\\") == false)
				{
					this.isNetworkPath = false;
				}
				this.FillPlaces_TreeComboBox();
			
			}
			catch (UnauthorizedAccessException)
			{
				// currentDirectoryInfo is already the new folder here, so the message names the
				// folder that failed.
				MessageBox.Show(string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_UnauthorizedAccessException, this.currentDirectoryInfo.FullName),
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			}
			catch (Exception)
			{
				MessageBox.Show(string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_AccessException,	this.currentDirectoryInfo.FullName),
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

			}
			finally
			{
				// EndUpdate and Refresh run on every path through the try, so the button state is
				// recalculated after errors too.
				this.listView.EndUpdate();
				this.Refresh();
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Заполняет ComboBox масками
		/// </summary>
		private void FillFilterComboBox()
		{
			// The flag is cleared before SelectedIndex is set, so choosing the first mask fires
			// SelectedIndexChanged and lists the current folder with that mask.
			this.refreshing = true;
			this.comboBox_Filter.BeginUpdate();
			this.comboBox_Filter.Items.Clear();
			this.comboBox_Filter.Items.AddRange(this.GetMaskFrom(this.filter));
			this.comboBox_Filter.EndUpdate();
			this.refreshing = false;
			if (this.comboBox_Filter.Items.Count > 0)
			{
				this.comboBox_Filter.SelectedIndex = 0;
			}
		}
		/// <summary>
		/// One filter entry, a display name and a semicolon-separated mask list; ToString returns
		/// the name, so a combo box shows the name.
		/// </summary>
		private class Mask
		{
			private string filterName = string.Empty;
			private string fileMask = string.Empty;

			internal Mask(string filterName, string mask)
			{
				// An empty or whitespace-only name or mask throws ArgumentException, and a null
				// argument fails on Trim.
				if (filterName.Trim() == string.Empty || mask.Trim() == string.Empty)
				{
					throw new System.ArgumentException();
				}

				this.filterName = filterName;
				this.fileMask = mask;
			}

			internal string FilterName
			{
				get
				{
					return this.filterName;
				}
				set
				{
					this.filterName = value;
				}
			}

			internal string FileMask
			{
				get
				{
					return this.fileMask;
				}
				set
				{
					this.fileMask = value;
				}
			}
			public override string ToString()
			{
				return this.filterName;
			}
		}
		/// <summary>
		/// Takes the parts in pairs: "Maps|*.itm|All|*.*" gives two masks, "A|*.a|B" gives one with
		/// the odd "B" ignored, and an empty string splits into one part and gives none. An empty
		/// name or mask part throws from the Mask constructor.
		/// </summary>
		private Mask[] GetMaskFrom(string filter)
		{
			ArrayList list = new ArrayList();
			string[] tmpFilterList = filter.Split('|');
			for (int i = 0; i < (tmpFilterList.Length / 2); i++)
			{
				string filterName = tmpFilterList[i * 2];
				string mask = tmpFilterList[(i * 2) + 1];
				list.Add(new Mask(filterName, mask));
			}

			return list.ToArray(typeof(Mask)) as Mask[];
		}
		/// <summary>
		/// Фильтрует файлы по маске и возвращает массив файлов
		/// </summary>
		/// <returns></returns>
		private FileInfo[] GetFilesByMask()
		{
			// With a mask selected, each ';' part is queried separately and the results are
			// appended in order, so a file that matches two parts is added once per part. With no
			// selection, every file is taken. Hidden and system files are always excluded.
			ArrayList files = new ArrayList();
			Mask mask = this.comboBox_Filter.SelectedItem as Mask;
			if (mask != null)
			{
				string[] fileMasks = mask.FileMask.Split(';');
				foreach (string fileMask in fileMasks)
				{
					foreach (FileInfo file in this.currentDirectoryInfo.GetFiles(fileMask))
					{
						bool isHiddenFile = (file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
						bool isSystemFile = (file.Attributes & FileAttributes.System) == FileAttributes.System;
						if (isHiddenFile == false && isSystemFile == false)
						{
							files.Add(file);
						}
					}
				}
			}
			else
			{
				foreach (FileInfo file in this.currentDirectoryInfo.GetFiles())
				{
					bool isHiddenFile = (file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
					bool isSystemFile = (file.Attributes & FileAttributes.System) == FileAttributes.System;
					if (isHiddenFile == false && isSystemFile == false)
					{
						files.Add(file);
					}
				}
			}

			return files.ToArray(typeof(FileInfo)) as FileInfo[];
		}


		/// <summary>
		/// In Read mode the text box must name an existing file; Write mode accepts any text; any
		/// other mode throws NotSupportedException.
		/// </summary>
		public bool Done(ConnectionDialog.Mode mode)
		{
			switch (mode)
			{
				case ConnectionDialog.Mode.Read:
					return System.IO.File.Exists(this.textBox_ConnectionString.Text);
				case ConnectionDialog.Mode.Write:
					return true;
				default:
					throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Изменилась маска показываемых файлов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboBox_Filter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ignored during FillFilterComboBox's refill, which sets the first mask itself once
			// the refill is done.
			if (this.refreshing == true)
				return;
			this.FillFiles(this.currentDirectoryInfo);
		}
		/// <summary>
		/// Besides repainting, recalculates the toolbar buttons. Up-level is on when the folder has
		/// a parent, when a share root sits under a known computer, or when a network level below
		/// the root is shown. Delete needs a local view and exactly one file or folder selected,
		/// and new folder needs a listed folder.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			//Если открыта папка и она является корендем, то кнопка перехода не доступна.
			if (this.currentDirectoryInfo != null)
			{
				if (this.currentDirectoryInfo.Parent != null)
				{
					this.toolStripButton_PrevLevel.Enabled = true;
				}
				else if (this.isNetworkPath == true && this.networkComputerName != string.Empty)
				{
					this.toolStripButton_PrevLevel.Enabled = true;
				}
				else
				{
					this.toolStripButton_PrevLevel.Enabled = false;
				}
			}
			else if (this.isNetworkPath == true)
			{
				if (this.networkDomainName == string.Empty && this.networkComputerName == string.Empty)
				{
					this.toolStripButton_PrevLevel.Enabled = false;
				}
				else
				{
					this.toolStripButton_PrevLevel.Enabled = true;
				}
			}
			else
			{
				this.toolStripButton_PrevLevel.Enabled = false;
			}
			#region -------------------------
			//Проверяем кнопки на доступность
			if (this.isNetworkPath == true)
			{
				this.toolStripButton_Delete.Enabled = false;
			}
			else
			{
				this.toolStripButton_Delete.Enabled = (this.listView.SelectedItems.Count == 1 && this.listView.SelectedItems[0].Tag is System.IO.FileSystemInfo);
			}
			this.toolStripButton_CreateNewFolder.Enabled = (this.currentDirectoryInfo != null);
			#endregion
		}
		/// <summary>
		/// Repeats Refresh's Delete and new-folder button rules, then copies a single selected
		/// file's full path into the text box; a selected network entry or directory clears the
		/// text box.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			#region -------------------------
			//Проверяем кнопки на доступность
			if (this.isNetworkPath == true)
			{
				this.toolStripButton_Delete.Enabled = false;
			}
			else
			{
				this.toolStripButton_Delete.Enabled = (this.listView.SelectedItems.Count == 1 && this.listView.SelectedItems[0].Tag is System.IO.FileSystemInfo);
			}
			this.toolStripButton_CreateNewFolder.Enabled = (this.currentDirectoryInfo != null);
			#endregion
			//При условии выбора только одного елемента
			if (this.listView.SelectedItems.Count != 1)
				return;
			if (this.listView.SelectedItems[0].Tag is Cylevo.Sys.IO.Networking.CompEnum.NetworkComputers)
			{
				this.textBox_ConnectionString.Text = @"";
				return;
			}
			// Every non-network item holds a FileSystemInfo, because FillFiles and
			// FillNetworkComputerFolders tag their items that way.
			FileSystemInfo selectedFSInfo = (FileSystemInfo)this.listView.SelectedItems[0].Tag;
			try
			{
				if ((selectedFSInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					this.textBox_ConnectionString.Text = @"";
				}
				else
				{
					// The full file path is placed in the text box. Selecting a directory clears
					// it.
					this.textBox_ConnectionString.Text = selectedFSInfo.FullName;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(selectedFSInfo.FullName + Environment.NewLine + ex.Message,
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		/// <summary>
		/// A network entry goes one level down, a directory is opened through FillFiles, and a file
		/// raises Accept so the host can confirm the choice; with more or fewer than one item
		/// selected nothing happens.
		/// </summary>
		private void listView_DoubleClick(object sender, System.EventArgs e)
		{
			if (this.listView.SelectedItems.Count != 1)
				return;
			if (this.listView.SelectedItems[0].Tag is Cylevo.Sys.IO.Networking.CompEnum.NetworkComputers)
			{
				Cylevo.Sys.IO.Networking.CompEnum.NetworkComputers networkComputer = (Cylevo.Sys.IO.Networking.CompEnum.NetworkComputers)this.listView.SelectedItems[0].Tag;
				if (networkComputer.Sv101_type == COMPUTERTYPE_DOMAIN || networkComputer.Sv101_type == COMPUTERTYPE_WORKGROUP) //Это домен или рабочая группа
				{
					this.FillWorkstationsAtDomain(networkComputer.Name);
				}
				else //Это компьютер
				{
					this.FillNetworkComputerFolders(networkComputer.Name);
				}
				return;
			}

			FileSystemInfo fsInfo = this.listView.SelectedItems[0].Tag as FileSystemInfo;

			try
			{
				//Открываем каталог
				if ((fsInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					this.FillFiles(new DirectoryInfo(fsInfo.FullName));
				}
				//Это действие подтверждения выбора файла.
				else if (this.Accept != null)
				{
					this.Accept(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(fsInfo.FullName + Environment.NewLine + ex.Message,
					System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		/// <summary>
		/// Backspace acts the same as the up-level button.
		/// </summary>
		private void listView_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Back)
			{
				this.toolStripButton_PrevLevel_Click(null, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Goes up one level: a folder with a parent opens the parent, and a share root under a
		/// known computer returns to its share list. A computer under a domain returns to that
		/// domain's workstations, while a domain, or a computer without a domain, returns to the
		/// domain list. At the root nothing happens.
		/// </summary>
		private void toolStripButton_PrevLevel_Click(object sender, System.EventArgs e)
		{
			//Если открыта папка то возвращаемся в родителя
			if (this.currentDirectoryInfo != null)
			{
				//Если родитель есть то возвращаемся в родителя

				if (this.currentDirectoryInfo.Parent != null)
				{
					this.FillFiles(this.currentDirectoryInfo.Parent);
				}
				else
					//Если родителя нет, но это сетевой путь, то переходим к ресурсам компьютера
					if (this.isNetworkPath == true && this.networkComputerName != string.Empty)
				{
					this.FillNetworkComputerFolders(this.networkComputerName);
				}
			}
			else if (this.isNetworkPath == true)
			{
				if (this.networkDomainName != string.Empty && this.networkComputerName != string.Empty)
				{
					this.FillWorkstationsAtDomain(this.networkDomainName);
				}
				else if (this.networkDomainName != string.Empty && this.networkComputerName == string.Empty)
				{
					this.FillDomainNames();
				}
				else if (this.networkDomainName == string.Empty && this.networkComputerName != string.Empty)
				{
					this.FillDomainNames();
				}
			}
		}
		private void toolStripButton_Delete_Click(object sender, System.EventArgs e)
		{
			// The Delete button is enabled only with exactly one FileSystemInfo selected, which
			// this cast relies on.
			FileSystemInfo fsInfo = (FileSystemInfo)this.listView.SelectedItems[0].Tag;

			string message = string.Empty;
			if (fsInfo is DirectoryInfo)
			{
				message = string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_DeleteFolder, fsInfo.Name);
			}
			else
			{
				message = string.Format(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_DeleteFile, fsInfo.Name);
			}

			string caption = System.Windows.Forms.Application.ProductName;
			// Nothing is deleted unless the user answers Yes; a directory is deleted recursively.
			// The list is not refilled here, and the watcher's Deleted event refreshes it.
			if (MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
			{
				try
				{
					if (fsInfo is DirectoryInfo)
					{
						(fsInfo as DirectoryInfo).Delete(true);
					}
					else
					{
						fsInfo.Delete();
					}
					this.textBox_ConnectionString.Text = string.Empty;
				}
				catch (UnauthorizedAccessException)
				{
					MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_DeleteUnauthorizedAccessException,
						System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				catch (Exception)
				{
					MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_DeleteException,
						System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}

		}
		private void toolStripButton_CreateNewFolder_Click(object sender, System.EventArgs e)
		{
			string folderName = string.Empty;
			NewFolderDialog newFolderDialog = new NewFolderDialog();
			if (newFolderDialog.ShowDialog() == DialogResult.OK)
			{
				// The new path is the current folder plus a backslash plus the entered name; after
				// creation the view moves into the new folder. The dialog is disposed whether or
				// not OK was pressed.
				DirectoryInfo newDirectoryInfo = new DirectoryInfo(this.currentDirectoryInfo.FullName + @"\" + newFolderDialog.FolderName);
				try
				{
					newDirectoryInfo.Create();
					this.FillFiles(newDirectoryInfo);
				}
				catch (UnauthorizedAccessException)
				{
					MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_CreateFolderAccessException,
						System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				catch (Exception)
				{
					MessageBox.Show(Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_CreateFolderException,
						System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			newFolderDialog.Dispose();
		}
		/// <summary>
		/// Событие выбора нового элемента в дереве папок
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeComboBox_Directory_ValueChanged(object sender, System.EventArgs e)
		{
			// Skipped during programmatic tree rebuilds and when no node is selected.
			if (this.refreshing == true)
				return;
			if (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode == null)
				return;
			this.tsiTreeComboBox_Directory.Control.DroppedDown = false;
			// Tags are compared by reference; a match works because the tags were set from the
			// same constant and literals, and the runtime interns literal strings. Any other tag
			// is a Folder, whose directory is opened.
			if (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode.Tag == (object)MY_NETWORK_ENVIRONMENT)
			{
				this.FillDomainNames();
			}
			else if (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode.Tag == (object)"DomainName")
			{
				this.FillWorkstationsAtDomain(this.networkDomainName);
			}
			else if (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode.Tag == (object)"ComputerName")
			{
				this.FillNetworkComputerFolders(this.networkComputerName);
			}
			else
			{
				DirectoryInfo newCurrentDirectoryInfo = (this.tsiTreeComboBox_Directory.Control.TreeDropDown.SelectedNode.Tag as FileConnectionUserControl.Folder).Directory;
				this.FillFiles(newCurrentDirectoryInfo);
			}
		}
		private void FileConnectionUserControl_Resize(object sender, System.EventArgs e)
		{
		}
		private void fileSystemWatcher_Renamed(object sender, System.IO.RenamedEventArgs e)
		{
			// SynchronizingObject is this control, so watcher events run on the UI thread; the
			// disposed check avoids refilling a control that is already gone.
			if (this.IsDisposed == false)
			{
				this.FillFiles(this.currentDirectoryInfo);
			}
		}
		private void fileSystemWatcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
		{
			if (this.IsDisposed == false)
			{
				this.FillFiles(this.currentDirectoryInfo);
			}
		}
		private void fileSystemWatcher_Created(object sender, System.IO.FileSystemEventArgs e)
		{
			if (this.IsDisposed == false)
			{
				this.FillFiles(this.currentDirectoryInfo);
			}
		}
		/// <summary>
		/// Tree-node tag that holds a folder path; Directory builds a new DirectoryInfo on every
		/// read, so callers compare folders by FullName and not by reference.
		/// </summary>
		private class Folder
		{
			private string path = string.Empty;
			private System.Drawing.Image image = null;
			internal Folder(string path)
			{
				this.path = path;
			}
			internal Folder(string path, Image image)
				: this(path)
			{
				this.image = image;
			}
			internal System.IO.DirectoryInfo Directory
			{
				get
				{
					return new System.IO.DirectoryInfo(this.path);
				}
				set
				{
					if (this.path != value.FullName)
					{
						this.path = value.FullName;
					}
				}
			}
			internal System.Drawing.Image Image
			{
				get
				{
					return this.image;
				}
				set
				{
					if (this.image != value)
					{
						this.image = value;
					}
				}
			}
			public override string ToString()
			{
				// Display text: the Personal and Desktop paths inside the stored path are replaced
				// by fixed display names.
				return this.path.Replace(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Мои документы").Replace(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Рабочий стол");
			}
		}



		#endregion
		#region Code
		/// <summary>
		/// Read by button_Browse_Click to choose between the open and save dialogs.
		/// </summary>
		public ConnectionDialog.Mode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
			}
		}
		#endregion

		#region IConnectionUserControl Members

		public System.Drawing.Image Image
		{
			get
			{
				return Cylevo.Sys.UI.Windows.Resources.Images.File_2;
			}
		}

		public string PlaceName
		{
			get
			{
				return Cylevo.Sys.UI.Windows.Resources.Exceptions.Str_FileConnectionUserControl_PlaceName;
			}
		}

		public string Description
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Reads and writes the text box directly, so the value is whatever the user typed or
		/// selected last.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return this.textBox_ConnectionString.Text;
			}
			set
			{
				this.textBox_ConnectionString.Text = value;
			}
		}

		public string Filter
		{
			get
			{
				return this.filter;
			}
			// Only a changed value is stored and passed on to both file dialogs.
			set
			{
				if (this.filter != value)
				{
					this.filter = value;
					this.openFileDialog.Filter = this.filter;
					this.saveFileDialog.Filter = this.filter;
				}
			}
		}

		public string DefaultExtension
		{
			get
			{
				return this.defaultExtention;
			}
			// Only a changed value is stored and passed on to both file dialogs.
			set
			{
				if (this.defaultExtention != value)
				{
					this.defaultExtention = value;
					this.openFileDialog.DefaultExt = this.defaultExtention;
					this.saveFileDialog.DefaultExt = this.defaultExtention;
				}
			}
		}

		#endregion

		/// <summary>
		/// Seeds the dialog from the text box: an existing file becomes FileName, an existing
		/// directory becomes InitialDirectory. On OK the chosen path is written back; in any other
		/// mode the button does nothing.
		/// </summary>
		private void button_Browse_Click(object sender, EventArgs e)
		{
			switch (this.mode)
			{
				case ConnectionDialog.Mode.Read:

					if (File.Exists(this.textBox_ConnectionString.Text))
					{
						this.openFileDialog.FileName = this.textBox_ConnectionString.Text;
					}
					else if (Directory.Exists(this.textBox_ConnectionString.Text))
					{
						this.openFileDialog.InitialDirectory = this.textBox_ConnectionString.Text;
					}

					if (this.openFileDialog.ShowDialog() == DialogResult.OK)
					{
						this.textBox_ConnectionString.Text = this.openFileDialog.FileName;
					}
					break;

				case ConnectionDialog.Mode.Write:

					if (File.Exists(this.textBox_ConnectionString.Text))
					{
						this.saveFileDialog.FileName = this.textBox_ConnectionString.Text;
					}
					else if (Directory.Exists(this.textBox_ConnectionString.Text))
					{
						this.saveFileDialog.InitialDirectory = this.textBox_ConnectionString.Text;
					}

					if (this.saveFileDialog.ShowDialog() == DialogResult.OK)
					{
						this.textBox_ConnectionString.Text = this.saveFileDialog.FileName;
					}
					break;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns imageList, which was created with that container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the toolbar, list view and filter combo box are created hidden, so the
		/// visible parts are the label, the text box and the Browse button, and the watcher raises
		/// events from the start with its path set later by FillFiles.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileConnectionUserControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButton_PrevLevel = new System.Windows.Forms.ToolStripButton();
			this.toolStripButton_Delete = new System.Windows.Forms.ToolStripButton();
			this.toolStripButton_CreateNewFolder = new System.Windows.Forms.ToolStripButton();
			this.fileSystemWatcher = new System.IO.FileSystemWatcher();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_ConnectionString = new System.Windows.Forms.TextBox();
			this.button_Browse = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.listView = new System.Windows.Forms.ListView();
			this.comboBox_Filter = new System.Windows.Forms.ComboBox();
			this.toolStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher)).BeginInit();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "folder.bmp");
			this.imageList.Images.SetKeyName(1, "folder_up.bmp");
			this.imageList.Images.SetKeyName(2, "file_2.bmp");
			this.imageList.Images.SetKeyName(3, "disk.bmp");
			this.imageList.Images.SetKeyName(4, "мое сетевое окружение.bmp");
			this.imageList.Images.SetKeyName(5, "домен.bmp");
			this.imageList.Images.SetKeyName(6, "компьютер.bmp");
			this.imageList.Images.SetKeyName(7, "KS InterMap Author.ico");
			// 
			// toolStrip
			// 
			this.toolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.toolStrip.AutoSize = false;
			this.toolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolStripSeparator1,
            this.toolStripButton_PrevLevel,
            this.toolStripButton_Delete,
            this.toolStripButton_CreateNewFolder});
			this.toolStrip.Location = new System.Drawing.Point(195, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(268, 25);
			this.toolStrip.TabIndex = 8;
			this.toolStrip.Text = "toolStrip1";
			this.toolStrip.Visible = false;
			this.toolStrip.Resize += new System.EventHandler(this.FileConnectionUserControl_Resize);
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new System.Drawing.Size(44, 22);
			this.toolStripLabel1.Text = "Папка:";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStripButton_PrevLevel
			// 
			this.toolStripButton_PrevLevel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton_PrevLevel.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_PrevLevel.Image")));
			this.toolStripButton_PrevLevel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_PrevLevel.Name = "toolStripButton_PrevLevel";
			this.toolStripButton_PrevLevel.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton_PrevLevel.Text = "toolStripButton1";
			this.toolStripButton_PrevLevel.ToolTipText = "На уровень выше";
			this.toolStripButton_PrevLevel.Click += new System.EventHandler(this.toolStripButton_PrevLevel_Click);
			// 
			// toolStripButton_Delete
			// 
			this.toolStripButton_Delete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton_Delete.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Delete.Image")));
			this.toolStripButton_Delete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_Delete.Name = "toolStripButton_Delete";
			this.toolStripButton_Delete.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton_Delete.Text = "toolStripButton2";
			this.toolStripButton_Delete.ToolTipText = "Удалить";
			this.toolStripButton_Delete.Click += new System.EventHandler(this.toolStripButton_Delete_Click);
			// 
			// toolStripButton_CreateNewFolder
			// 
			this.toolStripButton_CreateNewFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton_CreateNewFolder.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_CreateNewFolder.Image")));
			this.toolStripButton_CreateNewFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton_CreateNewFolder.Name = "toolStripButton_CreateNewFolder";
			this.toolStripButton_CreateNewFolder.Size = new System.Drawing.Size(23, 22);
			this.toolStripButton_CreateNewFolder.ToolTipText = "Создать новую папку...";
			this.toolStripButton_CreateNewFolder.Click += new System.EventHandler(this.toolStripButton_CreateNewFolder_Click);
			// 
			// fileSystemWatcher
			// 
			this.fileSystemWatcher.EnableRaisingEvents = true;
			this.fileSystemWatcher.SynchronizingObject = this;
			this.fileSystemWatcher.Created += new System.IO.FileSystemEventHandler(this.fileSystemWatcher_Created);
			this.fileSystemWatcher.Deleted += new System.IO.FileSystemEventHandler(this.fileSystemWatcher_Deleted);
			this.fileSystemWatcher.Renamed += new System.IO.RenamedEventHandler(this.fileSystemWatcher_Renamed);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(0, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(39, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Файл:";
			// 
			// textBox_ConnectionString
			// 
			this.textBox_ConnectionString.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_ConnectionString.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.textBox_ConnectionString.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.textBox_ConnectionString.Location = new System.Drawing.Point(3, 22);
			this.textBox_ConnectionString.Name = "textBox_ConnectionString";
			this.textBox_ConnectionString.Size = new System.Drawing.Size(460, 20);
			this.textBox_ConnectionString.TabIndex = 12;
			// 
			// button_Browse
			// 
			this.button_Browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Browse.Location = new System.Drawing.Point(388, 48);
			this.button_Browse.Name = "button_Browse";
			this.button_Browse.Size = new System.Drawing.Size(75, 23);
			this.button_Browse.TabIndex = 13;
			this.button_Browse.Text = "Обзор...";
			this.button_Browse.UseVisualStyleBackColor = true;
			this.button_Browse.Click += new System.EventHandler(this.button_Browse_Click);
			// 
			// listView
			// 
			this.listView.Location = new System.Drawing.Point(69, 168);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(121, 97);
			this.listView.TabIndex = 14;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.Visible = false;
			// 
			// comboBox_Filter
			// 
			this.comboBox_Filter.FormattingEnabled = true;
			this.comboBox_Filter.Location = new System.Drawing.Point(69, 271);
			this.comboBox_Filter.Name = "comboBox_Filter";
			this.comboBox_Filter.Size = new System.Drawing.Size(121, 21);
			this.comboBox_Filter.TabIndex = 15;
			this.comboBox_Filter.Visible = false;
			// 
			// FileConnectionUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.comboBox_Filter);
			this.Controls.Add(this.listView);
			this.Controls.Add(this.button_Browse);
			this.Controls.Add(this.textBox_ConnectionString);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.toolStrip);
			this.Name = "FileConnectionUserControl";
			this.Size = new System.Drawing.Size(466, 318);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
