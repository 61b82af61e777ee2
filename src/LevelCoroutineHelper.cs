/*
 * Lets static code run coroutines by forwarding them to a lazily created host object that persists
 * across scenes.
 */
using UnityEngine;
using System.Collections;

/** Interface for executing coroutines from a static class */

public class LevelCoroutineHelper : MonoBehaviour
{
	private static LevelCoroutineHelper instance;
	private static LevelCoroutineHelper Instance
	{
		get
		{
			// Created on first use; its Awake marks it DontDestroyOnLoad so running coroutines
			// survive scene changes.
			if (instance == null)
				instance = new GameObject("LevelCoroutineHelper").AddComponent<LevelCoroutineHelper>();
			return instance;
		}
	}

	private void Awake(){ DontDestroyOnLoad(this.gameObject); }

	public static Coroutine BeginCoroutine(IEnumerator routine)
	{
		return Instance.StartCoroutine(routine);
	}

	/// <summary>
	/// Stopping by IEnumerator matches only the same enumerator instance that was started.
	/// </summary>
	public static void StopCoroutineNow(IEnumerator routine)
	{
		Instance.StopCoroutine(routine);
	}

	public static void StopCoroutineNow(Coroutine routine)
	{
		Instance.StopCoroutine(routine);
	}
}
