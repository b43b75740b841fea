using UnityEngine;

namespace LevelSelect
{
	public class LevelSelectCameraConfig : MonoBehaviour 
	{

		public Util.CatmullRomTrackLogic cameraPath;
		public float distanceToPath;
		public float distanceToPathLandscape; 
		public float panningMaxSpeedX;
		public float panningMaxSpeedXLandscape;

		public float GetDistanceToPathBasedOnOrientation()
		{
			bool isPortrait = Game.CameraController.IsPortrait();

			float distance = isPortrait? distanceToPath: distanceToPathLandscape;

			//Unity has seemed to switched the vertical FOV to the horizontal FOV on mobile
			//maybe when the screen is being resized
			if(Application.isMobilePlatform && !isPortrait)
			{
				// On mobile landscape the distance is scaled by the inverse aspect and 0.83. For
				// example, at aspect 16/9 and a distance of 10 this gives 10 × 0.5625 × 0.83 ≈
				// 4.67.
				float ratioChange = 1/ Camera.main.aspect;
				distance *= ratioChange * 0.83f;
			}

			return distance;
		}

	}
}
