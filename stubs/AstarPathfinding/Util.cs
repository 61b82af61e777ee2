// Stand-in for A* Pathfinding Project (path finding): the Pathfinding.Util namespace, which src imports without using any of its members (ListPool is its list pool).
namespace Pathfinding.Util
{
	public static class ListPool<T>
	{
	}
}
