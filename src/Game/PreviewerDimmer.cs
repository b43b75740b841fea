/*
 * Connects a slime dimmer effect to the FXSpawnController on the same object. When the spawner
 * reports its parts, it takes the first SlimeDimmerAnimationController found among them,
 * deactivates and resets it, and hands over onFinished. Show and Hide activate this object and
 * forward to that controller, so they need the parts to have spawned first.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class PreviewerDimmer : MonoBehaviour
    {
        private FXSpawnController fxSpawnCtrl;
        private SlimeDimmerAnimationController slimeDimmerAnimCtrl;

        public UnityAction onFinished;

        private void Awake()
        {
            fxSpawnCtrl = gameObject.GetComponent<FXSpawnController>();
            fxSpawnCtrl.OnFXPartsSpawned += OnLightShaftPartsSpawned;
        }

        private void OnLightShaftPartsSpawned()
        {
            int end = fxSpawnCtrl.spawnedFXParts.Count;

            for (int i = 0; i < end; ++i)
            {
                GameObject part = fxSpawnCtrl.spawnedFXParts[i];

                if (slimeDimmerAnimCtrl == null)
                {
                    // Found once and cached; later spawns reuse the same controller.
                    slimeDimmerAnimCtrl = part.GetComponentInChildren<SlimeDimmerAnimationController>();
                }

                if (slimeDimmerAnimCtrl != null)
                {
                    slimeDimmerAnimCtrl.gameObject.SetActive(false);
                    slimeDimmerAnimCtrl.Reset();
                    // The callback is copied here, so onFinished must be set before the parts
                    // spawn.
                    slimeDimmerAnimCtrl.onFinished = onFinished;
                    break;
                }
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            slimeDimmerAnimCtrl.ShowUp();
        }

        public void Hide()
        {
            gameObject.SetActive(true);
            slimeDimmerAnimCtrl.Hide();
        }
    }
}
