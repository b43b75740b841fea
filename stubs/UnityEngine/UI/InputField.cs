// Stand-in for UnityEngine.UI (InputField): text entry whose text setter validates by content type and fires onValueChanged; deactivation fires onEndEdit.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8 }
        public enum InputType { Standard = 0, AutoCorrect = 1, Password = 2 }
        public enum CharacterValidation { None = 0, Integer = 1, Decimal = 2, Alphanumeric = 3, Name = 4, EmailAddress = 5 }
        public enum LineType { SingleLine = 0 }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        protected string m_Text = string.Empty;
        Text m_TextComponent;
        InputType m_InputType = InputType.Standard;
        CharacterValidation m_CharacterValidation = CharacterValidation.None;
        LineType m_LineType = LineType.SingleLine;
        bool m_AllowInput;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }
        /// <summary>
        /// The mask character is fixed to '*' here, while Unity's asteriskChar can also be set.
        /// </summary>
        public char asteriskChar { get; } = '*';
        public int caretPosition { get; set; }
        public bool isFocused { get { return m_AllowInput; } }

        // Each content type fixes the line type, input type and validation, as in the engine.
        public ContentType contentType
        {
            // contentType can only be written here, while Unity's property can also be read back.
            set
            {
                switch (value)
                {
                    case ContentType.Standard: Enforce(InputType.Standard, CharacterValidation.None, false); break;
                    case ContentType.Autocorrected: Enforce(InputType.AutoCorrect, CharacterValidation.None, false); break;
                    case ContentType.IntegerNumber: Enforce(InputType.Standard, CharacterValidation.Integer, true); break;
                    case ContentType.DecimalNumber: Enforce(InputType.Standard, CharacterValidation.Decimal, true); break;
                    case ContentType.Alphanumeric: Enforce(InputType.Standard, CharacterValidation.Alphanumeric, true); break;
                    case ContentType.Name: Enforce(InputType.Standard, CharacterValidation.Name, true); break;
                    case ContentType.EmailAddress: Enforce(InputType.Standard, CharacterValidation.EmailAddress, true); break;
                    case ContentType.Password: Enforce(InputType.Password, CharacterValidation.None, true); break;
                    case ContentType.Pin: Enforce(InputType.Password, CharacterValidation.Integer, true); break;
                }
            }
        }
        void Enforce(InputType input, CharacterValidation validation, bool singleLine)
        {
            if (singleLine) m_LineType = LineType.SingleLine;
            m_InputType = input;
            m_CharacterValidation = validation;
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                if (value == null) value = string.Empty;
                if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
                if (m_CharacterValidation != CharacterValidation.None)
                {
                    string accepted = string.Empty;
                    for (int i = 0; i < value.Length; i++)
                    {
                        char c = Validate(accepted, accepted.Length, value[i]);
                        if (c != 0) accepted += c;
                    }
                    value = accepted;
                }
                m_Text = value;
                if (caretPosition > m_Text.Length) caretPosition = m_Text.Length;
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    if (ch == '.' && m_CharacterValidation == CharacterValidation.Decimal && !text.Contains(".")) return ch;
                    return (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                    if ((ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return (char)0;
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return (char)0;
            }
            return ch;
        }
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
        }

        /// <summary>
        /// Focus starts at once here, so isFocused is true as soon as this returns; Unity only
        /// marks the field to activate on its next LateUpdate, and it also returns early when the
        /// text component has no font.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
        }
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
