/*
 * Shows the player's booster and gift-ticket counts in a small window that fades and slides in,
 * with its item tiles appearing one after another. Awake caches each item's CanvasGroup, fills the
 * labels and subscribes to orientation changes. ShowUp and Hide only build tweeners, and Update
 * advances them every frame. On enable and on each orientation change, the item objects are moved
 * into the slots of either the portrait or the landscape layout, and only that layout's root is
 * left active. RefreshLabels reads the counts from the current progress data each time the window
 * is shown.
 */
#define SOUND_ON
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Events;
using App.UI;
using Util.Tweens;
using Util;

namespace Game.UI
{
	public class VMPlayerInventoryWidget : MonoBehaviour
	{

        public GameObject mainWindow;
        public CanvasGroup mainCanvasGroup;
        /// <summary>
        /// Rest height of the main window, captured whenever a show-up sequence is built; Hide
        /// snaps the window back to it.
        /// </summary>
        private float initialPosY;

        /// <summary>
        /// Per-item appear sequences. Finished entries are set to null rather than removed so the
        /// loop in UpdateItemAnimation keeps its indices, and the list is cleared once none are
        /// left.
        /// </summary>
        private List<Tweener> itemAnims;

        [Serializable]
        public class InventoryLayoutEntry
        {
            public GameObject layoutRoot;
            /// <summary>
            /// Matched to itemGOs by index, so each layout needs at least as many slots as there
            /// are items.
            /// </summary>
            public List<GameObject> itemSlots;
        }

        public InventoryLayoutEntry portraitLayout;
        public InventoryLayoutEntry landscapeLayout;

        public List<GameObject> itemGOs;
        private List<CanvasGroup> itemCanvasGroups;
        public List<TMPro.TMP_Text> itemLabels;
        private float itemInitialPosY;

        private Tweener showUpAnim;
        private Tweener hideAnim;

        private void Awake()
        {
            itemAnims = new List<Tweener>();

            itemCanvasGroups = new List<CanvasGroup>();
            // Only the first item's height is sampled, so every item ends its slide at this same
            // local y.
            itemInitialPosY = itemGOs[0].transform.localPosition.y;
            for (int i = 0; i < itemGOs.Count; i++)
            {
                // Each item must carry a CanvasGroup; index i here lines up with itemGOs and with
                // the order in which ShowUp builds the item tweens.
                itemCanvasGroups.Add(itemGOs[i].GetComponent<CanvasGroup>());
            }

            RefreshLabels();

            UIManager.Instance.OnOrientationChangeCallback += OnOrientationChange;
        }

        public void ShowUp()
        {
            RefreshLabels();
            mainCanvasGroup.alpha = 0.0f;

            // New tweeners are built only when no show-up sequence is pending. The labels and the
            // main alpha are reset above either way.
            if (showUpAnim == null)
            {
                initialPosY = mainWindow.transform.localPosition.y;
        
                for (int i = 0;  i < itemGOs.Count; i++)
                {
                    var itemGO = itemGOs[i];
                    // Staggers the items: item 0 starts at once, and item 3 starts after 3 × 0.05
                    // = 0.15 s.
                    var delayTween = new WaitTweener(i * 0.05f);
                    var itemCanvasGroup = itemCanvasGroups[i];
                    itemCanvasGroup.alpha = 0.0f;

                    var alphaTweener = new FloatTweener(0.0f, 1.5f, (float a) => { itemCanvasGroup.alpha = a; });
                    // Each item rises 0.1 local units into itemInitialPosY over 0.3 s, which is
                    // longer than its 0.2 s fade.
                    var movementTween = new FloatTweener(itemInitialPosY - 0.1f, itemInitialPosY, (float newY) => { itemGO.transform.localPosition = new Vector3(itemGO.transform.localPosition.x, newY, itemGO.transform.localPosition.z); });

                    alphaTweener.SetDuration(0.2f);
                    movementTween.SetDuration(0.3f);

                    // Each item waits its delay, then fades and rises at the same time.
                    var itemAppearTween = new SequenceTweener(delayTween, new MultiTweener(alphaTweener, movementTween));
                    itemAnims.Add(itemAppearTween);
                }

                var waitAlittleBitTweener = new WaitTweener(0.1f);

                var mainAlpha = new FloatTweener(0.0f, 1.0f, (float a) => { mainCanvasGroup.alpha = a; });
                // The window starts 0.5 units below its rest height and reaches it after the 0.1 s
                // wait plus 0.15 s, 0.25 s in total.
                var mainMove = new FloatTweener(initialPosY - 0.5f, initialPosY, (float newY) => { mainWindow.transform.localPosition = new Vector3(mainWindow.transform.localPosition.x, newY, mainWindow.transform.localPosition.z); });
                mainAlpha.SetDuration(0.15f);
                mainMove.SetDuration(0.15f);

                showUpAnim = new SequenceTweener(waitAlittleBitTweener, new MultiTweener(mainAlpha, mainMove));
            }
        }

        void OnEnable()
        {
            // The layout is chosen again on every enable, not only when an orientation event
            // arrives.
            EnableLayout(UsePortraitLayout());
        }

        void OnDestroy()
        {
            UIManager.Instance.OnOrientationChangeCallback -= OnOrientationChange;
        }

