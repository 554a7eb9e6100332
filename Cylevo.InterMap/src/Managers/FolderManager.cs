/*
 * Keeps a Windows Forms folder tree in step with the backslash-separated Folder strings of
 * InterMapObject items, and rewrites those strings when a folder is renamed or moved. BuildTree
 * clears the view and passes each object's folder to CreateTreeNode. CreateTreeNode finds a node
 * with FindNode, which compares paths built by GetFolder, or creates the node after creating its
 * missing parents. Membership is decided by comparing Folder strings, without regard to case.
 * RenameFolder and MoveFolder rewrite the start of each member's Folder. No state is kept here, so
 * callers pass the node or object collection on each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Cylevo.InterMap.Resources;


namespace Cylevo.InterMap.Managers
{
	/// <summary>
	/// Менеджер меню для окна вывода
	/// </summary>
	internal static class FolderManager
	{
		/// <summary>
		/// Tries defaultName, then defaultName + 1, + 2 and so on, comparing trimmed text without
		/// regard to case against direct children only; with siblings "New" and "new1", "New"
		/// yields "New2".
		/// </summary>
		internal static string CreateNewFolderName(TreeNodeCollection nodeCollection, string defaultName)
		{
			string folderName = defaultName;
			int i = 1;

			bool exist;
			do
			{
				exist = false;
				foreach (TreeNode node in nodeCollection)
				{
					if (node.Text.ToLower().Trim() == folderName.ToLower().Trim())
					{
						exist = true;
						break;
					}
				}

				if (!exist)
				{
					return folderName;
				}

				folderName = defaultName + i;
				i++;
			}
			while (exist);

			throw new Exception();
		}

		/// <summary>
		/// Searches depth-first through every descendant of parentNode, not just its direct
		/// children, and stops at the first level whose collection holds childNode.
		/// </summary>
		internal static bool TreeNodeContains(TreeNode parentNode, TreeNode childNode)
		{
			if (parentNode.Nodes.Contains(childNode))
			{
				return true;
			}

			foreach (TreeNode node in parentNode.Nodes)
			{
				bool b = TreeNodeContains(node, childNode);
				if (b)
				{
					return b;
				}
			}

			return false;
		}

		/// <summary>
		/// Takes the text after the last backslash; with no backslash LastIndexOf gives -1, so the
		/// whole string comes back: "a\b\c" gives "c" and "c" gives "c".
		/// </summary>
		internal static string GetFolderName(string folder)
		{
			int pos = folder.LastIndexOf("\\");
			return folder.Substring(pos + 1);
		}

		/// <summary>
		/// Takes the text before the last backslash, or an empty string when there is none: "a\b\c"
		/// gives "a\b" and "c" gives "".
		/// </summary>
		static string GetParentFolder(string folder)
		{
			int pos = folder.LastIndexOf("\\");
			if (pos < 0)
			{
				pos = 0;
			}
			return folder.Substring(0, pos);
		}

		/// <summary>
		/// Converts FullPath to backslash form using the view's own separator; a node not yet
		/// attached to a view falls back to its own text.
		/// </summary>
		public static string GetFolder(TreeNode treeNode)
		{
			if (treeNode == null)
			{
				return string.Empty;
			}
			if (treeNode.TreeView != null)
			{
				return treeNode.FullPath.Replace(treeNode.TreeView.PathSeparator, "\\");
			}

			return treeNode.Text;
		}

		public static InterMapObject[] GetFolderMembers(string folder, System.Collections.IEnumerable collection)
		{
			List<InterMapObject> list = new List<InterMapObject>();

			foreach (InterMapObject o in collection)
			{
				if (o.Folder.ToLower() == folder.ToLower())
				{
					list.Add(o);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Matches case-insensitively the folder itself and its subfolders, so "Roads" takes in
		/// "Roads\Local" but not "Roads2".
		/// </summary>
		public static InterMapObject[] GetFolderMembersRecourse(string folder, System.Collections.IEnumerable collection)
		{
			List<InterMapObject> list = new List<InterMapObject>();
			string lowerFolder = folder.ToLower();
			string subfolderPrefix = lowerFolder + "\\";

			foreach (InterMapObject o in collection)
			{
				string lowerMemberFolder = o.Folder.ToLower();
				// An empty folder matches every object, so renaming or moving the root takes in
				// everything.
				if (lowerFolder == string.Empty || lowerMemberFolder == lowerFolder || lowerMemberFolder.StartsWith(subfolderPrefix))
				{
					list.Add(o);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Only folders that objects use get nodes; an empty Folder adds nothing, and a repeated
		/// folder reuses its node.
		/// </summary>
		public static void BuildTree(TreeView treeView, System.Collections.IEnumerable collection)
		{
			treeView.Nodes.Clear();

			foreach (InterMapObject obj in collection)
			{
				CreateTreeNode(treeView, obj.Folder);
			}
		}

		/// <summary>
		/// Depth-first, case-sensitive, whole-path match; the first node found wins.
		/// </summary>
		public static TreeNode FindNode(TreeNodeCollection nodeCollection, string path)
		{

			foreach (TreeNode node in nodeCollection)
			{
				if (GetFolder(node) == path)
				{
					return node;
				}

				TreeNode n = FindNode(node.Nodes, path);
				if (n != null)
				{
					return n;
				}
			}

			return null;
		}

		/// <summary>
		/// Strips one leading backslash, returns an existing node, and otherwise builds missing
		/// ancestors first: for "a\b\c" in an empty view it creates "a", then "b" under it, then
		/// "c" under that, all with image index 0.
		/// </summary>
		static TreeNode CreateTreeNode(TreeView treeView, string folder)
		{
			if (folder == string.Empty)
			{
				return null;
			}

			if (folder.StartsWith("\\"))
			{
				folder = folder.Substring("\\".Length);
			}

			TreeNode node = FindNode(treeView.Nodes, folder);
			if (node != null)
			{
				return node;
			}

			TreeNodeCollection nodeCollection = treeView.Nodes;

			string p = GetParentFolder(folder);
			if (p != string.Empty)
			{
				TreeNode parent = FindNode(nodeCollection, p);
				if (parent == null)
				{
					parent = CreateTreeNode(treeView, p);
				}
				// Parent is non-null here because CreateTreeNode returns a node for any non-empty
				// path.
				nodeCollection = parent.Nodes;
			}

			node = new TreeNode(GetFolderName(folder), 0, 0);
			nodeCollection.Add(node);

			return node;
		}

		/// <summary>
		/// Replaces only the last segment and keeps the parent: renaming "a\b" to "x" turns "a\b"
		/// into "a\x" and "a\b\c" into "a\x\c". A blank name throws before any change, and no
		/// members means nothing is changed.
		/// </summary>
		internal static void RenameFolder(string folder, string newName, System.Collections.IEnumerable collection)
		{
			if (newName.Trim() == string.Empty)
			{
				throw new Exception(Exceptions.Str_FolderManager_WrongFolderName);
			}

			InterMapObject[] objs = GetFolderMembersRecourse(folder, collection);
			if (objs.Length == 0)
			{
				return;
			}

			string parentFolder = GetParentFolder(folder);
			string newFolder = string.Empty;
			if (parentFolder != string.Empty)
			{
				newFolder = parentFolder + "\\" + newName;
			}
			else
			{
				newFolder = newName;
			}

			foreach (var obj in objs)
			{
				// Members are "a\b" or "a\b\...", so the text after folder.Length is "" or
				// "\rest", and it is appended to the new folder.
				obj.Folder = newFolder + obj.Folder.Substring(folder.Length);
			}
		}

		internal static void MoveToFolder(InterMapObject obj, string destFolder)
		{
			obj.Folder = destFolder;
		}

		/// <summary>
		/// Returns the moved folder's new path, or "" when no object was in it.
		/// </summary>
		internal static string MoveFolder(string folder, string newFolder, System.Collections.IEnumerable collection)
		{
			InterMapObject[] objs = GetFolderMembersRecourse(folder, collection);
			if (objs.Length == 0)
			{
				return "";
			}

			// For a null or blank target no separator is added, so members land at the root.
			if (!string.IsNullOrWhiteSpace(newFolder))
			{
				newFolder += "\\";
			}

			string parentFolder = GetParentFolder(folder);
			// Moving "a\b" into "d" gives "d\" + "b", that is "d\b"; moving into an empty target
			// gives "b".
			string resultFolder = newFolder + folder.Substring(parentFolder.Length).TrimStart('\\');
			if (resultFolder.StartsWith("\\"))
			{
				resultFolder = resultFolder.Substring("\\".Length);
			}

			foreach (var obj in objs)
			{
				// Drops the parent prefix and its separator: moving "a\b" into "d", member "a\b\c"
				// gives "b\c" and then "d\b\c"; for a top-level "b", p is the whole Folder.
				string p = obj.Folder.Substring(parentFolder.Length);
				if (p.StartsWith("\\"))
				{
					p = p.Substring("\\".Length);
				}
				obj.Folder = newFolder + p;
			}

			return resultFolder;
		}
	}
}
