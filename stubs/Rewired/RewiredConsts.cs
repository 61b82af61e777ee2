// Stand-in for Rewired (input system): the RewiredConsts namespace (constants exported from the input configuration), which src imports without using any of its members.
namespace RewiredConsts
{
	/// <summary>Map category ids of the configuration asset (none is read).</summary>
	public static class Category
	{
	}
}
