/*
 * Each frame it polls until the common controller exists, then loads LevelSelectMain additively,
 * unloads its own scene and disables itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LevelSelect
{
	public class LevelSelectIntermediate : MonoBehaviour {

		private LevelSelectCommonController commonCtrl;

		public LevelSelectIntermediate()
		{
		}

		void Awake() 
		{
			// Calling Get here starts the LevelSelectCommon load before the first Update.
			commonCtrl = LevelSelectCommonController.Get();
		}
		
		public void Update() 
		{
			commonCtrl = LevelSelectCommonController.Get();

			if(commonCtrl != null)
			{
				Util.SceneLoadTimeDebugger.Get().OnSceneLoadStart("LevelSelectMain");
				SceneManager.LoadScene("LevelSelectMain", LoadSceneMode.Additive);
				SceneManager.UnloadSceneAsync(gameObject.scene);
				enabled = false;
			}
		}
	}
}
