/*
 * Walks a serialized list of tutorial nodes one at a time and owns hidden instances of the
 * info-animation prefabs those nodes use. Initialize must run before stepping or looking up
 * animation objects, because it creates the index-keyed dictionary that GetNextActiveNode and
 * GetActiveNodeAnimObject read. Each call to GetNextActiveNode hides the animation object of the
 * node being left, then advances. Cleanup destroys every instance that Initialize created.
 */
using Game.Tutorial;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Game.Boosters;
using Util.Tweens;
using App.UI;
using App.Purchases;

namespace Game.Tutorial
{
	[System.Serializable]
	public class TutorialSequence
	{
		/// <summary>
		/// Index -1 means no node has been taken yet, so no animation object is found for it.
		/// </summary>
		private TutorialNode activeNode;
		private int activeNodeIdx;

		public List<TutorialNode> tutorialNodes;
		public List<TutotrialTrainGenOverrides> trainGenRestrictions;

		private Dictionary<int, GameObject> infoAnimObjectInstances;
		public List<TutorialSlimeGenRestriction> slimeGenRestrictions;

		public TutorialSequence()
		{
			
		}

		public void Initialize()
		{
			activeNodeIdx = -1;
			infoAnimObjectInstances = new Dictionary<int, GameObject>();

			int idx = 0;
			// Instances are keyed by each node's position in tutorialNodes, so a node at index 3
			// gets key 3. Only InfoAnimation nodes get an entry, and each entry starts inactive.
			foreach (TutorialNode node in this.tutorialNodes)
			{
				if (node.tutorialNodeType == TutorialNodeType.InfoAnimation)
				{
					GameObject infoAnimInstance = GameObject.Instantiate(node.infoAnimator);
					infoAnimInstance.gameObject.SetActive(false);
					infoAnimObjectInstances.Add(idx, infoAnimInstance);
				}
				idx++;
			}
		}

		public void Cleanup()
		{
			// Does nothing if Initialize never ran.
			if (infoAnimObjectInstances != null)
			{
				foreach (GameObject obj in infoAnimObjectInstances.Values)
				{
					GameObject.Destroy(obj);
				}
				infoAnimObjectInstances.Clear();
			}
		}

		public TutorialNode GetActiveNode()
		{
			return activeNode;
		}

		public TutorialNode GetNextActiveNode()
		{

			// Only the outgoing object is hidden here; showing the new node's object is left to
			// the caller.
			GameObject prevObj = GetActiveNodeAnimObject();
			if (prevObj != null)
			{
				prevObj.SetActive(false);
			}

			activeNodeIdx++;
			// Once the index passes the end, activeNode keeps its last value, so the final node is
			// returned again.
			if (activeNodeIdx < tutorialNodes.Count)
			{
				activeNode = tutorialNodes[activeNodeIdx];
			}

			return activeNode;
		}

		/// <summary>
		/// Reads the following node without moving the index, and returns null at the end of the
		/// list.
		/// </summary>
		public TutorialNode PeekNextNode()
		{
			int nextIdx = activeNodeIdx + 1;
			if (nextIdx < tutorialNodes.Count)
			{
				return tutorialNodes[nextIdx];
			}
			return null;
		}

		public GameObject GetActiveNodeAnimObject()
		{
			if (infoAnimObjectInstances.ContainsKey(activeNodeIdx))
			{
				return infoAnimObjectInstances[activeNodeIdx];
			}

			return null;
		}
	}
}
