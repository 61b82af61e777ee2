// Stand-in for MyBox (Unity attribute and extension toolkit): the MyBox namespace that src imports, with its [NotNull] field attribute (src's [NotNull] binds to the game's own global NotNullAttribute).
using System;
using UnityEngine;

namespace MyBox
{
	/// <summary>Marks a serialized reference field that must not be left empty.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class NotNullAttribute : PropertyAttribute
	{
	}
}
