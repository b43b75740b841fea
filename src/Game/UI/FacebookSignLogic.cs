/*
 * Drives a street sign that shows one of three panels: a for-sale panel, a linked profile, or a
 * connect prompt. The choice is recomputed every frame from the attached FacebookUserInfo, the
 * isMainPlayer flag and BackEndController.IsFacebookLinked. SetFBInfo stores the info and copies
 * its picture. Start hooks the info's profile-update callback to Refresh, so SetFBInfo must be
 * called before Start or the hook is never made. A click either starts a connection or opens the
 * gifting dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using App;
using Backend;
using Street;
using Game.Social;

namespace Game.UI {

    public class FacebookSignLogic : MonoBehaviour
    {
        private Collider mouseCollider;
        private FacebookUserInfo fbInfo;

        public Vector3 colliderSizeSmall = new Vector3(1.0f, 0.5f, 0.25f);
        public Vector3 colliderSizeLarge = new Vector3(1.0f, 1.0f, 1.0f);

        public GameObject forSaleGroup;
        public GameObject facebookGroup;
        public GameObject facebookConnectGroup;
        public Image profilePic;
        public Image defaultPic;

        public bool isMainPlayer = false;

        void Awake()
        {
            mouseCollider = GetComponent<Collider>();
            defaultPic.sprite = App.StaticGameData.GetFakeFBPic(0, 0);
        }

        private void Start()
        {
            if(fbInfo != null)
            {
                // Plain assignment replaces any handler already on the info rather than adding to
                // it.
                fbInfo.OnProfileUpdated = Refresh;
            }
        }
        
        void Update () {
            // Shown only when info exists, its ID is -1 and this is not the main player's sign.
            forSaleGroup.SetActive(!(fbInfo == null || fbInfo.ID != -1 || isMainPlayer));
            // Shown only when info exists, its ID is not -1 and the account is linked.
            facebookGroup.SetActive(!(fbInfo == null || fbInfo.ID == -1 || !BackEndController.IsFacebookLinked));
            // The main player's sign uses the small collider size and any other sign uses the
            // large one.
            facebookConnectGroup.SetActive(!BackEndController.IsFacebookLinked && isMainPlayer);

            //resize collider    
            GetComponent<BoxCollider>().size = isMainPlayer ? colliderSizeSmall : colliderSizeLarge;
        }

        /// <summary>
        /// An unlinked main player connects, any other player's sign opens gifting, and a linked
        /// main player's click does nothing.
        /// </summary>
        public void OnSignClicked()        
        {
            //connect
            if(!BackEndController.IsFacebookLinked && isMainPlayer)
            {
                ADConnectionManager.Connect(null);
            }

            //gift
            if (!isMainPlayer) {
                SpawnFriendsGiftingUI();
            }
        }

        public void SpawnFriendsGiftingUI() {
            StreetCameraLogic streetCamera = StreetCameraLogic.Instance;
            // The same camera reference is captured by the close callback, so the overlay it
            // opened is the one it closes.
            if (streetCamera) {
                streetCamera.OnOverlayOpen();
            }

            GiftingManager.SpawnGifitngDialog(
                delegate {
                    if (streetCamera) {
                        streetCamera.OnOverlayClose();
                    }
                },
                null);
        }

        public void SetFBInfo(FacebookUserInfo fbInfo) {
            this.fbInfo = fbInfo;
            // With a null info or an ID of -1 the picture is left as it was.
            if(fbInfo != null && fbInfo.ID != -1)
            {
                profilePic.sprite = fbInfo.profilePic;
            }
        }
        
        void Refresh(){
            SetFBInfo(fbInfo);
        }
        
        void OnFriendsGiftingClose(){
            
        }
    }
}
