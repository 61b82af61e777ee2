// Stand-in for A* Pathfinding Project (path finding): Pathfinding.Util helpers (ListPool).
using System.Collections.Generic;

namespace Pathfinding.Util
{
	/// <summary>Reuses lists to avoid allocations: Claim takes an empty list, Release gives it back.</summary>
	public static class ListPool<T>
	{
		private static readonly Stack<List<T>> _pool = new Stack<List<T>>();

		public static List<T> Claim()
		{
			lock (_pool)
			{
				return _pool.Count > 0 ? _pool.Pop() : new List<T>();
			}
		}

		public static void Release(List<T> list)
		{
			if (list == null)
			{
				return;
			}
			list.Clear();
			lock (_pool)
			{
				_pool.Push(list);
			}
		}
	}
}
