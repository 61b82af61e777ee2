/*
 * Adds an Animator extension that reports whether its controller defines a parameter whose name
 * matches exactly, including case.
 */
using UnityEngine;

public static class AnimatorExtensions 
{
	public static bool ContainsParam (this Animator _Anim, string _ParamName)
	{
		foreach (AnimatorControllerParameter param in _Anim.parameters)
			if (param.name == _ParamName)
				return true;
		return false;
	}
}
