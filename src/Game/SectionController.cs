using System.Collections.Generic;
using Util;
using UnityEngine;
using System.Collections;

using static LevelDesigner.LevelCache;

namespace Game {
	public class SectionController : MatchLogicComponent {
		public List<LevelSection> levelSections;
		public LevelSection currentSection;
		public IEnumerator transitionAnimation;

		public SectionController(MatchLogic matchLogic) : base(matchLogic) {
		}

		/// <summary>
		/// Needs at least one section, because the first is indexed directly to become current.
		/// </summary>
		public void Initialize(LevelInfo levelInfo, List<LevelLoaderLogic.Section> sections) {

			levelSections = new List<LevelSection> (sections.Count);
			
			for (int i = 0; i < sections.Count; i++) {
				LevelLoaderLogic.Section section = sections [i];
				// Loaded sections and levelInfo.sections are paired by index, so levelInfo needs
				// at least as many entries.
				SectionInfo levelSectionInfo = levelInfo.sections [i];
				LevelSection levelSection = new LevelSection (this, levelSectionInfo, section, section.sectionPrefs);
				// The profiler timing wraps only each section's own initialization.
				ScriptProfiler.Get().Measure("   levelSection.Initialize");
				levelSection.Initialize ();
				ScriptProfiler.Get().StopMeasure("   levelSection.Initialize");
				levelSections.Add (levelSection);
			}

			//set the first one as current and phase it in...
			OnSectionTransitionFinished(null, levelSections [0]);
		}

		/// <summary>
		/// section0 is null for the first section, and then nothing is phased out.
		/// </summary>
		public void OnSectionTransitionFinished(LevelSection section0, LevelSection section1) {
			if (section0 != null) {
				section0.OnPhaseOut ();
			}
			currentSection = section1;
			section1.OnPhaseIn ();

			//make sure the canvasses are initialized before we acces the gridTransform width and height..
			Canvas.ForceUpdateCanvases();

			//then camera transition animation....
			matchLogic.cameraController.baseRotation	= section1.levelSectionInfo.GetRotation();
			matchLogic.cameraController.basePosition	= section1.levelSectionInfo.GetPosition();

			//set the canvas to the newly phased in section gridTransform 
			matchLogic.textOverlayCanvas.transform.SetParent(section1.gridTransform, false);
			
			//set canvas and layer to the appropriate dimensions
			var worldDimensions = section1.backgroundLayer.GetWorldDimensions();
			
			// The grid and the overlay canvas both get the background layer's world size, so
			// overlay positions line up with the grid.
			section1.gridTransform.sizeDelta =  worldDimensions;	
			matchLogic.textOverlayCanvas.transform.transform.GetComponent<RectTransform>().sizeDelta = worldDimensions;

			matchLogic.textOverlayCanvas.transform.transform.GetComponent<Canvas>().enabled = true;
		}
		
		public void Clear() {
			foreach (var levelSection in levelSections) {
				// Only phased-in sections get OnPhaseOut, but every section gets OnDestroy.
				if (levelSection.phasedIn) {
					levelSection.OnPhaseOut();
				}
				levelSection.OnDestroy();
			}

			levelSections.Clear ();
			currentSection = null;
		} 

		public override void Update() {
			foreach (var levelSection in levelSections) {
				levelSection.Update ();
			}

			if (transitionAnimation != null) {
				// The transition iterator is stepped by hand here, so it advances only while
				// Update runs; its return value is ignored and the field stays set after it ends.
				transitionAnimation.MoveNext ();
			}
		}
		
		public void OnSectionCompleted() {
			int currentSectionIndex = -1;
			for (int i = 0; i < levelSections.Count; i++) {
				if (currentSection == levelSections[i]) {
					currentSectionIndex = i;
				}
			}
			// Does nothing on the last section; if the current one is not in the list the index
			// stays -1 and the first section is chosen.
			if (currentSectionIndex != levelSections.Count - 1) {
				TransitionToSection (levelSections[currentSectionIndex+1]);
			}  

		}
		
		public bool LevelCompleted {
			get {
				if (levelSections.Count == 0) {
					return false;
				}

				var isInitialTutorialLevel = Game.Tutorial.TutorialController.IsLevelInitialGameTutorial(matchLogic.globalLevelIdx);
				// The initial tutorial level counts as complete once moves reach zero, whatever
				// the goals.
				if(isInitialTutorialLevel && matchLogic.trainMovesLeft == 0) {
					return true;
				}

				// Otherwise only the last section with its goals done completes the level.
				return currentSection == levelSections [levelSections.Count - 1] && currentSection.GoalsCompleted;
			}
		}
		
		public void TransitionToSection(LevelSection nextSection) {
			transitionAnimation = AnimateSectionTransition (
				currentSection, 
				nextSection);
		}
		
		IEnumerator AnimateSectionTransition(LevelSection section0, LevelSection section1) {

			//first let's do the camera transition if we need one
			var cameraController = matchLogic.cameraController;
			 
			var camTween = cameraController.GetLinearTweener(
				section0.levelSectionInfo.GetPosition(), 
				section1.levelSectionInfo.GetPosition(), 
				section0.levelSectionInfo.GetRotation(), 
				section1.levelSectionInfo.GetRotation());
			
			// Yields before each tween step, so the first step comes one Update after the
			// transition starts, and OnSectionTransitionFinished runs on the step where IsDone
			// turns true.
			while( !camTween.IsDone ) {
				yield return null;
				
				camTween.Update();
			}
			
			OnSectionTransitionFinished (section0, section1);
		}

		public string GetCurrentLevelStatus()
		{
			string statusMsg1 = string.Empty;

			int sectionCount = levelSections.Count;
			// Single-section levels give null; with no sections the loop finds nothing and an
			// empty string is returned.
			if(sectionCount == 1) {
				return null;
			}

			int index = 0;
			foreach (var levelSection in levelSections)
			{
				if (levelSection == this.currentSection) {

					// E.g. 4 sections with the current one at index 1 gives remainingSections 2,
					// and the message gets 3, counting the current section.
					int remainingSections = sectionCount - (index + 1);

					if(remainingSections == 0) {
						statusMsg1 += StringUtility.Translate("BuyMoreMovesLastSection");
					}
					else 
					{
						statusMsg1 += StringUtility.Translate("BuyMoreMovesSectionsFromEnd",
							remainingSections + 1,
							StringUtility.Translate(remainingSections == 0 ? "BuyMoreMovesSectionSingular" : "BuyMoreMovesSectionPlural"));
					}

					break;
				}
				
				++index;
			}

			return statusMsg1;
		}

		public string GetCurrentSectionStatus()
		{
			return this.currentSection.GetFriendlyStatusString();
		}

		public bool HasSingleSection
		{
			get { return levelSections.Count <= 1; }
		}
	}
}
