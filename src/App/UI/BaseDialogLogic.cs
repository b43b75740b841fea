using UnityEngine;

namespace App.UI
{
    /// <summary>
    /// Base of the component on a dialog's canvas. The owning CanvasLogic sets the model and the
    /// layout and calls Initialize; the UIManager reads ratioScaler and zoomFactor to place the
    /// dialog's camera and tells the dialog about orientation changes.
    /// </summary>
    public class BaseDialogLogic : MonoBehaviour
    {
        [HideInInspector]
        public CanvasLogic.Model model;

        [HideInInspector]
        public bool isLandscape;

        /// <summary>
        /// 0 keeps the camera distance independent of the aspect ratio, 1 compensates fully.
        /// </summary>
        public float ratioScaler = 0.0f;

        /// <summary>
        /// Larger values move the dialog camera closer.
        /// </summary>
        public float zoomFactor = 1.0f;

        public void SetModel(CanvasLogic.Model model)
        {
            this.model = model;
        }

        /// <summary>
        /// Called after the model is set; dialogs build their content here.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Called before the canvas is destroyed; dialogs unregister their listeners here.
        /// </summary>
        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Called with the rotation angle before the UIManager switches orientation; a dialog may
        /// take an orientation lock here to hold the switch back.
        /// </summary>
        public virtual void PreOrientationChange(int angle)
        {
        }

        public virtual void PostOrientationChange(int angle)
        {
        }

        /// <summary>
        /// Puts an element the dialog spawned on the dialog's layer, so the dialog's camera draws
        /// it.
        /// </summary>
        public void UpdateLayers(GameObject element)
        {
            element.SetLayerRecursively(gameObject.layer);
        }
    }
}
