/*
 * Holds a landscape and a portrait canvas under one CanvasLogic and keeps one of them active at a
 * time. Initialize builds both canvases through ConfigureCanvas, stores the model and then calls
 * SetLayout. SetLayout activates the chosen canvas, records the orientation in isLandscape and
 * passes the current canvas to PassModelAndInitialize. GetCurrentCanvas reads isLandscape to pick
 * its canvas, while Destroy, SetWorldCamera and GetAllCanvases act on both canvases.
 */
using Util;
using Debug = UnityEngine.Debug;
using UnityEngine;
using System.Collections.Generic;


namespace App.UI
{
	public class MultiOrientationCanvasLogic : CanvasLogic
	{

		bool isLandscape;

		[HideInInspector]
		public Canvas landscapeCanvas;

		[HideInInspector]
		public Canvas portraitCanvas;

		void Awake()
		{
		}

		void Update()
		{
		}

		public void Initialize(Object landscapeCanvasPrefab, Object portraitCanvasPrefab, UIManager.UICameraInfo cameraInfo, CanvasLogic.Model model) 
		{
			Initialize(landscapeCanvasPrefab, portraitCanvasPrefab, cameraInfo, model, false);
		}

		/// <summary>
		/// The canvas is written back through ref, so the caller's field is set directly. With a
		/// null prefab it only logs an error and leaves the canvas unchanged.
		/// </summary>
		public void ConfigureCanvas(ref Canvas canvas, Object canvasPrefab, bool isLandscape)
		{
			// Add for initialized canvases
			if(canvasPrefab != null)
			{
				// Try to find a usable object in the object pool.
				// Not all canvases will have an associated pool entry (?)
				PooledObject resultingObject;
				// A pooled instance is moved under this object and stored in pooledObject. If the
				// pool yields nothing, a fresh child is built from the prefab instead.
				if( UIManager.Instance.TrySpawnFromPool(canvasPrefab, out resultingObject) )
				{
					canvas = resultingObject.gameObject.GetComponent<Canvas>();
					resultingObject.gameObject.transform.SetParent(transform, false);

					// Associate the pooledObject with this canvas, so that we
					// can use its Return method when the canvas needs to go away.
					pooledObject = resultingObject;
				}
				else
				{
					GameObject canvasObject = gameObject.AddPrefabAsChild(canvasPrefab, false);
					canvas = canvasObject.GetComponent<Canvas>();
				}
				
				// The prefab root must carry a BaseDialogLogic, or this call throws. Each dialog
				// is told which orientation its canvas serves.
				canvas.GetComponent<BaseDialogLogic>().isLandscape = isLandscape;
			}
			else
			{
				Debug.LogError("Canvas not initialized");
				return;
			}
		}

		public void Initialize(Object landscapeCanvasPrefab, Object portraitCanvasPrefab, UIManager.UICameraInfo cameraInfo, CanvasLogic.Model model, bool isLandscape) 
		{
			// Add for initialized canvases
			ConfigureCanvas (ref landscapeCanvas, landscapeCanvasPrefab, true);
			ConfigureCanvas (ref portraitCanvas, portraitCanvasPrefab, false);
			this.model = model;
			// This must follow the model assignment, because SetLayout hands the model to the
			// newly active canvas.
			SetLayout (isLandscape, true);

            // Hook up camera
            if(OnCanvasActiveStateChangeCallback != null)
            {
                // Listeners are notified only once both canvases exist and one of them is active.
                OnCanvasActiveStateChangeCallback(this);
            }
		}

		protected override void UpdateLayers()
		{
		    GameObjectExtensions.ReplaceLayerRecursively(landscapeCanvas.gameObject, landscapeCanvas.gameObject.layer, landscapeCanvas.gameObject.layer);
		    GameObjectExtensions.ReplaceLayerRecursively(portraitCanvas.gameObject, landscapeCanvas.gameObject.layer, landscapeCanvas.gameObject.layer);
		}

		public override void SetLayout(bool isLandscape, bool hard = true)
		{
			landscapeCanvas.gameObject.SetActive(isLandscape);
			portraitCanvas.gameObject.SetActive (!isLandscape);
			this.isLandscape = isLandscape;

            // Only the canvas that has just been activated is given the model and initialized.
            Canvas currentCanvas = GetCurrentCanvas();
		    PassModelAndInitialize(currentCanvas);
		}

		public override Canvas GetCurrentCanvas()
		{
            return isLandscape ? landscapeCanvas : portraitCanvas;
		}

		public override void Destroy()
		{
			landscapeCanvas.GetComponent<BaseDialogLogic>().Destroy();
			portraitCanvas.GetComponent<BaseDialogLogic>().Destroy();
		}

		public override void SetWorldCamera(Camera camera)
		{
			// Each canvas is null-checked, so this can run before ConfigureCanvas has assigned
			// both.
			if(landscapeCanvas != null)
			landscapeCanvas.worldCamera = camera;

			if(portraitCanvas != null)
			portraitCanvas.worldCamera = camera;

		}

	    public override List<Canvas> GetAllCanvases()
	    {
	        return new List<Canvas> { landscapeCanvas, portraitCanvas };
	    }
	}
}
