/*
 * Runs the in-match HUD: the limit counter for moves or distance, the three-star score bar, the
 * objectives list, the booster slots, the secret mission widget, a full-screen fade panel, and the
 * pause and hint menus. Per-match state lives in the nested HudModel, which the canvas reads
 * through Model. Initialize builds the fade panel, the booster panel controller and the purchase
 * controller only when they are missing, so calling it again with the same model reuses them.
 * Spawn3DMenu pauses the match and blocks game and HUD input until Destroy3DMenu reverses it.
 * Fades and bar slides are coroutines wrapped in UninterruptibleAnimation, and Update steps them
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Game.Goals;
using Game.Boosters;
using Game.Statistics;
using Game.Analytics;
using App;
using TMPro;
using Util.Tweens;
using Game.Tutorial;
using App.UI;
using App.Purchases;
using static App.FMODManager;
using Object = UnityEngine.Object;

namespace Game.UI
{
	public partial class HudLogic : BaseDialogLogic
	{
		/// <summary>
		/// Pairs a booster type with an amount.
		/// </summary>
		public class BoosterInfo
		{
			public Booster.BoosterType boosterType;
			public int amount;
		}

		/// <summary>
		/// Selects which counter the limit panel shows. SetLimitType sets the panel's label, and
		/// SetMoves and UpdateDistanceLeftBox write only when their own type is the active one.
		/// </summary>
		public enum LimitType
		{
			None,
			Moves,
			Distance,
			LaneSupply
		}

		/// <summary>
		/// Serializable so it can be filled in the inspector; goalIconOverrides holds these pairs.
		/// </summary>
		[System.Serializable]
		public class GoalIconPair
		{
			public GoalType goalType;
			public Sprite goalIcon;
		}

		/// <summary>
		/// GetPrefabFromType scans these pairs in order and returns the first match, so a later
		/// duplicate of a booster type is never used.
		/// </summary>
		[System.Serializable]
		public class BoosterTypePrefabPair
		{
			public Booster.BoosterType boosterType;
			public Object boosterPrefab;
		}

		/// <summary>
		/// Per-match HUD state kept apart from the canvas. Initialize checks fields such as
		/// fadePanel, BoosterPanelCtrl, retracted and firstLaunch to decide what to build or
		/// animate, so a canvas initialized again with the same model picks up where the last one
		/// left off.
		/// </summary>
		public class HudModel : CanvasLogic.Model
		{
			/// <summary>
			/// True until the first Initialize, which forces the bars retracted, starts the extend
			/// animation and then clears it.
			/// </summary>
			public bool firstLaunch = true;
			public MatchLogic matchLogic;
			public CanvasLogic pauseInstance;

			private BoosterPanelController boosterPanelCtrl;
			/// <summary>
			/// The limit counters below are set to -1 by Reset and are written by SetMoves and
			/// UpdateDistanceLeftBox only for the active limit type.
			/// </summary>
			public int maxSupply;
			public int supplyLeft;
			public int maxDistance;
			public int distanceLeft;
			public int maxMoveDistance;
			public int moveDistanceLeft;
			public int maxMoves;
			public int movesLeft;
			public int lastScore;
			public int score;
			/// <summary>
			/// One score per star. UpdateStarFills reads indices 0 to 2, and index 2 also sets the
			/// bar maximum in GetScoreBarMax.
			/// </summary>
			public int[] starThresholds;
			public int numStars;
			public LimitType limitType;
			public bool retracted;
			/// <summary>
			/// Set by UpdateStarFills. It is true after a call that moved a star and false once
			/// every star has reached its target.
			/// </summary>
			public bool starFillInProgress;
			/// <summary>
			/// Fill fraction per star, from 0 to 1, which UpdateStarFills moves toward the target
			/// for the current score.
			/// </summary>
			public List<float> starFillValues;
			/// <summary>
			/// The constructor adds a key for every GoalType, so indexing by type never fails on a
			/// missing key. The lists stay empty until InitGoalAmounts fills them.
			/// </summary>
			public Dictionary<GoalType, List<int>> goalAmounts;
			public Dictionary<GoalType, List<int>> goalAmountsLeft;
			public LevelLoaderLogic.LevelPrefData levelPrefData;

			public GameObject currentMenu;
			public CanvasLogic tutorialUI;

			/// <summary>
			/// Model.OnClickOptions forwards to whatever this holds, so the go-back listener can
			/// stay registered as the model's method while the body points at the current canvas.
			/// </summary>
			public UnityAction onClickOptionsBody;

			public CanvasGroup fadePanelCanvasGroup;
			public Image fadePanelImage;
			public GameObject fadePanel;
			/// <summary>
			/// Stepped each frame by HudLogic.Update. Assigning a new animation drops the old one
			/// from being stepped.
			/// </summary>
			public UninterruptibleAnimation fadeAnimation;

			/// <summary>
			/// Created at the scene root by the constructor. Initialize reparents it under the
			/// secret mission widget container.
			/// </summary>
			public GameObject secretMissionAnchor;

			// FMOD
			public ParamEventInstance mainCounterEvent;

			/// <summary>
			/// Fills the goal dictionaries and three zero star fills, then loads the level's pref
			/// data through Resources. For example, a level file name of "Stage1/Level03.json"
			/// becomes the path "LevelFiles/Level03", because Path.GetFileNameWithoutExtension
			/// drops both the folder and the extension. On any failure an error is only logged and
			/// levelPrefData stays null; InitObjectives and GetSecretMissionGoalText check for
			/// that.
			/// </summary>
			public HudModel(MatchLogic mtchLogic)
			{
				this.matchLogic = mtchLogic;
				goalAmounts = new Dictionary<GoalType, List<int>>();
				goalAmountsLeft = new Dictionary<GoalType, List<int>>();
				starFillValues = new List<float> { 0, 0, 0 };
				foreach (GoalType goalType in Enum.GetValues(typeof(GoalType)))
				{
					goalAmounts.Add(goalType, new List<int>());
					goalAmountsLeft.Add(goalType, new List<int>());
				}

				RoomSequence rs;
				string fileName;
				int idxWithinStage;
				if (StaticGameData.TryGetLevelInfo(matchLogic.globalLevelIdx, out rs, out idxWithinStage, out fileName))
				{
					string levelPath = "LevelFiles/" + Path.GetFileNameWithoutExtension(fileName);

					TextAsset levelFile = ResourcesUtility.Load<TextAsset>(levelPath);
					// An empty level file is treated the same as a missing one.
					if (levelFile != null && !levelFile.text.NullOrEmpty())
					{
						levelPrefData = LevelLoaderLogic.GetLevelPrefData(levelFile.text);
					}
					else
					{
						Debug.LogError("Could not read level file: " + levelPath);
					}
				}
				else
				{
					Debug.LogError("Could not find level info for level (GLOBAL)#" + matchLogic.globalLevelIdx);
				}

				secretMissionAnchor = new GameObject("SecretMissionAnchor");
			}

			public BoosterPanelController BoosterPanelCtrl
			{
				get { return boosterPanelCtrl; }
				set { boosterPanelCtrl = value; }
			}

			/// <summary>
			/// Does nothing until Initialize has set onClickOptionsBody.
			/// </summary>
			public void OnClickOptions()
			{
				if (onClickOptionsBody != null)
				{
					onClickOptionsBody();
				}
			}
		}
		/// <summary>
		/// A null model gives null here, which Destroy and DestroyFadePanel check for. A model of
		/// any type other than HudModel throws InvalidCastException.
		/// </summary>
		private HudModel Model { get { return (HudModel)this.model; } }

		public GameObject topBarPanel;
		public GameObject bottomBarPanel;
		public GameObject topBarRetractedAnchor;
		public GameObject bottomBarRetractedAnchor;
		/// <summary>
		/// Extended positions of the bars. AnimateExtend and UpdateRetractedPosition move the bars
		/// back to these.
		/// </summary>
		private Vector3 topBarBasePosition;
		private Vector3 bottomBarBasePosition;

		public GameObject limitLeftPanel;
		public TMP_Text limitNameText;
		public TMP_Text limitNumberText;

		public GameObject scoreBarContainer;
		public GameObject boosterContainer;
		public GameObject secretMissionWidgetContainer;

		public TMP_Text scoreText;
		private Tweener scoreTextTween;

		/// <summary>
		/// Fraction of headroom above the top star. For example, with a top threshold of 1000 and
		/// 0.1 here, GetScoreBarMax returns 1100.
		/// </summary>
		public float scoreBarExtraPct;

		private Sprite disabledStarSprite;
		private Sprite enabledStarSprite;
		private GameObject[] starPivots;
		private GameObject[] starContainers;
		private Image[] starImages;
		private Image[] barImages;
		private Tweener[] starTweens = new Tweener[3];

		/// <summary>
		/// These lists and Model.starFillValues are indexed by the same star number. ResetStarFills
		/// and UpdateStarFills loop over starFillImages.Count, so the other lists must be at least
		/// that long.
		/// </summary>
		public List<Image> starFillImages;
		public List<Image> starFillFullImages;
		public List<HUDScoreStarLogic> scoreStarObjects;

		public GameObject rightPanel;

		public Object pausePrefab;
		public Object yesNoPromptPrefab;
		public Object hcShopPrefab;
		public Object hintPrefab;
		public Object okMessagePrefab;

		public Object fadePanelPrefab;

		public Button optionsButton;
		public Button hintButton;

		private Vector3 starMinPos;
		private Vector3 starMaxPos;
		private Vector3 starMinSca;
		private Vector3 starMaxSca;
		private Vector3 barMinPos;
		private Vector3 barMaxPos;

		public int globalLevelIdx = -1;

		private Vector3 dustConvergencePoint = Vector3.zero;

		public Transform[] boosterAnchors;
		public TMP_Text[] boosterCounts;
		public Button[] boosterAddButtons;
		public List<BoosterTypePrefabPair> boosterPrefabs;

		/// <summary>
		/// One list of tweens and one flag per booster slot, for the three slots.
		/// </summary>
		private List<Tweener>[] boosterCountTweens = new List<Tweener>[] { new List<Tweener>(), new List<Tweener>(), new List<Tweener>() };
		private bool[] boosterCountTweensTransforming = new bool[3];

		/// <summary>
		/// Chooses, in InitBoosterPanel, between building the buttons once and only refreshing
		/// their counts.
		/// </summary>
		private bool boostersInitialized = false;

		public GameObject boosterOnBuyFx;
		public GameObject boosterOnUseFx;

		public GoalIconPair[] goalIconOverrides;

		public float goalIconsScale = 0.75f;

		public SecretMissionWidgetLogic secretMissionWidgetLogic;
		public Transform tutorialContentRoot;

		private TutorialCanvasLogic.TutorialCanvasModel tutorialCanvasModel;

		private MultiOrientationCanvasLogic tutorialUI;
		public PurchaseController shopCtrl;

		/// <summary>
		/// Assigned only when Initialize creates the booster panel controller. It is invoked at the
		/// end of the first InitializeBoosterButtons.
		/// </summary>
		private UnityAction OnInitializeBoosterButtons;

		public Text debugText;

		/// <summary>
		/// While a star is filling it is drawn at this fraction of its value; FinalizeStarFills
		/// then tops up any image between this value and 1. For example, a value of 0.5 is drawn as
		/// 0.42.
		/// </summary>
		private float starFillCutoff = 0.84f;

		private UninterruptibleAnimation retractAnimation;

		private bool canvasGroupsInteractable = true;
		/// <summary>
		/// Every group in this list has its interactable flag switched together by
		/// SetActiveCanvasGroupsInteractable.
		/// </summary>
		public List<CanvasGroup> activeCanvasGroups = new List<CanvasGroup>();

		public Object objectivesListPrefab;
		public GameObject objectivesListPanel;
		private ObjectivesListLogic objectivesListLogic;

		/// <summary>
		/// The order here matters. The fade panel is spawned first. The score bar is built only
		/// once thresholds are known, otherwise SetStarThresholds builds it later. The booster
		/// panel controller must exist before RefreshTutorial, which uses it. Retract state is
		/// settled before the objectives list and the secret mission anchor are set up.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			if (Model.fadePanel == null)
			{
				Model.fadePanel = gameObject.SpawnUIElement(fadePanelPrefab, false);
				Model.fadePanelCanvasGroup = Model.fadePanel.GetComponent<CanvasGroup>();
				Model.fadePanelImage = Model.fadePanel.GetComponent<Image>();
				Model.fadePanel.SetActive(false);
			}

			if (Model.starThresholds != null)
			{
				InitScoreBar();
			}

			scoreText.text = Model.score.ToString();

			// SetLimitType writes a placeholder, and the switch below then writes the stored
			// numbers over it.
			if (Model.limitType != LimitType.None)
			{
				SetLimitType(Model.limitType);
			}

			switch (Model.limitType)
			{
				case LimitType.Moves:
					{
						SetMoves(Model.maxMoves, Model.movesLeft, false);
						break;
					}
				case LimitType.Distance:
					{
						UpdateDistanceLeftBox(Model.maxDistance, Model.distanceLeft, Model.maxMoveDistance, Model.moveDistanceLeft);
						break;
					}
				default:
					break;
			}

			// Created once per model, but OnBoosterUsed is rebound on every call so booster use
			// always refreshes this canvas.
			if (Model.BoosterPanelCtrl == null)
			{
				Model.BoosterPanelCtrl = new BoosterPanelController((Model), boosterAnchors, boosterCounts);
				OnInitializeBoosterButtons = Model.BoosterPanelCtrl.GatherBoosterButtons;
			}
			Model.BoosterPanelCtrl.OnBoosterUsed = this.OnBoosterUsed;

			GoalController goalCtrl = Model.matchLogic.goalController;

			UpdateSecretMissionWidget();

			RefreshTutorial();

			if (shopCtrl == null)
			{
				shopCtrl = new PurchaseController();
			}

			// Snaps both bars to their retracted anchors or their base positions before the
			// first-launch override below.
			UpdateRetractedPosition();
			// The new UI designs have the HUD start retracted...
			if (Model.firstLaunch)
			{
				Model.retracted = true;
			}
			if (Model.retracted)
			{
				RectTransform topRT = (RectTransform)topBarPanel.transform;
				RectTransform bottomRT = (bottomBarPanel != null) ? (RectTransform)bottomBarPanel.transform : null;
				RectTransform topAnchorRT = (RectTransform)topBarRetractedAnchor.transform;
				RectTransform bottomAnchorRT = (bottomBarPanel != null) ? (RectTransform)bottomBarRetractedAnchor.transform : null;
				if (topBarPanel != null)
				{
					topRT.anchoredPosition3D = topAnchorRT.anchoredPosition3D;
				}
				if (bottomBarPanel != null)
				{
					bottomRT.anchoredPosition3D = bottomAnchorRT.anchoredPosition3D;
				}
			}
			// Right away, if it's the first launch for the player, animate the HUD so they see where it ends up...
			if (Model.firstLaunch)
			{
				// ExtendHUD clears retracted and slides the bars from the anchors set just above
				// to their base positions.
				ExtendHUD();
				Model.firstLaunch = false;
			}
			// Otherwise just make sure the pause model is updated...
			if (Model.retracted && !Model.firstLaunch)
			{
				UpdatePauseModel();
			}

			// Cache the callback to make sure we don't have issues with similar named canvases (that have their OnClick'ders triggered when the someone else pressed the settings button)
			Model.onClickOptionsBody = OnClickOptionsButton;

			CheckHUDConfigForLevel();

			InitObjectives();

			// Move the secret mission item to the widget so it can be transitioned when needed.
			Model.secretMissionAnchor.transform.parent = secretMissionWidgetContainer.transform;
			// Zeroing the local position and rotation puts the anchor at the container's origin.
			Model.secretMissionAnchor.transform.localPosition = Vector3.zero;
			Model.secretMissionAnchor.transform.localRotation = Quaternion.identity;
		}

		public Transform GetSecretMissionTransform()
		{
			return Model.secretMissionAnchor.transform;
		}

		/// <summary>
		/// Builds a fresh pause model with this canvas's resume, restart and quit callbacks. It
		/// requires Model.pauseInstance to hold a spawned pause canvas.
		/// </summary>
		private void UpdatePauseModel()
		{
			Pause3DLogic pauseScreen = Model.pauseInstance.canvas.GetComponent<Pause3DLogic>();
			pauseScreen.SetModel(new Pause3DLogic.PauseMenuModel()
			{
				sectionController = Model.matchLogic.sectionController,
				levelPrefData = Model.levelPrefData,
				onClickResumeCallback = OnOptionsMenuResumePressed,
				onConfirmRestartCallback = OnOptionsMenuRestartConfirmed,
				onConfirmQuitCallback = OnOptionsMenuQuitConfirmed
			});
		}

		/// <summary>
		/// The buttons call OnClickOptionsButton and OnClickHintButton directly. The go-back key
		/// reaches the options menu through Model.OnClickOptions instead.
		/// </summary>
		void Awake()
		{
			optionsButton.onClick.AddListener(OnClickOptionsButton);
			hintButton.onClick.AddListener(OnClickHintButton);

		}

		/// <summary>
		/// Unregisters the go-back listener before the base teardown. DestroyFadePanel runs last
		/// and checks itself for a missing model.
		/// </summary>
		public override void Destroy()
		{
			if (Model != null)
			{
				UIManager.Instance.UnregisterGoBackListener(Model.OnClickOptions);
			}
			base.Destroy();
			DestroyFadePanel();
		}

		/// <summary>
		/// The number text gets a placeholder, "0" for moves and "0/??" for the others, until the
		/// first counter update.
		/// </summary>
		public void SetLimitType(LimitType limitType)
		{
			Model.limitType = limitType;
			switch (limitType)
			{
				case LimitType.None:				limitLeftPanel.SetActive(false); break;
				case LimitType.Moves:				limitLeftPanel.SetActive(true); limitNameText.text = "HUDLimitNameMoves".Translate(); limitNumberText.text = "0"; break;
				case LimitType.Distance:			limitLeftPanel.SetActive(true); limitNameText.text = "HUDLimitNameDistance".Translate(); limitNumberText.text = "0/??"; break;
				case LimitType.LaneSupply:			limitLeftPanel.SetActive(true); limitNameText.text = "HUDLimitNameDudes".Translate(); limitNumberText.text = "0/??"; break;
			}
		}


		public void SetStarThresholds(int[] starThresholds)
		{
			Model.starThresholds = starThresholds;
			InitScoreBar();
		}

		/// <summary>
		/// Resets the three fill values and every star object, shows the full or partial image for
		/// each star, then runs one step of UpdateStarFills.
		/// </summary>
		private void InitScoreBar()
		{
			float scoreMax = GetScoreBarMax();

			Model.starFillValues = new List<float> { 0, 0, 0 };
			for (int i = 0; i < scoreStarObjects.Count; ++i)
			{
				scoreStarObjects[i].Reset();
			}
			ResetStarFills();
			UpdateStarFills();
		}

		/// <summary>
		/// Rounds the top star threshold scaled by 1 + scoreBarExtraPct to a whole number.
		/// </summary>
		private float GetScoreBarMax()
		{
			return Mathf.Round(Model.starThresholds[2] * (1f + scoreBarExtraPct));
		}

		/// <summary>
		/// Sets every limit counter to -1 and then calls the setters with 1s. Only the setter for
		/// the active limit type writes, so for Moves the stored values become 1 and 1 and the text
		/// reads "1". For Distance, all four values are 1, and because moveDistanceLeft equals
		/// maxMoveDistance the text shows distanceLeft, also "1".
		/// </summary>
		public void Reset()
		{
			Model.maxMoves = -1;
			Model.movesLeft = -1;
			SetMoves(1, 1, true);

			Model.distanceLeft = -1;
			Model.maxDistance = -1;
			Model.moveDistanceLeft = -1;
			Model.maxMoveDistance = -1;
			UpdateDistanceLeftBox(1, 1, 1, 1);

			Model.score = 0;
			Model.numStars = 0;
			SetScore(0);

			Model.supplyLeft = 0;
			Model.maxSupply = 0;

			// Passing no list leaves the goal dictionaries alone and only rebuilds the objectives
			// list.
			InitGoalAmounts(GoalType.ClearTiles);

			ResetStarFills();
			UpdateStarFills();

			// Clears any spawned booster buttons so SetBooster can fill the anchors again.
			foreach (Transform anchor in boosterAnchors)
			{
				for (int i = 0; i < anchor.childCount; ++i)
				{
					anchor.GetChild(i).gameObject.Despawn();
				}
			}
		}

		/// <summary>
		/// Empties every partial fill image. Stars whose stored value already reached 1 switch to
		/// the full image instead.
		/// </summary>
		private void ResetStarFills()
		{
			for (int i = 0; i < starFillImages.Count; ++i)
			{
				starFillImages[i].fillAmount = 0f;

				if (Model.starFillValues[i] >= 1f)
				{
					starFillImages[i].gameObject.SetActive(false);
					starFillFullImages[i].gameObject.SetActive(true);
				}
				else
				{
					starFillImages[i].gameObject.SetActive(true);
					starFillFullImages[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Moves at most one star per call, by Time.deltaTime toward its target. For thresholds
		/// {100, 200, 300} and a score of 150, the targets are 1, 0.5 and 0. The loop stops at the
		/// first star not yet at its target, so star 1 starts only after star 0 reaches 1. If the
		/// score drops, Mathf.Min snaps the value straight down to the lower target.
		/// </summary>
		public void UpdateStarFills()
		{
			int[] thresholds = new int[]{ 0, Model.starThresholds[0], Model.starThresholds[1], Model.starThresholds[2] };
			int idx = 0;
			for (int i = 0; i < starFillImages.Count; ++i)
			{
				// Stars already at their target keep this unscaled value. Only the star being
				// moved is redrawn at starFillCutoff of its value.
				starFillImages[i].fillAmount = Model.starFillValues[i];

				int lowThreshold = thresholds[idx];
				int highThreshold = thresholds[idx + 1];

				// The fraction of the way from the previous threshold to this star's threshold,
				// clamped to 0 to 1. The first star counts from 0.
				float target = Mathf.Clamp((float)(Model.score - lowThreshold) / (float)(highThreshold - lowThreshold), 0f, 1f);

				if (Model.starFillValues[i] != target)
				{
					float val = Mathf.Min(Model.starFillValues[i] + Time.deltaTime, target);
					Model.starFillValues[i] = val;
					starFillImages[i].fillAmount = val * starFillCutoff;

					scoreStarObjects[i].Pulsate();

					Model.starFillInProgress = true;

					// Mathf.Min caps the value at the target, so a star that completes lands
					// exactly on 1 and explodes once.
					if (val == 1f)
					{
						scoreStarObjects[i].Explode();
					}
					break;
				}
				else
				{
					Model.starFillInProgress = false;
				}
				++idx;
			}
		}

		/// <summary>
		/// Raises each partial fill that sits between starFillCutoff and 1 by Time.deltaTime per
		/// call. For example, 0.84 reaches 1 after about 0.16 seconds of frames.
		/// </summary>
		private void FinalizeStarFills()
		{
			for (int i = 0; i < starFillImages.Count; ++i)
			{
				if (starFillImages[i].fillAmount >= starFillCutoff && starFillImages[i].fillAmount < 1f)
				{
					starFillImages[i].fillAmount = starFillImages[i].fillAmount + Time.deltaTime;
				}
			}
		}

		/// <summary>
		/// Does nothing unless the limit type is Moves; both the text and the model change only in
		/// that case.
		/// </summary>
		public void SetMoves(int maxMoves, int movesLeft, bool wobble = true)
		{
			if (Model.limitType == LimitType.Moves)
			{
				limitNumberText.text = movesLeft.ToString();
				Model.maxMoves = maxMoves;
				Model.movesLeft = movesLeft;
			}
		}

		/// <summary>
		/// Only stores the score; the star fills follow it on later UpdateStarFills calls.
		/// </summary>
		public void SetScore(int score)
		{
			Model.score = score;
		}

		/// <summary>
		/// Casts a ray from the camera through the screen point onto the plane and steps 15 units
		/// back along the ray toward the camera. If the ray misses, the result is Vector3.zero. The
		/// result is also cached in dustConvergencePoint.
		/// </summary>
		private Vector3 GetConvergencePoint(Camera mainCamera, Plane plane, Vector3 screenPoint)
		{
			Ray r = mainCamera.ScreenPointToRay(screenPoint);
			float rayDist;
			dustConvergencePoint = plane.Raycast(r, out rayDist) ? r.GetPoint(rayDist - 15f) : Vector3.zero;
			return dustConvergencePoint;
		}

		// From the goal's objective icon get the convergence point for the dust particle systems
		public bool GetConvergencePointForGoal(Camera worldCamera, Transform gridTransform, GoalType goal, int colorIndex, out Vector3 result)
		{
			result = Vector3.zero;

			List<Vector3> resultPositions = new List<Vector3>();

			float cameraDist = Vector3.Distance(worldCamera.transform.position, gridTransform.position) / 2f;

			Camera mainUiCamera = UIManager.Instance.FindUICameraForLayer(gameObject.layer);
			Plane plane = new Plane(-gridTransform.forward.normalized, gridTransform.position);

			// No objectives list? Skip this
			if (objectivesListLogic == null || objectivesListLogic.tileObjectives == null)
			{
				return false;
			}

			Dictionary<int, TileObjectiveLogic> dictForGoal;
			bool foundGoal = objectivesListLogic.tileObjectives.TryGetValue(goal, out dictForGoal);
			if (!foundGoal)
			{
				return false;
			}

			// Found the goal before but this colorIndex is not there
			if (!dictForGoal.ContainsKey(colorIndex))
			{
				return false;
			}

			// Goal cleared, return no effect needed.
			if (dictForGoal[colorIndex].GetCleared())
			{
				return false;
			}

			Transform iconTrans = dictForGoal[colorIndex].transform;
			Vector3 screenPoint = mainUiCamera.WorldToScreenPoint(iconTrans.transform.position);
			result = GetConvergencePoint(worldCamera, plane, screenPoint);
			return true;
		}

		/// <summary>
		/// Writes only when the limit type is Distance. With maxDistance 10, distanceLeft 7 and
		/// maxMoveDistance 3, the text shows "2/3" when moveDistanceLeft is 2 and "7" when it is 3.
		/// With maxDistance 0 and maxMoveDistance 3, it shows "3" or "1/3". When both maxima are 0
		/// the text is left as it was.
		/// </summary>
		public void UpdateDistanceLeftBox(int maxDistance, int distanceLeft, int maxMoveDistance, int moveDistanceLeft)
		{
			if (Model.limitType == LimitType.Distance)
			{
				Model.maxDistance = maxDistance;
				Model.distanceLeft = distanceLeft;
				Model.maxMoveDistance = maxMoveDistance;
				Model.moveDistanceLeft = moveDistanceLeft;
				if (maxDistance > 0)
				{
					if (maxMoveDistance > 0 && moveDistanceLeft != maxMoveDistance)
					{
						limitNumberText.text = moveDistanceLeft.ToString() + "/" +
													maxMoveDistance.ToString();
					}
					else
					{
						limitNumberText.text = distanceLeft.ToString();
					}
				}
				else if (maxMoveDistance > 0)
				{
					if (moveDistanceLeft == maxMoveDistance)
					{
						limitNumberText.text = moveDistanceLeft.ToString();
					}
					else
					{
						limitNumberText.text = moveDistanceLeft.ToString() + "/" +
												maxMoveDistance.ToString();
					}
				}
				else
				{
					// distanceLeft and moveDistanceLeft not used at all
				}
			}
		}

		/// <summary>
		/// Returns early when there are no level sections. Otherwise it despawns any previous list
		/// and spawns a fresh one. Without level pref data the list gets an empty section list and
		/// a null scene name. UpdateLayers then moves the new list onto this canvas's layers.
		/// </summary>
		public void InitObjectives()
		{
			if (Model.matchLogic.sectionController.levelSections == null)
			{
				return;
			}

			if (objectivesListLogic != null)
			{
				objectivesListLogic.gameObject.Despawn();
			}

			GameObject go = base.gameObject.SpawnUIElementAsChild(objectivesListPrefab, objectivesListPanel, false);
			objectivesListLogic = go.GetComponent<ObjectivesListLogic>();
			List<SectionPrefs> sectionPrefList = new List<SectionPrefs>();
			if (Model.levelPrefData != null)
			{
				for (int i = 0; i < Model.levelPrefData.sections.Count; ++i)
				{
					sectionPrefList.Add(Model.levelPrefData.sections[i].sectionPrefs);
				}
			}
			objectivesListLogic.Initialize(Model.matchLogic.sectionController, sectionPrefList, Model.levelPrefData != null ? Model.levelPrefData.levelSceneName : null, false, goalIconsScale);
			UpdateLayers(objectivesListLogic.gameObject);
		}

		/// <summary>
		/// Copies the list into both dictionaries, so later changes to the amounts left touch
		/// neither the caller's list nor the totals.
		/// </summary>
		public void InitGoalAmounts(GoalType goalType, List<int> clearGoals = null)
		{
			if (clearGoals != null)
			{
				Model.goalAmounts[goalType] = new List<int>(clearGoals);
				Model.goalAmountsLeft[goalType] = new List<int>(clearGoals);
			}
			InitObjectives();
		}

		/// <summary>
		/// goalTargetNo must index into the list set by InitGoalAmounts for that type. The
		/// objectives list receives both the old and the new count so it can react to the change.
		/// </summary>
		public void SetGoalAmount(GoalType goalType, int goalTargetNo, int numLeft)
		{
			int previousNumLeft = Model.goalAmountsLeft[goalType][goalTargetNo];
			Model.goalAmountsLeft[goalType][goalTargetNo] = numLeft;
			objectivesListLogic.UpdateTileObjective(goalType, goalTargetNo, previousNumLeft, numLeft);
		}

		public void SetItemSpawnIndicator(int accumulatedClears, int clearsNeeded)
		{

		}

		/// <summary>
		/// Game input being busy makes the HUD non-interactable, and free input makes it
		/// interactable again.
		/// </summary>
		public void OnTouchControllerBusyFlagChange(bool isBusy)
		{
			SetActiveCanvasGroupsInteractable(!isBusy);
		}

		/// <summary>
		/// Also registers the go-back handler only while the HUD is interactable. Pressing back can
		/// therefore open options only when no menu or busy input is blocking the HUD.
		/// </summary>
		public void SetActiveCanvasGroupsInteractable(bool value)
		{
			canvasGroupsInteractable = value;

			foreach (CanvasGroup cg in activeCanvasGroups)
			{
				cg.interactable = value;
			}
			
			if (value)
			{
				UIManager.Instance.RegisterGoBackListener(Model.OnClickOptions);
			}
			else
			{
				UIManager.Instance.UnregisterGoBackListener(Model.OnClickOptions);
			}
		}

		/// <summary>
		/// Spawn3DMenu returns null and shows nothing when another menu is open, but the hint
		/// statistic is recorded in either case.
		/// </summary>
		public void OnClickHintButton()
		{
			GoalController gc = Model.matchLogic.goalController;

			Spawn3DMenu(
				hintPrefab,
				new HintKeyCanvasLogic.HintKeytModel()
				{
					message = secretMissionWidgetLogic.textMessage,
					postTransitionCallback = OnHintMenuResumePressed
				}
			);

			PlayerStatsController.Get().OnSecretMissionHintButtonTriggered(Model.matchLogic, null);
		}

		/// <summary>
		/// Retracts the bars and opens the pause menu only when no menu is open. Objectives are
		/// hidden on the initial tutorial level.
		/// </summary>
		public void OnClickOptionsButton()
		{
			bool isTutorialLevel = TutorialController.IsLevelInitialGameTutorial(Model.matchLogic.globalLevelIdx);
			if (Model.currentMenu == null)
			{
				RetractHUD();
				Model.pauseInstance = Spawn3DMenu(pausePrefab, (new Pause3DLogic.PauseMenuModel()
				{
					sectionController = Model.matchLogic.sectionController,
					levelPrefData = Model.levelPrefData,
					onClickResumeCallback = OnOptionsMenuResumePressed,
					onConfirmRestartCallback = OnOptionsMenuRestartConfirmed,
					onConfirmQuitCallback = OnOptionsMenuQuitConfirmed,
					showObjectives = !isTutorialLevel
				}));
			}

			//Unregistering here so that pressing 'Go Back' from the pause menu does not reopen it.
			UIManager.Instance.UnregisterGoBackListener(Model.OnClickOptions);
		}

		/// <summary>
		/// Destroy3DMenu unpauses the match and makes the HUD interactable again, which also
		/// re-registers go-back.
		/// </summary>
		private void OnHintMenuResumePressed()
		{
			Destroy3DMenu();
		}

		/// <summary>
		/// The bars start extending while the pause screen plays its close; the menu is torn down
		/// only after that close finishes.
		/// </summary>
		private void OnOptionsMenuResumePressed()
		{
			Pause3DLogic pauseScreen = Model.pauseInstance.canvas.GetComponent<Pause3DLogic>();
			ExtendHUD();
			pauseScreen.CloseAndRun(() =>
			{
				Destroy3DMenu();
			});
		}

		/// <summary>
		/// After the pause screen closes, a player who can enter the level gets a fade to black,
		/// menu and fade panel teardown, the life cost charged, a match restart, a fade back in and
		/// a HUD Reset. Otherwise the energy screen is flagged and the match quits, and the fade
		/// panel is despawned in the quit callback.
		/// </summary>
		private void OnOptionsMenuRestartConfirmed()
		{
			Pause3DLogic pauseScreen = Model.pauseInstance.canvas.GetComponent<Pause3DLogic>();
			ExtendHUD();
			pauseScreen.CloseAndRun(() =>
			{
				if (StaticGameData.EnergyTimeKeeper.PlayerCanEnterLevel())
				{
					FadeOutToColor(Color.black, () =>
					{
						Destroy3DMenu();
						DestroyFadePanel();
						// A life is charged only outside the initial tutorial level and when
						// infinite hearts are off.
						if (!TutorialController.IsLevelInitialGameTutorial(Model.matchLogic.globalLevelIdx) && !InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
						{
							// Charges the configured cost as a negative life change, for example
							// -1 when the cost is 1.
							StaticGameData.EnergyTimeKeeper.AddLife(-StaticGameData.baseGamePrefs.costInLivesToEnterLevel, EnergyGainSource.DevAdd);
						}
						Model.matchLogic.RestartGame();
						Model.matchLogic.HudCanvasLogic.FadeInFromColor(Color.black, null);
						Reset();
					});
				}
				else
				{
					StaticGameData.shouldShowEnergyScreen = true;
					FadeOutToColor(Color.black, () =>
					{
						Destroy3DMenu();
						Model.matchLogic.QuitGame(() =>
						{
							DestroyFadePanel();
						});
					});
				}
			});
		}

		//This method triggers when player confirms to exit the level (through the quit button and any of the confirmation screens afterwards).
		private void OnOptionsMenuQuitConfirmed()
		{
			Pause3DLogic pauseScreen = Model.pauseInstance.canvas.GetComponent<Pause3DLogic>();
			ExtendHUD();

			//logging a 'quit' event
			AnalyticsManager.Event_LevelQuit(Model.matchLogic.globalLevelIdx);

			pauseScreen.CloseAndRun(() =>
			{
				FadeOutToColor(Color.black, () =>
					{
						// The timer UI is hidden before the quit.
						InfiniteHeartsTimerController.Get().HideTimerUI();
						Destroy3DMenu();
						Model.matchLogic.QuitGame(() =>
						{
							DestroyFadePanel();
						});
					});
			});
		}

		/// <summary>
		/// At most one menu can be open through either overload; when one exists, no menu is
		/// spawned and null is returned. A spawned menu becomes currentMenu, disables the HUD
		/// groups and game input, and pauses the match.
		/// </summary>
		private CanvasLogic Spawn3DMenu(Object landscapePrefab, Object portraitPrefab, CanvasLogic.Model model)
		{
			CanvasLogic newCanvas = null;
			if (Model.currentMenu == null)
			{
				newCanvas = UIManager.Instance.SpawnMultiOrientationCanvas(landscapePrefab, portraitPrefab, model);
				Model.currentMenu = newCanvas.gameObject;
				SetActiveCanvasGroupsInteractable(false);
				Model.matchLogic.touchController.disableGameInput = true;
				Model.matchLogic.Paused = true;
			}

			return newCanvas;
		}

		private CanvasLogic Spawn3DMenu(Object prefab, CanvasLogic.Model model)
		{
			CanvasLogic newCanvas = null;
			if (Model.currentMenu == null)
			{
				newCanvas = UIManager.Instance.SpawnCanvasLogic(prefab, model);
				Model.currentMenu = newCanvas.gameObject;
				SetActiveCanvasGroupsInteractable(false);
				Model.matchLogic.touchController.disableGameInput = true;
				Model.matchLogic.Paused = true;
			}

			return newCanvas;
		}

		/// <summary>
		/// Undoes Spawn3DMenu in reverse and clears currentMenu so the next menu can open. It does
		/// nothing when no menu is open.
		/// </summary>
		private void Destroy3DMenu()
		{
			if (Model.currentMenu != null)
			{
				UIManager.Instance.DestroyCanvas(Model.currentMenu.GetComponent<CanvasLogic>());
				Model.currentMenu = null;
				SetActiveCanvasGroupsInteractable(true);
				Model.matchLogic.touchController.disableGameInput = false;
				Model.matchLogic.Paused = false;
			}
		}

		/// <summary>
		/// Checks the canvas group rather than the panel. Clearing all three references lets a
		/// later Initialize spawn a new panel, since it tests fadePanel for null.
		/// </summary>
		public void DestroyFadePanel()
		{
			if (Model == null)
			{
				return;
			}
			if (Model.fadePanelCanvasGroup != null)
			{
				Model.fadePanel.Despawn();
				Model.fadePanelCanvasGroup = null;
				Model.fadePanelImage = null;
				Model.fadePanel = null;
			}
		}

		private void BlockUIDuringFade()
		{
			Model.fadePanelCanvasGroup.blocksRaycasts = true;
		}

		/// <summary>
		/// Shows the panel fully opaque in the given color and fades it to transparent over 0.33
		/// seconds; AnimateFade then hides it. The fade panel must already exist.
		/// </summary>
		public void FadeInFromColor(Color color, UnityAction onFinish)
		{
			Model.fadePanelCanvasGroup.gameObject.SetActive(true);
			Model.fadePanelImage.color = color;

			Model.fadePanelCanvasGroup.alpha = 1f;
			Model.fadeAnimation = new UninterruptibleAnimation(this, AnimateFade(1f, 0f, onFinish));
		}

		/// <summary>
		/// Yields before each tween step, so the first step runs on the next frame. The panel is
		/// hidden only when the target is fully transparent; onFinish runs after that.
		/// </summary>
		private IEnumerator AnimateFade(float fromAlpha, float toAlpha, UnityAction onFinish)
		{
			Tweener fadeTweener = new FloatTweener(fromAlpha, toAlpha, delegate(float value)
			{
				Model.fadePanelCanvasGroup.alpha = value;
			}).SetDuration(0.33f);

			while (!fadeTweener.IsDone)
			{
				yield return null;
				fadeTweener.Update();
			}

			if (toAlpha == 0f)
			{
				Model.fadePanelCanvasGroup.gameObject.SetActive(false);
			}

			if (onFinish != null)
			{
				onFinish();
			}
		}

		/// <summary>
		/// Blocks raycasts so clicks cannot reach the UI underneath while the screen goes opaque.
		/// </summary>
		public void FadeOutToColor(Color color, UnityAction onFinish)
		{
			Model.fadePanelCanvasGroup.gameObject.SetActive(true);
			Model.fadePanelCanvasGroup.blocksRaycasts = true;
			Model.fadePanelImage.color = color;
			Model.fadePanelCanvasGroup.alpha = 0f;
			Model.fadeAnimation = new UninterruptibleAnimation(this, AnimateFade(0f, 1f, onFinish));
		}

		// Steps the fade and the bar retract animations each frame.
		public override void Update()
		{
			if (Model != null && Model.fadeAnimation != null) Model.fadeAnimation.Update();
			if (retractAnimation != null) retractAnimation.Update();
		}

		/// <summary>
		/// The first call builds the buttons, and later calls only refresh the counts.
		/// </summary>
		public void InitBoosterPanel()
		{
			if (!boostersInitialized)
			{
				InitializeBoosterButtons();
			}
			else
			{
				RefreshBoosters();
			}
		}

		/// <summary>
		/// Regular mode shows every add button. A negative inventory amount means infinite, so the
		/// count label is shown without changing its text, and a type missing from the inventory
		/// also just shows the label. Tutorial mode shows only the tutorial's target button and
		/// hides all counts. The progress locks run last because they only ever hide slots.
		/// </summary>
		private void RefreshBoosterCounts()
		{
			PlayerProgressData progress = StaticGameData.CurrentProgressData;
			Dictionary<Booster.BoosterType, int> boosterAmounts = progress.boosterInventory;

			TutorialController tutorialController = Model.matchLogic.tutorialController;
			bool tutorialInProgress = tutorialController != null && tutorialController.TutorialInProgress();

			for (int i = 0; i < boosterAddButtons.Length; ++i)
			{
				Booster.BoosterType slotType = BoosterController.GetBoosterTypeForSlot(i);

				// Regular mode
				if (!tutorialInProgress)
				{
					boosterAddButtons[i].gameObject.SetActive(true);
					if (boosterAmounts.ContainsKey(slotType))
					{
						// Infinite boosters
						if (boosterAmounts[slotType] < 0)
						{
							boosterCounts[i].gameObject.SetActive(true);
						}
						else
						{
							UpdateBoosterSlotAmount(i, boosterAmounts[slotType], false);
						}
					}
					else
					{
						boosterCounts[i].gameObject.SetActive(true);
					}
				}
				// Tutorial mode
				else
				{
					int targetButtonId = tutorialController.GetBoosterTutorialTargetID();
					if (targetButtonId != -1 && targetButtonId == i)
					{
						boosterAddButtons[i].gameObject.SetActive(true);
					}
					else
					{
						boosterAddButtons[i].gameObject.SetActive(false);
					}
					boosterCounts[i].gameObject.SetActive(false);
				}
			}

			SetBoosterButtonProgressLocks();
		}

		/// <summary>
		/// The blocked handler and the three slot amounts are pushed to the booster controller on
		/// every call. Buttons are built only the first time, placed in consecutive anchors in
		/// slot-type order with None entries skipped.
		/// </summary>
		public void InitializeBoosterButtons()
		{
			PlayerProgressData progress = StaticGameData.CurrentProgressData;
			Dictionary<Booster.BoosterType, int> boosterAmounts = progress.boosterInventory;

			// Reset booster systems
			BoosterController bstrCtrl = Model.matchLogic.boosterController;
			bstrCtrl.OnBoosterBlocked = (int slot) => 
			{
				Component notifyHighlightObj = BoosterPanelController.GetBoosterHighlightObject(slot);
				Animator boosterAnimator = notifyHighlightObj.GetComponent<Animator>();
				boosterAnimator.SetTrigger("Blocked");
			};
			for (int i = 0, max = 3; i < max; ++i)
			{
				Booster.BoosterType type = BoosterController.GetBoosterTypeForSlot(i);
				// A type missing from the inventory is added with 0.
				int amount = boosterAmounts.ContainsKey(type) ? boosterAmounts[type] : 0;
				bstrCtrl.AddBooster(type, amount);
			}

			boosterOnBuyFx.SetActive(false);
			boosterOnUseFx.SetActive(false);


			if (!boostersInitialized)
			{
				if (bstrCtrl != null)
				{
					boostersInitialized = true;
					int btnIdx = -1;
					foreach (Booster.BoosterType type in bstrCtrl.slotTypes)
					{
						if (type != Booster.BoosterType.None)
						{
							++btnIdx;
							int amount = boosterAmounts.ContainsKey(type) ? boosterAmounts[type] : 0;
							SetBooster(btnIdx, type, amount);
						}
					}
					for (int i = 0; i < bstrCtrl.slotTypes.Length; ++i)
					{
						if (bstrCtrl.slotTypes[i] == Booster.BoosterType.None)
						{
							boosterCounts[i].gameObject.SetActive(false);
						}
						else
						{
							boosterCounts[i].gameObject.SetActive(true);
						}
					}
				}

				if (OnInitializeBoosterButtons != null)
				{
					OnInitializeBoosterButtons();
				}

				UpdateBoosterVisibility();
				UpdateLayers(boosterContainer);
			}
		}

		/// <summary>
		/// Boosters are shown, with buttons enabled, when there is no tutorial controller or its
		/// tutorial is completed; otherwise they are hidden. Counts are refreshed either way.
		/// </summary>
		private void UpdateBoosterVisibility()
		{
			if (Model.BoosterPanelCtrl != null)
			{
				Model.BoosterPanelCtrl.RefreshPanel(boosterAnchors, boosterCounts);

				bool boosterTutorialCanPresent = Model.matchLogic.tutorialController == null || (Model.matchLogic.tutorialController != null && Model.matchLogic.tutorialController.TutorialCompleted());

				if (boosterTutorialCanPresent)
				{
					Model.BoosterPanelCtrl.ShowBoosters(true);
					// Shown boosters take drags; their buttons start disabled (BoosterButtonLogic.Awake).
					Model.BoosterPanelCtrl.EnableButtons(true);
				}
				else
				{
					Model.BoosterPanelCtrl.ShowBoosters(false);
				}

				RefreshBoosterCounts();
			}
		}

		/// <summary>
		/// With K as the key tutorial level, levels below K hide the widget. Level K shows it only
		/// once the key is obtained. Levels above K show it when there is no tutorial or it is
		/// completed.
		/// </summary>
		private void UpdateSecretMissionWidgetVisibility()
		{
			bool boosterTutorialCanPresent = Model.matchLogic.tutorialController == null || Model.matchLogic.tutorialController != null && Model.matchLogic.tutorialController.TutorialCompleted();

			var isKeyObtained = secretMissionWidgetLogic.IsObtained();

			int levelNum = Model.matchLogic.globalLevelIdx;
			int levelWithTutorial = StaticGameData.levelIdxWithKeyTutorial;

			var onMissionTutorialLevel = (levelNum == levelWithTutorial) && isKeyObtained;

			var showPanel = onMissionTutorialLevel || (levelNum > levelWithTutorial && boosterTutorialCanPresent);

			EnableSecretMissionPanel(showPanel);
			if (showPanel)
			{
				if (levelNum == levelWithTutorial && !boosterTutorialCanPresent)
				{
					// We're in the key tutorial level and the booster one follows it... we have to avoid overriding the widget animation
					// in this specific case because otherwise it will seem like the 'key' was not found for a few frames until the logic runs through.
					OnKeyObtained();
				}

				UpdateSecretMissionWidget(levelNum == levelWithTutorial ? false : true); // Never run an animation if we're on the level where the tutorial happens
			}
		}

		/// <summary>
		/// The player's highest progress index plus 1 is compared with each slot's lock. For
		/// example, with highest progress 4, a lock of 6 hides the slot's anchor, count and add
		/// button. This only ever hides.
		/// </summary>
		private void SetBoosterButtonProgressLocks()
		{
			for (int i = 0; i < 3; ++i)
			{
				Booster.BoosterType type = BoosterController.GetBoosterTypeForSlot(i);
				int minLevelProgressIdx = BoosterController.GetBoosterProgressLock(type);
				int levelProgressIdx = StaticGameData.GetHighestGlobalLevelProgressIdx() + 1;
				if (levelProgressIdx < minLevelProgressIdx)
				{
					boosterAnchors[i].gameObject.SetActive(false);
					boosterCounts[i].gameObject.SetActive(false);
					boosterAddButtons[i].gameObject.SetActive(false);
				}
			}
		}

		private void OnBoosterUsed()
		{
			RefreshBoosterCounts();
		}

		/// <summary>
		/// Returns null when no pair matches the type.
		/// </summary>
		private UnityEngine.Object GetPrefabFromType(Booster.BoosterType type)
		{
			foreach (var item in boosterPrefabs)
			{
				if (item.boosterType == type)
				{
					return item.boosterPrefab;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces any button already under the slot's anchor, initializes the new one for this
		/// slot and type, shows its count, and registers it with BoosterPanelController.
		/// </summary>
		public void SetBooster(int slot, Booster.BoosterType type, int amount)
		{
			// delete from the anchor
			BoosterButtonLogic bbl = boosterAnchors[slot].transform.GetComponentInChildren<BoosterButtonLogic>();
			if (bbl != null)
			{
				bbl.gameObject.Despawn();
			}

			// add to the anchor
			GameObject go = base.gameObject.SpawnUIElementAsChild(GetPrefabFromType(type), boosterAnchors[slot].gameObject, false);
			BoosterButtonLogic boosterButtonLogic = go.GetComponent<BoosterButtonLogic>();
			boosterButtonLogic.Initialize(Model.matchLogic, this, slot, type);

			UpdateBoosterSlotAmount(slot, amount, false);

			BoosterPanelController.AddBoosterButton(go);
		}

		/// <summary>
		/// Shows the number of boosters left in a slot.
		/// </summary>
		public void UpdateBoosterSlotAmount(int slot, int amount, bool wobble = true)
		{
			// Always activates the label, even if it was hidden before.
			boosterCounts[slot].gameObject.SetActive(true);
			boosterCounts[slot].text = amount.ToString();
		}

		public void RefreshBoosters()
		{
			RefreshBoosterCounts();
		}

		public void OnBoosterButtonClicked(int slot)
		{
			Model.BoosterPanelCtrl.OnBoosterButtonClicked(slot, this);
		}

		// Returns false if player didn't have enough coins to purchase it (prompting shop to be opened)
		public bool OnAttemptBoosterPurchase(string productID)
		{
			PurchaseController.PurchaseStatus purchaseStatus = shopCtrl.AttemptPurchase(productID);
			if (purchaseStatus == PurchaseController.PurchaseStatus.Succeeded)
			{
				RefreshBoosterCounts();
				return true;
			}
			else if (purchaseStatus == PurchaseController.PurchaseStatus.FailedNotEnoughCoins)
			{
				StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, gameObject, null);
				return false;
			}
			return false;
		}

		// -----------
		// - DEBUG -
		// -----------

		public void SetDebugText(string message)
		{
			debugText.text = message;
		}

		public string GetSecretMissionGoalText()
		{
			// The secret mission goal's enum name serves as the translation key; "?" is returned
			// when no level pref data loaded.
			return Model.levelPrefData != null ? Model.levelPrefData.levelPrefs.secretMissionGoal.ToString().Translate() : "?";
		}

		/// <summary>
		/// Refreshes the goal controller's state first, so the widget receives the current secret
		/// mission state.
		/// </summary>
		public void UpdateSecretMissionWidget(bool updateNow = true)
		{
			GoalController gc = Model.matchLogic.goalController;
			gc.UpdateSecretMissionState();
			secretMissionWidgetLogic.Initialize(Model.matchLogic.globalLevelIdx, gc.CurrentSecretMissionState, true, GetSecretMissionGoalText(), updateNow);
			secretMissionWidgetLogic.Enable();
		}

		/// <summary>
		/// RetractHUD and ExtendHUD act only when the retracted flag changes, so repeated calls do
		/// not restart the animation. Starting one replaces the other in retractAnimation.
		/// </summary>
		private void RetractHUD()
		{
			if (!Model.retracted)
			{
				Model.retracted = true;
				retractAnimation = new UninterruptibleAnimation(this, AnimateRetract());
			}
		}

		private void ExtendHUD()
		{
			if (Model.retracted)
			{
				Model.retracted = false;
				retractAnimation = new UninterruptibleAnimation(this, AnimateExtend());
			}
		}

		/// <summary>
		/// Places the bars instantly, with no animation, at the anchors or the base positions to
		/// match the retracted flag.
		/// </summary>
		private void UpdateRetractedPosition()
		{
			RectTransform topRT = (RectTransform)topBarPanel.transform;
			RectTransform bottomRT = bottomBarPanel != null ? (RectTransform)bottomBarPanel.transform : null;
			if (Model.retracted)
			{
				RectTransform topAnchorRT = (RectTransform)topBarRetractedAnchor.transform;
				RectTransform bottomAnchorRT = bottomBarPanel != null ? (RectTransform)bottomBarRetractedAnchor.transform : null;
				topRT.anchoredPosition3D = topAnchorRT.anchoredPosition3D;
				if (bottomBarPanel != null)
				{
					bottomRT.anchoredPosition3D = bottomAnchorRT.anchoredPosition3D;
				}
			}
			else
			{
				topRT.anchoredPosition3D = topBarBasePosition;
				if (bottomBarPanel != null)
				{
					bottomRT.anchoredPosition3D = bottomBarBasePosition;
				}
			}
		}

		/// <summary>
		/// In landscape only the top bar moves. Portrait moves both bars together, so it needs the
		/// bottom bar and its anchor to exist.
		/// </summary>
		private IEnumerator AnimateRetract()
		{
			Tweener tween = null;
			RectTransform topBarTransform = (RectTransform)topBarPanel.transform;
			RectTransform bottomBarTransform = bottomBarPanel != null ? (RectTransform)bottomBarPanel.transform : null;
			RectTransform topAnchorTransform = (RectTransform)topBarRetractedAnchor.transform;
			RectTransform bottomAnchorTransform = bottomBarPanel != null ? (RectTransform)bottomBarRetractedAnchor.transform : null;

			if (isLandscape)
			{
				AnchoredPositionTweener topPosTween = new AnchoredPositionTweener(topBarTransform, topAnchorTransform.anchoredPosition3D);
				tween = topPosTween;
			}
			else
			{
				AnchoredPositionTweener topPosTween = new AnchoredPositionTweener(topBarTransform, topAnchorTransform.anchoredPosition3D);
				AnchoredPositionTweener bottomPosTween = new AnchoredPositionTweener(bottomBarTransform, bottomAnchorTransform.anchoredPosition3D);
				tween = new MultiTweener(topPosTween, bottomPosTween);
			}

			while (!tween.IsDone)
			{
				yield return null;
				tween.Update();
			}
		}

		private IEnumerator AnimateExtend()
		{
			Tweener tween = null;
			RectTransform topBarTransform = (RectTransform)topBarPanel.transform;
			RectTransform bottomBarTransform = bottomBarPanel != null ? (RectTransform)bottomBarPanel.transform : null;
			RectTransform topAnchorTransform = (RectTransform)topBarRetractedAnchor.transform;
			RectTransform bottomAnchorTransform = bottomBarPanel != null ? (RectTransform)bottomBarRetractedAnchor.transform : null;

			if (isLandscape)
			{
				AnchoredPositionTweener topPosTween = new AnchoredPositionTweener(topBarTransform, topBarBasePosition);
				tween = topPosTween;
			}
			else
			{
				AnchoredPositionTweener topPosTween = new AnchoredPositionTweener(topBarTransform, topBarBasePosition);
				AnchoredPositionTweener bottomPosTween = new AnchoredPositionTweener(bottomBarTransform, bottomBarBasePosition);
				tween = new MultiTweener(topPosTween, bottomPosTween);
			}

			while (!tween.IsDone)
			{
				yield return null;
				tween.Update();
			}
		}

		/// <summary>
		/// A tutorial in progress hides the boosters, puts the panel into tutorial mode and updates
		/// the secret mission widget, and the booster visibility pass is skipped. Otherwise
		/// UpdateBoosterVisibility runs. When a tutorial UI exists, its activation and finish
		/// callbacks are pointed at this canvas.
		/// </summary>
		public void RefreshTutorial()
		{
			// Tutorial menu handling
			bool skipBoosterCounts = false;
			if (Model.matchLogic.tutorialController != null && Model.matchLogic.tutorialController.TutorialInProgress())
			{
				Model.BoosterPanelCtrl.RefreshPanel(boosterAnchors, boosterCounts);
				Model.BoosterPanelCtrl.ShowBoosters(false);
				Model.BoosterPanelCtrl.SetTutorialMode(true);
				UpdateSecretMissionWidgetVisibility();

				skipBoosterCounts = true;
			}

			if (Model.tutorialUI != null)
			{
				var tutorialCanvasLogic = Model.tutorialUI.GetCurrentCanvas().GetComponent<TutorialCanvasLogic>();
				tutorialCanvasLogic.OnTutorialActivated = OnTutorialActivated;
				tutorialCanvasLogic.OnTutorialFinished = OnTutorialCompleted;
			}

			// Booster button counter
			if (!skipBoosterCounts)
			{
				UpdateBoosterVisibility();
			}
		}

		public void OnTutorialActivated()
		{
			UpdateBoosterVisibility();
			UpdateSecretMissionWidgetVisibility();
		}

		public void OnTutorialCompleted()
		{
			UpdateBoosterVisibility();
			UpdateSecretMissionWidgetVisibility();
		}

		/// <summary>
		/// Works with 1-based level numbers. globalLevelIdx -1 gives number 0, which turns every
		/// panel on; index 0 gives number 1, which turns them all off. With the key tutorial at
		/// index 4, the start number is 5. Level 3 shows only stars. Level 5 adds the secret
		/// mission once the key is obtained. Level 6 shows stars, the secret mission, and boosters
		/// if 6 is at least the lowest booster lock.
		/// </summary>
		private void CheckHUDConfigForLevel()
		{
			int currentLevelNo = Model.matchLogic.globalLevelIdx + 1;
			int secretMissionTutorialLevelStartNo = StaticGameData.levelIdxWithKeyTutorial + 1;

			if (currentLevelNo <= 0)
			{
				// This is generically set for the edit view, just enable everything in there to be able to see what you're doing.
				EnableCleanerPanel(true); EnableSecretMissionPanel(true); EnableStarsPanel(true);
			}
			else if (currentLevelNo <= 1)
			{
				// Game hasn't started yet, always hidden, as it will use a transition when the level shows up
				EnableCleanerPanel(false); EnableSecretMissionPanel(false); EnableStarsPanel(false);
			}
			else if (currentLevelNo < secretMissionTutorialLevelStartNo)
			{
				// Before the level where secret mission is unlocked
				EnableCleanerPanel(false); EnableSecretMissionPanel(false); EnableStarsPanel(true);
			}
			else if (currentLevelNo == secretMissionTutorialLevelStartNo)
			{
				// On the exact level of the secret mission tutorial
				EnableCleanerPanel(false); EnableSecretMissionPanel(secretMissionWidgetLogic.IsObtained()); EnableStarsPanel(true);
			}
			else
			{
				// After the level where secret mission is unlocked
				EnableStarsPanel(true);

				int boosterLockLvl = BoosterController.GetLowestBoosterProgressLock();
				if (currentLevelNo >= boosterLockLvl)
				{
					EnableCleanerPanel(true);
				}
				else
				{
					EnableCleanerPanel(false);
				}
				EnableSecretMissionPanel(true);
			}

		}

		private void EnableStarsPanel(bool enable)
		{
			scoreBarContainer.gameObject.SetActive(enable);
		}

		private void EnableCleanerPanel(bool enable)
		{
			boosterContainer.SetActive(enable);
		}

		private void EnableSecretMissionPanel(bool enable)
		{
			secretMissionWidgetContainer.SetActive(enable);
		}

		/// <summary>
		/// Exposes the controller held in the model.
		/// </summary>
		public BoosterPanelController BoosterPanelController { get { return Model.BoosterPanelCtrl; } }

		public void OnKeyObtained()
		{
			secretMissionWidgetLogic.OnKeyObtained();
		}

		void OnDrawGizmos()
		{

		}

		/// <summary>
		/// Despawns the objectives list, which was spawned separately from this canvas.
		/// </summary>
		void OnDestroy()
		{
			if (objectivesListLogic != null)
			{
				objectivesListLogic.gameObject.Despawn();
			}
		}

		/// <summary>
		/// Requires a counter event to be set. The reference is cleared after triggering, so each
		/// assigned event fires its cue once.
		/// </summary>
		private void TriggerMainCounterCue()
		{
			Model.mainCounterEvent.TriggerCue();
			Model.mainCounterEvent = null;
		}

	}
}
