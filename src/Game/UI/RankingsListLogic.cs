using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using App;
using Backend;
using Game.Social;

namespace Game.UI
{
	/// <summary>
	/// Builds the level's ladder: the top three scores from the friends list plus the player, with
	/// a spacer before the player when they fall outside the top three.
	/// </summary>
	public class RankingsListLogic : MonoBehaviour
	{
		public UnityEngine.Object rankingsListEntryPrefab;
		public UnityEngine.Object rankingsListSpacerPrefab;
		
		public void Initialize(SectionController sectionController, GlobalPerLevelMetaData levelMetaPrefs, int globalLevelIndex)
		{
			LevelProgressData lpd = App.StaticGameData.GetLevelProgressData(globalLevelIndex);
			List<RankingsListEntryLogic> entryLogics = new List<RankingsListEntryLogic>();
			RankingsListEntryLogic playerProgressLogic = null;
			
			// Show Neighbour Rankings (Updated)
			if (BackEndController.IsFacebookLinked && lpd != null)
			{
				List<LevelProgressData.RealScoreData> rankedScores = new List<LevelProgressData.RealScoreData>();
				LevelProgressData.RealScoreData playerScore = new LevelProgressData.RealScoreData();

				// sort real high scores ladder list from highest (stars) to lowest (stars)
				var sortedRealHighScores = lpd.realHighScores.OrderByDescending(t => t.score).ToList();
				
				// assign real hight scores ladder to rankedScores list
				rankedScores = sortedRealHighScores.Take(3).ToList();
				
				// Assign playerscore details
				playerScore.playfabID = FriendsManager.Instance.playerFbInfo.playfabId;
				playerScore.score = lpd.score;
				playerScore.stars = lpd.numStars;

				// the player's place on the ladder: one more than the number of higher ladder scores
				int playerIndex = sortedRealHighScores.Count(t => t.score > playerScore.score) + 1;

				if (playerScore.score > 0)
				{
					// A player with no score on this level is left off the ladder.
					rankedScores.Add(playerScore); // Add player score
					rankedScores.Sort( (a,b) => b.score.CompareTo(a.score)); // Sort Descending
				}
				

				// Spawn high score ladder
				foreach (var score in rankedScores)
				{
					GameObject rankingListEntryObject = gameObject.SpawnUIElementAsChild(rankingsListEntryPrefab);
					RankingsListEntryLogic rankingsListEntryLogic = rankingListEntryObject.GetComponent<RankingsListEntryLogic>();
					
					// Any non-player ID missing from the neighbours map throws here.
					FacebookUserInfo fbInfo = (playerScore.playfabID == score.playfabID) ? FriendsManager.Instance.playerFbInfo : FriendsManager.Instance.neighbours[score.playfabID];
					string name = (playerScore.playfabID == score.playfabID) ? StringUtility.Translate("RankingYou") : fbInfo.FullName;
					rankingsListEntryLogic.Initialize(fbInfo.profilePic, name, score.score, score.stars);
					
					entryLogics.Add(rankingsListEntryLogic);
					
					if (playerScore.playfabID == score.playfabID)
					{
						playerProgressLogic = rankingsListEntryLogic;
					}
				}

				// Register number of real highscores initalialized before DestroyImmediates
				// Start again and if we find a score not already initalized, we DestroyImmediate
				int InitalizedScoreLength = 0; 
				for(int i = 0; i < entryLogics.Count; i++)
				{
					RankingsListEntryLogic logic = entryLogics[i];
					// Keeps the first three rows and the player's row; other rows are despawned.
					if (i < 3 || logic == playerProgressLogic)
					{
						InitalizedScoreLength++;
						
						logic.transform.SetParent(gameObject.transform, false);
						// Set ladder number to position player against neighbours
						if (i < 3)
						{
							logic.SetRankingNumber(i+1);
						} 
						else
						{
							logic.SetRankingNumber(playerIndex);
						}	
					}
					else 
					{
						logic.gameObject.Despawn();
					}
				}
				
				
            // Four rows means the player sits below the top three, so a spacer goes just before
            // the last row.
            if (InitalizedScoreLength >= 4)
            {
					GameObject entryObject = gameObject.SpawnUIElementAsChild(rankingsListSpacerPrefab);
					entryObject.transform.SetSiblingIndex(InitalizedScoreLength-1);
				}
			}
		}
		
		// Use this for initialization
		void Start()
		{
		
		}
		
		// Update is called once per frame
		void Update()
		{
		
		}
	}
}
