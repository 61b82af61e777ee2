using System.Reflection;
using UnityEngine;

namespace MelbeTia.NotNull
{
	/// <summary>
	/// One [NotNull] field found empty by NotNullChecker: the field and the behaviour holding it.
	/// </summary>
	public class NotNullViolation
	{
		public FieldInfo FieldInfo { get; private set; }

		public MonoBehaviour ErroringObject { get; private set; }

		public NotNullViolation(FieldInfo fieldInfo, MonoBehaviour erroringObject)
		{
			FieldInfo = fieldInfo;
			ErroringObject = erroringObject;
		}

		/// <summary>
		/// The hierarchy path of the behaviour's object, for example "Canvas/MainMenu".
		/// </summary>
		public string GetObjectPath()
		{
			if (ErroringObject == null)
			{
				return string.Empty;
			}
			string path = ErroringObject.gameObject.name;
			Transform parent = ErroringObject.transform.parent;
			while (parent != null)
			{
				path = parent.name + "/" + path;
				parent = parent.parent;
			}
			return path;
		}

		public override string ToString()
		{
			return "NotNull field '" + FieldInfo.Name + "' of " + FieldInfo.DeclaringType.Name + " on '" + GetObjectPath() + "' is not set";
		}
	}
}
