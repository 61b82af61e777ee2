// Stand-in for DOTween (tweening): the DG.Tweening namespace, which src imports without calling any of its members.
namespace DG.Tweening
{
	/// <summary>The tween engine's entry point (src calls none of it).</summary>
	public static class DOTween
	{
	}
}
