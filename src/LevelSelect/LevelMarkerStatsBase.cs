/*
 * Shows a level marker's stars and key, or hands the star display to a spawned animation child.
 * Initialize first despawns any earlier animated child, so repeated calls do not stack animations.
 * It then sets the stars and key from the marker and keeps the marker.
 */
namespace LevelSelect
{
	using UnityEngine;
	using System.Collections.Generic;

	public class LevelMarkerStatsBase : MonoBehaviour
	{
		public List<SpriteRenderer> starObjs;
		public Sprite coloredStarSprite;
		public GameObject keyObject;

		LevelMarkerLogic levelMarker;


		public virtual void Initialize(LevelMarkerLogic levelMarker, int starsNumber, bool animated = false)
		{
			DespawnAnimatedStats();

			bool hasKey = levelMarker.keyObtained;
			int globalLevelIdx = levelMarker.globalLevelIdx;
			// Stars show only for a scored level other than global index 0. They stay hidden in
			// the animated case, where a LevelMarkerStatsAnimation child gets the star count
			// instead.
			bool shouldShowStars = levelMarker.score > 0 && levelMarker.globalLevelIdx != 0 && !animated;

			foreach (var o in starObjs)
			{
				o.gameObject.SetActive(shouldShowStars);
			}
			// Colors no more stars than there are renderers: 5 stars with 3 renderers colors all
			// 3.
			for (int i = 0; i < Mathf.Min(starsNumber, starObjs.Count); i++)
			{
				starObjs[i].sprite = coloredStarSprite;
			}

			keyObject.SetActive(hasKey);
			this.levelMarker = levelMarker;

			if (animated)
			{
				var prefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.LevelButtonStats];
				var go = this.gameObject.SpawnUIElementAsChild(prefab, this.gameObject, false);
				var animator = go.GetComponent<LevelMarkerStatsAnimation>();
				animator.Initialize(levelMarker, starsNumber);
			}
		}

		void DespawnAnimatedStats()
		{
			var animator = this.GetComponentInChildren<LevelMarkerStatsAnimation>();
			if (animator != null)
			{
				animator.gameObject.Despawn();
			}
		}

		void Start()
		{
		}

		void Update()
		{
		}
	}
}
