/*
 * Loads a portrait and a landscape copy of the in-game dev menu and shows at most one of them,
 * chosen by the current device orientation. Update opens the menu when the player holds a press
 * for 1.4 seconds in the screen corner that matches the orientation, or holds Ctrl+Shift+D. The
 * first Show registers for orientation changes, and later changes move an open menu to the canvas
 * that fits. Initialize must run before Show or Update, because both use the two menu references
 * it fills. While disabled is true, nothing can open the menu, but Show(false) still hides it.
 */
using App.UI;
using UnityEngine;

namespace DevMenu
{

	public class InGameDevMenuController : MonoBehaviour
	{

		// The expectation is that the user will hold down this close to the corner of the screen
		// to trigger the dev menu
		private float touchAreaSize = 0.3f; // as percent of screen

		/// <summary>
		/// Seconds the current press has lasted inside the hotspot; it resets to 0 when the press
		/// ends or leaves the hotspot.
		/// </summary>
		private float timeDown;
		private float menuShowUpTime = 1.4f;
		private bool disabled = true;

		private InGameDevMenuCanvasLogic menuPortrait;
		private InGameDevMenuCanvasLogic menuLandscape;

		private bool registeredForOrientationChange;

		private void Awake()
		{
		}

		public void Initialize()
		{
			var prefabPortrait = ResourcesUtility.Load( "Prefabs/DevMenu/InGameDevMenuPortrait", false );
			var prefabLandscape = ResourcesUtility.Load( "Prefabs/DevMenu/InGameDevMenuLandscape", false );

			var menuPortraitGO = (GameObject)Instantiate( prefabPortrait );
			// Both copies are parented under this controller, so the two canvases share its place
			// in the hierarchy.
			menuPortraitGO.transform.parent = this.transform;
			menuPortrait = menuPortraitGO.GetComponent<InGameDevMenuCanvasLogic>();

			var menuLandscapeGO = (GameObject)Instantiate( prefabLandscape );
			menuLandscapeGO.transform.parent = this.transform;
			menuLandscape = menuLandscapeGO.GetComponent<InGameDevMenuCanvasLogic>();
		}

		public void Show( bool show )
		{
			if ( disabled && show )
			{
				return;
			}

			if (show)
			{
				// The flag makes sure OnOrientationChange is added to the UIManager callback only
				// once, however often the menu is shown.
				if ( !registeredForOrientationChange )
				{
					UIManager.Instance.OnOrientationChangeCallback +=
						OnOrientationChange;
					registeredForOrientationChange = true;
				}

				var currentOrientation =
					Application.isMobilePlatform
						? UIManager.Instance.CurrentOrientation
						: DeviceOrientation.Portrait;
				// Orientations other than the four listed match no case, so showing the menu then
				// changes nothing.
				switch ( currentOrientation )
				{
				case DeviceOrientation.Portrait:
				case DeviceOrientation.PortraitUpsideDown:
					menuPortrait.Show( show );
					menuLandscape.Show( show: false );
					break;
				case DeviceOrientation.LandscapeLeft:
				case DeviceOrientation.LandscapeRight:
					menuPortrait.Show( show: false );
					menuLandscape.Show( show );
					break;
				}

			}
			else
			{
				menuPortrait.Show( false );
				menuLandscape.Show( false );
			}
		}

		public void Update()
		{
			if ( disabled )
			{
				return;
			}

			bool down = Input.GetMouseButton( 0 );
			// On handheld devices, a press means any active touch; the position is still read from
			// Input.mousePosition.
			if ( SystemInfo.deviceType == DeviceType.Handheld )
			{
				down = Input.touchCount > 0;
			}

			if ( down )
			{
				var mousePos = Input.mousePosition;
				// Viewport coordinates run from 0 to 1 with the origin at the bottom left, which
				// is the space CheckMousePosForOrientation tests against.
				mousePos = Camera.main.ScreenToViewportPoint( mousePos );

				var onOrientationHotspot =
					CheckMousePosForOrientation( mousePos );
				if ( !onOrientationHotspot )
				{
					timeDown = 0f;
				}
			}
			else
			{
				timeDown = 0f;
			}

			// The timer only grows while neither canvas is open: after 1.4 seconds of holding in
			// the hotspot, Show(true) runs.
			if ( down && !menuPortrait.gameObject.activeInHierarchy && !menuLandscape.gameObject.activeInHierarchy  )
			{
				timeDown += Time.deltaTime;
				if ( timeDown >= menuShowUpTime )
				{
					Show( true );
				}
			}

			// This is a designated keyboard trigger for the dev menu.
			// Ctrl + Shift + D
			if( Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) )
			{
				if ( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
				{
					if ( Input.GetKey( KeyCode.D ) )
					{
						Show( true );
					}
				}
			}
		}

		void OnOrientationChange()
		{
			if ( disabled )
			{
				return;
			}

			var currentOrientation =
				Application.isMobilePlatform
					? UIManager.Instance.CurrentOrientation
					: DeviceOrientation.Portrait;
			// The menu stays open or closed as before, and only the canvas that displays it
			// changes to match the new orientation.
			var show =
				menuPortrait.gameObject.activeInHierarchy ||
						  menuLandscape.gameObject.activeInHierarchy;

			switch ( currentOrientation )
			{
			case DeviceOrientation.Portrait:
			case DeviceOrientation.PortraitUpsideDown:
				menuPortrait.Show( show );
				menuLandscape.Show( false );
				break;
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
				menuPortrait.Show( show: false );
				menuLandscape.Show( show );
				break;
			}

		}

		bool CheckMousePosForOrientation(Vector2 mousePos)
		{
			// Only allow pressing to bring up the menu if the player has the device in one
			// of the four correct orientations
			var currentOrientation =
				Application.isMobilePlatform
					? UIManager.Instance.CurrentOrientation
					: DeviceOrientation.Portrait;
			// Portrait uses the top-left corner (x < 0.3, y > 0.7) and upside-down portrait the
			// bottom-right. LandscapeLeft uses the top-right and LandscapeRight the bottom-left.
			if ( currentOrientation == DeviceOrientation.Portrait )
			{
				if ( mousePos.x < touchAreaSize && mousePos.y > ( 1f - touchAreaSize ) )
				{
					return true;
				}
			}
			if ( currentOrientation == DeviceOrientation.PortraitUpsideDown )
			{
				if ( mousePos.x > ( 1f - touchAreaSize ) && mousePos.y < touchAreaSize )
				{
					return true;
				}
			}
			if ( currentOrientation == DeviceOrientation.LandscapeLeft )
			{
				if ( mousePos.x > ( 1f - touchAreaSize ) && mousePos.y > ( 1f - touchAreaSize ) )
				{
					return true;
				}
			}
			if ( currentOrientation == DeviceOrientation.LandscapeRight )
			{
				if ( mousePos.x < touchAreaSize && mousePos.y < touchAreaSize )
				{
					return true;
				}
			}
			return false;
		}
	}

}
