/*
 * Lists the player's neighbours and friends as spawned entries under one container, kept in front
 * of a trailing last child that is never removed. A selection bar is moved under the chosen entry,
 * and the scroll view can snap to it. Selecting an entry that is not a favourite asks, in a yes/no
 * dialog, whether to swap it with the current selection; on yes the two entries swap places and
 * favourite flags, and FriendsManager is told about the swap. If Facebook is not linked yet, the
 * list is rebuilt when the "FriendsManagerLoaded" event fires, and that listener is removed when
 * the dialog disappears. The alpha of the ticket widget is driven by a tweener that Update
 * advances by hand each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Game.Social;

using System;
using System.Collections.Generic;

using Util;

using Backend;
using App;
using App.UI;

using Util.Tweens;

namespace Game.UI
{
    public class GiftingDialogCanvasLogic : PopUpDialogLogic
   {
        public class GiftingDialogModel : CanvasLogic.Model
        {
            public UnityEngine.Events.UnityAction onClickExitCallback;
            public FacebookUserInfo fbInfo;
            public UnityEngine.Events.UnityAction postTransitionCallback;
            public bool initialized;
            public Street.StreetCameraLogic streetCameraLogic;
            public string message;
        }

        public new GiftingDialogModel Model
        {
            get { return (GiftingDialogModel)model; }
        }

        public UnityEngine.Object neigbourEntryPrefab;

        public GameObject neighbourListContainer;
        public GameObject neighbourContainerRoot;

        public Button bgButton;

        public Button exitButton;

        /// <summary>
        /// Faded in and out through showHideTweener, never shown or hidden directly.
        /// </summary>
        public CanvasGroup ticketCanvasGroup;
        public GameObject fbLoginWidget;
        public GameObject friendInviteWidget;

        /// <summary>
        /// Advanced by hand in Update and cleared once done. Starting a new fade replaces any fade
        /// still running.
        /// </summary>
        Tweener showHideTweener;

        public GameObject selectionBar;

        /// <summary>
        /// While true, Update turns off the GraphicRaycaster so no UI element gets clicks, and
        /// OnClickExit returns early.
        /// </summary>
        public bool blockInput;

        /// <summary>
        /// Kept so the yes and no callbacks can destroy the swap confirmation dialog they belong
        /// to.
        /// </summary>
        CanvasLogic swapFriendsDialog;

        /// <summary>
        /// Captured in Awake so the bar gets back its own scale each time it is reparented under a
        /// new entry.
        /// </summary>
        Vector3 initialSelectionBarScale;

        public UnityEngine.UI.ScrollRect scrollRect;

        private void Awake()
        {
            RegisterOnQuitTriggers(OnClickExit, exitButton, bgButton);

            initialSelectionBarScale = selectionBar.transform.localScale;
        }

        void Start()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            InitFriendList();

            // The listener added here is removed in OnPostDissapear.
            if (!Backend.BackEndController.IsFacebookLinked)
                SimpleEventManager.Instance.StartListening("FriendsManagerLoaded", OnFriendsManagerLoaded);
        }

        void InitFriendList()
        {
            // Stops one short of childCount, so every entry is despawned except the trailing last
            // child.
            for (int i = 0; i < neighbourListContainer.transform.childCount - 1; ++i)
            {
                neighbourListContainer.transform.GetChild(i).gameObject.Despawn();
            }
            selectionBar.SetActive(false);

            fbLoginWidget.SetActive(false);
            neighbourContainerRoot.SetActive(true);

            // The invite widget is shown only when Facebook is linked.
            friendInviteWidget.SetActive(Backend.BackEndController.IsFacebookLinked);

            List<FacebookUserInfo> neighbourList = PopulateNeighborhood.Instance.unorderedNeighbourList;
            foreach (FacebookUserInfo fbInfo in neighbourList)
            {
                if (neigbourEntryPrefab)
                {
                    GameObject neighbourEntry = AddFriendEndry(fbInfo);
                }
            }

            if (BackEndController.IsFacebookLinked)
            {
                List<FacebookUserInfo> friendsList = FriendsManager.Instance.allFriends;
                foreach (FacebookUserInfo fbInfo in friendsList)
                {
                    // From the friends list, only entries with a real ID that are not favourites
                    // are added.
                    if (neigbourEntryPrefab && fbInfo.ID != -1 && fbInfo.favourite == false)
                    {
                        GameObject neighbourEntry = AddFriendEndry(fbInfo);
                    }
                }
            }

            if(PopulateNeighborhood.Instance)
            {
                int selectedFriend = PopulateNeighborhood.Instance.GetSelectedFriend();
                // A selected index of -1 means nothing is stored, so the first entry is selected.
                Transform selectedFriendTransform = (selectedFriend != -1) ? neighbourListContainer.transform.GetChild(selectedFriend) : neighbourListContainer.transform.GetChild(0);
                // Runs after 0.1 seconds and snaps the scroll view to the chosen entry.
                StartCoroutine(UpdateSelection(selectedFriendTransform, 0.1f));
            }

            UpdateLayers(neighbourListContainer);
            blockInput = false;
        }

        GameObject AddFriendEndry(FacebookUserInfo friend)
        {
            GameObject neighbourEntry = gameObject.SpawnUIElementAsChild(neigbourEntryPrefab, neighbourListContainer);
            // With the new entry already counted, childCount - 2 puts it just before the trailing
            // child. For example, with 4 children (3 entries plus the trailing one), the new entry
            // goes to index 3, ahead of the trailing one at index 4.
            neighbourEntry.transform.SetSiblingIndex(neighbourListContainer.transform.childCount - 2);
            NeighbourEntryLogic neighbourEntryLogic = neighbourEntry.GetComponent<NeighbourEntryLogic>();
            neighbourEntryLogic.Initialize(friend, this, OnFriendSelect, Model.streetCameraLogic);

            return neighbourEntry;
        }

        /// <summary>
        /// Sibling index of the selected entry, set by PerfromUpdateSelection and moved by the
        /// arrow keys.
        /// </summary>
        int selectedIndex;

        public override void Update()
        {
            base.Update();

            if (Input.GetKey(KeyCode.I) && neighbourListContainer.transform.childCount == 0)
                Initialize();

            if (showHideTweener != null)
            {
                if(!showHideTweener.IsDone)
                    showHideTweener.Update();
                else
                    showHideTweener = null;
            }

            if(Input.GetKeyUp(KeyCode.UpArrow) && selectedIndex > 0)
            {
                // selectedIndex stays between the first entry and the last entry before the trailing child.
                UpdateSelection(neighbourListContainer.transform.GetChild(--selectedIndex), true);
            }

            // childCount - 2 is the index of the last entry before the trailing child, so Down
            // stops there.
            if (Input.GetKeyUp(KeyCode.DownArrow) && selectedIndex < neighbourListContainer.transform.childCount - 2)
            {
                UpdateSelection(neighbourListContainer.transform.GetChild(++selectedIndex), true);
            }

            GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = !blockInput;
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Settings_Dialog");
            DisplayTicketWidget(true);
        }

        public void DisplayTicketWidget(bool isVisible)
        {
            // Fades the ticket widget alpha from 0 to 1 when showing, or from 1 to 0 when hiding,
            // over 0.2 seconds.
            showHideTweener = new FloatTweener(isVisible ? 0.0f : 1.0f, isVisible ? 1.0f : 0.0f, val => ticketCanvasGroup.alpha = val).SetDuration(0.2f);
        }

        public void FlashHideTicketWidget()
        {
           // Fades the widget out and back in over one second in total, with a bouncing ease, and
           // leaves it fully visible at the end.
           showHideTweener = new SequenceTweener(
                new FloatTweener(1.0f, 0.0f,       val => ticketCanvasGroup.alpha = val),
                new FloatTweener(0.0f, 1.0f,       val => ticketCanvasGroup.alpha = val))
                .SetDuration(1)
                .SetEasingCurve(Tweener.EasingCurve.OUT_BOUNCE);
        }

        protected override void OnPostDissapear()
        {
            SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", OnFriendsManagerLoaded);
            if (Model.postTransitionCallback != null)
                Model.postTransitionCallback();
        }

        public void OnClickExit()
        {
            if (blockInput)
                return;

            DiscardDialog();
            Statistics.PlayerStatsController.Get().OnGiftingScreenExited();
        }

        public void DiscardDialog()
        {
            DisplayTicketWidget(false);
            // The exit callback runs in OnPostDissapear, after the closing transition ends.
            Model.postTransitionCallback = Model.onClickExitCallback;
            CloseDialog();
        }

        public void OnFriendSelect(NeighbourEntryLogic selectedEntry)
        {
            // An ID of -1 or a favourite can be selected at once. Any other friend first needs a
            // confirmed swap.
            if (selectedEntry.fbInfo.ID == -1 || selectedEntry.fbInfo.favourite == true)
            {
                UpdateSelection(selectedEntry.transform);

                if (PopulateNeighborhood.Instance)
                {
                    // At this point the selection bar's parent is the entry just selected, so its
                    // sibling index is the index sent to CenterOnFriend.
                    NeighbourEntryLogic currentSelectedEntry = selectionBar.transform.parent.GetComponent<NeighbourEntryLogic>();
                    Transform newSelection = currentSelectedEntry.transform;
                    int transformIndex = newSelection.GetSiblingIndex();
                    PopulateNeighborhood.Instance.CenterOnFriend(transformIndex);
                }
            }
            else
            {
                // Captured when the dialog opens. The yes callback swaps this entry with the
                // clicked one.
                NeighbourEntryLogic currentEntry = selectionBar.transform.parent.GetComponent<NeighbourEntryLogic>();

                UnityEngine.Events.UnityAction yesCallback = delegate
                {
                    int currentIndex = currentEntry.transform.GetSiblingIndex();
                    int selectedIndex = selectedEntry.transform.GetSiblingIndex();
                    // Swaps the two entries' positions in the list by exchanging their sibling
                    // indices.
                    selectedEntry.transform.SetSiblingIndex(currentIndex);
                    currentEntry.transform.SetSiblingIndex(selectedIndex);

                    selectedEntry.fbInfo.favourite = true;
                    currentEntry.fbInfo.favourite = false;


                    UpdateSelection(selectedEntry.transform);

                    FriendsManager fMan = FriendsManager.Instance;
                    StartCoroutine(fMan.SwapNeighbours(currentEntry.fbInfo, selectedEntry.fbInfo));

                    UIManager.Instance.DestroyCanvas(swapFriendsDialog);
                };

                UnityEngine.Events.UnityAction noCallback = delegate
                {
                    UIManager.Instance.DestroyCanvas(swapFriendsDialog);
                };

                swapFriendsDialog = UIManager.SpawnYesNoDialog(StringUtility.Translate("GiftingSwapFriends", currentEntry.fbInfo.firstName, selectedEntry.fbInfo.firstName),  YesNoExtraInfoType.None, yesCallback, noCallback);
            }
        }

        public void SnapTo(Transform target)
        {
            // Forces layout to update first so the world positions read below are current.
            Canvas.ForceUpdateCanvases();

            RectTransform content = neighbourListContainer.GetComponent<RectTransform>();

            // Moves the content by the offset between the container origin and a point half a unit
            // along the target's up axis, both in scroll rect space, so that point lines up with
            // the scroll rect's origin.
            content.anchoredPosition =
            (Vector2)scrollRect.transform.InverseTransformPoint(neighbourListContainer.transform.position)
            - (Vector2)scrollRect.transform.InverseTransformPoint(target.position + target.up * 0.5f);

            // Horizontal offset is zeroed so snapping scrolls only vertically.
            content.anchoredPosition = new Vector2(0, content.anchoredPosition.y);
        }

        IEnumerator UpdateSelection(Transform toSelect, float delay)
        {
            yield return new WaitForSeconds(delay);
            PerfromUpdateSelection(toSelect, true);
        }

        void UpdateSelection(Transform toSelect, bool snap = false)
        {
            PerfromUpdateSelection(toSelect, snap);
        }

        void PerfromUpdateSelection(Transform toSelect, bool snap)
        {
            selectionBar.SetActive(true);
            selectedIndex = toSelect.GetSiblingIndex();
            selectionBar.transform.SetParent(toSelect);
            // As the first child under the entry, the bar is drawn behind the entry's other
            // graphics.
            selectionBar.transform.SetSiblingIndex(0);
            // SetParent keeps the world transform, so the local position, rotation and scale are
            // reset to sit the bar exactly on the entry.
            selectionBar.transform.localPosition = Vector3.zero;
            selectionBar.transform.localRotation = Quaternion.identity;
            selectionBar.transform.localScale = initialSelectionBarScale;

            if (snap)
                SnapTo(toSelect);
        }

        private void OnFriendsManagerLoaded()
        {
            InitFriendList();
        }
    }
}
