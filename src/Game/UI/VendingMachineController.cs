/*
 * Runs an in-game vending machine: it fills slot rows with pooled product models from the shop
 * configuration, lets the player pick a slot through a confirm screen, buys the product, and
 * animates each bought item dropping out and being displayed until the player taps it. Awake
 * builds everything in a fixed order: slot and rotor lists, the package pool, the product models,
 * then lock icons. Selection and purchase flow through selectedItemSlotIndex, and the busy flag
 * blocks new input from the show-up animation or a drop until the last queued item has been
 * displayed and hidden. Dropped items queue in pendingPurchasesForDisplay, and finishing one
 * item's display starts the next. Spring callbacks, item callbacks and the damped shake all feed
 * back into this class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Util;
using Util.Tweens;
using App;
using App.UI;
using App.Purchases;
using Game.Boosters;
using Game.Analytics;
using Object = UnityEngine.Object;

namespace Game.UI
{
    public class VendingMachineController : MonoBehaviour
    {
        /// <summary>
        /// The four prefabs are instantiated or passed on elsewhere; itemLevelLockIconPrefab must
        /// carry a BoosterProgressLockLogic with a lvlLockLabel, because PlaceLocks reads both.
        /// </summary>
        [Header("Prefabs")]
        public Object hcShopLandscapePrefab = null;
        public Object itemLevelLockIconPrefab = null;
        public Object okMessagePrefab = null;
        public Object vmConfirmScreen = null;

        public GameObject canvasObject = null;
        public UnityEngine.UI.Button buyButton = null;
        public UnityEngine.UI.Button backButton = null;
        public GameObject backButtonObject = null;

        /// <summary>
        /// Taken from this object in Awake; ShowUp and Hide play its "ShowUp" and "Hide" states by
        /// name.
        /// </summary>
        private Animator animator = null;
        /// <summary>
        /// show and hide each block repeated calls to their own method until the other one runs, so
        /// ShowUp twice in a row plays the animation once.
        /// </summary>
        private bool show;
        private bool hide;
        /// <summary>
        /// While true, item selection, back presses and shake input are ignored, and the buy and
        /// back buttons are disabled. It is changed only through SetBusyFlag.
        /// </summary>
        private bool busy;
        private bool waitForTap;
        /// <summary>
        /// Frequency and damping for the damped spring in CheckVMShake, which turns the shake
        /// strength into a swing angle that settles back to zero.
        /// </summary>
        private const float vmShakeFreq = 14.0f;
        private const float vmShakeDamp = 0.25f;

        /// <summary>
        /// Spacing between neighbouring products in a row, measured along the rotor spring's base
        /// forward axis; position n sits n times this distance behind the rotor.
        /// </summary>
        public static float DistanceBetweenGoods = 2.0f;
        /// <summary>
        /// Visible products per slot row. A slot configured with more than this, or with -1, gets
        /// one extra hidden model at this index, shrunk to zero scale and parked at the last
        /// visible position.
        /// </summary>
        public static int SlotProductAmountLimit = 4;
        public static float BundleWidth = 2.6f;

        #region Class defs

        /// <summary>
        /// Animates the outline width of one product material between 0 and highlightWidth. Show
        /// and Hide each replace the running tween and start from the current highlightValue, so a
        /// reversal midway does not jump.
        /// </summary>
        public class ProductHighlighter
        {
            private bool showHighlight;
            private bool hideHighlight;
            /// <summary>
            /// Full outline width reached when highlightValue is 1; the material gets
            /// highlightWidth * highlightValue, for example 0.07 * 0.5 = 0.035 halfway.
            /// </summary>
            private float highlightWidth = 0.07f;
            /// <summary>
            /// Normalised highlight amount between 0 and 1 that the tweens drive. OUT_BACK easing
            /// in Show can push it briefly past 1 before it settles.
            /// </summary>
            public float highlightValue;
            private Material material;
            private Tweener tween;
            /// <summary>
            /// Set only when a Hide tween finishes; the controller then drops this highlighter from
            /// purchaseHighlights.
            /// </summary>
            public bool isDone;

            public ProductHighlighter(Material material)
            {
                this.material = material;

                highlightValue = 0.0f;
                isDone = false;
            }

            /// <summary>
            /// Clears isDone so that a highlighter shown again after a hide is not removed by the
            /// controller.
            /// </summary>
            public void Show()
            {
                showHighlight = true;
                isDone = false;

                // Starts from the current value rather than 0, so showing a half-faded highlight
                // continues from where it is.
                tween = new FloatTweener(highlightValue, 1.0f,
                    (float val) =>
                    {
                        highlightValue = val;
                    });

                tween.SetEasingCurve(Tweener.EasingCurve.OUT_BACK);
                tween.SetDuration(0.25f);
            }

            /// <summary>
            /// Does not reset isDone; it becomes true only once this hide tween reports it has
            /// finished.
            /// </summary>
            public void Hide()
            {
                showHighlight = false;

                // Fades out faster than Show fades in: 0.15 s against 0.25 s.
                tween = new FloatTweener(highlightValue, 0.0f,
                    (float val) =>
                    {
                        highlightValue = val;
                    });

                tween.SetDuration(0.15f);
                tween.SetOnFinish(OnHideComplete);
            }

            /// <summary>
            /// Called once per frame by the controller. The material is written only while a tween
            /// is running, so an idle highlighter costs nothing.
            /// </summary>
            public void Update()
            {
                if (tween != null && !tween.IsDone)
                {
                    tween.Update();
                    material.SetFloat("_OutlineWidth", highlightWidth * highlightValue);
                }
            }

            /// <summary>
            /// Hooked as the finish callback of the Hide tween only, which is how the controller
            /// can tell a finished fade-out from a finished fade-in.
            /// </summary>
            private void OnHideComplete()
            {
                isDone = true;
            }
        }

        #endregion

        #region Variable declarations

        // Setup DEV:
        public UnityAction <VendingMachineController> OnVendingMachineEntered = null;
        /// <summary>
        /// Raised from OnHideFinished after OnHideFinishedCallback, mirroring
        /// OnVendingMachineEntered, which ShowUp raises.
        /// </summary>
        public UnityAction<VendingMachineController> OnVendingMachineExited = null;
        public UnityAction OnShowUpFinishedCallback = null;
        public UnityAction OnHideFinishedCallback = null;
        /// <summary>
        /// Invoked with the product when an unlocked, offerable slot is picked; locked slots show
        /// their lock info without calling it.
        /// </summary>
        public UnityAction<ADProduct> OnItemSelectedCallback = null;
        public UnityAction OnBuyPressedCallback = null;
        public UnityAction OnBackPressedCallback = null;

        // Links: 
        public Transform slotTransformRoot = null;
        public Transform rotorRoot = null;
        /// <summary>
        /// Slot transforms in child order; slot index i also indexes shopSlotConfigs[i] and
        /// rotorTransforms[i], so the three lists must stay in the same order.
        /// </summary>
        private List<Transform> slotTransforms;
        private List<Transform> rotorTransforms;

        public TMP_Text label = null;
        public TMP_Text descriptionText = null;
        public TMP_Text price = null;

        private Quaternion baseRotation;
        /// <summary>
        /// Outline highlighters keyed by slot index; finished ones are removed in UpdateAnimations
        /// after the loop over them ends.
        /// </summary>
        private Dictionary <int, ProductHighlighter> purchaseHighlights;
        /// <summary>
        /// Lock widgets keyed by slot index for slots whose product is still progress-locked; an
        /// entry here is what makes OnItemSelected treat a slot as locked.
        /// </summary>
        private Dictionary <int, BoosterProgressLockLogic> lockedSlots;
        /// <summary>
        /// localScale.x of the first model spawned in each slot, handed to the rotor when the row
        /// is pushed so that shrunken spares can grow back to the right size.
        /// </summary>
        private Dictionary <int, float> initialItemScales;
        /// <summary>
        /// Slot the player last picked, or -1 when nothing is selected; it is reset to -1 after a
        /// regular bought item finishes its display.
        /// </summary>
        private int selectedItemSlotIndex;

        // Animation:
        public Transform bottomTransform = null;
        public Transform purchaseRaysTransform = null;
        private Tweener purchaseShowUpTween = null;
        private Tweener purchaseHideTween = null;
        private Tweener raysShowUpTween = null;
        private Tweener raysHideTween = null;

        /// <summary>
        /// Base scales and rotation of the rays effect, captured in Awake because the show and hide
        /// tweens scale it to zero and the update loop keeps spinning it.
        /// </summary>
        private Vector3 purchaseRaysBaseScale;
        private Vector3 purchaseRaysParticlesBaseScale;
        private Quaternion purchaseRaysBaseRotation;

        // Purchased Item related: 
        public GameObject purchasedItemTapZone = null;
        /// <summary>
        /// FIFO of dropped items waiting for their purchase display; only the entry at index 0 is
        /// on show, and the player's tap removes it.
        /// </summary>
        private List <VendingMachineItemObject> pendingPurchasesForDisplay;
        /// <summary>
        /// Items placed as stuck, keyed by the slot index whose position they were spawned from;
        /// entries are removed once their purchase display has hidden.
        /// </summary>
        private Dictionary <int, VendingMachineItemObject> stuckItemObjects;

        // Purchase related: 
        private PurchaseController shopCtrl;
        private DeviceShakeMonitor deviceShakeMonitor;
        /// <summary>
        /// Velocity-like value of the shake spring; shake input only ever raises its magnitude and
        /// keeps its sign.
        /// </summary>
        private float vmShakeStrength;
        /// <summary>
        /// Current swing angle in degrees around the local Z axis, applied to the parent transform
        /// each non-busy frame.
        /// </summary>
        private float vmShakeSwingAngle;

        // SFX:
        private App.FMODManager.ParamEventInstance itemGlowSoundEvent = null;

        // Product spawn:
        VMShopConfig vmShopConfig;
        /// <summary>
        /// Pool of inactive package instances per package prefab; SpawnProductObject takes the
        /// first inactive one.
        /// </summary>
        Dictionary <Object, List <Object>> prespawnedPackages;
        /// <summary>
        /// One extra instance per package prefab, kept outside the pool and handed to the confirm
        /// screen as its preview model.
        /// </summary>
        Dictionary <Object, Object> previewPackages;

        // Back button animation: 
        private float initialBackButtonScale;
        private Tweener backButtonShowUp = null;
        private Tweener backButtonHide = null;

        // Shop Panel:
        public VMShopPanelLogic shopPanelLogic = null;
        private CanvasLogic confirmUI;



        #endregion

        public PurchaseController ShopController { get { return shopCtrl; } }
        
        #region MonoBehaviour callbacks

        /// <summary>
        /// The order matters: shopCtrl and vmShopConfig must exist before the slots are gathered,
        /// the rotor springs must be added before products are placed because positions come from
        /// spring.baseForward, and the pool must be filled before any product is spawned.
        /// </summary>
        public void Awake()
        {
            purchaseHighlights = new Dictionary <int, ProductHighlighter>();
            pendingPurchasesForDisplay = new List <VendingMachineItemObject>();
            stuckItemObjects = new Dictionary <int, VendingMachineItemObject>();
            prespawnedPackages = new Dictionary<Object, List<Object>>();
            previewPackages = new Dictionary<Object, Object>();

            // Component lookups and base transforms are read before anything tweens them, so they
            // hold the authored values.
            animator = GetComponent<Animator>();
            initialBackButtonScale = backButtonObject.transform.localScale.x;
            baseRotation = transform.rotation;
            purchaseRaysBaseRotation = purchaseRaysTransform.localRotation;
            purchaseRaysBaseScale = purchaseRaysTransform.localScale;
            // The rays effect is expected to have its particle object as child 0; both
            // DisplayPendingPurchasedItem and OnPurchasedItemTap rely on that.
            purchaseRaysParticlesBaseScale = purchaseRaysTransform.GetChild(0).localScale;

            SetBusyFlag(false);
            waitForTap = false;
            selectedItemSlotIndex = -1;

            // Cached for the initial setup; several later methods read StaticGameData.VMShopConfig
            // again instead of this field.
            vmShopConfig = StaticGameData.VMShopConfig;

            // The purchase controller is created here and exposed through ShopController; product
            // lookups during setup go through it.
            shopCtrl = new PurchaseController();

            deviceShakeMonitor = new DeviceShakeMonitor();
            // Device shakes reported by the monitor push the swing spring through OnDeviceShake;
            // the monitor itself is advanced in FixedUpdate.
            deviceShakeMonitor.OnShake = OnDeviceShake;

            GatherSlotTransforms();
            GatherRotorTransforms();
            PrespawnPackages();
            PlaceProducts();
            PlaceLocks();

            ClearLabels();
        }

        /// <summary>
        /// Runs after Awake, once progress data is available to recheck locks; the back button and
        /// rays stay inactive until ShowUp and the first purchase bring them in.
        /// </summary>
        public void Start()
        {
            UIManager manager = UIManager.Instance;

            backButtonObject.SetActive(false);
            purchaseRaysTransform.gameObject.SetActive(false);

            RefreshLocks();
        }

        #endregion 

        #region Initial setup

        /// <summary>
        /// Reads shopSlotConfigs[i] for every child i, so the configuration needs at least as many
        /// slot entries as slotTransformRoot has children.
        /// </summary>
        private void GatherSlotTransforms()
        {
            slotTransforms = new List<Transform>();

            for (int i = 0; i < slotTransformRoot.childCount; i++)
            {
                VMShopSlot shopSlotCfg = vmShopConfig.shopSlotConfigs[i];

                Transform child = slotTransformRoot.GetChild(i);
                slotTransforms.Add(child);

                ADProduct adProduct = shopCtrl.GetProductFromID(shopSlotCfg.uniqueProductID);

                // Only slots that hold an offerable product with a non-zero amount get a collider,
                // so empty or filtered slots have no physics shape.
                if (adProduct != null && CanOfferProduct(adProduct) && shopSlotCfg.amount != 0)
                {
                    BoxCollider collider = child.gameObject.AddComponent<BoxCollider>();

                    // Standard collider footprint for a single product row; the depth on Z is 2.3.
                    collider.size = new Vector3(0.9f, 2.7f, 2.3f);

                    if (adProduct != null && adProduct.productType == ADProductType.Bundle)
                    {
                        // Bundles take twice the depth, 4.6 instead of 2.3.
                        collider.size = new Vector3(0.9f, 2.7f, 4.6f);
                    }
                }
            }
        }

        /// <summary>
        /// Every rotor child gets a spring, whose callbacks start an item's drop and release stuck
        /// items. Rotor i belongs to slot i.
        /// </summary>
        private void GatherRotorTransforms()
        {
            rotorTransforms = new List<Transform>();

            for (int i = 0; i < rotorRoot.childCount; i++)
            {
                Transform child = rotorRoot.GetChild(i);
                rotorTransforms.Add(child);

                // Added at runtime, so the rotor prefabs need no spring of their own;
                // GetProductPositionOffsetForSlotPos later reads baseForward from this component.
                VendingMachineSpring spring = child.gameObject.AddComponent<VendingMachineSpring>();
                spring.OnDropOutStartCallback = OnStartItemDrop;
                spring.OnStuckItemUnblock = OnStuckItemUnblock;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each package prefab may appear in only one
        /// item config.
        /// </summary>
        private void PrespawnPackages()
        {
            for (int i = 0; i < vmShopConfig.shopItemConfigs.Count; i++)
            {
                VMShopItem shopItemCfg = vmShopConfig.shopItemConfigs[i];
                List <Object> objectList = new List<Object>();

                // Creates amountToPrespawn + 1 instances: with amountToPrespawn 3, instances 0 to
                // 2 go to the pool and instance 3 becomes the preview copy.
                for (int j = 0; j < shopItemCfg.amountToPrespawn + 1; j++)
                {
                    GameObject obj = (GameObject)Instantiate(shopItemCfg.packagePrefab);
                    obj.transform.parent = this.transform;
                    obj.SetActive(false);

                    // Every instance is parented under the machine and deactivated; inactivity is
                    // what marks a pooled instance as free.
                    if (j != shopItemCfg.amountToPrespawn)
                    {
                        objectList.Add(obj);
                    }
                    else
                    {
                        previewPackages.Add(shopItemCfg.packagePrefab, obj);
                    }
                }

                // An item with amountToPrespawn 0 still gets an entry, but its pool list is empty
                // and only the preview copy exists.
                prespawnedPackages.Add(shopItemCfg.packagePrefab, objectList);
            }
        }
        
        /// <summary>
        /// Spawns models for each offerable slot. The loop index advances for every slot, including
        /// skipped ones, so models land under the matching slot transform.
        /// </summary>
        private void PlaceProducts()
        {
            VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;

            initialItemScales = new Dictionary<int, float>();

            int slotIdx = 0;
            // slotIdx is incremented at the bottom of the loop, and the continue below skips that
            // step, so a missing product shifts every following slot by one.
            foreach (VMShopSlot shopSlotCfg in gameVMShopCfg.shopSlotConfigs)
            {
                if (shopSlotCfg.amount != 0)
                {
                    VMShopItem shopItemCfg = shopCtrl.GetVMShopItemConfigFromID(shopSlotCfg.uniqueProductID);

                    if (shopItemCfg != null)
                    {
                        ADProduct adProduct = shopCtrl.GetProductFromID(shopItemCfg.uniqueProductID);

                        // A slot whose VM item exists but whose product is missing from the
                        // product list is skipped after logging.
                        if (adProduct == null)
                        {
                            Debug.LogError("Vending Machine configuration has a product that's not part of game's product list. Products JSON needs to be reexported from Playfab?");
                            continue;
                        }

                        if (CanOfferProduct(adProduct))
                        {
                            int amount = shopSlotCfg.amount;

                            // -1 means an unlimited supply, shown as a full row.
                            if (amount == -1)
                            {
                                amount = SlotProductAmountLimit;
                            }

                            // Caps the visible count; for example 7 becomes 4, while 2 stays 2.
                            amount = Mathf.Min(amount, SlotProductAmountLimit);

                            // Adds the hidden spare when the supply exceeds the row: 7 or -1 give
                            // 5 models, 4 gives exactly 4, 2 gives 2.
                            if (shopSlotCfg.amount > SlotProductAmountLimit || shopSlotCfg.amount == -1)
                            {
                                amount += 1;
                            }

                            // Each model takes one pooled instance, so the pool for this prefab
                            // must hold at least this many across all slots that use it.
                            for (int i = 0; i < amount; i++)
                            {
                                SpawnProductObject(slotIdx, i, shopItemCfg);
                            }
                        }
                    }
                }

                slotIdx += 1;
            }
        }

        /// <summary>
        /// Filtering applies only when the player already has at least one extra energy slot; then
        /// energy-slot products and bundles that contain one are refused.
        /// </summary>
        private bool CanOfferProduct(ADProduct product)
        {
            // With no extra energy slots every product, including a null one, passes.
            bool result = StaticGameData.CurrentProgressData.ExtraEnergySlots > 0;

            if (result)
            {
                if (product == null || product.productType == ADProductType.EnergySlot)
                {
                    return false;
                }
                else
                if (product.bundleItems != null && product.bundleItems.Count > 0)
                {
                    // A bundle is refused as soon as any of its items resolves to an energy-slot
                    // product.
                    for (int i = 0; i < product.bundleItems.Count; i++)
                    {
                        BundleProductItemEntry itemEntry = product.bundleItems[i];

                        ADProduct itemProduct = shopCtrl.GetProductFromID(itemEntry.itemID);

                        // The lookup result is used without a null check, so every bundle item ID
                        // must exist in the product list.
                        if (itemProduct.uniqueProductID == itemEntry.itemID &&
                            itemProduct.productType == ADProductType.EnergySlot)
                        {
                            return false;
                        }
                    }
                }
            }

            // Reached by any product that is not filtered above.
            return true;
        }

        /// <summary>
        /// Deactivates every child of any slot whose product can no longer be offered; slots
        /// configured with amount 0 resolve to a null product and also end up here.
        /// </summary>
        private void RemoveUnavailableProducts()
        {
            int slotCount = slotTransforms.Count;

            for (int s = 0; s < slotCount; s++)
            {
                ADProduct adProduct = SlotIDToProduct(s);

                // CanOfferProduct depends on the current extra energy slot count, so a purchase
                // that changes it can empty slots that were valid at startup.
                if (CanOfferProduct(adProduct) == false)
                {
                    int objCount = slotTransforms[s].childCount;

                    for (int o = 0; o < objCount; o++)
                    {
                        slotTransforms[s].GetChild(o).gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns at most one stuck item per entry in stuckItemConfigs, using that entry's index as
        /// the slot, and only for products that are not progress-locked.
        /// </summary>
        private void PlaceStuckProducts()
        {
            VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;

            int slotIdx = 0;
            foreach (VMShopSlot shopSlotCfg in gameVMShopCfg.stuckItemConfigs)
            {
                if (shopSlotCfg.amount != 0)
                {
                    bool isLocked = false;

                    int progressLock = 0;

                    ADProduct adProduct = shopCtrl.GetProductFromID(shopSlotCfg.uniqueProductID);
                    // Stuck items are placed only for unlocked products, so locked ones do not
                    // appear jammed in the machine.
                    isLocked = IsProductLocked(adProduct, out progressLock);

                    if (isLocked == false)
                    {
                        VMShopItem shopItemCfg = shopCtrl.GetVMShopItemConfigFromID(shopSlotCfg.uniqueProductID);

                        VendingMachineItemObject productObject = SpawnProductObject(slotIdx, 0, shopItemCfg);
                        // The item is flagged and reparented from the slot to the slot's parent,
                        // so the row push in ActivateProductDrop does not move it along with the
                        // regular products.
                        productObject.stuckItem = true;

                        // The spawn position was set relative to the slot, so the parent changes
                        // first and the pose offset below is then added to the resulting local
                        // position.
                        productObject.transform.parent = slotTransforms[slotIdx].parent;
                        stuckItemObjects.Add(slotIdx, productObject);

                        // Bundles tilt less forward, 5 to 10 degrees, than single items at 20 to
                        // 35, since they are wider.
                        float minRandomRotationFwdDeg = adProduct.productType != ADProductType.Bundle ? 20.0f : 5.0f;
                        float maxRandomRotationFwdDeg = adProduct.productType != ADProductType.Bundle ? 35.0f : 10.0f;
                        float minRandomRotationRightDeg = 20.0f;
                        float maxRandomRotationRightDeg = 35.0f;

                        productObject.transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(minRandomRotationFwdDeg, maxRandomRotationFwdDeg), slotTransforms[slotIdx].forward) *
                                                                Quaternion.AngleAxis(UnityEngine.Random.Range(minRandomRotationRightDeg, maxRandomRotationRightDeg), slotTransforms[slotIdx].right);

                        // Offsets the item 1.5 units along the slot's forward axis and 0.5 units
                        // down from where it spawned.
                        productObject.transform.localPosition += slotTransforms[slotIdx].forward * 1.5f - slotTransforms[slotIdx].up * 0.5f;
                    }
                }

                slotIdx += 1;
            }
        }

        /// <summary>
        /// Builds lockedSlots from scratch and puts a lock icon on every non-empty slot whose
        /// product is offerable but progress-locked.
        /// </summary>
        private void PlaceLocks()
        {
            lockedSlots = new Dictionary<int, BoosterProgressLockLogic>();

            VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;
            ADProductConfig productCfg = StaticGameData.ADProductConfig;

            for (int i = 0; i < gameVMShopCfg.shopSlotConfigs.Count; i++)
            {
                VMShopSlot shopSlotCfg = gameVMShopCfg.shopSlotConfigs[i];

                if (shopSlotCfg.amount == 0)
                {
                    continue;
                }

                // Scans the full product list for the slot's ID; a duplicate ID in that list would
                // make lockedSlots.Add throw on the second match.
                foreach (ADProduct adProduct in productCfg.ADProducts)
                {
                    if (adProduct.uniqueProductID == shopSlotCfg.uniqueProductID)
                    {
                        int progressLock = 0;

                        // CanOfferProduct runs first, so filtered products get no lock icon.
                        if (CanOfferProduct(adProduct) && IsProductLocked(adProduct, out progressLock))
                        {
                            Transform transform = slotTransforms[i];

                            GameObject lockIcon = (GameObject)Instantiate(itemLevelLockIconPrefab);
                            lockIcon.transform.parent = transform;
                            // Fixed local offset of the icon within the slot.
                            lockIcon.transform.localPosition = new Vector3(-1.75f, -1.15f, -0.4f);
                            // The name is the key RefreshLocks later uses with transform.Find to
                            // hide this icon.
                            lockIcon.name = "Lock";

                            BoosterProgressLockLogic lockLogic = lockIcon.GetComponent<BoosterProgressLockLogic>();

                            // Shows the progress index at which the product unlocks, as
                            // IsProductLocked reports it.
                            lockLogic.lvlLockLabel.text = progressLock.ToString();

                            lockedSlots.Add(i, lockLogic);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ever removes locks: slots whose product has become unlocked lose their icon and
        /// their lockedSlots entry. No new lock is ever added here.
        /// </summary>
        private void RefreshLocks()
        {
            VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;
            ADProductConfig productCfg = StaticGameData.ADProductConfig;

            for (int i = 0; i < gameVMShopCfg.shopSlotConfigs.Count; i++)
            {
                VMShopSlot shopSlotCfg = gameVMShopCfg.shopSlotConfigs[i];

                if (shopSlotCfg.amount == 0)
                {
                    continue;
                }

                foreach (ADProduct adProduct in productCfg.ADProducts)
                {
                    if (adProduct.uniqueProductID == shopSlotCfg.uniqueProductID)
                    {
                        int progressLock = 0;

                        // Checking "== false" selects products that are now unlocked, the reverse
                        // of the test in PlaceLocks.
                        if (CanOfferProduct(adProduct) && IsProductLocked(adProduct, out progressLock) == false)
                        {
                            Transform transform = slotTransforms[i];

                            // Finds the icon by the name PlaceLocks gave it; it is hidden rather
                            // than destroyed.
                            Transform lockIcon = transform.Find("Lock");

                            if (lockIcon != null)
                            {
                                lockIcon.gameObject.SetActive(false);
                            }

                            // Removing a key that is not present is harmless, so already unlocked
                            // slots can pass through here on every call.
                            lockedSlots.Remove(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the product is progress-locked and, through the out value, the lock
        /// index it unlocks at; the out value is 0 when it is not locked.
        /// </summary>
        private bool IsProductLocked(ADProduct adProduct, out int levelProgressLockIdx)
        {
            bool result = false;

            levelProgressLockIdx = 0;

            // A bundle is locked if any item is locked, and it reports the highest item lock:
            // items locked at 5 and 8 give 8.
            if (adProduct.bundleItems != null && adProduct.bundleItems.Count > 0)
            {
                int itemLockIdx = 0;
                for (int i = 0; i < adProduct.bundleItems.Count; i++)
                {
                    ADProduct itemProduct = shopCtrl.GetProductFromID(adProduct.bundleItems[i].itemID);

                    // Recursion handles bundles inside bundles; an item locked at index 0 cannot
                    // beat the starting value of 0, so it does not mark the bundle locked.
                    if (IsProductLocked(itemProduct, out itemLockIdx) &&
                        levelProgressLockIdx < itemLockIdx)
                    {
                        levelProgressLockIdx = itemLockIdx; 
                        result = true;
                    }
                }
            }
            else if (adProduct.productType == ADProductType.Cleaner)
            {
                bool isCleanerItemID = false;
                // Only cleaner products map to a booster; an item ID that is not a cleaner leaves
                // the product unlocked.
                Booster.BoosterType cleanerBoosterType = BoosterController.CleanerItemIDToBoosterType(adProduct.itemID, out isCleanerItemID);

                if (isCleanerItemID == true)
                {
                    // The booster controller decides both the locked state and the lock index for
                    // cleaner boosters.
                    result = BoosterController.IsBoosterLevelProgressLocked(cleanerBoosterType, out levelProgressLockIdx);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first inactive pooled instance of the prefab, or null when the prefab has no
        /// pool or every instance is already active.
        /// </summary>
        private GameObject GetPrespawnedPackage(Object prefab)
        {
            if (prespawnedPackages.ContainsKey(prefab))
            {
                List <Object> objList = prespawnedPackages[prefab];

                for (int i = 0; i < objList.Count; i++)
                {
                    GameObject gameObj = (GameObject)objList[i];

                    // Active instances count as in use, so deactivating a model returns it to the
                    // pool.
                    if (!gameObj.activeInHierarchy)
                    {
                        return gameObj;
                    }
                }
            }
            else
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Deactivates every preview copy before returning the one for this prefab, so only one
        /// preview can be shown at a time; it returns null for an unknown prefab.
        /// </summary>
        public GameObject GetPrespawnedPreviewPackage(Object prefab)
        {
            // The returned preview stays inactive here; whoever shows it has to activate it.
            foreach (var kvpPair in previewPackages)
            {
                GameObject obj = (GameObject)kvpPair.Value;
                obj.SetActive(false);
            }

            // Checked after the loop, so even a miss still hides all previews.
            if (previewPackages.ContainsKey(prefab))
            {
                return (GameObject)previewPackages[prefab];
            }

            return null;
        }

        /// <summary>
        /// Takes a pooled instance, wires its drop and display callbacks to this controller, and
        /// places it in the slot at placeInSlot.
        /// </summary>
        private VendingMachineItemObject SpawnProductObject(int slotIdx, int placeInSlot, VMShopItem vmItemConfig)
        {
            ADProduct adProduct = shopCtrl.GetProductFromID(vmItemConfig.uniqueProductID);

            // The pool must have a free instance, because the result is used without a null check.
            GameObject obj = GetPrespawnedPackage(vmItemConfig.packagePrefab);

            // A fresh VendingMachineItemObject is added to the instance here, so a recycled
            // instance would collect a second one.
            VendingMachineItemObject vmItem = obj.AddComponent<VendingMachineItemObject>();
            obj.gameObject.SetActive(true);

            vmItem.vmBottomTransform = bottomTransform;
            // initialSlotIdx is what GatherStuckItemIndicesHitByDrop later uses to find the stuck
            // items below this item.
            vmItem.slotTransform = slotTransforms[slotIdx];
            vmItem.initialSlotIdx = slotIdx;
            vmItem.itemType = adProduct.productType;
            vmItem.OnItemDropFinishedCallback = OnItemDropFinished;
            vmItem.OnPurchaseShowUpFinishedCallback = OnPurchaseShowUpFinish;
            vmItem.OnPurchaseDisplayHideFinishedCallback = OnPurchaseHideFinish;
            vmItem.OnHitOtherItemCallback = OnItemDropHitOtherItem;

            Transform slotTransform = slotTransforms[slotIdx];

            obj.transform.parent = slotTransform;

            SetPackageOutlineWidth(obj, 0.0f);

            int usedPlaceInSlot = placeInSlot;

            // The spare model at index SlotProductAmountLimit shares the last visible position:
            // with a limit of 4, index 4 is placed at position 3.
            if (placeInSlot == VendingMachineController.SlotProductAmountLimit)
            {
                usedPlaceInSlot = placeInSlot - 1;
            }

            obj.transform.localPosition = GetProductPositionOffsetForSlotPos(slotIdx, usedPlaceInSlot);

            // Only the first model spawned in a slot records the scale, so later zero-scaled
            // spares do not overwrite it.
            if (!initialItemScales.ContainsKey(slotIdx))
            {
                initialItemScales.Add(slotIdx, obj.transform.localScale.x);
            }

            // The spare is hidden by zero scale, not deactivated, so the pool still counts it as
            // in use.
            if (placeInSlot == SlotProductAmountLimit)
            {
                obj.transform.localScale = Vector3.zero;
            }

            // Bundles wobble within plus or minus 5 degrees, other products within plus or minus
            // 10 degrees, around the slot's forward axis.
            float minRandomRotation = adProduct.productType == ADProductType.Bundle ? 5.0f : 10.0f;

            // The base rotation is stored before the random tilt is applied below.
            vmItem.SetBaseRotation(vmItem.transform.rotation);

            obj.transform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(minRandomRotation, -minRandomRotation), slotTransform.forward);

            return vmItem; 
        }

        /// <summary>
        /// Looks for the MeshRenderer on the package itself and then on its first child.
        /// </summary>
        private void SetPackageOutlineWidth(GameObject package, float width)
        {
            MeshRenderer meshRenderer = package.GetComponent<MeshRenderer>();

            // Packages whose mesh sits one level down are handled by this fallback; deeper
            // hierarchies are not searched.
            if (meshRenderer == null)
            {
                meshRenderer = package.transform.GetChild(0).GetComponent<MeshRenderer>();
            }

            if (meshRenderer != null)
            {
                meshRenderer.material.SetFloat("_OutlineWidth", 0.0f);
            }
        }

        /// <summary>
        /// Products queue backwards from the rotor along the negated spring forward: with spacing
        /// 2, position 0 is at the rotor and position 3 is 6 units behind it.
        /// </summary>
        private Vector3 GetProductPositionOffsetForSlotPos(int slotIdx, int placeInSlot)
        {
            Transform slotTransform = slotTransforms[slotIdx];
            Transform rotorTransform = rotorTransforms[slotIdx];

            Vector3 product2rotorVec = Vector3.zero;

            // The spring is the one GatherRotorTransforms added, so this depends on that method
            // having already run.
            VendingMachineSpring spring = rotorTransform.GetComponent<VendingMachineSpring>();
            Vector3 forward = spring.baseForward;

            product2rotorVec = -forward * VendingMachineController.DistanceBetweenGoods * placeInSlot;

            return product2rotorVec;
        }

        /// <summary>
        /// Resets the shop panel labels: a "--" price, an empty title, and the translated
        /// select-item prompt.
        /// </summary>
        private void ClearLabels()
        {
            price.text = "--";
            label.text = string.Empty;

            descriptionText.text = StringUtility.Translate("SelectItemVM");
        }

        #endregion

        #region Show | Hide methods

        /// <summary>
        /// RefreshLocks runs on every show-up, so progress made while the machine was closed
        /// unlocks slots before the player sees them.
        /// </summary>
        public void ShowUp()
        {
            if (!show)
            {
                RefreshLocks();

                show = true;
                hide = false;

                // Input stays blocked until OnShowUpFinished clears the flag once the show-up has
                // completed.
                SetBusyFlag(true);

                // The back button is shrunk to zero and deactivated, so ShowBackButton can grow it
                // back from nothing.
                TransformUtility.SetUniformLocalScale(backButtonObject.transform, 0.0f);
                backButtonObject.SetActive(false);

                animator.Play("ShowUp");

                UIManager manager = UIManager.Instance;

                // Notify if anyone's been waiting for us showing up:
                if (OnVendingMachineEntered != null)
                {
                    // Raised right after the animation starts, not when it finishes;
                    // OnShowUpFinishedCallback marks the finish.
                    OnVendingMachineEntered(this);
                }
            }
        }

        /// <summary>
        /// Clears busy at the start of the hide, and the back button shrinks with its own tween in
        /// parallel.
        /// </summary>
        public void Hide()
        {
            if (!hide)
            {
                hide = true;
                show = false;

                SetBusyFlag(false);

                animator.Play("Hide");

                HideBackButton();
            }
        }

        #endregion

        #region Update / Logic

        /// <summary>
        /// The tween and effect state of the whole machine is advanced once per frame here.
        /// </summary>
        public void Update()
        {
            UpdateAnimations();
        }

        /// <summary>
        /// Shake detection runs in the physics step, separately from the per-frame update.
        /// </summary>
        public void FixedUpdate()
        {
            deviceShakeMonitor.FixedUpdate();
        }

        /// <summary>
        /// Advances every active tween; the rays and back button tweens are dropped once done, so a
        /// new Show or Hide simply replaces the field.
        /// </summary>
        private void UpdateAnimations()
        {
            if (purchaseShowUpTween != null)
            {
                purchaseShowUpTween.Update();
            }
                        
            if (purchaseHideTween != null)
            {
                purchaseHideTween.Update();
            }
                        
            if (raysShowUpTween != null)
            {
                raysShowUpTween.Update();
            
                if (raysShowUpTween.IsDone)
                {
                    raysShowUpTween = null;
                }
            }
            
            if (raysHideTween != null)
            {
                raysHideTween.Update();
            
                if (raysHideTween.IsDone)
                {
                    raysHideTween = null;
                }
            }
                        
            if (backButtonShowUp != null)
            {
                backButtonShowUp.Update();
            
                if (backButtonShowUp.IsDone)
                {
                    backButtonShowUp = null;
                }
            }
            
            if (backButtonHide != null)
            {
                backButtonHide.Update();
            
                if (backButtonHide.IsDone)
                {
                    backButtonHide = null;
                }
            }
                        
            if (backButtonHide != null)
            {
                backButtonHide.Update();
            
                if (backButtonHide.IsDone)
                {
                    backButtonHide = null;
                }
            }

            // While the rays are visible they spin 9 degrees per second of level time around their
            // local Z axis, on top of their base rotation.
            if (purchaseRaysTransform.gameObject.activeInHierarchy)
            {
                purchaseRaysTransform.localRotation = purchaseRaysBaseRotation * Quaternion.Euler(0.0f, 0.0f, Time.timeSinceLevelLoad * 9.0f);
            }
            
            // Finished highlighters are collected first and removed after the loop, because
            // removing from a Dictionary while enumerating it throws.
            List<int> markedForDeletion = new List<int>();
            foreach (KeyValuePair <int, ProductHighlighter> kvp in purchaseHighlights)
            {
                ProductHighlighter phgl = kvp.Value;

                phgl.Update();
                if (phgl.isDone)
                {
                    markedForDeletion.Add(kvp.Key);
                }
            }

            foreach (int key in markedForDeletion)
            {
                purchaseHighlights.Remove(key);
            }

            // The swing spring and keyboard shake run only when the machine is idle, so a drop or
            // the show-up is never disturbed by swinging.
            if (!busy)
            {
                CheckVMShake();
            }
        }

        #endregion

        #region Selection methods

        /// <summary>
        /// Picking a slot while busy does nothing. Otherwise it records the selection and opens the
        /// confirm screen, either as lock info or as a purchase offer.
        /// </summary>
        public void OnItemSelected(int itemIndex)
        {
            if (busy)
            {
                return;
            }

            selectedItemSlotIndex = itemIndex;

            ADProduct selectedProduct = SelectedSlotIDToProduct();
            VMShopItem shopItem = SelectedSlotIDToItemConfig();

            bool locked = false;
            
            // A slot counts as locked only through its lockedSlots entry, which RefreshLocks
            // removes once the product unlocks.
            if (lockedSlots.ContainsKey(itemIndex))
            {
                locked = true;
            }
            
            // Empty slots resolve to a null product and filtered products fail the check, so
            // neither opens a screen; the selection index is still updated.
            if (selectedProduct != null && CanOfferProduct(selectedProduct))
            {
                ShowItemConfirmScreen(itemIndex, selectedProduct, shopItem, locked);
            
                // Locked slots show the lock info without notifying listeners of a selection.
                if (!locked)
                {
                    if (OnItemSelectedCallback != null)
                    {
                        OnItemSelectedCallback(selectedProduct);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first VM item config whose ID matches the selected slot's product, or null
        /// when none matches.
        /// </summary>
        private VMShopItem SelectedSlotIDToItemConfig()
        {
            VMShopConfig gameVMConfg = StaticGameData.VMShopConfig;

            string uniqueProductID = gameVMConfg.shopSlotConfigs[selectedItemSlotIndex].uniqueProductID;

            VMShopItem uiCfg = null;

            // A linear search over all item configs; when several share an ID, the first one wins.
            for (int i = 0; i < gameVMConfg.shopItemConfigs.Count; i++)
            {
                VMShopItem vmShopItemCfg = gameVMConfg.shopItemConfigs[i];

                if (vmShopItemCfg.uniqueProductID == uniqueProductID)
                {
                    uiCfg = vmShopItemCfg;
                    break;
                }
            }

            return uiCfg;
        }

        private ADProduct SelectedSlotIDToProduct()
        {
            return SlotIDToProduct(selectedItemSlotIndex);
        }

        /// <summary>
        /// Resolves a slot index to its product in the full product list; slots with amount 0
        /// always yield null.
        /// </summary>
        private ADProduct SlotIDToProduct(int slotID)
        {
            VMShopConfig gameVMConfg = StaticGameData.VMShopConfig;
            ADProductConfig productCfg = StaticGameData.ADProductConfig;

            int amount = gameVMConfg.shopSlotConfigs[slotID].amount;
            string uniqueProductID = gameVMConfg.shopSlotConfigs[slotID].uniqueProductID;

            ADProduct productCfgEntry = null;

            // Amount 0 marks an empty slot, which RemoveUnavailableProducts then treats as
            // unavailable.
            if (amount != 0)
            {
                foreach (ADProduct adProduct in productCfg.ADProducts)
                {
                    if (uniqueProductID == adProduct.uniqueProductID)
                    {
                        productCfgEntry = adProduct;
                        break;
                    }
                }
            }

            return productCfgEntry;
        }

        /// <summary>
        /// Builds the title, description and price text, then opens the shared confirm screen in
        /// either the lock-info or the purchase layout.
        /// </summary>
        private void ShowItemConfirmScreen(int slotIndex, ADProduct selectedProduct, VMShopItem shopItem, bool locked)
        {
            string title = StringUtility.Translate(selectedProduct.title).ToUpper();

            string description = string.Empty;

            if (locked == false)
            {
                description = StringUtility.Translate(selectedProduct.description);
                // Translated descriptions may hold a literal backslash-n, which is turned into a
                // real line break before upper-casing.
                description = description.Replace("\\n", "\n").ToUpper();
            }
            else
            {
                int lockLevel = 0;
                bool isLocked = IsProductLocked(selectedProduct, out lockLevel);
                description = StringUtility.Translate("LockedProductVM", lockLevel).ToUpper();
            }

            // A price of 0 falls back to the hard-currency price, and the same test selects the
            // gems icon further down.
            int price = selectedProduct.price;

            if (price == 0)
            {
                price = selectedProduct.priceHC;
            }

            string displayPrice = price.ToString();

            // The lock widget shakes, and the lock info screen reuses the coins icon with no price
            // and no preview model.
            if (locked)
            {
                // Safe to index here because locked is true only when lockedSlots holds this slot.
                lockedSlots[slotIndex].Shake();

                HideBackButton();

                // ShowBackButtonLinear is passed as the last callback, so the back button that
                // HideBackButton shrinks just before is restored through the confirm screen.
                confirmUI = VMShopConfirmLogic.SpawnVMShopConfirm(title, description, null, VMShopConfirmButtonIcon.Coins, null, VMShopConfirmLayout.LockInfo, OnLockInfoOkPressed, ShowBackButtonLinear);
            }
            else
            {
                // Fetching the preview also hides every other preview copy.
                GameObject package = GetPrespawnedPreviewPackage(shopItem.packagePrefab);

                HideBackButton();

                // Coins when the product has a soft-currency price, gems when it is priced only in
                // hard currency.
                VMShopConfirmButtonIcon buttonIcon = selectedProduct.price != 0 ? VMShopConfirmButtonIcon.Coins : VMShopConfirmButtonIcon.Gems;
                confirmUI = VMShopConfirmLogic.SpawnVMShopConfirm(title, description, displayPrice, buttonIcon, package, VMShopConfirmLayout.PurchaseConfirm, OnShopPurchaseConfirmed, ShowBackButtonLinear);
            }
        }

        /// <summary>
        /// The confirm screen closes only on a successful purchase; a failed attempt keeps it open
        /// behind any currency shop that was spawned.
        /// </summary>
        private void OnShopPurchaseConfirmed()
        {
            // AttemptBuySelected runs first, so the purchase and the drop start before the screen
            // begins to close.
            if (AttemptBuySelected() && confirmUI != null)
            {
                VMShopConfirmLogic confirmLogic = confirmUI.GetCurrentCanvas().GetComponent<VMShopConfirmLogic>();
                confirmLogic.OnBackPressed();
            }
        }

        /// <summary>
        /// Closes the lock info screen through the same back path as the purchase screen.
        /// </summary>
        private void OnLockInfoOkPressed()
        {
            if (confirmUI != null)
            {
                VMShopConfirmLogic confirmLogic = confirmUI.GetCurrentCanvas().GetComponent<VMShopConfirmLogic>();
                confirmLogic.OnBackPressed();
            }
        }

        /// <summary>
        /// Steps the damped spring toward an angle of 0 using this frame's delta time and applies
        /// the resulting angle to the parent's local Z rotation.
        /// </summary>
        private void CheckVMShake()
        {
            // Both the angle and the strength are updated in place through ref.
            DampedSpring.CalcDampedSimpleHarmonicMotion(ref vmShakeSwingAngle, ref vmShakeStrength,
              0.0f, Time.deltaTime, vmShakeFreq, vmShakeDamp);

            // The parent is rotated rather than this transform, so the whole machine rig swings as
            // a unit.
            transform.parent.localRotation = Quaternion.AngleAxis(vmShakeSwingAngle, new Vector3(0.0f, 0.0f, 1.0f));

            // Releasing the 1 key gives the same kind of kick as a device shake, at the full
            // strength of 120.
            if (Input.GetKeyUp(KeyCode.Alpha1))
            {
                float shakeMagnitude = 120.0f;
                if (Mathf.Abs(vmShakeStrength) < Mathf.Abs(shakeMagnitude))
                {
                    // Mathf.Sign returns 1 for 0, so a resting machine kicks in the positive
                    // direction and a swinging one keeps its current direction.
                    vmShakeStrength = Mathf.Abs(shakeMagnitude) * Mathf.Sign(vmShakeStrength);
                }
            }
        }

        /// <summary>
        /// Maps the shake magnitude linearly from the monitor's threshold up to 3 onto a force from
        /// 50 to 120, and raises the spring strength to that force if it is weaker.
        /// </summary>
        private void OnDeviceShake(float shakeMagnitude)
        {
            float maxShake = 3.0f;
            float minShake = deviceShakeMonitor.shakeThreshold;
            float minForce = 50.0f;
            float maxForce = 120.0f;
            // A magnitude halfway between the threshold and 3 gives coeff 0.5 and a force of 85; a
            // magnitude of 3 or more gives 120, and the threshold or less gives 50.
            float coeff = Mathf.Clamp((shakeMagnitude - minShake) / (maxShake - minShake), 0.0f, 1.0f);
            float force = Mathf.Lerp(minForce, maxForce, coeff);

            // A weaker shake never cuts a stronger swing that is already running.
            if (Mathf.Abs(vmShakeStrength) < Mathf.Abs(force))
            {
                vmShakeStrength = Mathf.Abs(force) * Mathf.Sign(vmShakeStrength);
            }
        }

        private void SetHighlights()
        {
            foreach (KeyValuePair <int, ProductHighlighter> kvp in purchaseHighlights)
            {
                if (kvp.Key != selectedItemSlotIndex)
                {
                    kvp.Value.Hide();
                }
            }

            if (!purchaseHighlights.ContainsKey(selectedItemSlotIndex))
            {
                Transform slotTransform = slotTransforms[selectedItemSlotIndex];

                Transform productTransform = slotTransform.GetChild(0);
                MeshRenderer meshRenderer = productTransform.GetComponent<MeshRenderer>();

                if (meshRenderer == null)
                {
                    meshRenderer = productTransform.transform.GetChild(0).GetComponent<MeshRenderer>();
                }

                StaticGameData.FMODManager.TriggerEvent("event:/UI/Generic_Button_Click", false);

                purchaseHighlights.Add(selectedItemSlotIndex, new ProductHighlighter(meshRenderer.material));
                purchaseHighlights[selectedItemSlotIndex].Show();
            }
        }

        /// <summary>
        /// Fades out every highlight, including the selected one; each highlighter removes itself
        /// once its fade finishes.
        /// </summary>
        private void ClearHighlights()
        {
            foreach (KeyValuePair<int, ProductHighlighter> kvp in purchaseHighlights)
            {
                kvp.Value.Hide();
            }
        }

        /// <summary>
        /// Pushes the selected slot's products through its rotor; nothing happens when no slot is
        /// selected.
        /// </summary>
        public void ActivateProductDrop()
        {
            if (selectedItemSlotIndex != -1)
            {
                VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;

                SetBusyFlag(true);
                ClearHighlights();

                VendingMachineSpring rotor = rotorTransforms[selectedItemSlotIndex].GetComponent<VendingMachineSpring>();

                int nextRotorIdx = Mathf.Min(selectedItemSlotIndex + 1, rotorTransforms.Count - 1);
                VendingMachineSpring nextRotor = rotorTransforms[nextRotorIdx].GetComponent<VendingMachineSpring>();

                Transform slot = slotTransforms[selectedItemSlotIndex];
                
                VMShopSlot slotCfg = gameVMShopCfg.shopSlotConfigs[selectedItemSlotIndex];
                int amount = slotCfg.amount;
                ADProduct adProduct = shopCtrl.GetProductFromID(slotCfg.uniqueProductID);

                // Falls back to scale 1 when the slot never spawned a model, so the rotor always
                // gets a usable target scale.
                float initialScale = 1.0f;
                if (initialItemScales.ContainsKey(selectedItemSlotIndex))
                {
                    initialScale = initialItemScales[selectedItemSlotIndex];
                }

                // Walks the slot's children in order, so models keep their queue positions while
                // the rotor pushes them forward.
                for (int i = 0; i < slot.childCount; i++)
                {
                    Transform product = slot.GetChild(i);

                    // Only the first product plays the push sound, so a row of four does not play
                    // four overlapping sounds.
                    bool playSFX = i == 0;

                    // The hidden spare at index SlotProductAmountLimit is pushed with different
                    // flags from the visible models and gets no stuck item.
                    if (i == VendingMachineController.SlotProductAmountLimit)
                    {
                        rotor.PushItem(product, slot, initialScale, false, true, true);
                    }
                    else
                    {
                        rotor.PushItem(product, slot, initialScale, playSFX, false, true);

                        // A stuck item spawned from this slot's index is handed to the rotor for
                        // each visible product it pushes.
                        if (stuckItemObjects.ContainsKey(selectedItemSlotIndex))
                        {
                            rotor.SetStuckItem(stuckItemObjects[selectedItemSlotIndex]);
                        }
                    }

                    // Stops once the index reaches the configured amount; with amount -1, or an
                    // amount above the child count, every child is pushed.
                    if (i == amount)
                    {
                        break;
                    }
                }

            }
        }

        #endregion

        #region Logic methods

        /// <summary>
        /// The UI Button components are disabled rather than the objects, so the buttons stay
        /// visible but stop reacting.
        /// </summary>
        private void SetBusyFlag(bool busy)
        {
            this.busy = busy;

            // The buy and back buttons follow the flag, so they are unusable for the whole drop
            // and display sequence.
            buyButton.enabled = !busy;
            backButton.enabled = !busy;
        }

        /// <summary>
        /// Rotor springs call this when an item reaches the drop-out point; the item falls from
        /// rest, and the stuck items it will pass are worked out right away.
        /// </summary>
        private void OnStartItemDrop(Transform itemTransform)
        {
            VendingMachineItemObject item = itemTransform.GetComponent<VendingMachineItemObject>();
            item.StartDrop(0.0f);

            // The hit list is computed at drop start from the stuck items that exist at that
            // moment.
            item.SetDropHits(GatherStuckItemIndicesHitByDrop(item));

            StaticGameData.FMODManager.TriggerEvent("event:/VM/Item_Drop", false);
        }

        /// <summary>
        /// Items queue for display in the order they land; only the first arrival starts a display,
        /// and later ones wait for OnPurchaseHideFinish.
        /// </summary>
        private void OnItemDropFinished(VendingMachineItemObject droppedItem)
        {
            // Checked before the add: if two items land back to back, the first starts its display
            // and the second waits in the queue.
            bool isEmpty = pendingPurchasesForDisplay.Count == 0 ? true : false;
            pendingPurchasesForDisplay.Add(droppedItem);

            if (isEmpty)
            {
                DisplayPendingPurchasedItem();
            }
        }

        /// <summary>
        /// Shows the item at the head of the queue and grows the rays behind it; the queue must not
        /// be empty, since index 0 is read directly.
        /// </summary>
        public void DisplayPendingPurchasedItem()
        {
            // The head is only shown here; it stays queued until the player taps it.
            VendingMachineItemObject purchasedItemObject = pendingPurchasesForDisplay[0];
            purchasedItemObject.ShowUpForDisplay();

            Vector3 offset = Vector3.zero;
            Vector3 purchasedItemDisplayPosition = VendingMachineItemObject.GetPurchasedItemDisplayPosition(this.gameObject, out offset);

            // Restores the base scales that the previous hide tween shrank to zero, reads the full
            // scale, then zeroes it again so the tween can grow it from nothing.
            purchaseRaysTransform.localScale = purchaseRaysBaseScale;
            purchaseRaysTransform.GetChild(0).localScale = purchaseRaysParticlesBaseScale;
            float initRaysScale = purchaseRaysTransform.localScale.x;
            purchaseRaysTransform.localScale = Vector3.zero;

            purchaseRaysTransform.gameObject.SetActive(true);
            // The rays sit 10 units from the display position along the direction of the returned
            // offset.
            purchaseRaysTransform.position = purchasedItemDisplayPosition + offset.normalized * 10.0f;

            // Waits 0.5 s, then scales the rays up to full size over 0.4 s.
            raysShowUpTween = new MultiTweener(
                new WaitTweener(0.5f),
                new UniformLocalScaleTweener(purchaseRaysTransform, initRaysScale).SetDuration(0.4f)
            );
        }

        /// <summary>
        /// Ends the current display: labels are reset, the item starts hiding, the rays shrink, and
        /// the head entry leaves the queue.
        /// </summary>
        public void OnPurchasedItemTap()
        {
            waitForTap = false;
            ClearLabels();

            // The queue must hold the displayed item, since its head is read without a check.
            VendingMachineItemObject purchasedItemObject = pendingPurchasesForDisplay[0];

            purchasedItemObject.StopPurchaseDisplay();

            // The rays and their particles both shrink to zero over 0.25 s;
            // DisplayPendingPurchasedItem restores both base scales before the next use.
            raysHideTween = new MultiTweener(
                new UniformLocalScaleTweener(purchaseRaysTransform, 0.0f).SetEasingCurve(Tweener.EasingCurve.IN_BACK),
                new UniformLocalScaleTweener(purchaseRaysTransform.GetChild(0), 0.0f)
            );
            raysHideTween.SetDuration(0.25f);

            // The tap zone is disabled at once, so a second tap cannot remove another queue entry.
            purchasedItemTapZone.gameObject.SetActive(false);

            StaticGameData.FMODManager.TriggerEvent("event:/VM/Purchased_Item_Tap", false);

            // Kill embedded AutoUnloadEvent:
            if (itemGlowSoundEvent != null)
            {
                itemGlowSoundEvent.TriggerCue();
            }

            // Removed only after StopPurchaseDisplay, so by the time OnPurchaseHideFinish checks
            // the queue, only items still waiting remain.
            pendingPurchasesForDisplay.RemoveAt(0);
        }

        /// <summary>
        /// Item callback for when the display pop-up is finished: starts the glow loop and opens
        /// the tap zone that leads to OnPurchasedItemTap.
        /// </summary>
        public void OnPurchaseShowUpFinish()
        {
            itemGlowSoundEvent = StaticGameData.FMODManager.GetEvent("event:/VM/Item_Glow");
            if (itemGlowSoundEvent != null)
            {
                itemGlowSoundEvent.Start();
            }

            // waitForTap stays true until OnPurchasedItemTap clears it.
            waitForTap = true;
            purchasedItemTapZone.gameObject.SetActive(true);
        }

        /// <summary>
        /// Item callback for when the display has hidden: the item is retired, then the next queued
        /// item is shown or the machine becomes idle again.
        /// </summary>
        public void OnPurchaseHideFinish(VendingMachineItemObject purchasedItemObject)
        {
            int shopSlot = -1;
            // Stuck items are recognised by reference in stuckItemObjects, since their key is a
            // slot index, not the item.
            foreach (KeyValuePair<int, VendingMachineItemObject> kvp in stuckItemObjects)
            {
                if (kvp.Value == purchasedItemObject)
                {
                    shopSlot = kvp.Key;
                    break;
                }
            }

            // A stuck item only leaves the dictionary, while a regular item is recycled to the
            // back of the selected row.
            if (shopSlot != -1)
            {
                stuckItemObjects.Remove(shopSlot);
            }
            else
            {
                // Parks the item at position 3, the last visible place of a four-product row.
                purchasedItemObject.transform.localPosition = GetProductPositionOffsetForSlotPos(selectedItemSlotIndex, 3);
                selectedItemSlotIndex = -1;
            }

            // Another item has landed meanwhile, so it is shown and the machine stays busy.
            if (pendingPurchasesForDisplay.Count > 0)
            {
                DisplayPendingPurchasedItem();
            }
            else
            {
                // Only the last item in the queue clears busy and hides the rays, which makes the
                // whole chain one busy period.
                SetBusyFlag(false);
                purchaseRaysTransform.gameObject.SetActive(false);
            }

            // A purchase can change which products may be offered, for example an energy slot
            // purchase, so rows that became unavailable are hidden afterwards.
            RemoveUnavailableProducts();
        }

        /// <summary>
        /// Completes ShowUp: the back button pops in and input is unblocked before listeners hear
        /// the show-up has finished.
        /// </summary>
        public void OnShowUpFinished()
        {
            ShowBackButton();
            SetBusyFlag(false);

            if (OnShowUpFinishedCallback != null)
            {
                OnShowUpFinishedCallback();
            }
        }

        /// <summary>
        /// Grows the back button from zero to its authored scale over 0.5 s with an elastic
        /// overshoot.
        /// </summary>
        private void ShowBackButton()
        {
            backButtonObject.gameObject.SetActive(true);
            TransformUtility.SetUniformLocalScale(backButtonObject.transform, 0.0f);

            // The tween scales to initialBackButtonScale times s, so the button returns to the
            // scale read in Awake rather than to 1.
            backButtonShowUp = new FloatTweener(0.0f, 1.0f, (float s) => {
                TransformUtility.SetUniformLocalScale(backButtonObject.transform, initialBackButtonScale * s);
            });
            backButtonShowUp.SetDuration(0.5f);
            backButtonShowUp.SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC);
        }

        /// <summary>
        /// Same as ShowBackButton but quicker, 0.3 s with OUT_BACK easing; used when a confirm
        /// screen hands control back.
        /// </summary>
        private void ShowBackButtonLinear()
        {
            backButtonObject.gameObject.SetActive(true);
            TransformUtility.SetUniformLocalScale(backButtonObject.transform, 0.0f);

            backButtonShowUp = new FloatTweener(0.0f, 1.0f, (float s) => {
                TransformUtility.SetUniformLocalScale(backButtonObject.transform, initialBackButtonScale * s);
            });
            backButtonShowUp.SetDuration(0.3f);
            backButtonShowUp.SetEasingCurve(Tweener.EasingCurve.OUT_BACK);
        }

        /// <summary>
        /// Shrinks the back button over 0.4 s with IN_BACK easing, then deactivates it.
        /// </summary>
        private void HideBackButton()
        {
            backButtonHide = new FloatTweener(1.0f, 0.0f, (float s) => {
                TransformUtility.SetUniformLocalScale(backButtonObject.transform, initialBackButtonScale * s);
            });
            backButtonHide.SetDuration(0.4f);
            backButtonHide.SetEasingCurve(Tweener.EasingCurve.IN_BACK);
            // Deactivating only after the tween finishes lets the shrink play out in full.
            backButtonHide.SetOnFinish(() => { backButtonObject.gameObject.SetActive(false); });
        }

        private void HideBackButtonLinear()
        {
            backButtonHide = new FloatTweener(1.0f, 0.0f, (float s) => {
                TransformUtility.SetUniformLocalScale(backButtonObject.transform, initialBackButtonScale * s);
            });
            backButtonHide.SetDuration(0.4f);
            backButtonHide.SetOnFinish(() => { backButtonObject.gameObject.SetActive(false); });
        }

        /// <summary>
        /// Tells listeners the hide has finished, then reports the exit to anyone listening for it.
        /// </summary>
        public void OnHideFinished()
        {
            if (OnHideFinishedCallback != null)
            {
                OnHideFinishedCallback();
            }

            if (OnVendingMachineExited != null)
            {
                OnVendingMachineExited(this);
            }
        }

        /// <summary>
        /// Returns true only when a slot is selected and the purchase succeeds, in which case the
        /// item drop has already started.
        /// </summary>
        public bool AttemptBuySelected()
        {
            // Listeners are told about the press before the selection is checked, so they hear it
            // even when no slot is selected.
            if (OnBuyPressedCallback != null)
            {
                OnBuyPressedCallback();
            }

            if (selectedItemSlotIndex != -1)
            {
                ADProduct selectedProduct = SlotIDToProduct(selectedItemSlotIndex);

                // The slot index is passed as the purchase key, with the second argument false
                // here and true in FullfillUnblockedStuckProducts.
                var status = shopCtrl.AttemptVMPurchase(selectedItemSlotIndex, false);

                if (status == PurchaseController.PurchaseStatus.Succeeded)
                {
                    if (selectedProduct != null)
                    {
                        AnalyticsManager.Event_VMItemPurchased(selectedProduct.uniqueProductID);
                    }

                    StaticGameData.FMODManager.TriggerEvent("event:/VM/Buy_Button_Click", false);

                    // The stuck-item purchase runs before the drop starts, so it is settled before
                    // the item is knocked loose.
                    FullfillUnblockedStuckProducts(selectedItemSlotIndex);
                    ActivateProductDrop();

                    return true;
                }
                else if (status == PurchaseController.PurchaseStatus.FailedNotEnoughCoins)
                {
                    // Missing coins open the soft-currency shop and missing gems the hard-currency
                    // shop, both over canvasObject; the selection stays for a retry.
                    StoreController.SpawnCurrencyShop(CurrencyShopType.SoftCurrency, canvasObject, null);
                    return false;
                }
                else if (status == PurchaseController.PurchaseStatus.FailedNotEnoughGems)
                {
                    StoreController.SpawnCurrencyShop(CurrencyShopType.HardCurrency, canvasObject, null);
                    return false;
                }
            }

            // Reached with no selection or with any other purchase status.
            return false;
        }

        /// <summary>
        /// A falling item that hits another one passes on its current speed, so the chain keeps its
        /// momentum, and the hit item works out its own stuck items below.
        /// </summary>
        private void OnItemDropHitOtherItem(VendingMachineItemObject fallingItem, VendingMachineItemObject hitItem)
        {
            hitItem.StartDrop(fallingItem.CurrentDropSpeed);

            hitItem.SetDropHits(GatherStuckItemIndicesHitByDrop(hitItem));
        }

        /// <summary>
        /// Spring callback for a stuck item that has been knocked free: it falls from rest and gets
        /// its own hit list, like a normal drop.
        /// </summary>
        private void OnStuckItemUnblock(VendingMachineItemObject unblockedItem)
        {
            unblockedItem.StartDrop(0.0f);

            unblockedItem.SetDropHits(GatherStuckItemIndicesHitByDrop(unblockedItem));
        }

        /// <summary>
        /// If the bought slot has a stuck item, a second purchase attempt is made for that slot
        /// with the flag set to true; its result is not checked.
        /// </summary>
        private void FullfillUnblockedStuckProducts(int slotIdx)
        {
            VMShopConfig gameVMShopCfg = StaticGameData.VMShopConfig;

            if (stuckItemObjects.ContainsKey(slotIdx))
            {
                shopCtrl.AttemptVMPurchase(slotIdx, true);
            }
        }

        /// <summary>
        /// Returns the stuck items at every third slot index after the dropping item's starting
        /// slot.
        /// </summary>
        private List <VendingMachineItemObject> GatherStuckItemIndicesHitByDrop(VendingMachineItemObject droppingItem)
        {
            // The stride is 3: from slot 1 with nine slots this checks slots 4 and 7.
            int slotCount = 3;
            int initSlotIdx = droppingItem.initialSlotIdx;
            List <VendingMachineItemObject> resultList = new List<VendingMachineItemObject>();

            // Starts one stride past the item's own slot, so a stuck item under the same index is
            // never returned.
            for (int i = initSlotIdx + slotCount; i < slotTransforms.Count; i += slotCount)
            {
                if (stuckItemObjects.ContainsKey(i))
                {
                    resultList.Add(stuckItemObjects[i]);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Back presses are ignored while busy; otherwise the disappear sound plays and listeners
        /// decide what closing means.
        /// </summary>
        public void OnBackPressed()
        {
            if (busy)
            {
                return;
            }

            StaticGameData.FMODManager.TriggerEvent("event:/VM/On_Disappear", false);

            if (OnBackPressedCallback != null)
            {
                OnBackPressedCallback();
            }
        }

        #endregion
    }
}
