/*
 * Thins the nonzero cells of a grid in place to a skeleton of ones on zeros. Foreground cells on
 * an edge are queued at distance 1, and interior ones start at infinity. Each popped cell that is
 * still removable is zeroed, and its eight neighbours are queued with the distance grown by StepX
 * straight or StepX·√2 diagonally. While this runs, foreground cells hold the smallest distance
 * seen so far. At the end, every remaining nonzero cell becomes 1.
 */
using System;
using System.Collections.Generic;
using Cylevo.CS3.Engine.Common;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Hydrology
{
	public class Skeletonizer
	{
		/// <summary>
		/// Used for neighbour positions outside the grid, so they count as background.
		/// </summary>
		private const int BORDER = 0;

		private IGridF _Grid;

		private PriorityQueue<float, Pos2I> _Queue = new PriorityQueue<float, Pos2I>();

		public void Skeletonize(IGridF grid)
		{
			try
			{
				_Grid = grid;
				// half holds StepX; with StepX 10, diag is about 14.14.
				var half = (float)_Grid.StepX;
				var diag = (float)(half * Math.Sqrt(2));
				foreach (var pos in _Grid.GetCellPositions())
				{
					if (_Grid[pos] != 0)
					{
						if(_CheckEdge(pos.Row, pos.Col))
						{
							_Queue.Enqueue(1, pos);
							_Grid[pos] = 1;
						}
						else
						{
							_Grid[pos] = float.PositiveInfinity;
						}
					}
				}
				
				while (_Queue.Count > 0)
				{
					float dist;
					Pos2I pos;
					_Queue.Dequeue(out dist, out pos);
					// A cell can be queued several times or stop being removable after queueing,
					// so it is checked again on pop.
					if (_Grid[pos] != 0 && _CheckEdge(pos.Row, pos.Col))
					{
						_Grid[pos] = 0;
						_MarkNeighbour(pos.Row - 1, pos.Col - 1, dist + diag);
						_MarkNeighbour(pos.Row - 1, pos.Col, dist + half);
						_MarkNeighbour(pos.Row - 1, pos.Col + 1, dist + diag);
						_MarkNeighbour(pos.Row, pos.Col + 1, dist + half);
						_MarkNeighbour(pos.Row + 1, pos.Col + 1, dist + diag);
						_MarkNeighbour(pos.Row + 1, pos.Col, dist + half);
						_MarkNeighbour(pos.Row + 1, pos.Col - 1, dist + diag);
						_MarkNeighbour(pos.Row, pos.Col - 1, dist + half);
					}
				}
				foreach (var pos in _Grid.GetCellPositions())
				{
					if (_Grid[pos] != 0)
						_Grid[pos] = 1;
				}
			}
			finally
			{
				_Grid = null;
			}
		}

		/// <summary>
		/// Keeps the smallest distance for a foreground neighbour and queues it only if it is
		/// removable now; zero and outside cells are ignored.
		/// </summary>
		private void _MarkNeighbour(int row, int col, float dist)
		{
			if (!_Grid.Contains(row, col))
				return;

			if (_Grid[row, col] != 0)
			{
				if(_Grid[row, col] > dist)
					_Grid[row, col] = dist;

				if(_CheckEdge(row, col))
					_Queue.Enqueue(dist, new Pos2I(row, col));
			}
		}

		/// <summary>
		/// Neighbours a to h run clockwise from the upper-left cell, each 1 for nonzero and 0 for
		/// zero or outside. End points with one neighbour, and T-junctions of three straight
		/// neighbours with no diagonals, are kept.
		/// </summary>
		private bool _CheckEdge(int row, int col)
		{
			int a, b, c;
			if (row - 1 >= _Grid.StartRow)
			{
				a = col - 1 < _Grid.StartCol ? BORDER : _Grid[row - 1, col - 1] == 0 ? 0 : 1;
				b = _Grid[row - 1, col] == 0 ? 0 : 1;
				c = col + 1 >= _Grid.EndCol ? BORDER : _Grid[row - 1, col + 1] == 0 ? 0 : 1;
			}
			else
			{
				a = BORDER;
				b = BORDER;
				c = BORDER;
			}

			var d = col + 1 >= _Grid.EndCol ? BORDER : _Grid[row, col + 1] == 0 ? 0 : 1;

			int e, f, g;
			if (row + 1 < _Grid.EndRow)
			{
				e = col + 1 >= _Grid.EndCol ? BORDER : _Grid[row + 1, col + 1] == 0 ? 0 : 1;
				f = _Grid[row + 1, col] == 0 ? 0 : 1;
				g = col - 1 < _Grid.StartCol ? BORDER : _Grid[row + 1, col - 1] == 0 ? 0 : 1;
			}
			else
			{
				e = BORDER;
				f = BORDER;
				g = BORDER;
			}

			var h = col - 1 < _Grid.StartCol ? BORDER : _Grid[row, col - 1] == 0 ? 0 : 1;

			if((a + b + c + d + e + f + g + h) == 1)
				return false;
			if((b + d + f + h) == 3 && (a + c + e + g) == 0)
				return false;

			// Counts the groups of foreground neighbours around the ring: set cells, minus
			// adjacent set pairs, minus corners where two straight neighbours meet across a zero
			// diagonal (~0 is all ones, ~1 clears bit 0). A cell is removable only when there is
			// one group; b and f alone give 2, and all eight give 0.
			return (a + b + c + d + e + f + g + h -
				((a & b) + (b & c) + (c & d) + (d & e) + (e & f) + (f & g) + (g & h) + (h & a)) - 
				((b & d & ~c) + (d & f & ~e) + (f & h & ~g) + (h & b & ~a))) == 1;
		}
	}
}
