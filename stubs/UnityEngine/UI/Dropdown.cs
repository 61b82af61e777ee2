// Stand-in for UnityEngine.UI (Unity UI): Dropdown - options, selected value with onValueChanged, caption refresh, shown/hidden state (no list is built).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>A list of options with a selected index. Setting value (clamped to the options) raises onValueChanged and refreshes the caption.</summary>
	public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;
			[SerializeField] Sprite m_Image;

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(Sprite image) { this.image = image; }

			public string text { get => m_Text; set => m_Text = value; }
			public Sprite image { get => m_Image; set => m_Image = value; }
		}

		[Serializable]
		public class OptionDataList
		{
			[SerializeField] List<OptionData> m_Options = new List<OptionData>();
			public List<OptionData> options { get => m_Options; set => m_Options = value; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] Text m_CaptionText;
		[SerializeField] Image m_CaptionImage;
		[SerializeField] int m_Value;
		[SerializeField] OptionDataList m_Options = new OptionDataList();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		/// <summary>Whether the option list is open (Show/Hide, click, submit, cancel); no list objects are built.</summary>
		[NonSerialized] bool m_Shown;

		protected Dropdown() { }

		public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
		public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public int value
		{
			get => m_Value;
			set => Set(value);
		}

		public void SetValueWithoutNotify(int input) => Set(input, false);

		void Set(int value, bool sendCallback = true)
		{
			if (value == m_Value || options.Count == 0) return;
			m_Value = Mathf.Clamp(value, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		protected override void Awake()
		{
			base.Awake();
			if (m_CaptionImage != null) m_CaptionImage.enabled = m_CaptionImage.sprite != null;
		}

		protected override void Start()
		{
			base.Start();
			RefreshShownValue();
		}

		protected override void OnDisable()
		{
			ImmediateDestroyDropdownList();
			base.OnDisable();
		}

		/// <summary>Shows the selected option's text and image in the caption.</summary>
		public void RefreshShownValue()
		{
			var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
			if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data.image;
				m_CaptionImage.enabled = m_CaptionImage.sprite != null;
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			this.options.AddRange(options);
			RefreshShownValue();
		}

		/// <summary>Removes every option; the value goes back to 0.</summary>
		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		public virtual void OnPointerClick(PointerEventData eventData) => Show();
		public virtual void OnSubmit(BaseEventData eventData) => Show();
		public virtual void OnCancel(BaseEventData eventData) => Hide();

		public void Show()
		{
			if (!IsActive() || !IsInteractable() || m_Shown) return;
			m_Shown = true;
		}

		/// <summary>Closes the list and, as Unity's does, selects the dropdown.</summary>
		public void Hide()
		{
			m_Shown = false;
			Select();
		}

		void ImmediateDestroyDropdownList() { m_Shown = false; }
	}
}
