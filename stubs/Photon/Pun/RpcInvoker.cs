// Stand-in for Photon PUN 2 (Photon Unity Networking): running [PunRPC] methods by name on a view's components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
	/// <summary>
	/// Finds and calls the [PunRPC] methods of the MonoBehaviours on a view's GameObject: by name,
	/// overloads told apart by argument types, a trailing PhotonMessageInfo parameter filled in.
	/// </summary>
	internal static class RpcInvoker
	{
		private static readonly Dictionary<Type, MethodInfo[]> methodCache = new Dictionary<Type, MethodInfo[]>();

		/// <summary>Methods marked [PunRPC] on a type (public, protected and private; inherited non-private ones too).</summary>
		internal static MethodInfo[] RpcMethods(Type type)
		{
			MethodInfo[] methods;
			if (!methodCache.TryGetValue(type, out methods))
			{
				methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					.Where(m => m.IsDefined(typeof(PunRPC), true))
					.ToArray();
				methodCache[type] = methods;
			}
			return methods;
		}

		/// <summary>Every [PunRPC] method name in the loaded assemblies, sorted (PUN's RpcList).</summary>
		internal static List<string> CollectRpcNames()
		{
			SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic) continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type type in types)
				{
					if (!typeof(MonoBehaviour).IsAssignableFrom(type)) continue;
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					{
						if (method.IsDefined(typeof(PunRPC), true)) names.Add(method.Name);
					}
				}
			}
			return names.ToList();
		}

		internal static void Execute(PhotonView view, string methodName, object[] args, Player sender, int timestamp)
		{
			if (view == null) return;
			if (args == null) args = new object[0];
			Type[] argTypes = args.Select(a => a == null ? null : a.GetType()).ToArray();
			int receivers = 0;
			bool nameFound = false;
			foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
			{
				if (behaviour == null) continue;
				foreach (MethodInfo method in RpcMethods(behaviour.GetType()))
				{
					if (method.Name != methodName) continue;
					nameFound = true;
					object[] callArgs = BuildArguments(method.GetParameters(), args, argTypes, sender, timestamp, view);
					if (callArgs == null) continue;
					receivers++;
					object result;
					try
					{
						result = method.Invoke(behaviour, callArgs);
					}
					catch (TargetInvocationException e)
					{
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
						throw;
					}
					IEnumerator routine = result as IEnumerator;
					// This stub always starts a returned coroutine, while PUN starts it only when
					// PhotonNetwork.RunRpcCoroutines is true, which is its default.
					if (routine != null && method.ReturnType == typeof(IEnumerator)) behaviour.StartCoroutine(routine);
				}
			}
			if (receivers == 1) return;
			string argText = string.Join(", ", argTypes.Select(t => t == null ? "null" : t.Name));
			if (receivers == 0)
			{
				if (nameFound)
					Debug.LogError(string.Format("PhotonView with ID {0} has no (non-static) method \"{1}\" that takes {2} argument(s): {3}", view.ViewID, methodName, args.Length, argText));
				else
					Debug.LogError(string.Format("PhotonView with ID {0} has no (non-static) method \"{1}\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: {2}", view.ViewID, methodName, argText));
			}
			else
			{
				Debug.LogError(string.Format("PhotonView with ID {0} has {1} methods \"{2}\" that takes {3} argument(s): {4}. Should be just one?", view.ViewID, receivers, methodName, args.Length, argText));
			}
		}

		private static object[] BuildArguments(ParameterInfo[] parameters, object[] args, Type[] argTypes, Player sender, int timestamp, PhotonView view)
		{
			if (parameters.Length == args.Length)
			{
				return Matches(parameters, argTypes) ? Convert(parameters, args, args.Length) : null;
			}
			if (parameters.Length == args.Length + 1 && parameters[parameters.Length - 1].ParameterType == typeof(PhotonMessageInfo))
			{
				if (!Matches(parameters, argTypes)) return null;
				object[] callArgs = Convert(parameters, args, parameters.Length);
				callArgs[callArgs.Length - 1] = new PhotonMessageInfo(sender, timestamp, view);
				return callArgs;
			}
			if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]))
			{
				return new object[] { args };
			}
			return null;
		}

		private static bool Matches(ParameterInfo[] parameters, Type[] argTypes)
		{
			for (int i = 0; i < argTypes.Length; i++)
			{
				Type parameterType = parameters[i].ParameterType;
				Type argType = argTypes[i];
				if (argType == null)
				{
					if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null) return false;
					continue;
				}
				if (parameterType.IsAssignableFrom(argType)) continue;
				if (parameterType.IsEnum && Enum.GetUnderlyingType(parameterType).IsAssignableFrom(argType)) continue;
				return false;
			}
			return true;
		}

		private static object[] Convert(ParameterInfo[] parameters, object[] args, int length)
		{
			object[] callArgs = new object[length];
			for (int i = 0; i < args.Length; i++)
			{
				object arg = args[i];
				Type parameterType = parameters[i].ParameterType;
				if (arg != null && parameterType.IsEnum && !parameterType.IsInstanceOfType(arg)) arg = Enum.ToObject(parameterType, arg);
				callArgs[i] = arg;
			}
			return callArgs;
		}
	}
}
