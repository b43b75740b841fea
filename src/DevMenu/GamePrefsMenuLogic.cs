/*
 * Builds a developer-menu editor for a preferences object by reflection. Each Initialize method
 * stores the object to edit, the save and cancel callbacks and a title, gathers the column
 * containers, then adds labelled controls that each read one public field by name. When the user
 * edits a control, its listener reads the old value, writes the new value into the same field,
 * reads it back and passes object, field name, new and old value to onFieldChangedCallback.
 * Behaviour selectors rebuild a dependent sub-panel whenever their enum changes, and quick-preset
 * widgets load or save the edited object as JSON and rebuild column 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Reflection;
using System.IO;
using Game;
using Game.Goals;
using Util;
using Object = UnityEngine.Object;

namespace DevMenu
{

public class GamePrefsMenuLogic : MonoBehaviour
{
	/// <summary>
	/// The object every control reads and writes by field name. All lookups use its runtime type,
	/// so a control built for a field name that type lacks gets null from GetField and either
	/// throws or is skipped.
	/// </summary>
	object editableObject;
	/// <summary>
	/// Set only by InitializePerLevelPrefs. When it is non-null, OnClickSave sends an array of the
	/// edited object and this value instead of the edited object alone.
	/// </summary>
	object additionalObjects;
	/// <summary>
	/// Holds the scene name passed to InitializePerLevelPrefs.
	/// </summary>
	string currentObjectName;
	/// <summary>
	/// Called by OnClickSave; the shape of its argument depends on whether additionalObjects is
	/// set.
	/// </summary>
	UnityAction<object> onClickSaveCallback;
	UnityAction onClickCancelCallback;
	/// <summary>
	/// Receives (edited object, field name, new value, old value) for each change, including the
	/// changes that ReportChangesFrom finds after a quick preset is loaded; while it is null,
	/// changes go unreported.
	/// </summary>
	public UnityAction<object, string, object, object> onFieldChangedCallback;

	public GameObject prefsTitleField;
	public GameObject prefsControlContainer;
	/// <summary>
	/// Each prefab is instantiated as a child by AddPrefabAsChild, and the code then finds its
	/// parts by child name, such as "FieldName", "InputField", "Selector", "Toggle" and "ListName",
	/// so renaming those children in a prefab breaks the matching Find calls.
	/// </summary>
	public Object inputFieldPanelPrefab;
	public Object checkboxPanelPrefab;
	public Object selectorPanelPrefab;
	public Object listFoldoutPrefab;
	public Object sectionTitleTextPrefab;
	public Object quickPresetPanelPrefab;
	public Object errorMessagePanelPrefab;
	public Object subContainerPanelPrefab;
	public Object gamePrefsMenuPrefab;
	public Object buttonPrefab;
	public ScrollRect scrollRectComponent;
	/// <summary>
	/// Only read and cleared by CloseSubDialog.
	/// </summary>
	GameObject subDialog;
	/// <summary>
	/// The direct children of prefsControlContainer, in transform order. The int overloads index
	/// into this list, and every form built here uses index 0, the first child.
	/// </summary>
	List<GameObject> columns = new List<GameObject>();

	/// <summary>
	/// Builds the full global game-preset form in column 0. InitDefaultPrefs on App.StaticGameData
	/// runs before any field is read, and newPreset only changes the title text.
	/// </summary>
	public void InitializeGamePrefs(GamePrefs gamePrefs, UnityAction<object> saveCallback, UnityAction cancelCallback, bool newPreset = false)
	{
		App.StaticGameData.InitDefaultPrefs();
		// A vertical normalized position of 0 scrolls the ScrollRect to its bottom.
		scrollRectComponent.verticalNormalizedPosition = 0f;
		onClickSaveCallback = saveCallback;
		onClickCancelCallback = cancelCallback;
		editableObject = gamePrefs;
		if(!newPreset)
			prefsTitleField.GetComponent<Text>().text = "Editing preset: " + gamePrefs.presetName;
		else
			prefsTitleField.GetComponent<Text>().text = "Creating new preset";

		// The list must be filled before any Add call, because the int overloads look up
		// columns[col] and would throw on an empty list.
		foreach(Transform t in prefsControlContainer.transform)
			columns.Add(t.gameObject);

		AddSectionTitle(0, "Preset Settings");
			AddStringInputField(0, "Preset name", "presetName");

		AddSectionTitle(0, "Language");
			AddStringInputField(0, "Force language", "forceLanguage");

		AddSectionTitle(0, "Level Generation");
			AddNumberInputField(0, "Grid areas", "numConnectedAreas", InputField.ContentType.IntegerNumber);
			AddSelectorInputField(0, "Shape of areas", "areaShape");
			AddNumberInputField(0, "Area width", "fixedAreaX", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Area height", "fixedAreaY", InputField.ContentType.IntegerNumber);

			AddCheckboxInputField(0, "Level exit", "includeLevelExit");

			AddNumberInputField(0, "Min. squares in path segment", "minPathSegmentSize", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Max. squares in path segment", "maxPathSegmentSize", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Tile Generation");
			// These three take the list objects held by gamePrefs rather than field names, and
			// build one foldout per list, or one per inner list for the nested drop-rate tables.
			AddWeakColorThresholdList(gamePrefs.weakTileColorThresholds);
			AddTileDropBaseRateLists(gamePrefs.tileDropBasePercentages);
			AddTileDropRateOverrideLists(gamePrefs.tileDropOverridePercentages);

		AddSectionTitle(0, "Game Settings");
			AddNumberInputField(0, "Number of colors (3-7)", "numColors", InputField.ContentType.IntegerNumber);
			AddSelectorInputField(0, "Matching algo", "matchStyle");
			AddNumberInputField(0, "Floodfill min. matches", "floodFillMinimumMatch", InputField.ContentType.IntegerNumber);
			AddSelectorInputField(0, "Board regen mode", "boardRegenMode");
			AddCheckboxInputField(0, "Use old gravity refill", "useOldGravityRefill");

			AddCheckboxInputField(0, "Enable train match previewer", "enableTrainPreviewer");

		AddSectionTitle(0, "Lane Settings");
			AddNumberInputField(0, "Pulled train length", "laneCutoff", InputField.ContentType.IntegerNumber);
			AddCheckboxInputField(0, "Match whole train to grow, else shrink", "laneCutoffSizeChange");
			AddCheckboxInputField(0, "Shrink directly to 1", "laneCutoffShrinksToOne");
			AddNumberInputField(0, "Base spawn random on the last # moves", "laneSpawnRandomBaseMoveCount", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Energy settings");
			AddNumberInputField(0, "Max default energy", "maxDefaultLives", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Max upgradable energy", "maxUpgradableLives", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Energy cost to play", "costInLivesToEnterLevel", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Time (secs) to regain 1 energy", "lifeRechargeTimeInSeconds", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Energy gain for 1 star", "energyFor1Star", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Energy gain for 2 stars", "energyFor2Stars", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Energy gain for 3 stars", "energyFor3Stars", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Golden heart fill steps", "goldenHeartFillSteps", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Infinite lives duration", "infiniteLivesDuration", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Hard gates");
			AddHardGatesThresholds(gamePrefs.hardGatesThresholds);

		AddSectionTitle(0, "Boosters");
			AddBoosterSlotLimitList(gamePrefs.globalBoosterSlotLimits);

		AddSectionTitle(0, "Move limit");
			AddNumberInputField(0, "Max moves total (0 = unl.)", "maxMovesTotal", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Leftover move reward");
			AddNumberInputField(0, "Points given at game end for each remaining move: ", "awardPointsForLeftoverMove", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Stars");
		    AddNumberInputField(0, "Star 1 score threshold", "star1score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Star 2 score threshold", "star2score", InputField.ContentType.IntegerNumber);
		    AddNumberInputField(0, "Star 3 score threshold", "star3score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Game End clear");
			// Decimal fields share the same parser as the integer ones; only the content type, and
			// with it which characters the box accepts, differs.
			AddNumberInputField(0, "Bonus Cleaner spawn delay", "leftoverMoveItemSpawnDelay", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Cleaner explosion spread delay", "gameEndItemExplosionSpreadDelay", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Delay between cleaner explosions", "gameEndDelayBetweenExplosions", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Clear explosions end delay", "gameEndExplosionsEndDelay", InputField.ContentType.DecimalNumber);

			AddCheckboxInputField(0, "Bomb spawn based on probability", "bombSpawnBasedOnProbability");
			AddNumberInputField(0, "Bomb spawn probability", "bombSpawnProbability", InputField.ContentType.DecimalNumber);
			AddCheckboxInputField(0, "Bomb spawn is periodic", "bombSpawnIsPeriodic");
			AddNumberInputField(0, "Spawn bomb every Nth spawn", "bombSpawnEveryNSpawn", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Tutorials");
			AddCheckboxInputField(0, "Always activate tutorial for tutorial levels", "ignorePlayerProgressForTuto");
			AddNumberInputField(0, "Info bubble tap delay", "infoBubbleTapDelay", InputField.ContentType.DecimalNumber);

		AddSectionTitle(0, "Level Camera");
			AddCheckboxInputField(0, "Tilt enabled", "tiltOn");
			AddNumberInputField(0, "Tilt sensitivity", "tiltSensitivity", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Tilt horizontal angle", "tiltHorizonalAngle", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Tult vertical angle", "tiltVerticalAngle", InputField.ContentType.DecimalNumber);

			AddNumberInputField(0, "Zoom speed on lvl start", "cameraStartZoomSpeed", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Pinch zoom sensitivity", "cameraPinchZoomSensitivity", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Max zoom in (%)", "cameraMaxZoomIn", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Max zoom out (%)", "cameraMaxZoomOut", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Zoom cancel double tap time", "timeBetweenZoomDoubleTapCancel", InputField.ContentType.DecimalNumber);

			AddNumberInputField(0, "Shake time coef", "cameraShakeTimeMultiplier", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Shake intensity coef", "cameraShakeIntensityMultiplier", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Max shake time", "cameraShakeMaxTime", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Max shake intensity", "cameraShakeMaxIntensity", InputField.ContentType.DecimalNumber);
			AddNumberInputField(0, "Additional shake from # parallel explosions", "cameraShakeIntensityParallelExplosionMultiplier", InputField.ContentType.DecimalNumber);

		AddSectionTitle(0, "Items");
			// Unlike a plain selector, this one also builds a child panel through
			// UpdateItemSpawningModePanel for the current mode, and rebuilds that panel whenever
			// the mode changes.
			AddBehaviorSelector(0, "Item spawning mode", "itemSpawningMode", UpdateItemSpawningModePanel);
			AddSelectorInputField(0, "Item type spawn mode", "itemTypeSpawningMode");
			AddSelectorInputField(0, "Item spawning freq.", "itemSpawningFrequency");
			AddNumberInputField(0, "Spawn item every # clears", "tileClearsPerItemSpawn", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Bomb explosion radius", "bombRadius", InputField.ContentType.IntegerNumber);
			AddSelectorInputField(0, "Bomb explosion shape", "bombRadiusShape");
		AddSectionTitle(0, "Random litter");
			AddCheckboxInputField(0, "Bomb", "allowBombBlock");
			AddCheckboxInputField(0, "Line Bomb (H)", "allowHBombBlock");
			AddCheckboxInputField(0, "Line Bomb (V)", "allowVBombBlock");
			AddCheckboxInputField(0, "Flood Star", "allowStarBlock");
			AddCheckboxInputField(0, "Litter on loaded levels", "litterOnLoadedLevels");

		AddSectionTitle(0, "Mold behaviour");
			AddCheckboxInputField(0, "Allow spreading to cages", "allowMoldSpreadToCages");
			AddCheckboxInputField(0, "Use safe zones around lanes", "useMoldLaneStartSafeZones");
			AddCheckboxInputField(0, "Respawn mold every turn", "respawnMoldEveryTurn");
			AddCheckboxInputField(0, "Respawn mold if all mold cleared", "respawnMoldIfAllMoldCleared");
			AddCheckboxInputField(0, "Spread each mold group simultaneously", "eachMoldZoneExpandsSeparately");
			AddCheckboxInputField(0, "Spread mold as 1HP mold tiles", "respawnMoldWith1HP");
			AddSelectorInputField(0, "Mold spread to Cleaners", "moldItemInteractionMode");

		AddSectionTitle(0, "Energy");
			AddCheckboxInputField(0, "Recharge triggers Vending Machine", "energyRechargeViaVM");
			
		AddSectionTitle(0, "Misc");
			AddCheckboxInputField(0, "Print match info to Unity console", "debugMatchInfos");
	}

	/// <summary>
	/// Fills the behaviour sub-panel for the item spawning mode. Only RandomDropsAroundLeaderArea
	/// adds controls; every other mode leaves the container empty. The added fields are still
	/// looked up on editableObject itself.
	/// </summary>
	void UpdateItemSpawningModePanel(GameObject containerObject, int enumValue)
	{
		switch((GamePrefs.ItemSpawningMode)enumValue)
		{
			case GamePrefs.ItemSpawningMode.RandomDropsAroundLeaderArea:
				AddNumberInputField(containerObject, "Spawn area size", "randomDropAreaSize", InputField.ContentType.IntegerNumber);
				AddCheckboxInputField(containerObject, "Spawn in circle", "randomDropInCircle");
				break;
		}
	}

	/// <summary>
	/// Builds the scoring form, in which every value is an integer box. A null filename selects the
	/// on-device title.
	/// </summary>
	public void InitializeScoringPrefs(ScoringPrefs scoringPrefs, UnityAction<object> saveCallback, UnityAction cancelCallback, string filename)
	{
		scrollRectComponent.verticalNormalizedPosition = 0.0f;
		onClickSaveCallback = saveCallback;
		onClickCancelCallback = cancelCallback;
		editableObject = scoringPrefs;
		if(filename != null)
			prefsTitleField.GetComponent<Text>().text = "Editing scoring preset: " + filename;
		else
			prefsTitleField.GetComponent<Text>().text = "Editing on-device scoring preset";

		foreach(Transform t in prefsControlContainer.transform) {
			columns.Add(t.gameObject);
		}
		
		AddSectionTitle(0, "Scoring Settings");
			AddNumberInputField(0, "Train piece match", "trainPieceMatchScore", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Floodfill tile clear", "floodfillTileClearScore", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Item/Indirect tile clear", "indirectMatchScore", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Multiplier for whole train match", "wholeTrainMatchMultiplier", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Endgame Bonuses");
			AddNumberInputField(0, "Leftover move", "endgameMoveBonus", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Leftover lane supply", "endgameDudeBonus", InputField.ContentType.IntegerNumber);
		AddSectionTitle(0, "Blockers");
			AddNumberInputField(0, "Blocker clear (1HP)", "blocker1Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Blocker clear (2HP)", "blocker2Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Blocker clear (3HP)", "blocker3Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Blocker clear (4HP)", "blocker4Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Blocker clear (5HP)", "blocker5Score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Hiders");
			AddNumberInputField(0, "Hider clear (1HP)", "hider1Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Hider clear (2HP)", "hider2Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Hider clear (3HP)", "hider3Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Hider clear (4HP)", "hider4Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Hider clear (5HP)", "hider5Score", InputField.ContentType.IntegerNumber);
		AddSectionTitle(0, "Cages");
			AddNumberInputField(0, "Cage break (1HP)", "cage1Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Cage break (2HP)", "cage2Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Cage break (3HP)", "cage3Score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Treasures");
			AddNumberInputField(0, "1 Treasure tile reveal", "treasureTileRevealScore", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Multiplier for whole treasure reveal", "wholeTreasureRevealMultiplier", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Mold");
			AddNumberInputField(0, "Mold clear (1HP)", "mold1Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Mold clear (2HP)", "mold2Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Mold clear (3HP)", "mold3Score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Barriers");
			AddNumberInputField(0, "Light Barrier clear (1HP)", "lightBarrier1Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Light Barrier clear (2HP)", "lightBarrier2Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Light Barrier clear (3HP)", "lightBarrier3Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Light Barrier clear (4HP)", "lightBarrier4Score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Light Barrier clear (5HP)", "lightBarrier5Score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Deprecated");
			AddNumberInputField(0, "Dust block clear", "dustScore", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Dirt block clear", "dirtScore", InputField.ContentType.IntegerNumber);
	}
	/// <summary>
	/// Builds the item form from four calls to AddEditableItemFields, one per item kind. The second
	/// argument of each call is the prefix of that kind's field names.
	/// </summary>
	public void InitializeItemPrefs(ItemPrefs itemPrefs, UnityAction<object> saveCallback, UnityAction cancelCallback, string filename)
	{
		scrollRectComponent.verticalNormalizedPosition = 0.0f;
		onClickSaveCallback = saveCallback;
		onClickCancelCallback = cancelCallback;
		editableObject = itemPrefs;
		if(filename != null)
			prefsTitleField.GetComponent<Text>().text = "Editing item preset: " + filename;
		else
			prefsTitleField.GetComponent<Text>().text = "Editing on-device item preset";

		foreach(Transform t in prefsControlContainer.transform) {
			columns.Add(t.gameObject);
		}

		AddSectionTitle(0, "Scoring settings");

		AddEditableItemFields("Regular Bomb", "Bomb");
		AddEditableItemFields("Horizontal Line Bomb", "HBomb");
		AddEditableItemFields("Vertical Line Bomb", "VBomb");
		AddEditableItemFields("Floodfill Star", "FloodStar");
	}

	//col 0: all basic stuff
	public void InitializePerLevelPrefs(PerLevelPrefsContainer levelPrefs, UnityAction<object> saveCallback, UnityAction cancelCallback, string levelSceneName)
	{
		// The level's global prefs are edited in place, and the section container is kept in
		// additionalObjects. OnClickSave therefore returns both as a two-element array, with the
		// edited object first.
		scrollRectComponent.verticalNormalizedPosition = 0.0f;
		onClickSaveCallback = saveCallback;
		onClickCancelCallback = cancelCallback;
		editableObject = levelPrefs.globalPerLevelPrefs;
		additionalObjects = levelPrefs.sectionPrefContainer;
		currentObjectName = levelSceneName;
		prefsTitleField.GetComponent<Text>().text = "Editing level preferences for " + levelSceneName;
		// RebuildPerLevelPrefsColumn gathers the columns itself when the list is empty, so this
		// path does not gather them first.
		RebuildPerLevelPrefsColumn();
	}
	/// <summary>
	/// Stores only the edited object and the title; no save or cancel callback is set here. Edits
	/// are written straight into the passed levelPrefs object and reported through
	/// onFieldChangedCallback.
	/// </summary>
	public void InitializePerLevelPrefsExternal(GlobalPerLevelPrefs levelPrefs)
	{
		scrollRectComponent.verticalNormalizedPosition = 0.0f;
        editableObject = levelPrefs;
		prefsTitleField.GetComponent<Text>().text = "Level Prefs";
		RebuildPerLevelPrefsColumn();
	}

	//col 0: all goals
	public void InitializeSectionPrefs(int mghInstanceID, SectionPrefs sectionPrefs, UnityAction<object> saveCallback, UnityAction cancelCallback, int sectionNumber)
	{
		scrollRectComponent.verticalNormalizedPosition = 0.0f;
		onClickSaveCallback = saveCallback;
		onClickCancelCallback = cancelCallback;
		// The form edits whatever MakeClone returns. That object, not sectionPrefs, is what the
		// save callback and GetEditableObject receive.
		editableObject = sectionPrefs.MakeClone<SectionPrefs>();
		prefsTitleField.GetComponent<Text>().text = "Editing goals for section #" + sectionNumber;
		RebuildSectionPrefsDialog();
	}
	public void InitializeSectionPrefsExternal(int sectionIdx, SectionPrefs sectionPrefs)
	{
        // A position of 1 scrolls to the top, while the other Initialize methods scroll to 0, the
        // bottom.
        scrollRectComponent.verticalNormalizedPosition = 1.0f;
		prefsTitleField.GetComponent<Text>().text = "Section " + (sectionIdx + 1) + " goals";
		editableObject = sectionPrefs.MakeClone<SectionPrefs>();
		RebuildSectionPrefsDialog();
	}

	/// <summary>
	/// Rebuilds the section-goal form from scratch in column 0, so it can run again after
	/// editableObject is replaced, as the quick-preset load does. The columns list is gathered here
	/// on first use because neither section initializer gathers it.
	/// </summary>
	public void RebuildSectionPrefsDialog()
	{
		if(columns.Count == 0)
		{
			foreach(Transform t in prefsControlContainer.transform) columns.Add(t.gameObject);
		}

		// DestroyAllChildren is called on column 0 before anything is added, so a rebuild replaces
		// the previous controls instead of stacking a second form under them.
		columns[0].transform.DestroyAllChildren();

		// A relative path. The load and save handlers built from it append "/", the preset name
		// and ".json".
		string quickPresetPath = "Assets/Resources/LevelSceneData/SPQuickPresets";
		// The quick-preset panel is added before the goals, so it sits at the top of column 0.
		AddQuickPresetWidget(quickPresetPath,
			GetOnLoadSectionPrefsQuickPresetCallback(quickPresetPath),
			GetOnSaveSectionPrefsQuickPresetCallback(quickPresetPath));

		// Clear N tiles of type X
		Game.Goals.ClearFixedNumberOfTilesGoal.BuildLevelDesignerGoalConfigUI(this, null, 0, true);

		// Score N points
		Game.Goals.ScoreFixedNumberOfPointsGoal.BuildLevelDesignerGoalConfigUI(this, null, 0, true);

		// These checkbox and number pairs read fields of the edited SectionPrefs object. Each
		// checkbox field must be a bool, because AddCheckboxInputField casts its value.
		AddSectionTitle(0, "Clear hiders");
			AddCheckboxInputField(0, "Clear fixed # of hiders to win", "clearFixedNumberOfHiders");
			AddNumberInputField(0, "Amount of hiders to clear", "clearFixedHiderAmount", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Break cages");
			AddCheckboxInputField(0, "Break fixed # of cages to win", "breakFixedNumberOfCages");
			AddNumberInputField(0, "Amount of cages to break", "breakFixedCageAmount", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Clear mold");
			AddCheckboxInputField(0, "Clear all mold to win", "clearFixedNumberOfMold");

		AddSectionTitle(0, "Falling tiles");
			AddCheckboxInputField(0, "Bring down fixed # of FTs to win", "bringDownFixedNumberOfFT");
			AddNumberInputField(0, "Amount of FTs to bring down", "bringDownFixedFTAmount", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Total FT amount at start", "totalFTAmountAtStart", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Treasures");
			AddCheckboxInputField(0, "Find treasure to win", "findTreasure");
			AddNumberInputField(0, "Min count in possible treasure area", "minPossibleTreasureGenCount", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Max count in possible treasure area", "maxPossibleTreasureGenCount", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Min treasure X", "minTreasureWidth", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Max treasure X", "maxTreasureWidth", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Min treasure Y", "minTreasureHeight", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Max treasure Y", "maxTreasureHeight", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Debug Stuff");
			AddCheckboxInputField(0, "Press F12 to pass section", "debugPressF12ToWin");
	}

	/// <summary>
	/// Rebuilds the per-level form in column 0. Both per-level initializers and the per-level
	/// quick-preset load end here.
	/// </summary>
	public void RebuildPerLevelPrefsColumn()
	{
		if(columns.Count == 0)
			foreach(Transform t in prefsControlContainer.transform) columns.Add(t.gameObject);

		columns[0].transform.DestroyAllChildren();

		string quickPresetPath = "Assets/Resources/LevelSceneData/PLDQuickPresets";
		AddQuickPresetWidget(quickPresetPath,
			GetOnLoadPerLevelDataQuickPresetCallback(quickPresetPath),
			GetOnSavePerLevelDataQuickPresetCallback(quickPresetPath));

		AddSectionTitle(0, "General preferences");
			// The labels repeat those of the global form, but here they read fields of the
			// per-level prefs object, not of GamePrefs.
			AddNumberInputField(0, "Number of colors (3-7)", "numColors", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Lane Settings");
			AddNumberInputField(0, "Pulled train length", "laneCutoff", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Lane minnion spawning");
			AddCheckboxInputField(0, "Overwrite global setting", "laneSpawnRandomBaseMoveCountOverriden");
			AddNumberInputField(0, "Base spawn random on the last # moves", "laneSpawnRandomBaseMoveCountOverride", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Limits");
			AddNumberInputField(0, "Max moves total (0 = unl.)", "maxMovesTotal", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Stars");
		    AddNumberInputField(0, "Star 1 score threshold", "star1score", InputField.ContentType.IntegerNumber);
			AddNumberInputField(0, "Star 2 score threshold", "star2score", InputField.ContentType.IntegerNumber);
		    AddNumberInputField(0, "Star 3 score threshold", "star3score", InputField.ContentType.IntegerNumber);

		AddSectionTitle(0, "Cages");
			AddCheckboxInputField(0, "Allow item generation inside cages", "allowItemsInCages");

		AddSectionTitle(0, "Items");
			AddCheckboxInputField(0, "Disable item spawn on full match", "disableFullMatchItemSpawn");

		AddSectionTitle(0, "Secret Mission");
			// The secret mission selector refills its child panel through UpdateSecretMissionPanel
			// on every change.
			AddBehaviorSelector(0, "Mission type", "secretMissionGoal", UpdateSecretMissionPanel);

		AddSectionTitle(0, "Tutorial");
			AddSelectorInputField(0, "Tutorial type", "tutorialType");
	}

	/// <summary>
	/// Maps the secret mission value to the goal editor that fills containerObject. A value with no
	/// case leaves the container empty.
	/// </summary>
	void UpdateSecretMissionPanel(GameObject containerObject, int enumValue)
	{
		switch((SecretMission.SecretMissionGoals)enumValue)
		{
			case Game.SecretMission.SecretMissionGoals.NOTHING:
			case Game.SecretMission.SecretMissionGoals.GOLDEN_HEART:
				// The section-title prefab is reused as a plain note: its background Image is
				// turned off and its text is replaced.
				GameObject noSettings = containerObject.AddPrefabAsChild(sectionTitleTextPrefab, false);
				noSettings.GetComponent<Image>().enabled = false;
				noSettings.GetComponentInChildren<Text>().text = "(No settings for this misson type)";
				break;
			case Game.SecretMission.SecretMissionGoals.CLEAR_FIXED_NUMBER_OF_TILES_OF_TYPE:
				// These nested editors build the secret mission's fields (sectionGoalUI false),
				// unlike the section-goal editors built in RebuildSectionPrefsDialog.
				Game.Goals.ClearFixedNumberOfTilesGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.COMPLETE_LVL_WITH_N_MOVES_LEFT:
				Game.Goals.CompleteLvlWithNMovesLeftGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.MAKE_N_FULL_TRAIN_MATCHES:
				Game.Goals.MakeNFullTrainMatchesGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.MAKE_N_FULL_TRAIN_MATCHES_IN_A_ROW:
				Game.Goals.MakeNFullTrainMatchesInRowGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.USE_N_MODIFIERS:
				Game.Goals.UseNModifiersGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.COMPLETE_LVL_IN_N_SECONDS:
				Game.Goals.CompleteLvlInNSecondsGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.CLEAR_ALL_TILES_OF_TYPE:
				Game.Goals.ClearAllTilesOfTypeGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.ACTIVATE_N_ITEMS_IN_1_MOVE:
				Game.Goals.ActivateNItemsInOneMoveGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.CLEAN_N_TILES_PER_MOVE_ON_AVERAGE:
				Game.Goals.CleanNTilesPerMoveOnAverageGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.COMPLETE_LVL_WITH_N_CLEANERS_LEFT:
				Game.Goals.CompleteLvlWithNCleanersLeftGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.USE_N_CLEANERS:
				Game.Goals.UseNCleanersGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
			case Game.SecretMission.SecretMissionGoals.CLEAN_OR_AVOID_TILE_COLORS:
				Game.Goals.CleanOrAvoidTileColorsGoal.BuildLevelDesignerGoalConfigUI(this, containerObject, 0, false);
				break;
		}
	}

	/// <summary>
	/// Field names are prefix plus suffix, so "Bomb" reads Bomb_OnClear, Bomb_OnTrainClear,
	/// Bomb_OnClearProximity, Bomb_Uses, Bomb_Gravity and Bomb_RandomDropWeight. ItemPrefs needs a
	/// public field with each name: the first three of enum type and the Gravity field a bool.
	/// </summary>
	void AddEditableItemFields(string prettyName, string itemName)
	{
		AddSectionTitle(0, prettyName);
			AddSelectorInputField(0, "On clear", itemName + "_OnClear");
			AddSelectorInputField(0, "On direct train clear", itemName + "_OnTrainClear");
			AddSelectorInputField(0, "On wave effect", itemName + "_OnClearProximity");
			AddNumberInputField(0, "# of uses (0 = inf.)", itemName + "_Uses", InputField.ContentType.IntegerNumber);
			AddCheckboxInputField(0, "Falls with gravity", itemName + "_Gravity");
			AddNumberInputField(0, "Random drop weight (0 = disabled)", itemName + "_RandomDropWeight", InputField.ContentType.IntegerNumber);
	}

	////////////////////////////////////////////////////////////////////////////////
	// UI elements return an instance of the prefab (a GameObject) so you can inspect and modify them // 
	////////////////////////////////////////////////////////////////////////////////
	
	public GameObject AddSectionTitle(int col, string label) { return AddSectionTitle(columns[col], label); }
	/// <summary>
	/// The label goes to the Text on the instance's first child. If that child has no Text, an
	/// error is logged but the instance is still returned.
	/// </summary>
	public GameObject AddSectionTitle(GameObject parentObject, string label)
	{
		GameObject instance = parentObject.AddPrefabAsChild(sectionTitleTextPrefab, false);
		
		Text textComponent = instance.transform.GetChild(0).GetComponent<Text>();
		if(textComponent != null) {
			textComponent.text = label;
		} else
			Debug.LogError("Could not find section title text component.");
		return instance;
	}

	public GameObject AddSelectorInputField(int col, string label, string fieldName) { return AddSelectorInputField(columns[col], label, fieldName); }
	/// <summary>
	/// Builds a dropdown for a public enum field, and the items are built from the field's current
	/// boxed value. A missing field makes GetField return null, and the FieldType access then
	/// throws. A non-enum field logs an error and returns null without adding a panel.
	/// </summary>
	public GameObject AddSelectorInputField(GameObject parentObject, string label, string fieldName)
	{
		FieldInfo enumField = editableObject.GetType().GetField(fieldName);

		if(enumField.FieldType.IsEnum)
		{
			GameObject instance = parentObject.AddPrefabAsChild(selectorPanelPrefab, false);
			instance.transform.Find("FieldName").GetComponent<Text>().text = label;
			SelectorPanelLogic selectorLogic = instance.transform.Find("Selector").GetComponent<SelectorPanelLogic>();
			selectorLogic.SetItemsFromEnumField(enumField.GetValue(editableObject));
			// The old value is read before the write and the new one after it, so the report
			// carries the value the field actually holds once SetValue has run.
			selectorLogic.SetOnValueChangeCallback(val => {
				object oldVal = enumField.GetValue(editableObject);
				enumField.SetValue(editableObject, val);
				object newVal = enumField.GetValue(editableObject);
				OnFieldChanged(editableObject, fieldName, newVal, oldVal);
			});
			return instance;
		}

        Debug.LogError("Not an enum type");
		return null;
	}
	public GameObject AddEnumListSelectorInputField(int col, string label, string fieldName, List<System.Enum> valueList) { return AddEnumListSelectorInputField(columns[col], label, fieldName, valueList); }
	/// <summary>
	/// Works like AddSelectorInputField, but the dropdown shows only the enum values in valueList,
	/// in list order, by their ToString names. The selected index maps back into the list: with
	/// valueList [A, C], choosing the second item writes C, not the enum's second value.
	/// </summary>
	public GameObject AddEnumListSelectorInputField(GameObject parentObject, string label, string fieldName, List<System.Enum> valueList)
	{
		FieldInfo enumField = editableObject.GetType().GetField(fieldName);

		if(enumField.FieldType.IsEnum)
		{
			GameObject instance = parentObject.AddPrefabAsChild(selectorPanelPrefab, false);
			instance.transform.Find("FieldName").GetComponent<Text>().text = label;
			SelectorPanelLogic selectorLogic = instance.transform.Find("Selector").GetComponent<SelectorPanelLogic>();

			List<string> names = new List<string>();
			foreach(System.Enum e in valueList)
				names.Add(e.ToString());

			selectorLogic.SetItemsFromList(names);
			selectorLogic.SetOnValueChangeCallback(val => {
				object oldVal = enumField.GetValue(editableObject);
				enumField.SetValue(editableObject, valueList[val]);
				object newVal = enumField.GetValue(editableObject);
				OnFieldChanged(editableObject, fieldName, newVal, oldVal);
			});
			return instance;
		}

		Debug.LogError("Not an enum type");
		return null;
	}

	public GameObject AddNumberInputField(int col, string label, string fieldName, InputField.ContentType contentType = InputField.ContentType.IntegerNumber) {
		return AddNumberInputField(columns[col], label, fieldName, contentType);
	}

	/// <summary>
	/// Builds a text box for a numeric field. Any exception, such as GetField returning null for an
	/// absent field or a null field value, is caught and logged with the field name, and null is
	/// returned. Integer and decimal content types right-align the text and get a preferred width
	/// of 75.
	/// </summary>
	public GameObject AddNumberInputField(GameObject parentObject, string label, string fieldName, InputField.ContentType contentType = InputField.ContentType.IntegerNumber) {
		GameObject textIF = null;
		try {
			FieldInfo field = editableObject.GetType().GetField(fieldName);
			// The current value goes through ToString, and each edit is parsed back by
			// FieldParser.
			textIF = AddGenericTextInputField(parentObject, label,
				field.GetValue(editableObject).ToString(),
				FieldParser(fieldName));

			InputField inputField = textIF.transform.Find("InputField").GetComponent<InputField>();
			// contentType is set only after AddGenericTextInputField has already assigned the
			// initial text.
			inputField.contentType = contentType;

            switch (contentType)
            {
                case InputField.ContentType.DecimalNumber:
                case InputField.ContentType.IntegerNumber:
                    {
                        inputField.textComponent.alignment = TextAnchor.UpperRight;
                        inputField.GetComponent<LayoutElement>().preferredWidth = 75f;
                        break;
                    }
                default: break;
            }
			return textIF;
		}
		catch(Exception e) {
			Debug.Log(e.Message + ": Field " + fieldName);
		}
		return null;
	}

	public GameObject AddStringInputField(int col, string label, string fieldName) { return AddStringInputField(columns[col], label, fieldName); }
	/// <summary>
	/// The field value is cast with as, so a non-string field shows empty text. Each edit writes
	/// the raw string back without parsing, unlike number fields.
	/// </summary>
	public GameObject AddStringInputField(GameObject parentObject, string label, string fieldName)
	{
		FieldInfo prop = editableObject.GetType().GetField(fieldName);
		GameObject iF = AddGenericTextInputField(parentObject, label,
			prop.GetValue(editableObject) as string,
			str => {
				object oldVal = prop.GetValue(editableObject);
				prop.SetValue(editableObject, str);
				object newVal = prop.GetValue(editableObject);
				OnFieldChanged(editableObject, fieldName, newVal, oldVal);
			});

        // The preferred width is 400, against 75 for numeric boxes.
        iF.transform.Find("InputField").GetComponent<LayoutElement>().preferredWidth = 400;
        return iF;
	}

	public GameObject AddGenericTextInputField(int col, string label, string initialValue, UnityAction<string> onValueChange) {
		return AddGenericTextInputField(columns[col], label, initialValue, onValueChange);
	}

	/// <summary>
	/// Every text control goes through here, and the prefab needs children named "FieldName" and
	/// "InputField". onValueChanged fires on each text change, so the listener writes the field and
	/// reports a change on each keystroke, not only when editing ends.
	/// </summary>
	public GameObject AddGenericTextInputField(GameObject parentObject, string label, string initialValue, UnityAction<string> onValueChange)
	{
		GameObject instance = parentObject.AddPrefabAsChild(inputFieldPanelPrefab, false);
		instance.transform.Find("FieldName").GetComponent<Text>().text = label;
		InputField inputField = instance.transform.Find("InputField").GetComponent<InputField>();
		// The text is assigned before the listener is added, so the initial value reports no
		// change.
		inputField.text = initialValue;
		inputField.onValueChanged.AddListener(onValueChange);
		return instance;
	}
	
	public void AddCheckboxInputField(int col, string label, string fieldName) { AddCheckboxInputField(columns[col], label, fieldName); }
	public void AddCheckboxInputField(GameObject parentObject, string label, string fieldName)
	{
		GameObject instance = parentObject.AddPrefabAsChild(checkboxPanelPrefab, false);
		instance.transform.Find("FieldName").GetComponent<Text>().text = label;
		Toggle toggle = instance.transform.Find("Toggle").GetComponent<Toggle>();
		FieldInfo f = editableObject.GetType().GetField(fieldName);
		// The cast requires the field to be a bool. Any other type throws here, after the panel
		// has already been added. isOn is set before the listener is attached, so the initial
		// value reports no change.
		toggle.isOn = (bool) f.GetValue(editableObject);
		// The listener looks the field up again by name instead of reusing f, and lets
		// ParseHelpers.ParseField write the toggle's bool into it.
		toggle.onValueChanged.AddListener(val => {
			object oldVal = editableObject.GetType().GetField(fieldName).GetValue(editableObject);
			ParseHelpers.ParseField(editableObject, fieldName, val);
			object newVal = editableObject.GetType().GetField(fieldName).GetValue(editableObject);
			OnFieldChanged(editableObject, fieldName, newVal, oldVal);
		});
	}

	public void AddClickableButton(int col, string label, UnityAction onClickCallback) { AddClickableButton(columns[col], label, onClickCallback); }
	/// <summary>
	/// The label goes to the first Text found among the button's children.
	/// </summary>
	public void AddClickableButton(GameObject parentObject, string label, UnityAction onClickCallback)
	{
		GameObject instance = parentObject.AddPrefabAsChild(buttonPrefab, false);
		Button button = instance.GetComponent<Button>();
		button.onClick.AddListener(onClickCallback);
		Text text = instance.GetComponentInChildren<Text>();
		text.text = label;
	}

	/// <summary>
	/// Accepts a list whose first generic argument is int or float, such as List&lt;int&gt; or
	/// List&lt;float&gt;. Other element types log an error and return null before any panel is
	/// added. A non-generic object has no generic arguments, so the [0] index throws. The foldout
	/// is given the label, the edited object and the list.
	/// </summary>
	public ListFoldoutLogic AddNumberListFoldout(GameObject parentObject, string label, object listObject)
	{
        Type genericType = listObject.GetType().GetGenericArguments()[0];
        if (genericType != typeof(int) && genericType != typeof(float))
        {
            Debug.LogError("Number ListFoldout only supports these types: int, float, List<int>, List<float>");
            return null;
        }

        GameObject instance = parentObject.AddPrefabAsChild(listFoldoutPrefab, false);
        ListFoldoutLogic listFoldoutLogic = instance.GetComponent<ListFoldoutLogic>();
        listFoldoutLogic.SetList(label, editableObject, listObject);
		return listFoldoutLogic;
	}

	public void AddErrorMessage(int col, string label) { AddErrorMessage(columns[col], label); }
	/// <summary>
	/// Adds a panel that shows label as an error message, written to the first Text found under the
	/// prefab.
	/// </summary>
	public void AddErrorMessage(GameObject parentObject, string label)
	{
		GameObject instance = parentObject.AddPrefabAsChild(errorMessagePanelPrefab, false);
		Text text = instance.GetComponentInChildren<Text>();
		text.text = label;
	}

	public GameObject AddBehaviorSelector(int col, string label, string fieldName, UnityAction<GameObject, int> updateContainerCallback) {
		return AddBehaviorSelector(columns[col], label, fieldName, updateContainerCallback);
	}

	/// <summary>
	/// Builds two sub-containers inside an indenting one: the first holds the selector, the second
	/// holds the behaviour controls. Refilling the second therefore never touches the selector.
	/// </summary>
	public GameObject AddBehaviorSelector(GameObject parentObject, string label, string fieldName, UnityAction<GameObject, int> updateContainerCallback)
	{
		FieldInfo enumField = editableObject.GetType().GetField(fieldName);

		if(enumField.FieldType.IsEnum)
		{
			// This subcontainer is to provide an indent and to bound the children if needed
			GameObject subContainer = parentObject.AddPrefabAsChild(subContainerPanelPrefab, false);

			GameObject instance = subContainer.AddPrefabAsChild(selectorPanelPrefab, false);
			instance.transform.Find("FieldName").GetComponent<Text>().text = label;
			SelectorPanelLogic selectorLogic = instance.transform.Find("Selector").GetComponent<SelectorPanelLogic>();

			// This subcontainer is to actually hold the behavior stuff
			GameObject childrenContainer = subContainer.AddPrefabAsChild(subContainerPanelPrefab, false);

			selectorLogic.SetItemsFromEnumField(enumField.GetValue(editableObject));
			selectorLogic.SetOnValueChangeCallback(GetOnBehaviorSelectorChangeCallback(enumField, updateContainerCallback, childrenContainer));

			// Fills the behaviour container once, at build time, with the current value. The cast
			// unboxes the enum as int, so the enum must be int-backed or this line throws.
			updateContainerCallback(childrenContainer, (int) enumField.GetValue(editableObject));

			return instance;
		}

        Debug.LogError("Not an enum type");
		return null;
	}

	/// <summary>
	/// The order matters. The field is written first, then the container is emptied and refilled,
	/// so the update callback builds controls that read the new value. The change is reported last.
	/// </summary>
	UnityAction<int> GetOnBehaviorSelectorChangeCallback(FieldInfo enumField, UnityAction<GameObject, int> updateContainerCallback, GameObject container)
	{
		return val => {
			object oldVal = enumField.GetValue(editableObject);
			enumField.SetValue(editableObject, val);
			object newVal = enumField.GetValue(editableObject);
			container.transform.DestroyAllChildren();
			updateContainerCallback(container, val);
			OnFieldChanged(editableObject, enumField.Name, newVal, oldVal);
		};
	}

	/// <summary>
	/// Adds a labelled list foldout inside an indenting sub-container and returns the foldout
	/// instance; the label goes to its "ListName" child.
	/// </summary>
	public GameObject AddListFoldout(GameObject parentObject, string label, string fieldName)
	{
		// This subcontainer is to provide an indent and to bound the children if needed
		GameObject subContainer = parentObject.AddPrefabAsChild(subContainerPanelPrefab, false);

		GameObject instance = subContainer.AddPrefabAsChild(listFoldoutPrefab, false);
		instance.transform.Find("ListName").GetComponent<Text>().text = label;

		// This subcontainer is to actually hold the behavior stuff
		GameObject childrenContainer = subContainer.AddPrefabAsChild(subContainerPanelPrefab, false);

		return instance;
	}

	/// <summary>
	/// Returns the text-change listener that number fields use. ParseHelpers.ParseField converts
	/// the string into the field, and the value is read before and after so the report carries what
	/// the field ends up holding. customCallback, when given, runs after the report.
	/// </summary>
	UnityAction<string> FieldParser(string fieldName, UnityAction customCallback = null)
	{
		return (str =>
		{
			object oldVal = editableObject.GetType().GetField(fieldName).GetValue(editableObject);
			ParseHelpers.ParseField(editableObject, fieldName, str);
			object newVal = editableObject.GetType().GetField(fieldName).GetValue(editableObject);
			OnFieldChanged(editableObject, fieldName, newVal, oldVal);
			if(customCallback != null)
			{
				customCallback();
			}
		});
	}
	
	public void Update()
	{
	}

	/// <summary>
	/// With additionalObjects set, the callback receives an object array whose first element is the
	/// edited object and whose second is additionalObjects. Otherwise it receives the edited object
	/// itself.
	/// </summary>
	public void OnClickSave()
	{
		if(additionalObjects == null)
			onClickSaveCallback(editableObject);
		else
			onClickSaveCallback(new object[] {editableObject, additionalObjects});
	}
	
	/// <summary>
	/// Only forwards to the stored cancel callback. Values already written into editableObject stay
	/// there.
	/// </summary>
	public void OnClickCancel()
	{
		onClickCancelCallback();
	}

	/// <summary>
	/// Always adds the panel to column 0. The parameter onClickSaveCallback shadows the field of
	/// the same name, so the panel gets the preset-save handler passed in, not the dialog's save
	/// callback. The panel is initialized with the path and this menu's GameObject.
	/// </summary>
	GameObject AddQuickPresetWidget(
		string quickPresetPath,
		UnityAction<string> onClickLoadCallback,
		UnityAction<string> onClickSaveCallback)
	{
		GameObject instance = columns[0].AddPrefabAsChild(quickPresetPanelPrefab, false);
		QuickPresetPanelLogic quickPresetPanelLogic = instance.GetComponent<QuickPresetPanelLogic>();

		quickPresetPanelLogic.Initialize(quickPresetPath, gameObject);
		quickPresetPanelLogic.onClickLoadCallback = onClickLoadCallback;
		quickPresetPanelLogic.onClickSaveCallback = onClickSaveCallback;
		return instance;
	}

    void AddHardGatesThresholds(List<int> hardGatesThresholds)
    {
		// Titles are numbered from 1, so element 0 becomes "Key requirement for gate #1:".
		ListFoldoutLogic hardGatesLogic = AddNumberListFoldout(columns[0], "Hard gates key requirements:", hardGatesThresholds);
        for (int i = 0; i < hardGatesLogic.GetElementCount(); ++i)
			hardGatesLogic.SetTitleForElement(i, "Key requirement for gate #" + (i + 1) + ":");
    }

	void AddBoosterSlotLimitList(List<int> boosterLimits)
	{
		// Slots are numbered from 1 here as well, so element 2 is titled for slot #3.
		ListFoldoutLogic boostersLogic = AddNumberListFoldout(columns[0], "Booster count in slots limits:", boosterLimits);
        for (int i = 0; i < boostersLogic.GetElementCount(); ++i)
			boostersLogic.SetTitleForElement(i, "Max booster count in slot #" + (i + 1) + ":");
	}

    void AddWeakColorThresholdList(List<float> weakThresholds)
    {
		ListFoldoutLogic weakThreholdsLogic = AddNumberListFoldout(columns[0], "Weak tile thresholds:", weakThresholds);
        // Element i is labelled with i + 2 colors, so element 0 is the threshold for a 2 color
        // level and element 3 the one for a 5 color level.
        for (int i = 0; i < weakThreholdsLogic.GetElementCount(); ++i)
			weakThreholdsLogic.SetTitleForElement(i, "Weak color threshold for " + (i + 2) + " color level:") ;
    }

    /// <summary>
    /// Builds one foldout per inner list. Outer index i is labelled as an i + 2 color level, while
    /// the colors inside keep their zero-based index, so baseDropRates[1][0] reads "color #0" under
    /// "3 color lvl".
    /// </summary>
    void AddTileDropBaseRateLists(List<List<float>> baseDropRates)
    {
		for (int i = 0; i < baseDropRates.Count; ++i)
        {
			ListFoldoutLogic baseDropRateLogic = AddNumberListFoldout(columns[0], "Base tile drop %s for " + (i + 2) + " color lvl:", baseDropRates[i]);
            for (int j = 0; j < baseDropRateLogic.GetElementCount(); ++j)
				baseDropRateLogic.SetTitleForElement(j, "Drop % for color #" + j + " : ");
        }
    }

    /// <summary>
    /// Outer index i counts weak colors from 1, and inner element j is labelled with color level i
    /// + j + 2. For i = 1 and j = 2 that gives 5, so overrideDropRates[1][2] shows under "2 weak
    /// color" as the 5 color level entry.
    /// </summary>
    void AddTileDropRateOverrideLists(List<List<float>> overrideDropRates)
    {
		for (int i = 0; i < overrideDropRates.Count; ++i)
        {
			ListFoldoutLogic overrideDropRateLogic = AddNumberListFoldout(columns[0], "Tile drop %s for " + (i + 1) + " weak color:", overrideDropRates[i]);
            for (int j = 0; j < overrideDropRateLogic.GetElementCount(); ++j)
				overrideDropRateLogic.SetTitleForElement(j, "Drop % for weak colors ( " + (i + j + 2) + " color level) :");
        }
    }

	/// <summary>
	/// Returns the load handler for per-level quick presets. It reads
	/// &lt;path&gt;/&lt;name&gt;.json, and a non-empty file replaces editableObject with a
	/// deserialized GlobalPerLevelPrefs; an empty file changes nothing. File.OpenText throws if the
	/// file does not exist.
	/// </summary>
	UnityAction<string> GetOnLoadPerLevelDataQuickPresetCallback(string quickPresetPath)
	{
		return (quickPresetName) => {
			string filepath = quickPresetPath + "/" + quickPresetName + ".json";
			StreamReader file = File.OpenText(filepath);
			if(file != null)
			{
				string json = file.ReadToEnd();
				file.Close();
				if(json.Length > 0)
				{
					// Replaces the edited object outright, and any reference the caller held to
					// the old object no longer sees edits.
					object previous = editableObject;
					editableObject = App.SerializablePrefs.Deserialize<GlobalPerLevelPrefs>(json);
					// The column is rebuilt before the report, so it shows the loaded values.
					// additionalObjects is not touched, so a later save pairs the loaded prefs
					// with the original section container.
					RebuildPerLevelPrefsColumn();
					ReportChangesFrom(previous);
				}
			}
		};
		
	}

	UnityAction<string> GetOnSavePerLevelDataQuickPresetCallback(string quickPresetPath)
	{
		return (quickPresetName) => {
			string filepath = quickPresetPath + "/" + quickPresetName + ".json";

			// An existing file goes through CheckoutAsset before it is overwritten.
			// File.CreateText creates the file or truncates it.
			if(File.Exists(filepath))
			{
				App.EditorTools.CheckoutAsset(filepath);
			}

			StreamWriter streamWriter = File.CreateText(filepath);
			// The cast throws InvalidCastException if the edited object is not a
			// GlobalPerLevelPrefs.
			GlobalPerLevelPrefs levelPrefs = (GlobalPerLevelPrefs) editableObject;
			streamWriter.Write(levelPrefs.Serialize());
			streamWriter.Close();

			// RefreshAssets runs only after the writer is closed, so the content has been flushed
			// to the file first.
			App.EditorTools.RefreshAssets();
		};
	}

	/// <summary>
	/// Section counterpart of the per-level load. It deserializes SectionPrefs, replaces the object
	/// being edited, which was the MakeClone result, and rebuilds the section form.
	/// </summary>
	UnityAction<string> GetOnLoadSectionPrefsQuickPresetCallback(string quickPresetPath)
	{
		return (quickPresetName) => {
			string filepath = quickPresetPath + "/" + quickPresetName + ".json";
			StreamReader file = File.OpenText(filepath);
			if(file != null)
			{
				string json = file.ReadToEnd();
				file.Close();
				if(json.Length > 0)
				{
					object previous = editableObject;
					editableObject = App.SerializablePrefs.Deserialize<SectionPrefs>(json);
					RebuildSectionPrefsDialog();
					ReportChangesFrom(previous);
				}
			}
		};
		
	}

	/// <summary>
	/// Section counterpart of the per-level save. The cast requires editableObject to be a
	/// SectionPrefs.
	/// </summary>
	UnityAction<string> GetOnSaveSectionPrefsQuickPresetCallback(string quickPresetPath)
	{
		return (quickPresetName) => {
			string filepath = quickPresetPath + "/" + quickPresetName + ".json";

			if(File.Exists(filepath))
			{
				App.EditorTools.CheckoutAsset(filepath);
			}

			StreamWriter streamWriter = File.CreateText(filepath);
			SectionPrefs sectionPrefs = (SectionPrefs) editableObject;
			streamWriter.Write(sectionPrefs.Serialize());
			streamWriter.Close();

			App.EditorTools.RefreshAssets();
		};
	}

	/// <summary>
	/// Does nothing when no sub-dialog is open. Otherwise it destroys the sub-dialog, clears the
	/// reference and reactivates this menu's GameObject.
	/// </summary>
	void CloseSubDialog()
	{
		if(subDialog != null)
		{
			Destroy(subDialog);
			subDialog = null;
			gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Reports each field of a loaded preset whose value differs from the previous object's as a
	/// change of the edited object; the rebuilt controls report nothing.
	/// </summary>
	void ReportChangesFrom(object previous)
	{
		// Compares every public field of the new object with the same field on previous, using
		// object.Equals. Value types compare by value, while a List field compares by reference,
		// so a different list instance is reported even when its contents match.
		// FieldInfo.GetValue throws if previous is of an unrelated type.
		foreach(FieldInfo f in editableObject.GetType().GetFields())
			if(!Equals(f.GetValue(previous), f.GetValue(editableObject)))
				OnFieldChanged(editableObject, f.Name, f.GetValue(editableObject), f.GetValue(previous));
	}

	void OnFieldChanged(object obj, string fieldName, object newVal, object oldVal)
	{
		// Every change passes through here; while no callback is set, the call does nothing.
		if(onFieldChangedCallback != null)
			onFieldChangedCallback(obj, fieldName, newVal, oldVal);
	}

	/// <summary>
	/// Returns the current edited object cast to T. After a quick-preset load this is the loaded
	/// object, not the one first passed in. A wrong T throws InvalidCastException.
	/// </summary>
	public T GetEditableObject<T>()
	{
		return (T) editableObject;
	}
}


}
