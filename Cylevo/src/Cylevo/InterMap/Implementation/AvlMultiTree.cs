using System.Collections.Generic;

namespace Cylevo.InterMap.Implementation
{
	/// <summary>
	/// Avl-дерево, допускающее несколько значений с одинаковым ключом.
	/// </summary>
	public class AvlMultiTree<TKey, TValue> : AvlTree<TKey, TValue>
	{
		#region -- Constructor --------------------------------------------------

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="comparer">Компаратор ключей.</param>
		public AvlMultiTree(IComparer<TKey> comparer)
			: base(comparer)
		{
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		public AvlMultiTree()
		{
		}

		/// <summary>
		/// Возвращает значение, разрешено ли много элементов с одним ключом.
		/// </summary>
		protected override bool IsMulti
		{
			get
			{
				// Equal keys are chained instead of overwriting, so Count includes every inserted
				// value, and Delete or TryPop removes one value per call.
				return true;
			}
		}

		#endregion
	}
}
