using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Util;

namespace App.UI
{
    /// <summary>
    /// Root of one 3D UI dialog spawned by the UIManager: it holds the dialog's canvas (a child
    /// spawned from a prefab or taken from the UI pool) and the model that the canvas's
    /// BaseDialogLogic is initialized with. Showing or hiding the root object tells the UIManager,
    /// which then reassigns UI layers and cameras.
    /// </summary>
    public class CanvasLogic : MonoBehaviour
    {
        /// <summary>
        /// Base of the data that a dialog is initialized from. It outlives a layout change, so a
        /// dialog rebuilt for the new layout continues from the same state.
        /// </summary>
        public class Model
        {
        }

        [HideInInspector]
        public Canvas canvas;

        [HideInInspector]
        public Model model;

        /// <summary>
        /// Set when the canvas came from the UI pool, so it can be handed back on Destroy.
        /// </summary>
        [HideInInspector]
        public PooledObject pooledObject;

        public UnityAction<CanvasLogic> OnCanvasActiveStateChangeCallback;
        public UnityAction<Canvas> OnLayoutWillChangeLayout;
        public UnityAction<Canvas> OnDidChangeLayout;

        protected void OnEnable()
        {
            if (OnCanvasActiveStateChangeCallback != null)
            {
                OnCanvasActiveStateChangeCallback(this);
            }
        }

        protected void OnDisable()
        {
            // A destroyed object is disabled while still active in the hierarchy; only a real
            // hide is reported.
            if (!gameObject.activeInHierarchy && OnCanvasActiveStateChangeCallback != null)
            {
                OnCanvasActiveStateChangeCallback(this);
            }
        }

        /// <summary>
        /// Spawns the canvas under this object (from the UI pool when it has a bucket for the
        /// prefab), puts it on the camera's layer and initializes it with the model. A null model
        /// leaves the dialog uninitialized until SetModelAndInitialize.
        /// </summary>
        public void Initialize(Object canvasPrefab, UIManager.UICameraInfo cameraInfo, Model model)
        {
            if (canvasPrefab == null)
            {
                Debug.LogError("Canvas not initialized");
                return;
            }

            PooledObject resultingObject;
            if (UIManager.Instance.TrySpawnFromPool(canvasPrefab, out resultingObject))
            {
                canvas = resultingObject.gameObject.GetComponent<Canvas>();
                pooledObject = resultingObject;
            }
            else
            {
                canvas = ((GameObject)Instantiate(canvasPrefab)).GetComponent<Canvas>();
            }

            // A pooled canvas wakes once it is under this object, so it has its layer and camera
            // by then.
            canvas.gameObject.SetLayerRecursively(cameraInfo.layerIndex);
            canvas.worldCamera = cameraInfo.cameraComponent;
            canvas.transform.SetParent(transform, false);

            this.model = model;
            SetLayout(UIManager.IsLandscape(), true);

            if (OnCanvasActiveStateChangeCallback != null)
            {
                OnCanvasActiveStateChangeCallback(this);
            }
        }

        public void SetModelAndInitialize(Model model)
        {
            this.model = model;
            PassModelAndInitialize(GetCurrentCanvas());
        }

        /// <summary>
        /// Hands the model to the canvas's dialog and initializes it, with the layout callbacks
        /// around it. Nothing happens while there is no model.
        /// </summary>
        public void PassModelAndInitialize(Canvas canvas)
        {
            if (canvas == null || model == null)
            {
                return;
            }

            if (OnLayoutWillChangeLayout != null)
            {
                OnLayoutWillChangeLayout(canvas);
            }

            BaseDialogLogic dialog = canvas.GetComponent<BaseDialogLogic>();
            dialog.SetModel(model);
            dialog.Initialize();
            UpdateLayers();

            if (OnDidChangeLayout != null)
            {
                OnDidChangeLayout(canvas);
            }
        }

        /// <summary>
        /// Elements the dialog spawned while initializing take the canvas's layer.
        /// </summary>
        protected virtual void UpdateLayers()
        {
            canvas.gameObject.SetLayerRecursively(canvas.gameObject.layer);
        }

        /// <summary>
        /// Tells the dialog its layout; a hard change also rebuilds it from the model.
        /// </summary>
        public virtual void SetLayout(bool isLandscape, bool hard = true)
        {
            canvas.GetComponent<BaseDialogLogic>().isLandscape = isLandscape;
            if (hard)
            {
                PassModelAndInitialize(canvas);
            }
        }

        public virtual Canvas GetCurrentCanvas()
        {
            return canvas;
        }

        public virtual List<Canvas> GetAllCanvases()
        {
            return new List<Canvas> { canvas };
        }

        public virtual void SetWorldCamera(Camera camera)
        {
            if (canvas != null)
            {
                canvas.worldCamera = camera;
            }
        }

        /// <summary>
        /// Sizes every canvas to the given width and height in canvas units.
        /// </summary>
        public void SetAspectRatio(float width, float height)
        {
            foreach (Canvas c in GetAllCanvases())
            {
                if (c != null)
                {
                    c.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
                }
            }
        }

        /// <summary>
        /// Lets the dialog clean up and returns a pooled canvas to the UI pool before the UIManager
        /// destroys this object.
        /// </summary>
        public virtual void Destroy()
        {
            if (canvas != null)
            {
                canvas.GetComponent<BaseDialogLogic>().Destroy();
            }

            if (pooledObject != null)
            {
                UIManager.Instance.DespawnPooledObject(pooledObject);
                pooledObject = null;
            }
        }
    }
}
