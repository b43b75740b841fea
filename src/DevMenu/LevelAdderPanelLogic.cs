using UnityEngine;
using UnityEngine.UI;

namespace DevMenu
{
	/// <summary>
	/// List entry for a level that can be added; the callback gets no arguments.
	/// </summary>
	public class LevelAdderPanelLogic : MonoBehaviour
	{

		public Text levelNameText;
		public Button button;

		void Start()
		{
		}

		void Update()
		{
		}

		/// <param name='levelName'>
		/// Level name
		/// </param>
		/// <param name='onClickCallback'>
		/// On clicking this button rerturn with the level name
		/// </param>
		public void Initialize( string levelName, UnityEngine.Events.UnityAction onClickCallback )
		{
			levelNameText.text = levelName;
			// Listeners add up, so calling Initialize twice fires the callback twice per click.
			button.onClick.AddListener( onClickCallback );
		}
	}
}
