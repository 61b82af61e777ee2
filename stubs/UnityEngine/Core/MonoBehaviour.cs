// Stand-in for UnityEngine (Unity engine): MonoBehaviour (coroutines, Invoke, print).
using System;
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			return Coroutines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var e = Messages.InvokeForEnumerator(this, methodName, value);
			if (e == null) return null;
			return Coroutines.Start(this, e, methodName);
		}
		[Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

		public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
		public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
		public void StopAllCoroutines() => Coroutines.StopAll(this);

		public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);
		public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}
}
