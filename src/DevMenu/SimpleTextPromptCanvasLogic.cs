/*
 * A one-field text prompt. Initialize sets the message, the optional starting text and the OK and
 * cancel callbacks, and the first Update focuses the field so typing can start at once. Pressing
 * Enter in the field, or calling OnOKPressed, hands the current text to the OK callback;
 * OnCancelPressed runs the cancel callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevMenu
{
	public class SimpleTextPromptCanvasLogic : MonoBehaviour
	{
		public Text promptText;
		public InputField inputField;
		public UnityEngine.Events.UnityAction<string> onOKPressedCallback;
		public UnityEngine.Events.UnityAction onCancelDialogCallback;
		bool initialActivation;

		
		public void Initialize(string message, string initialValue, UnityEngine.Events.UnityAction<string> onOKPressedCallback, UnityEngine.Events.UnityAction onCancelDialogCallback)
		{
			this.onOKPressedCallback = onOKPressedCallback;
			this.onCancelDialogCallback = onCancelDialogCallback;
			promptText.text = message;
			// A null initial value keeps whatever text the field already holds.
			if(initialValue != null)
			{
				inputField.text = initialValue;
			}

			// Every Initialize call adds another listener to the field.
			inputField.onEndEdit.AddListener(delegate (string str) {
				// onEndEdit also fires on losing focus; only an Enter press counts as
				// confirming.
				if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					OnOKPressed();
				}
			});
		}

		private void Start()
		{

		}

		private void Update()
		{
			// Runs once, on the first Update, to give the field keyboard focus.
			if (!initialActivation)
			{
				this.inputField.ActivateInputField();
				initialActivation = true;
			}
		}
		
		
		// ---------------------------------- Public Methods ----------------------------------------

		public void OnOKPressed()
		{
			onOKPressedCallback(inputField.text);
		}

		public void OnCancelPressed()
		{
			onCancelDialogCallback();
		}
	}
}
