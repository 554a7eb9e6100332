/*
 * Recycles arrays: Release drops them into a concurrent bag, and Allocate moves all bagged arrays
 * into a length-keyed multi-tree, then pops the shortest one at least minSize long.
 */
using System.Collections.Concurrent;
using System;

namespace Cylevo.InterMap.Implementation
{
	class ArrayPool<T>
	{
		public T[] Allocate(int minSize)
		{
			T[] reservedBuffer;
			while (_Bag.TryTake(out reservedBuffer))
			{
				_AvlTree.Insert(reservedBuffer.Length, reservedBuffer);
			}
			var allocated = _AvlTree.TryPopGreaterOrEqual(minSize);

			// A reused array may be longer than minSize.
			return allocated ?? new T[minSize];
		}

		public T[] Clone(T[] source, int size)
		{
			T[] allocated = Allocate(size);
			Array.Copy(source, 0, allocated, 0, size);
			return allocated;
		}

		public void Release(T[] array)
		{
			_Bag.Add(array);
		}

		AvlMultiTree<int, T[]> _AvlTree = new AvlMultiTree<int, T[]>();
		ConcurrentBag<T[]> _Bag = new ConcurrentBag<T[]>();
	}
}
