/*
 * Base component that tags a prompt widget with its MsgPromptWidgetType.
 */
using App.UI;
using UnityEngine;

namespace Game.UI
{
	public class MsgPromptWidget : MonoBehaviour
	{
		public MsgPromptWidgetType widgetType;
	}
}
