// Stand-in for UnityEngine (Unity engine): GameObject (components, active state, tags, layers, find, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;           // prefab asset: not a live scene object, no messages
		internal bool m_Registered;        // in the live object registry
		internal int m_SceneHandle;        // scene of a root object (children follow the root)
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, null) { }

		internal GameObject(string name, bool asset, Type[] components)
		{
			base.name = name;
			m_IsAsset = asset;
			bool rect = components != null && components.Contains(typeof(RectTransform));
			var t = rect ? new RectTransform() : new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			if (!asset) Runtime.Register(this);
			if (components != null)
				foreach (var c in components)
					if (c != typeof(Transform) && c != typeof(RectTransform)) AddComponent(c);
		}

		public Transform transform => (Transform)m_Components[0];
		public GameObject gameObject => this;

		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed) return false;
				var p = transform.m_Parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		[Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }
		public bool isStatic { get; set; }

		public void SetActive(bool value) => Runtime.SetActive(this, value);
		[Obsolete] public void SetActiveRecursively(bool state) { SetActive(state); foreach (Transform c in transform) c.gameObject.SetActiveRecursively(state); }

		/// <summary>
		/// Any non-empty string is kept as the tag here, while Unity raises an error for a tag that
		/// is not defined.
		/// </summary>
		public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		public bool CompareTag(string tag) => m_Tag == tag;
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get => m_Layer; set => m_Layer = value; }

		public Scene scene
		{
			get
			{
				if (m_IsAsset) return default;
				return new Scene(transform.root.gameObject.m_SceneHandle);
			}
		}

		// ---- components ----
		public Component AddComponent(Type componentType) => Runtime.AddComponent(this, componentType, true);
		public T AddComponent<T>() where T : Component => (T)Runtime.AddComponent(this, typeof(T), true);

		internal static bool Matches(Component c, Type type) => c != null && !c.m_Destroyed && type.IsInstanceOfType(c);

		public Component GetComponent(Type type)
		{
			foreach (var c in m_Components) if (Matches(c, type)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() => m_Components.Where(c => Matches(c, typeof(T))).Cast<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (var c in m_Components.ToArray()) if (Matches(c, type)) yield return c;
			foreach (var child in transform.m_Children.ToArray())
				foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
		}
		internal IEnumerable<Component> InParent(Type type, bool includeInactive)
		{
			for (var t = transform; t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				foreach (var c in t.gameObject.m_Components) if (Matches(c, type)) yield return c;
			}
		}
		public T GetComponentInChildren<T>() => (T)(object)InChildren(typeof(T), false).FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
		public T GetComponentInParent<T>() => (T)(object)InParent(typeof(T), false).FirstOrDefault();
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => InChildren(typeof(T), false).Cast<T>().ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public T[] GetComponentsInParent<T>() => InParent(typeof(T), false).Cast<T>().ToArray();

		// ---- messages ----
		public void SendMessage(string methodName) => Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(this, methodName, value, true, options);
		public void SendMessage(string methodName, SendMessageOptions options) => Messages.Send(this, methodName, null, false, options);
		public void BroadcastMessage(string methodName) => Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter) => Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Messages.Broadcast(this, methodName, parameter, true, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Messages.Broadcast(this, methodName, null, false, options);

		// ---- find ----
		public static GameObject Find(string name) => Runtime.FindGameObject(name);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Runtime.LiveGameObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray();

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Mesh and collider components are other stand-ins: added by name when they exist.
			foreach (var tn in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer", type == PrimitiveType.Sphere ? "UnityEngine.SphereCollider" : type == PrimitiveType.Capsule ? "UnityEngine.CapsuleCollider" : type == PrimitiveType.Plane || type == PrimitiveType.Quad ? "UnityEngine.MeshCollider" : "UnityEngine.BoxCollider" })
			{
				var t = TypeIndex.Find(tn);
				if (t != null && typeof(Component).IsAssignableFrom(t)) go.AddComponent(t);
			}
			return go;
		}
	}
}
