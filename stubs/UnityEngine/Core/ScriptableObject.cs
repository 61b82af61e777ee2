// Stand-in for UnityEngine (Unity engine): ScriptableObject and TextAsset.
using System;
using System.IO;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject() { }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Runtime.RegisterScriptable(so);
			Messages.Call(so, "Awake");
			Messages.Call(so, "OnEnable");
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		/// <summary>
		/// Does nothing here; in Unity it marks the object as changed.
		/// </summary>
		[Obsolete] public void SetDirty() { }
	}

	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];
		internal string m_Text;

		public TextAsset() : this("") { }
		public TextAsset(string text)
		{
			m_Text = text ?? "";
			m_Bytes = Encoding.UTF8.GetBytes(m_Text);
		}
		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
		}

		public string text => m_Text ??= DecodeText(m_Bytes);

		static string DecodeText(byte[] b)
		{
			using var r = new StreamReader(new MemoryStream(b), Encoding.UTF8, true);
			return r.ReadToEnd();
		}
		public override string ToString() => text;
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}
}
