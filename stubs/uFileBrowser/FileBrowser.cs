// Stand-in for uFileBrowser (file browser UI): the FileBrowser component with its submit, cancel and quit buttons.
using UnityEngine;
using UnityEngine.UI;

namespace uFileBrowser
{
	/// <summary>A file browser panel. Each of its three buttons closes it (deactivates its GameObject).</summary>
	public class FileBrowser : MonoBehaviour
	{
		public Button m_SubmitBtn;
		public Button m_CancelBtn;
		public Button m_QuitBtn;

		private void Start()
		{
			foreach (Button button in new[] { m_SubmitBtn, m_CancelBtn, m_QuitBtn })
			{
				if (button != null)
				{
					button.onClick.AddListener(Close);
				}
			}
		}

		private void Close()
		{
			gameObject.SetActive(false);
		}
	}
}
