using System;
using System.Windows.Forms;

namespace Cylevo.InterMap
{
	/// <summary>
	/// Корневой узел дерева "Недавние"
	/// </summary>
	internal class RecentRootTreeNode : TreeNode
	{
		/// <summary>
		/// The leading space is part of the label text; keep it if the root is found or sorted by
		/// text.
		/// </summary>
		public RecentRootTreeNode() : base(" Недавние")
		{
		}
	}

	/// <summary>
	/// Корневой узел дерева "Проекционные СК"
	/// </summary>
	internal class ProjectedRootTreeNode : TreeNode
	{
		public ProjectedRootTreeNode() : base("Проекционные системы координат")
		{
		}
	}

	/// <summary>
	/// Корневой узел дерева "Геодезические СК"
	/// </summary>
	internal class GeodeticRootTreeNode : TreeNode
	{
		public GeodeticRootTreeNode() : base("Геодезические системы координат")
		{
		}
	}

	/// <summary>
	/// Узел дерева "Недавние"
	/// </summary>
	internal class RecentTreeNode : TreeNode
	{
		/// <summary>
		/// The node's Name matches the displayed text, so TreeNodeCollection lookups by key find it
		/// by coordinate system name; Tag keeps the object itself for the selection handler.
		/// </summary>
		public RecentTreeNode(SpatialObject coordSystem) : base(coordSystem.Name)
		{
			Name = coordSystem.Name;
			Tag = coordSystem;
		}
	}

	/// <summary>
	///  Узел дерева системы проекционной системы координат
	/// </summary>
	internal class ProjectedTreeNode : TreeNode
	{
		public ProjectedTreeNode(SpatialObject coordSystem) : base(coordSystem.Name)
		{
			Name = coordSystem.Name;
			Tag = coordSystem;
		}
	}

	/// <summary>
	/// Узел дерева геодезической системы координат
	/// </summary>
	internal class GeodeticTreeNode : TreeNode
	{
		public GeodeticTreeNode(SpatialObject coordSystem) : base(coordSystem.Name)
		{
			Name = coordSystem.Name;
			Tag = coordSystem;
		}
	}

	/// <summary>
	/// A grouping node with no Tag, so code reading Tag to get a coordinate system sees null here.
	/// </summary>
	internal class FolderTreeNode : TreeNode
	{
		public FolderTreeNode(String text) : base(text)
		{
			// Name mirrors the text so the folder can be looked up by key.
			Name = text;
		}
	}
}
