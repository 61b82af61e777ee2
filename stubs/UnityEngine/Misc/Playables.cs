// Stand-in for UnityEngine.Playables (Unity playables): graphs of playables with script behaviours, exposed references resolved through a table, playable assets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct PropertyName : IEquatable<PropertyName>
	{
		internal string m_Name;
		public bool Equals(PropertyName other) { return (m_Name ?? "") == (other.m_Name ?? ""); }
		public override bool Equals(object other) { return other is PropertyName && Equals((PropertyName)other); }
		public override int GetHashCode() { return (m_Name ?? "").GetHashCode(); }
		public override string ToString() { return m_Name ?? ""; }
	}

	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(PropertyName id, out bool idValid);
	}

	/// <summary>A reference an asset holds by name; a scene's resolver table gives the object (else the default value).</summary>
	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		public PropertyName exposedName;
		public Object defaultValue;

		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null)
			{
				bool valid;
				Object v = resolver.GetReferenceValue(exposedName, out valid);
				if (valid) return v as T;
			}
			return defaultValue as T;
		}
	}
}

namespace UnityEngine.Playables
{
	public enum PlayState
	{
		Paused = 0,
		Playing = 1
	}

	public interface IPlayableBehaviour
	{
		void OnPlayableCreate(Playable playable);
	}

	[Serializable]
	public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
	{
		public virtual void OnPlayableCreate(Playable playable) { }
		public virtual object Clone() { return MemberwiseClone(); }
	}

	internal sealed class PlayableNode
	{
		public PlayableGraph Graph;
		public IPlayableBehaviour Behaviour;
		public readonly List<PlayableNode> Inputs = new List<PlayableNode>();
		public readonly List<float> Weights = new List<float>();
		public double Time;
		public double Duration = double.MaxValue;
		public PlayState State = PlayState.Playing;
	}

	internal sealed class GraphData
	{
		public IExposedPropertyTable Resolver;
		public readonly List<PlayableNode> Nodes = new List<PlayableNode>();
		public string Name;
	}

	public struct PlayableGraph
	{
		internal GraphData m_Data;

		public bool IsValid() { return m_Data != null; }
		public IExposedPropertyTable GetResolver() { return m_Data != null ? m_Data.Resolver : null; }
	}

	public struct Playable : IEquatable<Playable>
	{
		internal PlayableNode m_Node;

		public static Playable Null { get { return new Playable(); } }

		public static Playable Create(PlayableGraph graph, int inputCount = 0)
		{
			return new Playable { m_Node = PlayableFactory.NewNode(graph, null, inputCount) };
		}
		public void Pause() { if (m_Node != null) m_Node.State = PlayState.Paused; }

		public bool Equals(Playable other) { return ReferenceEquals(m_Node, other.m_Node); }
		public override bool Equals(object obj) { return obj is Playable && Equals((Playable)obj); }
		public override int GetHashCode() { return m_Node != null ? m_Node.GetHashCode() : 0; }
	}

	internal static class PlayableFactory
	{
		public static PlayableNode NewNode(PlayableGraph graph, IPlayableBehaviour behaviour, int inputCount)
		{
			if (!graph.IsValid()) throw new InvalidOperationException("Cannot create a playable in an invalid PlayableGraph");
			var node = new PlayableNode { Graph = graph, Behaviour = behaviour };
			SetInputCount(node, inputCount);
			graph.m_Data.Nodes.Add(node);
			// OnPlayableCreate is the only callback this stub sends. A Unity graph also calls the
			// behaviour's play, pause and frame methods while it runs.
			if (behaviour != null) behaviour.OnPlayableCreate(new Playable { m_Node = node });
			return node;
		}

		public static void SetInputCount(PlayableNode node, int value)
		{
			if (node == null) return;
			if (value < 0) value = 0;
			while (node.Inputs.Count < value) { node.Inputs.Add(null); node.Weights.Add(0f); }
			while (node.Inputs.Count > value) { node.Inputs.RemoveAt(node.Inputs.Count - 1); node.Weights.RemoveAt(node.Weights.Count - 1); }
		}
	}

	public struct ScriptPlayable<T> : IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
	{
		internal PlayableNode m_Node;

		public static ScriptPlayable<T> Null { get { return new ScriptPlayable<T>(); } }

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return new ScriptPlayable<T> { m_Node = PlayableFactory.NewNode(graph, new T(), inputCount) };
		}
		public void SetInputCount(int value) { PlayableFactory.SetInputCount(m_Node, value); }

		public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable { m_Node = playable.m_Node }; }

		public bool Equals(ScriptPlayable<T> other) { return ReferenceEquals(m_Node, other.m_Node); }
		public override bool Equals(object obj) { return obj is ScriptPlayable<T> && Equals((ScriptPlayable<T>)obj); }
		public override int GetHashCode() { return m_Node != null ? m_Node.GetHashCode() : 0; }
	}

	public interface IPlayableAsset
	{
	}

	public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
	{
	}
}
