// Stand-in for UnityEngine.UI (Unity UI): InputField - text with limits and validation, focus, typing from Input.inputString, and its value/end-edit/submit events.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>Editable text. While focused it takes the characters of Input.inputString each frame ('\b' deletes;
	/// Return ends a single-line edit: onSubmit then onEndEdit); Escape cancels back to the text it had when focused.</summary>
	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum InputType { Standard = 0, Password = 2 }
		public enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
		public enum LineType { SingleLine = 0, MultiLineNewline = 2 }

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] InputType m_InputType = InputType.Standard;
		[SerializeField] char m_AsteriskChar = '*';
		[SerializeField] LineType m_LineType = LineType.SingleLine;
		[SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] bool m_ReadOnly;

		[NonSerialized] bool m_AllowInput;
		[NonSerialized] bool m_WasCanceled;
		[NonSerialized] string m_OriginalText = "";
		[NonSerialized] int m_ActivatedFrame = -1;
		[NonSerialized] int m_CaretPosition, m_SelectAnchor;

		protected InputField() { }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

		/// <summary>The maximum number of characters (0 = unlimited); lowering it cuts the text.</summary>
		public int characterLimit
		{
			get => m_CharacterLimit;
			set
			{
				m_CharacterLimit = Math.Max(0, value);
				if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit);
			}
		}

		public bool isFocused => m_AllowInput;

		public string text
		{
			get => m_Text;
			set => SetText(value);
		}

		void SetText(string value, bool sendCallback = true)
		{
			if (m_Text == value) return;
			value ??= "";
			value = value.Replace("\0", string.Empty);
			if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
			if (m_CharacterValidation != CharacterValidation.None)
			{
				var sb = new System.Text.StringBuilder();
				foreach (char c in value)
				{
					char v = Validate(sb.ToString(), sb.Length, c);
					if (v != 0) sb.Append(v);
				}
				value = sb.ToString();
			}
			if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_SelectAnchor = m_Text.Length;
			UpdateLabel();
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}

		/// <summary>Validation of one typed character by characterValidation (0 = rejected).</summary>
		protected char Validate(string text, int pos, char ch)
		{
			switch (m_CharacterValidation)
			{
				case CharacterValidation.None: return ch;
				case CharacterValidation.Integer:
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
					return (char)0;
				case CharacterValidation.Decimal:
					if (ch >= '0' && ch <= '9') return ch;
					if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
					if ((ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
					return (char)0;
				case CharacterValidation.Alphanumeric:
					return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
				case CharacterValidation.Name:
					if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
					if (ch == ' ' && pos > 0 && text[pos - 1] != ' ') return ch;
					if (ch == '\'' && !text.Contains("'")) return ch;
					return (char)0;
				case CharacterValidation.EmailAddress:
					if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
					if (ch == '@' && text.IndexOf('@') == -1) return ch;
					if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0) return ch;
					if (ch == '.' && (pos == 0 || text[pos - 1] != '.')) return ch;
					return (char)0;
			}
			return ch;
		}

		protected void UpdateLabel()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLabel();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		/// <summary>Gives the field the keyboard; typing is taken from the next frame on.</summary>
		public void ActivateInputField()
		{
			if (!isActiveAndEnabled || !IsInteractable()) return;
			if (m_AllowInput) return;
			// Focus starts at once here, so isFocused is already true in this frame and no text
			// component is needed; Unity only schedules activation for its next LateUpdate.
			m_AllowInput = true;
			m_WasCanceled = false;
			m_OriginalText = m_Text;
			m_ActivatedFrame = Time.frameCount;
			// The caret goes to the end with nothing selected, so typing appends; Unity by default
			// (onFocusSelectAll) selects all the text on focus.
			m_CaretPosition = m_SelectAnchor = m_Text.Length;
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>Ends editing: a cancelled edit restores the original text; onEndEdit is raised.</summary>
		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			if (m_WasCanceled) text = m_OriginalText;
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			m_CaretPosition = m_SelectAnchor = 0;
			m_OnEndEdit.Invoke(m_Text);
		}

		public void MoveTextEnd(bool shift)
		{
			m_CaretPosition = m_Text.Length;
			if (!shift) m_SelectAnchor = m_CaretPosition;
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (!isFocused) ActivateInputField();
		}

		void Insert(char c)
		{
			if (m_ReadOnly) return;
			int start = Math.Min(m_CaretPosition, m_SelectAnchor), end = Math.Max(m_CaretPosition, m_SelectAnchor);
			string before = m_Text.Substring(0, start), after = m_Text.Substring(end);
			if (m_CharacterValidation != CharacterValidation.None) c = Validate(before + after, start, c);
			if (c == 0) return;
			if (m_CharacterLimit > 0 && before.Length + after.Length >= m_CharacterLimit) return;
			SetText(before + c + after);
			m_CaretPosition = m_SelectAnchor = Math.Min(start + 1, m_Text.Length);
		}

		void Backspace()
		{
			if (m_ReadOnly) return;
			int start = Math.Min(m_CaretPosition, m_SelectAnchor), end = Math.Max(m_CaretPosition, m_SelectAnchor);
			if (start == end) { if (start == 0) return; start--; }
			SetText(m_Text.Substring(0, start) + m_Text.Substring(end));
			m_CaretPosition = m_SelectAnchor = Math.Min(start, m_Text.Length);
		}

		void Submit()
		{
			m_OnSubmit.Invoke(m_Text);
			DeactivateInputField();
		}

		/// <summary>Takes this frame's typing (Input.inputString) and Return/Escape while focused.</summary>
		protected virtual void LateUpdate()
		{
			if (!m_AllowInput || m_ActivatedFrame == Time.frameCount) return;
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				m_WasCanceled = true;
				DeactivateInputField();
				return;
			}
			bool submitted = false;
			// Only backspace, Return and printable characters are taken here. The arrow keys,
			// Delete, Home/End and the clipboard shortcuts that Unity handles do nothing.
			foreach (char c in Input.inputString)
			{
				if (!m_AllowInput) break;
				if (c == '\b') Backspace();
				else if (c == '\n' || c == '\r')
				{
					if (m_LineType == LineType.MultiLineNewline) Insert('\n');
					else { submitted = true; Submit(); }
				}
				else if (c >= ' ') Insert(c);
			}
			if (!submitted && m_AllowInput && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && m_LineType != LineType.MultiLineNewline)
				Submit();
		}
	}
}
