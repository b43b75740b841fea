/*
 * Animates one vending machine item through a fixed sequence. StartDrop makes it fall and spin
 * each LateUpdate, while FixedUpdate reports overlaps with other listed items through
 * OnHitOtherItemCallback. Once it passes the machine's bottom marker, the drop ends, a show-up
 * tween toward the UI camera is built and OnItemDropFinishedCallback fires. ShowUpForDisplay lets
 * Update play that tween, after which the item bobs in place until StopPurchaseDisplay tweens it
 * off the top of the view. When the hide tween ends, the item is shrunk to zero scale and Reset
 * clears its flags, so it can drop again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Util.Tweens;
using App.Purchases;
using App.UI;
using Util;
using App;

namespace Game.UI 
{
    public class VendingMachineItemObject : MonoBehaviour 
    {
        /// <summary>
        /// Acceleration added to itemDropSpeed per second of frame time, so half a second after
        /// starting from rest the item falls at 80 units per second in local space.
        /// </summary>
        public float DropSpeed = 160f;
        private float itemDropSpeed = 0;
        public Transform vmBottomTransform;
        public Transform slotTransform;
        public bool stuckItem;
        /// <summary>
        /// Items sharing the same initialSlotIdx are never reported as hitting each other.
        /// </summary>
        public int initialSlotIdx;
        public ADProductType itemType;
        /// <summary>
        /// Set by the first StartDrop and cleared only by Reset, so further StartDrop calls are
        /// ignored until the hide sequence has finished.
        /// </summary>
        private bool dropped;
        /// <summary>
        /// True only while falling; it gates both the movement in LateUpdate and the overlap checks
        /// in FixedUpdate.
        /// </summary>
        private bool dropping;
        /// <summary>
        /// The show-up tween built at the end of the drop is only advanced once this has been set
        /// through ShowUpForDisplay.
        /// </summary>
        private bool showUpForDisplay;
        private bool floatDisplay;
        private bool floatDisplayHide;
        /// <summary>
        /// Captured when the show-up ends; the floating tilt is recomputed from it every frame, so
        /// the wobble does not build up.
        /// </summary>
        private Quaternion baseFloatDisplayRot;
        private Tweener purchaseShowUpTween, purchaseHideTween;
        private float displayFloatTime = 0;
        private Quaternion baseRotation;
        private List<VendingMachineItemObject> dropHits;    // reference to the item list from the parent vending machine -- used to detect which other items are landing on this one
        /// <summary>
        /// Upper limit on overlaps read per physics step; overlaps beyond 32 are not returned by
        /// OverlapBoxNonAlloc.
        /// </summary>
        private int CollisionBufferSize = 32;
        private Collider[] collisionBuffer; // buffer used when checking for new item hits while dropping

        public UnityAction<VendingMachineItemObject, VendingMachineItemObject> OnHitOtherItemCallback;
        public UnityAction<VendingMachineItemObject> OnItemDropFinishedCallback;
        public UnityAction OnPurchaseShowUpFinishedCallback;
        public UnityAction<VendingMachineItemObject> OnPurchaseDisplayHideFinishedCallback;

        private void Awake() 
        {
            // init data
            Reset();
        }

        /// <summary>
        /// Returns every stage flag and timer to its starting value and allocates a fresh collision
        /// buffer; the tweens, dropHits, baseRotation and the transform are left as they are.
        /// </summary>
        private void Reset() 
        {
            itemDropSpeed = 0;
            displayFloatTime = 0;
            dropped = false;
            dropping = false;
            showUpForDisplay = false;
            floatDisplay = false;
            floatDisplayHide = false;

            collisionBuffer = new Collider[CollisionBufferSize];
        }

        /// <summary>
        /// initialVelocity seeds the fall speed so the item can start already moving; a call while
        /// dropped is set changes nothing.
        /// </summary>
        public void StartDrop(float initialVelocity = 0) 
        {
            if (!dropped) {
                itemDropSpeed = initialVelocity;
                dropped = true;
                dropping = true;
            }
        }

        public void SetDropHits(List<VendingMachineItemObject> dropHits) 
        {
            this.dropHits = dropHits;
        }

        /// <summary>
        /// Only raises the flag; the tween is created when the drop ends, so calling this earlier
        /// makes Update start the tween as soon as it exists.
        /// </summary>
        public void ShowUpForDisplay() 
        {
            showUpForDisplay = true;
        }

        /// <summary>
        /// The hide target is the top edge of the UI camera's orthographic view (position plus up
        /// times orthoSize, with up turned by the canvas root rotation), pushed 5 units along
        /// forward and another 1.5 up. The item therefore leaves through the top of the view,
        /// easing with IN_BACK and scaling to 1 over 0.45 s.
        /// </summary>
        public void StopPurchaseDisplay() 
        {
            UIManager uiManager = UIManager.Instance;
            Camera uiCamera = uiManager.FindUICameraForLayer(gameObject.layer);
            Quaternion canvasRot = uiManager.GetCanvasRootRotation(uiManager.CurrentOrientation);

            float orthoSize = uiCamera.orthographicSize;
            Vector3 incameraOffset = canvasRot * uiCamera.transform.forward * 5;
            Vector3 finalTopLeftPos = uiCamera.transform.position + (canvasRot * uiCamera.transform.up * orthoSize) + incameraOffset + 
                // move it a touch upward
                (canvasRot * uiCamera.transform.up * 1.5f);

            purchaseHideTween = new MultiTweener(
                new PositionTweener(transform, finalTopLeftPos).SetEasingCurve(Tweener.EasingCurve.IN_BACK),
                new UniformLocalScaleTweener(transform, 1f)
            );
            purchaseHideTween.SetDuration(0.45f);
            purchaseHideTween.SetOnFinish(OnPurchaseHideFinish);

            floatDisplayHide = true;
        }

        /// <summary>
        /// Floating runs before the hide tween in the same frame, and floatDisplay stays true while
        /// hiding, so the bob continues until OnPurchaseHideFinish clears it.
        /// </summary>
        private void Update() 
        {
            if (showUpForDisplay && purchaseShowUpTween != null && !purchaseShowUpTween.IsDone) {
                purchaseShowUpTween.Update();
            }
            if (floatDisplay) {
                UpdateFloatingDisplay();
            }
            if (floatDisplayHide && purchaseHideTween != null && !purchaseHideTween.IsDone) {
				purchaseHideTween.Update();
			}
        }

        private void LateUpdate() 
        {
            if (dropping) {
                UpdateDrop();
            }
        }

        /// <summary>
        /// Overlaps are checked at the physics rate against the position last written by
        /// LateUpdate.
        /// </summary>
        private void FixedUpdate() 
        {
            if (dropping) {
                CheckForItemHitsWhileDropping();
            }
        }

        private void UpdateDrop() 
        {
            itemDropSpeed += Time.deltaTime * DropSpeed;
            
            // update our position based on the vertical drop velocity
            Vector3 dropDelta = new Vector3(0, -itemDropSpeed * Time.deltaTime, 0);
            transform.localPosition += dropDelta;

            // update our rotation
            transform.localRotation *= Quaternion.AngleAxis(Time.deltaTime * 50f, slotTransform.forward);

            // check to see if we're done dropping
            Vector3 dirToSlot = slotTransform.position - transform.position;
            Vector3 dirToBottom = transform.position - vmBottomTransform.position;  // bottom position is the mid-line of the VM

            // While the item lies between the slot and the bottom marker, both vectors point the
            // same way and the dot product is positive. It turns negative once the item crosses to
            // the far side of the marker, or if it starts on the far side of the slot, and that
            // ends the drop.
            if (Vector3.Dot(dirToSlot.normalized, dirToBottom.normalized) < 0) {
                OnItemDropFinish();
            }
        }

        /// <summary>
        /// Nothing is checked while dropHits is null or empty. The probe box is centred on the
        /// transform with no rotation; its half-extents are a quarter of the collider size times
        /// the x scale, which gives a box half the collider's size when the scale is uniform.
        /// </summary>
        private void CheckForItemHitsWhileDropping() 
        {
            if (dropHits != null && dropHits.Count > 0) {
                BoxCollider ourCollider = GetComponent<BoxCollider>();
                int numFound = Physics.OverlapBoxNonAlloc(ourCollider.transform.position, ourCollider.size * ourCollider.gameObject.transform.lossyScale.x * 0.25f, collisionBuffer);

                if (numFound > 0) {
                    for (int i = 0; i < numFound; i++) {
                        Collider result = collisionBuffer[i];

                        // don't trigger for ourselves
                        if (result != ourCollider) {
                            VendingMachineItemObject objectHit = result.gameObject.GetComponent<VendingMachineItemObject>();

                            // if we hit another item being dropped into the box, send a callback to let our parent logic deal with that
                            if (objectHit != null && dropHits.Contains(objectHit) && objectHit.initialSlotIdx != initialSlotIdx &&
                                OnHitOtherItemCallback != null) {
                                OnHitOtherItemCallback(this, objectHit);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateFloatingDisplay() 
        {
            displayFloatTime += Time.deltaTime;
            const float movementRange = 0.004f;
            const float movementSpeed = 1.5f;

            Vector3 floatDelta = transform.localPosition;
            // The sine step is added to the current local position each frame rather than to a
            // fixed base, so the bob is a sum of per-frame steps of at most 0.004 units, with a
            // period of 2π/1.5, about 4.2 s.
            float fYd = Mathf.Sin(displayFloatTime * movementSpeed) * movementRange;
            floatDelta.y += fYd;
            transform.localPosition = floatDelta;

            // At the peak fYd of 0.004, the tilt is 2.8 degrees about forward and 3.2 degrees
            // about up.
            transform.localRotation = baseFloatDisplayRot * Quaternion.AngleAxis(700f * fYd, transform.forward) * Quaternion.AngleAxis(800f * fYd, transform.up);
        }

        /// <summary>
        /// The start point is the bottom edge of the UI camera view, 3 more units below it and 0.3
        /// of the display offset (6 units) forward. The item is turned 180 degrees about the
        /// camera's forward from the rotation given to SetBaseRotation. The tween then eases with
        /// OUT_BACK to the display point, scales by 1.5 and rotates by a fixed offset over 0.7 s.
        /// </summary>
        private void SetUpPurchaseDisplayAnimation() 
        {
            UIManager uiManager = UIManager.Instance;
            Camera uiCamera = uiManager.FindUICameraForLayer(gameObject.layer);
            Quaternion canvasRot = uiManager.GetCanvasRootRotation(uiManager.CurrentOrientation);
            float orthoSize = uiCamera.orthographicSize;

            // find the final destination to animate us to for the purchase display
            Vector3 purchasedItemOffsetFromUICamera;
            Vector3 finalTopLeftPos = GetPurchasedItemDisplayPosition(gameObject, out purchasedItemOffsetFromUICamera);

            // before we start animating, move us to a position that is "behind" the UI camera so that we'll swing upwards
            // toward where we need to be
            transform.position = (uiCamera.transform.position - (canvasRot * uiCamera.transform.up * orthoSize) + 
                (canvasRot * uiCamera.transform.up * -3) +
                purchasedItemOffsetFromUICamera * 0.3f);
            transform.rotation = baseRotation * Quaternion.AngleAxis(180, uiCamera.transform.forward);   // flip us upside down so that we rotate around from the bottom

            // increase scale a bit
            float targetScaleMult = 1.5f;

            // set the rotation offset we'll be tweening toward -- two rotations around orthogonal camera axes
            Quaternion randomRotationOffset = Quaternion.AngleAxis(-180, uiCamera.transform.forward) * Quaternion.AngleAxis(-90, uiCamera.transform.up);

            purchaseShowUpTween = new MultiTweener(
                new PositionTweener(transform, finalTopLeftPos).SetEasingCurve(Tweener.EasingCurve.OUT_BACK),
                new UniformLocalScaleTweener(transform, transform.localScale.x * targetScaleMult),
                new RotationTweener(transform, transform.rotation * randomRotationOffset)
            );
            purchaseShowUpTween.SetDuration(0.7f);
            purchaseShowUpTween.SetOnFinish(OnPurchaseShowUpFinish);
        }

        public void SetBaseRotation(Quaternion baseRotation) 
        {
            this.baseRotation = baseRotation;
        }

        public float CurrentDropSpeed 
        {
            get { return itemDropSpeed; }
        }

        /// <summary>
        /// The show-up tween is built before the callback, so a handler that calls ShowUpForDisplay
        /// finds it ready.
        /// </summary>
        private void OnItemDropFinish() 
        {
            dropping = false;
            
            SetUpPurchaseDisplayAnimation();

            if (OnItemDropFinishedCallback != null) {
                OnItemDropFinishedCallback(this);
            }
        }

        private void OnPurchaseShowUpFinish() 
        {
            floatDisplay = true;
            // Clearing showUpForDisplay stops Update from touching the finished tween.
            showUpForDisplay = false;

            // cache our rotation so that we always float-rotate around it
            baseFloatDisplayRot = transform.localRotation;

            if (OnPurchaseShowUpFinishedCallback != null) {
                OnPurchaseShowUpFinishedCallback();
            }
        }

        private void OnPurchaseHideFinish() 
        {
            floatDisplay = false;
            floatDisplayHide = false;
            // deactivate ourselves so that we can be reused
            transform.localScale = Vector3.zero;
            transform.SetAsLastSibling();
            Reset();

            if (OnPurchaseDisplayHideFinishedCallback != null) {
                OnPurchaseDisplayHideFinishedCallback(this);
            }
        }

        /// <summary>
        /// The display point is 20 units in front of the UI camera for the object's layer, along
        /// its forward turned by the canvas root rotation. offsetFromUICamera returns that same
        /// 20-unit vector so callers can place things relative to the camera.
        /// </summary>
        public static Vector3 GetPurchasedItemDisplayPosition(GameObject itemGO, out Vector3 offsetFromUICamera) 
        {
            UIManager uiManager = UIManager.Instance;
            Camera uiCamera = uiManager.FindUICameraForLayer(itemGO.layer);
            Quaternion canvasRot = uiManager.GetCanvasRootRotation(uiManager.CurrentOrientation);
            float orthoSize = uiCamera.orthographicSize;

            // offset from UI camera center
            Vector3 offsetFromUI = canvasRot * uiCamera.transform.forward * 20;
            Vector3 finalTopLeftPos = (uiCamera.transform.position + offsetFromUI);

            offsetFromUICamera = offsetFromUI;
            return finalTopLeftPos;
        }

    }

}
