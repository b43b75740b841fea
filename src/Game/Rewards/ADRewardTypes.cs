/*
 * Defines serializable reward data: each ADReward pairs an ID and points with an item (type,
 * amount, catalog ID) and the conditions for earning it, while ADRewardCatalog is a component
 * holding the list of rewards plus display settings for each reward type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace Game.Rewards
{
	[Serializable]
	public class ADReward
	{
		public int rewardID;
		public int rewardPoints;
		public ADRewardItem rewardItem;
		public ADRewardConditions rewardCondition;
	}

	[Serializable]
	public class ADRewardItem
	{
		public ADRewardType rewardType;
		public int amount;
		public int itemCatalogID;
	}

	[Serializable]
	public class ADRewardConditions
	{
		public ADRewardEventType rewardEvent;
		public int levelCount;
		public int keyCount;
		public int starCount;
		public string roomName;
		public int streakIndex;
		public int friendCount;
		public int propertyValue;
		public int consequtiveDaysPlaying;
		/// <summary>
		/// Hidden from the Unity Inspector, but as a public field on a serializable class it is
		/// still serialized.
		/// </summary>
		[HideInInspector]
		public String annonation;
	}

	public class ADRewardCatalog : MonoBehaviour
	{
		public List<ADRewardDescription> rewardTypeDescriptions;
		public List<ADReward> rewardCatalog;

		[Serializable]
		public class ADRewardDescription {
			public ADRewardType rewardType;
			public bool displayAmount;
			public string rewardName;
			public string rewardNamePlural;
			public GameObject fallbackPackagePrefab;
			public Material fallbackPackageMaterial;
		}
	}

}
