/*
 * Reuses a set of text-label GameObjects instantiated from one prefab under a parent, instead of
 * creating and destroying them. SpawnLabel takes the next inactive label, resets its text, color,
 * transform and parent, and marks it active. DestroyLabel hides a label, moves it back under the
 * pool's parent and frees it for reuse. When every label is active, the pool doubles in size and
 * the spawn is retried. PooledScoreLabel caches the component references and the active flag for
 * each instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Util
{
	public class PooledScoreLabel
	{
		public int poolIdx;
		public GameObject gameObject;
		public TMP_Text textComponent;
		public Transform transform;
		public bool active;
		
		public PooledScoreLabel (int poolIdx, GameObject gameObject, TMP_Text textComponent, Transform rectTransform)
		{
			this.poolIdx = poolIdx;
			this.gameObject = gameObject;
			this.textComponent = textComponent;
			this.transform = rectTransform;
		}
	}

	/// <summary>
	/// A &quot;Score (text) label&quot; is a piece of GUI text that moves up and scales up over time.
	/// </summary>
	public class ScoreLabelPool
	{
		private List<PooledScoreLabel> pool;
		private int lastPoolIdx;
		
		private Transform parentTransform;
		private Object labelPrefab;
		
		public ScoreLabelPool (Object labelPrefab, int capacity, Transform parentTransform)
		{
			this.labelPrefab = labelPrefab;
			this.parentTransform = parentTransform;
			pool = new List<PooledScoreLabel> (capacity);
			AllocateLabels (capacity);
		}
		
		void AllocateLabels (int capacity)
		{
			// The pool only grows: a capacity not above the current count does nothing, and each
			// new label gets a poolIdx equal to its list position.
			if (capacity <= pool.Count)
			{
				return;
			}
			
			int startIdx = pool.Count;
			pool.Capacity = capacity;
			
			for (int i = startIdx; i < capacity; i++)
			{
				GameObject labelGameObject = parentTransform.gameObject.AddPrefabAsChild (labelPrefab, false);
				// New labels start hidden and marked inactive, ready for ActivateLabel.
				labelGameObject.SetActive (false);
				pool.Add (new PooledScoreLabel (i, labelGameObject, labelGameObject.GetComponent <TMP_Text> (), labelGameObject.transform));
			}
		}
		
		public PooledScoreLabel SpawnLabel (string text, Vector3 localPosition, int sortingOrder = 0, Transform alternateParent = null)
		{
			PooledScoreLabel label = GetLabelFromPool ();
			
			if (label != null)
			{
				label.textComponent.text = text;
				label.textComponent.color = Color.white;
		
				// A label spawned under another parent keeps its world rotation; DestroyLabel
				// moves it back under the pool's parent.
				if (alternateParent != null)
				{
					label.transform.SetParent (alternateParent);
				}
				else
				{
					label.transform.rotation = parentTransform.rotation;
				}
		
				label.transform.localPosition = localPosition;
				label.transform.localScale = Vector3.one;
			}
			else
			{
				// Not enough capacity.
				int capacity = Mathf.Max (1, pool.Count * 2);
				// Doubles the size, e.g. from 4 to 8, with a minimum of 1 so an empty pool can
				// grow; the recursive call then finds one of the new labels.
				AllocateLabels (capacity);
				
				// Try to spawn again.
				PooledScoreLabel retLabel = SpawnLabel (text, localPosition, sortingOrder, alternateParent);
				
				if (retLabel != null)
				{
					return retLabel;
				}
			}
			
			return label;
		}
		
		public void DestroyLabel (PooledScoreLabel label)
		{
			label.gameObject.SetActive (false);
		
			if (label.gameObject.transform.parent != parentTransform)
			{
				label.gameObject.transform.SetParent (parentTransform);
			}
		
			label.active = false;
		}
		
		private PooledScoreLabel GetLabelFromPool ()
		{
			for (int i = 0; i < pool.Count; i++)
		    {
		        // Searches round-robin from the label last handed out: with 4 labels and
		        // lastPoolIdx 2, it checks 2, 3, 0, 1.
		        int pIdx = (lastPoolIdx + i) % pool.Count;
		        
		        PooledScoreLabel result = ActivateLabel (pool[pIdx]);
		        
		        if (result != null)
		        {
		            lastPoolIdx = pIdx;
		            return result;
		        }
		    }
		    
		    return null;
		}
		
		private PooledScoreLabel ActivateLabel (PooledScoreLabel label)
		{
			if (!label.active)
			{
				label.active = true;
				label.gameObject.SetActive (true);
				return label;
			}
			
			return null;
		}
	}
}
