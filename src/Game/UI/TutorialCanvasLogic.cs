/*
 * Runs a tutorial overlay canvas built from a model that holds prefabs and spawned instances for a
 * 3D tutorial character, a vignette image, a tap hand and a tap zone, plus the targets, cameras
 * and radii the overlay should focus on. Initialize parents those instances under this canvas,
 * wires the click listeners and clones the vignette materials. The show and hide calls each store
 * a coroutine in the single anim field, and Update advances it every frame. Each frame Update also
 * projects the focus targets through their cameras into shader mask offsets and scales, and sizes
 * and places the tap zone and hand in canvas units. The info-bubble animations wait on tweeners
 * that the animator event handlers finish, and while they run their flags make continue clicks do
 * nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game.Tutorial;
using App.UI;
using Util.Tweens;

namespace Game.UI
{
	public class TutorialCanvasLogic : BaseDialogLogic
	{
		/// <summary>
		/// Constructing the model instantiates the 3D content from its prefab. It instantiates the
		/// vignette, tap hand and tap zone only when their prefabs are given. The instance fields
		/// are still null at that point, so every null check on an instance passes here.
		/// </summary>
		public class TutorialCanvasModel : CanvasLogic.Model
		{
			//prefabs to instanitate, use given prefabs
			public GameObject tutorial3DContentInstance = null;
			public GameObject tutorial3DContentPrefab = null;

			public GameObject tapHand = null;
			public GameObject tapHandPrefab = null;

			public GameObject tapZone = null;
			public GameObject tapZonePrefab = null;

			/// <summary>
			/// Supplies the active tutorial sequence for character clicks, and the match logic for
			/// the booster and grid focus cases.
			/// </summary>
			public TutorialController tutorialCtrl = null;

			public GameObject tutorialVignettePrefab = null;
			public GameObject tutorialVignetteInstance = null;
			public Sprite mainVignetteSprite = null;

			/// <summary>
			/// The primary target drives mask slot 0 of the masked vignette and is also the
			/// reference for tap zone sizing. The radii are world distances measured along the
			/// camera's up vector.
			/// </summary>
			public Transform tutorialMaskTarget = null;
			public Transform tutorialSecondaryMaskTarget = null;
			public Camera tutorialMaskTargetCamera = null;
			public float tutorialMaskRadius = 0;
			public float tutorialSecondMaskRadius = 0;

			/// <summary>
			/// Picks the branch in UpdateMainVignette. The ID is read only by the BoosterSlot
			/// branch, as the slot index.
			/// </summary>
			public VignetteFocusTargetType mainVignetteFocusTarget = VignetteFocusTargetType.TutorialCharacter;
			public int mainVignetteFocusTargetID = 0;

			public Material tutorialMaskMat = null;
			/// <summary>
			/// When set, UpdateTapZone sizes and positions the tap zone and hand every frame. This
			/// also requires tutorialMaskTarget and tutorialMaskTargetCamera to be set.
			/// </summary>
			public Transform tapZoneTarget = null;
			public float tapZoneArea = 0;
			/// <summary>
			/// The offset is scaled by the mask's viewport height to shift the hand vertically. The
			/// size multiplies the tap zone's size to give the hand sprite's size.
			/// </summary>
			public float tapHandOffsetFromMask = 0;
			public float tapHandSize = 0;

			/// <summary>
			/// When false, mask slot 1 receives the hidden values every frame, even if a secondary
			/// target is assigned.
			/// </summary>
			public bool enableSecondaryMask = false;

			public TutorialCanvasModel(GameObject tutorial3DContentPrefab, GameObject tutorialVignettePrefab, GameObject tapHandPrefab, GameObject tapZonePrefab) : base()
			{
				if(tutorial3DContentInstance == null)
					tutorial3DContentInstance = Object.Instantiate(tutorial3DContentPrefab);

				if(tutorialVignetteInstance == null && tutorialVignettePrefab != null)
				{
					tutorialVignetteInstance = Object.Instantiate(tutorialVignettePrefab);
					mainVignetteSprite = tutorialVignetteInstance.GetComponent<Image>().sprite;
				}

				this.tutorial3DContentPrefab = tutorial3DContentPrefab;
				this.tutorialVignettePrefab = tutorialVignettePrefab;
				this.tapHandPrefab = tapHandPrefab;
				this.tapZonePrefab = tapZonePrefab;

				if (tapHandPrefab != null && tapHand == null) {
					tapHand = Object.Instantiate(tapHandPrefab);
					tapHand.gameObject.SetActive(false);
				}

				if (tapZonePrefab != null && tapZone == null) {
					tapZone = Object.Instantiate(tapZonePrefab);
					tapZone.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// TutorialCharacter and BoosterSlot draw the vignette through the masked material. Grid
		/// falls to the default branch, which swaps in the plain sprite and clears the material.
		/// </summary>
		public enum VignetteFocusTargetType
		{
			TutorialCharacter,
			Grid,
			BoosterSlot
		};

		public GameObject tutorialRoot;
		public Transform tutorialContentRoot;

		public Image vignetteImage;
		public Image maskedVignetteImage;
		private Sprite vignetteBaseImage;
		public Material tutoCharFocusVignetteMat;
		/// <summary>
		/// Holds the clone made in InitVignette so that UpdateMainVignette can restore it after the
		/// default branch has set the material to null.
		/// </summary>
		private Material vignetteMaskedMaterial;

		public Tutorial3DContentController contentCtrl;

		/// <summary>
		/// Only one animation is held at a time. Starting a new one replaces the reference, and
		/// Update clears it once Done reports true.
		/// </summary>
		private UninterruptibleAnimation anim = null;

		private Canvas tutorialCanvas;

		public bool focusOnTutoCharacter = true;

		/// <summary>
		/// Set only when an appear or disappear coroutine runs to its end. Show and hide use it to
		/// skip redundant animations.
		/// </summary>
		private bool infoBubbleVisible = false;

		/// <summary>
		/// Each coroutine sets its own flag and clears the other one. OnClickContinue and
		/// OnTapZoneClick ignore input while either flag is true.
		/// </summary>
		private bool infoBubbleAppearInProgress = false;
		private WaitForFinishTweener infoBubbleAppearFinish;

		private bool infoBubbleDisappearInProgress = false;
		private WaitForFinishTweener infoBubbleDisappearFinish;

		/// <summary>
		/// Invoked when Tutorial is ready shown.
		/// </summary>
		public UnityEngine.Events.UnityAction OnTutorialActivated;

		/// <summary>
		/// Invoked when Tutorial is finished completely.
		/// </summary>
		public UnityEngine.Events.UnityAction OnTutorialFinished;

		/// <summary>
		/// Invoked when player clicked tutorial character <see cref="OnClickContinue"/>.
		/// </summary>
		public UnityEngine.Events.UnityAction OnContinueClicked;

		/// <summary>
		/// Invoked when player clicked tutorial tap zone <see cref="OnTapZoneClick"/>.
		/// </summary>
		public UnityEngine.Events.UnityAction OnTapZoneClicked;

		/// <summary>
		/// ANIMATION NAMES MUST BE THE SAME IN THE ANIMATION CONTROLLER!
		/// </summary>
		private string showUpAnimName = "Tutorial_Incomming";
		private string hideAnimName = "Tutorial_Outgoing";
		/// <summary>
		/// Played on animator layer 1, while the show and hide animations use layer 0.
		/// </summary>
		private string updateAnimName = "Tutorial_NextNode";

		private Material vignetteMaterial;

		private GameObject tapHand = null;
		private GameObject tapZone = null;
		private TapZoneNodeHandController tapHandCtrl = null;

		/// <summary>
		/// Overwritten by every ApplyVignetteMask call that has a target, so it holds the scale
		/// from the last such call.
		/// </summary>
		private float tapZoneViewportSize;

		/// <summary>
		/// True from ActivateTutorial or CloseTutorial until the vignette fade of that animation
		/// completes.
		/// </summary>
		public bool mainAnimationInProgress = false;

		private Util.Tweens.Tweener vignetteTweener = null;

		/// <summary>
		/// A null model casts to null, which is what lets Update skip its work before a model is
		/// assigned.
		/// </summary>
		public TutorialCanvasModel Model
		{
			get
			{
				return (TutorialCanvasModel)model;
			}
		}

		/// <summary>
		/// The canvas starts hidden until ActivateTutorial runs. The cached Canvas supplies the
		/// rect that UpdateTapZone uses for sizes and positions.
		/// </summary>
		void Awake()
		{
			gameObject.SetActive(false);
			tutorialCanvas = GetComponent<Canvas>();
		}

		/// <summary>
		/// Fills in only those instances that are still missing, spawning them under this object.
		/// Unlike the model constructor, it does not deactivate the tap hand or tap zone.
		/// </summary>
		public void InitializeModel()
		{
			if (Model.tutorial3DContentPrefab != null && Model.tutorial3DContentInstance == null) {
				Model.tutorial3DContentInstance = gameObject.SpawnUIElement(Model.tutorial3DContentPrefab);
			}

			if (Model.tutorialVignettePrefab != null && Model.tutorialVignetteInstance == null) {
				Model.tutorialVignetteInstance = gameObject.SpawnUIElement(Model.tutorialVignettePrefab);
				Model.mainVignetteSprite = Model.tutorialVignetteInstance.GetComponent<Image>().sprite;
			}

			if (Model.tapHandPrefab != null && Model.tapHand == null) {
				Model.tapHand = gameObject.SpawnUIElement(Model.tapHandPrefab);
			}

			if (Model.tapZonePrefab != null && Model.tapZone == null) {
				Model.tapZone = gameObject.SpawnUIElement(Model.tapZonePrefab);
			}
		}

		/// <summary>
		/// Requires the model's 3D content instance and prefab, and the vignette instance, to be
		/// non-null. Call it after the model is assigned and before ActivateTutorial.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			GameObject tut3DContent = Model.tutorial3DContentInstance;

			/* set up object hierarchy - set parent, set local position etc. */
			tut3DContent.transform.parent = tutorialContentRoot;
			tut3DContent.transform.localPosition = Model.tutorial3DContentPrefab.transform.localPosition;
			tut3DContent.transform.localScale = Model.tutorial3DContentPrefab.transform.localScale;
			// Points the forwarder at this object, where the private animation-event handlers
			// live. Without this, the bubble tweeners are never finished.
			tut3DContent.GetComponent<TutorialUIAnimEventForwarder>().receiver = gameObject;
			contentCtrl = tut3DContent.GetComponent<Tutorial3DContentController>();
			contentCtrl.characterButton.onClick.AddListener(OnTutorialClickCharacter);

			// Repeats the parenting and adds the layer and rotation setup. It also calls
			// InitVignette, which assigns maskedVignetteImage.
			SetPrefabInstances(Model.tutorial3DContentInstance, tutorialContentRoot, Model.tutorial3DContentPrefab.transform.localPosition, Model.tutorialVignetteInstance);
			/* end */

			InitTapZoneNodeObjects();

			// Must come after SetPrefabInstances. Otherwise maskedVignetteImage is still
			// unassigned and the masked material is never set.
			SetupMaskedVignette(Model.tutorialMaskMat);
			SetTapZoneObjects(Model.tapHand, Model.tapZone);

			// Reset so that the next ShowTutorialCharacter plays the appear animation.
			infoBubbleVisible = false;
		}

		/// <summary>
		/// Inits the tap zone node objects. Required because of the way
		/// we handle UICameras and layers with multiple cameras.
		/// </summary>
		private void InitTapZoneNodeObjects()
		{
			if(Model.tapHand != null)
			{
				// Passing false keeps the local layout rather than the world position when moving
				// the object under this canvas.
				Model.tapHand.transform.SetParent(transform, false);
				Model.tapHand.transform.localScale = Vector3.one;
			}

			if(Model.tapZone != null)
			{
				Model.tapZone.transform.SetParent(transform, false);
				Model.tapZone.transform.localScale = Vector3.one;

				// Clearing the listeners first keeps repeated initialisation from firing the click
				// handler several times.
				Model.tapZone.GetComponent<Button>().onClick.RemoveAllListeners();
				Model.tapZone.GetComponent<Button>().onClick.AddListener(OnTapZoneNodeAreaClicked);
			}
		}

		/// <summary>
		/// The object must be active for Update to run, and Update is what advances the appear
		/// coroutine. OnTutorialActivated fires right away, before the fade has finished.
		/// </summary>
		public void ActivateTutorial()
		{
			gameObject.SetActive(true);
			mainAnimationInProgress = true;
			anim = new UninterruptibleAnimation(this, AnimateTutorialAppear());

			if (OnTutorialActivated != null)
			{
				OnTutorialActivated();
			}
		}

		public void CloseTutorial()
		{
			mainAnimationInProgress = true;
			anim = new UninterruptibleAnimation(this, AnimateTutorialDisappear(TutorialCloseComplete));
		}

		/// <summary>
		/// Positions the masks before the bubble appears. Because infoBubbleVisible turns true only
		/// at the end, a call made during an appear starts a fresh appear animation.
		/// </summary>
		public void ShowTutorialCharacter()
		{
			UpdateVignettes();

			if(!infoBubbleVisible)
			{
				anim = new UninterruptibleAnimation(this, AnimateInfoBubbleAppear());
			}
		}

		public void HideTutorialCharacter()
		{
			if(infoBubbleVisible)
			{
				anim = new UninterruptibleAnimation(this, AnimateInfoBubbleDisappear());
			}
		}

		/// <summary>
		/// Fades the vignette from its current alpha to 1 over 0.5 seconds. Each loop yields before
		/// Update, so the first tween step happens on the next frame.
		/// </summary>
		private IEnumerator AnimateTutorialAppear()
		{
			tutorialRoot.SetActive(true);
			vignetteTweener = new FloatTweener(vignetteImage.color.a, 1.0f, (alpha => { vignetteImage.SetAlpha(alpha); })).SetDuration(0.5f);
			while(!vignetteTweener.IsDone)
			{
				yield return null;
				vignetteTweener.Update();
			}

			mainAnimationInProgress = false;
		}

		/// <summary>
		/// Steps the bubble-disappear enumerator inline, one frame per MoveNext, so the fade starts
		/// only after the bubble is gone. It then waits 0.2 seconds and fades to 0 over 0.5
		/// seconds, and calls onFinish before clearing the flag.
		/// </summary>
		private IEnumerator AnimateTutorialDisappear(UnityAction onFinish)
		{
			mainAnimationInProgress = true;

			if(infoBubbleVisible)
			{
				IEnumerator infoBubbleAnim = AnimateInfoBubbleDisappear();

				while(infoBubbleAnim.MoveNext())
				{
					yield return null;
				}
			}

			// This local shadows the vignetteTweener field, which keeps holding the appear
			// tweener.
			SequenceTweener vignetteTweener = new SequenceTweener(
				new WaitTweener(0.2f),
				new FloatTweener(vignetteImage.color.a, 0, (alpha => { vignetteImage.SetAlpha(alpha); })).SetDuration(0.5f)
			);

			while(!vignetteTweener.IsDone)
			{
				yield return null;
				vignetteTweener.Update();
			}

			if(onFinish != null)
			{
				onFinish();
			}

			mainAnimationInProgress = false;
		}

		private IEnumerator AnimateInfoBubbleAppear()
		{
			infoBubbleAppearInProgress = true;
			infoBubbleDisappearInProgress = false;

			// Plays on layer 0 from normalized time 0. The loop ends only when
			// OnTutorialIncommingFinished calls Finish on the tweener created below.
			contentCtrl.animator.Play(showUpAnimName, 0, 0);

			infoBubbleAppearFinish = new WaitForFinishTweener();
			while(!infoBubbleAppearFinish.IsDone)
			{
				yield return null;
				infoBubbleAppearFinish.Update();
			}

			infoBubbleVisible = true;
			infoBubbleAppearInProgress = false;
		}

		private IEnumerator AnimateInfoBubbleDisappear()
		{
			infoBubbleDisappearInProgress = true;
			infoBubbleAppearInProgress = false;

			contentCtrl.animator.Play(hideAnimName, 0, 0);

			// Finished by OnTutorialOutgoingFinished. If that animation event never fires, this
			// coroutine and the disappear flag stay active.
			infoBubbleDisappearFinish = new WaitForFinishTweener();
			while(!infoBubbleDisappearFinish.IsDone)
			{
				yield return null;
				infoBubbleDisappearFinish.Update();
			}

			infoBubbleVisible = false;
			infoBubbleDisappearInProgress = false;
		}

		/// <summary>
		/// The root Image becomes the main vignette and its first child becomes the masked
		/// vignette. The sprite is cleared so that the cloned material draws alone, and clicks on
		/// the vignette reach OnClickContinue.
		/// </summary>
		public void InitVignette(GameObject vignette)
		{
			vignetteImage = vignette.GetComponent<Image>();
			vignette.GetComponent<Button>().onClick.AddListener(OnClickContinue);
			maskedVignetteImage = vignette.transform.GetChild(0).GetComponent<Image>();

			vignetteImage.sprite = null;
			vignetteImage.material = tutoCharFocusVignetteMat == null ? null : Instantiate(tutoCharFocusVignetteMat);
			vignetteMaskedMaterial = vignetteImage.material;
		}

		/// <summary>
		/// Clones the material so that the per-frame SetVector and SetFloat calls change only this
		/// image and not the shared asset. The uncloned source is kept in vignetteMaterial.
		/// </summary>
		public void SetupMaskedVignette(Material vignetteMaterial)
		{
			this.vignetteMaterial = vignetteMaterial;

			if(maskedVignetteImage != null)
			{
				maskedVignetteImage.sprite = null;
				maskedVignetteImage.material = vignetteMaterial == null ? null : Instantiate(vignetteMaterial);
			}
		}

		/// <summary>
		/// Sets the tap zone objects.
		/// </summary>
		/// <param name="tapHand">Tap hand.</param>
		/// <param name="tapZone">Tap zone.</param>
		public void SetTapZoneObjects(GameObject tapHand, GameObject tapZone)
		{
			this.tapHand = tapHand;
			this.tapZone = tapZone;

			if(tapHand != null)
			{
				tapHandCtrl = tapHand.GetComponent<TapZoneNodeHandController>();

				if(tapHand.activeInHierarchy)
				{
					tapHandCtrl.ShowUp();
				}
			}
		}

		/// <summary>
		/// Normalized time 1 jumps straight to the final pose. infoBubbleVisible and the
		/// in-progress flags are left unchanged.
		/// </summary>
		public void ForceInfoBubbleAppear()
		{
			contentCtrl.animator.Play(showUpAnimName, 0, 1);
		}

		public void ForceInfoBubbleDisappear()
		{
			contentCtrl.animator.Play(hideAnimName, 0, 1);
		}

		/// <summary>
		/// Requires SetTapZoneObjects to have received a non-null hand.
		/// </summary>
		public void ShowTapZoneHand()
		{
			tapHand.SetActive(true);
			tapHandCtrl.ShowUp();
		}

		public void ActivateTapZone()
		{
			tapZone.SetActive(true);
		}

		/// <summary>
		/// The animation is stepped before the vignettes and tap zone are updated, so the mask
		/// follows targets that move during the same frame.
		/// </summary>
		void Update()
		{
			if(anim != null)
			{
				anim.Update();
				if(anim.Done())
				{
					anim = null;
				}
			}

			if(Model != null)
			{
				UpdateVignettes();
				UpdateTapZone();
			}
		}

		/// <summary>
		/// Updates the vignettes based on the assigned tutorial targets.
		/// </summary>
		private void UpdateVignettes()
		{
			UpdateMainVignette();

			Transform focusTarget = Model.tutorialMaskTarget;
			Vector3 focusTargetPos    = focusTarget ? focusTarget.position : Vector3.zero;

			ApplyVignetteMask(maskedVignetteImage, focusTarget, focusTargetPos, Model.tutorialMaskRadius, 0, Model.tutorialMaskTargetCamera);

			focusTarget       = Model.enableSecondaryMask ? Model.tutorialSecondaryMaskTarget : null;
			focusTargetPos    = focusTarget ? focusTarget.position : Vector3.zero;

			ApplyVignetteMask(maskedVignetteImage, focusTarget, focusTargetPos, Model.tutorialSecondMaskRadius, 1, Model.tutorialMaskTargetCamera);
		}

		/// <summary>
		/// The TutorialCharacter and BoosterSlot cases restore the masked material and center the
		/// mask on a focus point, with fixed radii of 13 and 5. The default case shows the plain
		/// sprite without a mask.
		/// </summary>
		private void UpdateMainVignette()
		{
			switch(Model.mainVignetteFocusTarget)
			{
				case VignetteFocusTargetType.TutorialCharacter:
				{
					int uiLayer = contentCtrl.characterSocket.layer;
					Camera mainCam = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer);

					vignetteImage.material = vignetteMaskedMaterial;
					vignetteImage.sprite = null;

					ApplyVignetteMask(vignetteImage, contentCtrl.tutorialFocusPoint.transform, contentCtrl.tutorialFocusPoint.transform.position, 13, 0, mainCam);

					break;
				}
				case VignetteFocusTargetType.BoosterSlot:
				{
					// The UI layer is found by name, as the pattern plus "0".
					int uiLayer = LayerMask.NameToLayer(App.UI.UIManager.UILayerNamePattern + "0");
					Camera mainCam = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer);

					BoosterPanelController boosterPanel = Model.tutorialCtrl.matchLogic.HudCanvasLogic.BoosterPanelController;

					Transform focusTargetTransform = boosterPanel.GetBoosterSlotAnchor(Model.mainVignetteFocusTargetID);
					Vector3 focusTargetPos = boosterPanel.GetBoosterSlotAnchorPos(Model.mainVignetteFocusTargetID);

					vignetteImage.material = vignetteMaskedMaterial;
					vignetteImage.sprite = null;

					ApplyVignetteMask(vignetteImage, focusTargetTransform, focusTargetPos, 5, 0, mainCam);

					break;
				}
				default:
				{
					int uiLayer = vignetteImage.gameObject.layer;
					Camera mainCam = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer);

					MatchLogic ml = Model.tutorialCtrl.matchLogic;
					LevelSection section = ml == null || ml.sectionController == null ? null : Model.tutorialCtrl.matchLogic.sectionController.currentSection;
					RectTransform focusTarget = section == null ? null : section.gridTransform;
					Vector2 focusTargetPos = section == null ? Vector2.zero : new Vector2((float)section.sectionTileGrid.WorldCenter[0], (float)section.sectionTileGrid.WorldCenter[1]);

					vignetteImage.material = null;
					vignetteImage.sprite = Model.mainVignetteSprite;

					break;
				}
			}
		}

		/// <summary>
		/// For id 0 the property names carry no suffix. For id 1 the suffix is (1+1) = "2", so the
		/// calls write "_MaskOffset2" and "_MaskScale2". The target branch needs a non-null
		/// material and camera.
		/// </summary>
		private void ApplyVignetteMask(Image targetImage, Transform tutorialMaskTarget, Vector3 tutorialMaskTargetPosition, float maskRadius, int id, Camera maskTargetCamera)
		{
			string idSuffix = (id == 0) ? string.Empty : (id+1).ToString();

			if (tutorialMaskTarget != null)
			{
				App.UI.UIManager uim = App.UI.UIManager.Instance;
				int uiLayer = LayerMask.NameToLayer(App.UI.UIManager.UILayerNamePattern + "0");
				Camera mainCam = App.UI.UIManager.Instance.FindUICameraForLayer(uiLayer);
				// The aspect comes from the layer-0 UI camera, not from maskTargetCamera. For
				// example, a ratio of 0.5625 in portrait gives (0.5625, 1), and in landscape gives
				// (1, 0.5625). Any other orientation keeps (ratio, 1).
				float ratio = mainCam.aspect;

				Vector4 aspectVector = new Vector4(ratio, 1f);
				if(uim.DesktopPlatform)
				{
					targetImage.material.SetVector("_Aspect", aspectVector);
				}
				else if (uim.CurrentOrientation == DeviceOrientation.Portrait || uim.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
				{
					targetImage.material.SetVector("_Aspect", aspectVector);
				}
				else if (uim.CurrentOrientation == DeviceOrientation.LandscapeLeft || uim.CurrentOrientation == DeviceOrientation.LandscapeRight)
				{
					aspectVector = new Vector4(1, ratio);
					targetImage.material.SetVector("_Aspect", aspectVector);
				}

				targetImage.material.SetVector("_Aspect", aspectVector);

				// A camera parented directly under the UI manager is treated as the user camera.
				// Its offset is later rotated by the main camera's roll.
				bool isUserCamera = maskTargetCamera.transform.parent == uim.transform;

				// The camera's roll is zeroed during the projection and restored below, so the
				// offset is measured in an unrolled view.
				Quaternion camRot = maskTargetCamera.transform.rotation;
				Quaternion desiredRotation = Quaternion.Euler(camRot.eulerAngles.x, camRot.eulerAngles.y, 0);
				maskTargetCamera.transform.rotation = desiredRotation;

				Vector3 newViewportMaskTarget = maskTargetCamera.WorldToViewportPoint(tutorialMaskTargetPosition);
				newViewportMaskTarget.z = 0;

				// The offset is measured from the viewport center. For example, a target at
				// viewport (0.7, 0.4) gives (0.2, -0.1).
				Vector3 maskOffset = newViewportMaskTarget - new Vector3(0.5f, 0.5f, 0.0f);

				if(!uim.DesktopPlatform && !isUserCamera)
				{
					if (uim.CurrentOrientation == DeviceOrientation.LandscapeLeft || uim.CurrentOrientation == DeviceOrientation.LandscapeRight)
					{
						// On mobile landscape with a non-user camera, x is multiplied by the ratio
						// and y is divided by it, to match the swapped aspect vector.
						maskOffset.x *= ratio;
						maskOffset.y *= 1 / ratio;
					}
				}

				if(isUserCamera)
				{
					maskOffset = Quaternion.AngleAxis(Camera.main.transform.rotation.eulerAngles.z, maskTargetCamera.transform.forward) * maskOffset;
				}

				targetImage.material.SetVector("_MaskOffset" + idSuffix, maskOffset);

				maskTargetCamera.transform.rotation = camRot;

				// Projects the points one radius above and below the target along the real
				// (rolled) up vector. For example, y values of 0.6 and 0.4 give a mask scale of
				// 0.2.
				Vector3 viewportUp = maskTargetCamera.transform.up;
				Vector3 top = maskTargetCamera.WorldToViewportPoint(tutorialMaskTargetPosition + (viewportUp * maskRadius));
				Vector3 bottom = maskTargetCamera.WorldToViewportPoint(tutorialMaskTargetPosition - (viewportUp * maskRadius));
				Vector3 topToBottom = bottom - top;

				tapZoneViewportSize = Mathf.Abs(topToBottom.y);

				targetImage.material.SetFloat("_MaskScale" + idSuffix, tapZoneViewportSize);
			}
			else if (targetImage != null && targetImage.material != null)
			{
				// With no target, the slot gets a fixed offset and a small positive scale, so a
				// mask left over from an earlier target is replaced.
				targetImage.material.SetVector("_MaskOffset" + idSuffix, new Vector4(-1, -1, 0, 0));

				//negative scaling inverts the mask... so << 1
				targetImage.material.SetFloat("_MaskScale" + idSuffix, 0.01f);
			}
		}

		/// <summary>
		/// Runs only when tapZoneTarget is set. The size uses the canvas rect: for example, a
		/// viewport height of 0.2 on a 1080x1920 portrait canvas with aspect 0.5625 gives (216,
		/// 384). Dividing x by the aspect gives (384, 384), and multiplying by 0.45 gives (172.8,
		/// 172.8).
		/// </summary>
		private void UpdateTapZone()
		{
			if(Model.tapZoneTarget != null)
			{
				RectTransform uiMask = (RectTransform)tutorialCanvas.transform;
				App.UI.UIManager uim = App.UI.UIManager.Instance;
				bool isUserCamera = Model.tutorialMaskTargetCamera.transform.parent == uim.transform;
				float ratio = Model.tutorialMaskTargetCamera.aspect;

				Vector3 viewportUp = Model.tutorialMaskTargetCamera.transform.up;
				Vector3 top = Model.tutorialMaskTargetCamera.WorldToViewportPoint(Model.tutorialMaskTarget.position + (viewportUp * Model.tutorialMaskRadius));
				Vector3 bottom = Model.tutorialMaskTargetCamera.WorldToViewportPoint(Model.tutorialMaskTarget.position - (viewportUp * Model.tutorialMaskRadius));
				Vector3 topToBottom = bottom - top;

				Quaternion oldRotation = Model.tutorialMaskTargetCamera.transform.rotation;

				Quaternion desiredRotation = Quaternion.Euler((oldRotation.eulerAngles.x), oldRotation.eulerAngles.y, 0);
				Model.tutorialMaskTargetCamera.transform.rotation = desiredRotation;

				float viewportScale = Mathf.Abs(topToBottom.y);
				Vector2 maskScale = new Vector2(viewportScale * uiMask.rect.width, viewportScale * uiMask.rect.height);

				float scaleFactor = 0.45f;

				if(uim.DesktopPlatform)
				{
					maskScale.x *= (1 / Model.tutorialMaskTargetCamera.aspect);
				}
				else if (uim.CurrentOrientation == DeviceOrientation.LandscapeLeft || uim.CurrentOrientation == DeviceOrientation.LandscapeRight)
				{
					maskScale.y *= (1 / Model.tutorialMaskTargetCamera.aspect);
				}
				else
				{
					maskScale.x *= (1 / Model.tutorialMaskTargetCamera.aspect);
				}

				tapZone.transform.GetComponent<RectTransform>().sizeDelta = maskScale * scaleFactor;

				// The hand sprite is the first child's Image. Its size follows the tap zone size
				// scaled by tapHandSize.
				Transform tapHandSprite = tapHand.transform.GetChild(0).GetComponent<Image>().transform;
				RectTransform tapHandSpriteTransform = (RectTransform)tapHandSprite.transform;
				tapHandSpriteTransform.sizeDelta = tapZone.transform.GetComponent<RectTransform>().sizeDelta * Model.tapHandSize;

				Vector3 tapHandOffset = new Vector3(0, viewportScale * Model.tapHandOffsetFromMask, 0);

				// The hand and the zone are both projected from tapZoneTarget with the camera's
				// roll removed. They then differ only by the hand offset and the orientation
				// remapping below.
				Vector3 handOnViewport = Model.tutorialMaskTargetCamera.WorldToViewportPoint(Model.tapZoneTarget.transform.position);
				Vector3 zoneOnViewport = Model.tutorialMaskTargetCamera.WorldToViewportPoint(Model.tapZoneTarget.transform.position);

				Model.tutorialMaskTargetCamera.transform.rotation = oldRotation;

				// For the user camera on mobile, portrait adds the offset and upside-down flips y.
				// Both landscape cases swap the axes, with the offset divided by the ratio.
				// Orientations not listed here get no offset.
				if(isUserCamera && !uim.DesktopPlatform)
				{
					if (uim.CurrentOrientation == DeviceOrientation.Portrait)
					{
						handOnViewport.y += tapHandOffset.y;
					}
					else if (uim.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
					{
						handOnViewport.y = 1 - (handOnViewport.y - tapHandOffset.y);
						zoneOnViewport.y = 1 - zoneOnViewport.y;
					}

					if(uim.CurrentOrientation == DeviceOrientation.LandscapeLeft)
					{
						float swappr = handOnViewport.y;
						handOnViewport.y = handOnViewport.x + (tapHandOffset.y * (1 / ratio));
						handOnViewport.x = 1 - swappr;

						swappr = zoneOnViewport.y;
						zoneOnViewport.y = zoneOnViewport.x;
						zoneOnViewport.x = 1 - swappr;
					}
					else if(uim.CurrentOrientation == DeviceOrientation.LandscapeRight)
					{
						float swappr = handOnViewport.y;
						handOnViewport.y = 1 - (handOnViewport.x - tapHandOffset.y * (1 / ratio));
						handOnViewport.x = swappr;

						swappr = zoneOnViewport.y;
						zoneOnViewport.y = 1 - zoneOnViewport.x;
						zoneOnViewport.x = swappr;
					}
				}
				else
				{
					handOnViewport += tapHandOffset;
				}

				float canvasWidth = uiMask.rect.width;
				float canvasHeight = uiMask.rect.height;

				// On mobile landscape with a non-user camera, the canvas width and height are
				// swapped, to match the rotated viewport.
				if(!uim.DesktopPlatform && !isUserCamera)
				{
					if (uim.CurrentOrientation == DeviceOrientation.LandscapeLeft || uim.CurrentOrientation == DeviceOrientation.LandscapeRight)
					{
						canvasWidth = uiMask.rect.height;
						canvasHeight = uiMask.rect.width;
					}
				}

				// Maps the 0 to 1 viewport range to an offset from the canvas middle. For example,
				// x = 0.75 on a width of 1080 gives 810 - 540 = 270.
				tapHand.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2((canvasWidth * handOnViewport.x) - (canvasWidth * 0.5f), (canvasHeight * handOnViewport.y) - (canvasHeight * 0.5f));
				tapZone.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2((canvasWidth * zoneOnViewport.x) - (canvasWidth * 0.5f), (canvasHeight * zoneOnViewport.y) - (canvasHeight * 0.5f));
			}
		}

		/// <summary>
		/// Deactivates the parent object, not only this canvas, and only then raises
		/// OnTutorialFinished.
		/// </summary>
		private void TutorialCloseComplete()
		{
			transform.parent.gameObject.SetActive(false);

			if (OnTutorialFinished != null)
			{
				OnTutorialFinished();
			}
		}

		/// <summary>
		/// Clicks that arrive while the bubble is animating in or out are ignored.
		/// </summary>
		private void OnClickContinue()
		{
			if(infoBubbleAppearInProgress)
				return;

			if(infoBubbleDisappearInProgress)
				return;

			if(OnContinueClicked != null)
			{
				OnContinueClicked();
			}
		}

		/// <summary>
		/// Uses the same guard as OnClickContinue. The tap zone button itself is wired to
		/// OnTapZoneNodeAreaClicked instead.
		/// </summary>
		private void OnTapZoneClick()
		{
			if(infoBubbleAppearInProgress)
				return;

			if(infoBubbleDisappearInProgress)
				return;

			if(OnTapZoneClicked != null)
			{
				OnTapZoneClicked();
			}
		}

		/// <summary>
		/// Plays from the start on layer 1 and fires the screen-click sound event.
		/// </summary>
		public void PlayBubbleUpdate()
		{
			App.StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Screen_Click");
			contentCtrl.animator.Play(updateAnimName, 1, 0);
		}

		/// <summary>
		/// Handles the tutorial incomming finished. Called by animator object, not intended to be called manually.
		/// </summary>
		private void OnTutorialIncommingFinished()
		{
			// Finishing the tweener lets the appear loop end on its next Update. The field is null
			// until an appear animation has run.
			if(infoBubbleAppearFinish != null)
				infoBubbleAppearFinish.Finish();
		}

		/// <summary>
		/// Handles the tutorial outgoing finished. Called by animator object, not intended to be called manually.
		/// </summary>
		private void OnTutorialOutgoingFinished()
		{
			if(infoBubbleDisappearFinish != null)
				infoBubbleDisappearFinish.Finish();
		}

		/// <summary>
		/// Sets the character's "Start" trigger and plays the narrator-appear sound.
		/// </summary>
		private void OnTutorialIncomingStarted()
		{
			contentCtrl.charAnimationPreset.SetAnimTrigger("Start");
			App.StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Narrator_Appear");
		}

		private void OnTutorialOutgoingStarted()
		{
			contentCtrl.charAnimationPreset.SetAnimTrigger("Finish");
			App.StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Narrator_Disappear");
		}

		/// <summary>
		/// Clicking the character advances the tutorial only when the active node is not a tap-zone
		/// node, so those nodes can only be completed through the tap zone. The tickle trigger and
		/// the sound play in every case, even without a controller.
		/// </summary>
		public void OnTutorialClickCharacter()
		{
			if(Model.tutorialCtrl != null)
			{
				TutorialSequence sequence = Model.tutorialCtrl.GetActiveSequence();
				if (sequence != null)
				{
					TutorialNode node = sequence.GetActiveNode();
					if (node != null && node.tutorialNodeType != TutorialNodeType.TapZoneNode)
					{
						OnClickContinue();
					}
				}
			}

			contentCtrl.charAnimationPreset.SetAnimTrigger("Tickle");
			App.StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Narrator_Click");
		}

		/// <summary>
		/// Hides the zone and the hand, then raises OnTapZoneClicked. Unlike OnTapZoneClick, this
		/// path has no bubble-animation guard.
		/// </summary>
		public void OnTapZoneNodeAreaClicked()
		{
			tapZone.gameObject.SetActive(false);
			tapHandCtrl.Hide();

			if(OnTapZoneClicked != null)
			{
				OnTapZoneClicked();
			}
		}

		/// <summary>
		/// Setting the parent property keeps the world position, so localPosition is overwritten
		/// right after. Copying the parent's layer onto both instances makes them render on the
		/// same layer as the content root.
		/// </summary>
		public void SetPrefabInstances(GameObject tutoContentInstance, Transform tutoContentParent, Vector3 tutoContentPos, GameObject vignetteInstance)
		{
			tutoContentInstance.transform.parent = tutoContentParent;
			tutoContentInstance.transform.localPosition = tutoContentPos;
			tutoContentInstance.GetComponent<TutorialUIAnimEventForwarder>().receiver = gameObject;
			tutoContentInstance.SetLayerRecursively(tutoContentParent.gameObject.layer);
			tutoContentInstance.transform.localEulerAngles = Vector3.zero;
			contentCtrl = tutoContentInstance.GetComponent<Tutorial3DContentController>();

			vignetteInstance.transform.SetParent(transform);
			// As the first sibling, the vignette is drawn behind the canvas's other UI children.
			vignetteInstance.transform.SetAsFirstSibling();
			vignetteInstance.SetLayerRecursively(tutoContentParent.gameObject.layer);
			RectTransform vignetteRect = (RectTransform)vignetteInstance.transform;
			vignetteRect.sizeDelta = Vector2.zero;
			vignetteRect.anchoredPosition3D = Vector3.zero;
			vignetteRect.localScale = Vector3.one;
			vignetteRect.localEulerAngles = Vector3.zero;
			InitVignette(vignetteInstance);
		}

		/// <summary>
		/// Adds no cleanup of its own beyond the base class.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();
		}
	}
}
