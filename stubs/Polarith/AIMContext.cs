// Stand-in for Polarith AI Move (steering AI): the Polarith.AI.Move namespace, which src imports without using any of its members (AIMContext is the agent's steering component).
using UnityEngine;

namespace Polarith.AI.Move
{
	/// <summary>The steering component of an agent. src uses none of its members.</summary>
	public class AIMContext : MonoBehaviour
	{
	}
}
