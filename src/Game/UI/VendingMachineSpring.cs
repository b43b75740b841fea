/*
 * Animates the spring that pushes vending machine items. Each PushItem queues a tween that moves
 * an item forward by one goods spacing, or scales it to its original size. While a push runs,
 * Update spins the spring one full turn about its starting right axis over PushDuration. At the
 * halfway point the drop-out item's tween is removed and its transform goes to the drop-out
 * callback. When time is up and all tweens are done, the push-complete callback fires. A stuck
 * item is tilted and jiggled during the push and reported once free.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using Util.Tweens;

namespace Game.UI
{
	public class VendingMachineSpring : MonoBehaviour
	{
		private List<Tweener> pushTweens;
		private bool pushInProgress = false;
		private bool dropStarted = false;
		
		[SerializeField]
		private float PushDuration = 1.0f;
		private float pushProgress = 0.0f;
		private Quaternion baseRotation;
		public Vector3 baseRight;
		public Vector3 baseForward;
		public Vector3 baseUp;

		public UnityAction OnPushCompleteCallback = null;
		public UnityAction<Transform> OnDropOutStartCallback = null;
		public UnityAction<VendingMachineItemObject> OnStuckItemUnblock = null;
		private Transform dropoutTransform = null;
		private Tweener dropoutTween = null;
		private bool triggerCallbacks;
		
		private VendingMachineItemObject stuckItem;
		private Quaternion stuckItemBaseRotation;
		private Vector3 stuckItemBaseLocalPos;

		public void Awake ()
		{
			pushTweens = new List<Tweener>();
			baseRotation = transform.rotation;
			baseRight = transform.right;
			baseForward = transform.forward;
			baseUp = transform.up;
			pushInProgress = false;
		}
		
		/// <summary>
		/// Each call restarts the spin and adds one more tween, so several items can move in one
		/// push. Only the last call with dropOut set is remembered as the drop-out item, and the
		/// last call's triggerCallbacks applies to the whole push.
		/// </summary>
		public void PushItem(Transform itemTransform, Transform slotTransform, float originalItemScale, bool dropOut=false, bool pushInWithScale=false, bool triggerCallbacks=true)
		{
			pushInProgress = true;
			pushProgress = 0;
			dropStarted = false;
			Vector3 offs = baseForward * VendingMachineController.DistanceBetweenGoods;
			
			Tweener t = null;
			if (pushInWithScale)
			{
				t = new UniformLocalScaleTweener(itemTransform, originalItemScale);
			}
			else
			{
				t = new LocalPositionTweener(itemTransform, itemTransform.localPosition + offs);
			}
			
			t.SetDuration(PushDuration);
			pushTweens.Add(t);
			
			if (dropOut)
			{
				dropoutTransform = itemTransform;
				dropoutTween = t;
			}
			
			this.triggerCallbacks = triggerCallbacks;
		}
		
		public void SetStuckItem(VendingMachineItemObject stuckItem)
		{
			this.stuckItem = stuckItem;
			stuckItemBaseRotation =  stuckItem.transform.localRotation;
			stuckItemBaseLocalPos = stuckItem.transform.localPosition;
		}
		
		public void Update ()
		{
			if (pushInProgress)
			{
				pushProgress += Time.deltaTime;
				// t runs from 0 to 1 over PushDuration. With the default 1 s, 0.25 s in gives a 90
				// degree turn.
				float t = Mathf.Clamp(pushProgress / PushDuration, (float)0.0, (float)1.0);
				transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(0, 360, t), baseRight) * baseRotation;
				
				bool tweenersDone = true;
				foreach (Tweener tweener in pushTweens)
				{
					if (!tweener.IsDone)
					{
						tweener.Update();
						tweenersDone = false;
					}
				}
				
				if (tweenersDone)
				{
					// The list is cleared only once every tween has finished.
					pushTweens.Clear();
				}
				
				// Start dropout at the halfway point when the carrier is upside down.
				if (t > 0.5f && !dropStarted)
				{
					dropStarted = true;
					// Removing the drop-out tween stops this spring from moving that item any
					// further. When no item was marked, Remove is given null and changes nothing.
					pushTweens.Remove(dropoutTween);
					if (triggerCallbacks && OnDropOutStartCallback != null)
					{
						OnDropOutStartCallback(dropoutTransform);
					}
					dropoutTransform = null;
					dropoutTween = null;
				}
				
				if (t == 1.0f && tweenersDone)
				{
					pushInProgress = false;
					if (triggerCallbacks && OnPushCompleteCallback != null)
					{
						OnPushCompleteCallback();
					}
				}

				if (stuckItem != null)
				{
					// The stuck item's tilt ramps over t from 0.05 to 0.35. At t 0.2, stuckRot is
					// 0.5, which gives a 2.5 degree tilt. It only moves while a push is in
					// progress, and at stuckRot 1 it is reported as unblocked and released.
					float stuckRot = Mathf.Clamp((t-0.05f) / 0.3f, 0, 1);
					stuckItem.transform.localRotation = Quaternion.AngleAxis(Mathf.Lerp(0, 5, stuckRot), baseForward) * stuckItemBaseRotation;
					stuckItem.transform.localPosition = stuckItemBaseLocalPos + Vector3.Lerp(Vector3.zero, -baseUp*0.2f - -baseUp*0.03f*Mathf.Sin(stuckRot*100), stuckRot);
					
					// Item completely unstuck
					if (stuckRot == 1)
					{
						if (OnStuckItemUnblock != null)
							OnStuckItemUnblock(stuckItem);
						stuckItem = null;
					}
				}
			}
		}
	}
}
