// Stand-in for MyBox (Unity attribute and extension toolkit): the [NotNull] field attribute that marks a reference that must be set.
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