        private void OnOrientationChange()
        {
            EnableLayout(UsePortraitLayout());
        }

        private void EnableLayout(bool portrait)
        {
            InventoryLayoutEntry layoutEntry;
            if (portrait)
                layoutEntry = portraitLayout;
            else
                layoutEntry = landscapeLayout;

            for (int i = 0; i < itemGOs.Count; i++)
            {
                var itemGO = itemGOs[i];
                var oldLocalPos = itemGO.transform.localPosition;
                // SetParent with false keeps local values. Writing localPosition back explicitly
                // gives the item the same offset inside its new slot as it had in the old one.
                itemGO.transform.SetParent(layoutEntry.itemSlots[i].transform, false);
                itemGO.transform.localPosition = oldLocalPos;
            }

            // Both roots are switched off before the chosen one is switched on, so exactly one
            // layout is visible whichever was active before.
            landscapeLayout.layoutRoot.SetActive(false);
            portraitLayout.layoutRoot.SetActive(false);
            layoutEntry.layoutRoot.SetActive(true);
        }

        private bool UsePortraitLayout()
        {
            var uiManager = UIManager.Instance;
			DeviceOrientation currentOrientation = uiManager.CurrentOrientation;

            // On mobile, or when UIManager reports DesktopPlatform, only LandscapeLeft and
            // LandscapeRight give landscape, so values such as FaceUp or Unknown fall back to
            // portrait. Elsewhere the test is inverted: Portrait and PortraitUpsideDown return
            // false and every other value returns true.
            if (Application.isMobilePlatform || uiManager.DesktopPlatform)
            {
                if (currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight)
                    return false;
                else
                    return true;
            }
            else
            {
                if (currentOrientation == DeviceOrientation.Portrait || currentOrientation == DeviceOrientation.PortraitUpsideDown)
                    return false;
                else
                    return true;
            }
        }

        public void Hide()
        {
            // A pending show-up is cancelled and the window returned to its rest height, so it
            // cannot write alpha after the fade-out.
            if (showUpAnim != null)
            {
                showUpAnim = null;
                mainWindow.transform.localPosition = new Vector3(mainWindow.transform.localPosition.x, initialPosY, mainWindow.transform.localPosition.z);
            }
            // The fade starts from the current alpha, so a window at 0.6 goes from 0.6 to 0 in
            // 0.15 s without first jumping to full. The tweener returned by SetDuration is the one
            // stored.
            var mainAlpha = new FloatTweener(mainCanvasGroup.alpha, 0.0f, (float a) => { mainCanvasGroup.alpha = a; });
            hideAnim = mainAlpha.SetDuration(0.15f);
        }

        private void Update()
        {
            UpdateWindowAnimation();
            UpdateItemAnimation();
        }

        private void UpdateWindowAnimation()
        {
            // Show-up and hide are advanced independently. Because Hide clears showUpAnim, only
            // the fade runs after Hide.
            if (showUpAnim != null)
            {
                showUpAnim.Update();
                if (showUpAnim.IsDone)
                    showUpAnim = null;
            }

            if (hideAnim != null)
            {
                hideAnim.Update();
                if (hideAnim.IsDone)
                    hideAnim = null;
            }
        }

        private void UpdateItemAnimation()
        {
            if (itemAnims.Count > 0)
            {
                int alive = 0;
                for (int i = 0; i < itemAnims.Count; i++)
                {
                    var animTween = itemAnims[i];
                    if (animTween != null)
                    {
                        // alive counts the entries updated this frame, including one that finishes
                        // now. The list is therefore cleared on the frame after the last entry
                        // ends: if an entry finishes on frame 10, that frame counts 1 and nulls
                        // it, and frame 11 counts 0 and clears.
                        animTween.Update();
                        alive++;
                        if (animTween.IsDone)
                            itemAnims[i] = null;
                    }
                }
                if (alive == 0)
                    itemAnims.Clear();
            }
        }

        private void RefreshLabels()
        {
            var inventoryData = App.StaticGameData.CurrentProgressData.boosterInventory;
            // A booster type missing from the dictionary is shown as 0.
            int numberOfTrainChangers = (inventoryData.ContainsKey(Game.Boosters.Booster.BoosterType.TrainChanger)) ? inventoryData[Game.Boosters.Booster.BoosterType.TrainChanger] : 0;
            int numberOfJokers = (inventoryData.ContainsKey(Game.Boosters.Booster.BoosterType.Joker)) ? inventoryData[Game.Boosters.Booster.BoosterType.Joker] : 0;
            int numberOfSuper = (inventoryData.ContainsKey(Game.Boosters.Booster.BoosterType.Super)) ? inventoryData[Game.Boosters.Booster.BoosterType.Super] : 0;
            int numberOfGiftTickets = App.StaticGameData.CurrentProgressData.GiftTicketsAmount;

            // The label order is fixed: itemLabels[0..3] show train changers, jokers, super and
            // gift tickets, so at least four labels must be assigned.
            int[] content = new int[] { numberOfTrainChangers, numberOfJokers, numberOfSuper, numberOfGiftTickets };
            for (int i = 0; i < content.Length; i++)
            {
                itemLabels[i].text = content[i].ToString();
            }
        }

	}
    
}
