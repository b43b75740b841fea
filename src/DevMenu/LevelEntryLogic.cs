/*
 * Shows one level (scene) entry in a dev menu list, with edit and play buttons and a warning icon.
 * Initialize stores the scene name and displays it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevMenu
{
	public class LevelEntryLogic : MonoBehaviour
	{

		public Text levelNameText;
		public Button editButton;
		public Button playButton;
		public Image warningIcon;

		[HideInInspector]
		public string sceneName;

		void Start()
		{
		}

		void Update()
		{
		}

		/// <param name='sceneName'>
		/// Level (scene) name
		/// </param>
		public void Initialize( string sceneName )
		{
			this.sceneName = sceneName;
			levelNameText.text = sceneName;
		}

		/// <summary>
		/// Orphan state is shown only by the warning icon's active flag; the entry keeps no
		/// separate field for it.
		/// </summary>
		public void MarkAsOrphan()
		{
			this.warningIcon.gameObject.SetActive( true );
		}

		public void UnMarkAsOrphan()
		{
			this.warningIcon.gameObject.SetActive( false );
		}
	}
}
