/*
 * Builds the decorator panels: one row of item buttons for each house part (doors, ornaments,
 * windows, walls with roofs, colors, flags), made from the item catalog and the player's progress
 * data. Start loads the button prefabs and catalog, then GenerateDecoratorPanels fills the rows in
 * a fixed order: owned items, then purchaseable, then locked, then one mystery button per row, and
 * finally pushes the counts to the tabs. Each row is laid out by chaining positions: a per-row
 * "previous button" field and a per-row counter carry over between these passes.
 * RegenerateDecoratorPanels destroys every button and resets that state before building again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.UI;
using Game.Rewards;

/// <summary>
/// Kept as a static singleton so other code can call RegenerateDecoratorPanels through Instance.
/// </summary>
public class DecoratorPopulate : MonoBehaviour
{

    /// <summary>
    /// Spacing added to the previous button's local position to place the next button in the same
    /// row.
    /// </summary>
    static public Vector3 buttonOffset = new Vector3(0.593f, 0,0);
    /// <summary>
    /// Overwritten in Start with the plain decorator button prefab's local scale.
    /// </summary>
    static public Vector3 buttonScale = new Vector3(0.15f, 0.15f, 0.15f);
    /// <summary>
    /// Overwritten in Start with the plain decorator button prefab's local position.
    /// </summary>
    static public Vector3 buttonInitialPos = Vector3.zero;

    /// <summary>
    /// Parent transforms for each row; new buttons are parented here with
    /// SetParent(worldPositionStays: false). Roof buttons also go under Decorator_Walls.
    /// </summary>
    public Transform Decorator_Doors;
    public Transform Decorator_Ornaments;
    public Transform Decorator_Windows;
    public Transform Decorator_Walls;
    public Transform Decorator_Colors;
    public Transform Decorator_Flags;
    /// <summary>
    /// Not read by the code in this file.
    /// </summary>
    public PopulateNeighborhood populateNeighborhood;
    /// <summary>
    /// Tab transforms; each must carry a UITab, whose numItems is set by TabSetNumItems.
    /// </summary>
    public Transform Tab_Walls;
    public Transform Tab_Doors;
    public Transform Tab_Ornaments;
    public Transform Tab_Windows;
    public Transform Tab_Colors;
    public Transform Tab_Flags;


    /// <summary>
    /// Decorator prefabs serve doors, ornaments, windows, walls, roofs and flags; color prefabs
    /// serve only the color row. Each prefab must have a child at index 0 with a MeshRenderer,
    /// which becomes the item preview.
    /// </summary>
    private GameObject decoratorButtonPrefab;
    private GameObject decoratorLOCKEDButtonPrefab;
    private GameObject decoratorMYSTERYButtonPrefab;
    private GameObject decoratorPURCHASEButtonPrefab;
    /// <summary>
    /// The color prefabs' child at index 0 must also carry a ColorButtonBehavior for owned,
    /// purchaseable and locked colors.
    /// </summary>
    private GameObject colorButtonPrefab;
    private GameObject colorLOCKEDButtonPrefab;
    private GameObject colorMYSTERYButtonPrefab;
    private GameObject colorPURCHASEButtonPrefab;

    /// <summary>
    /// Running button counts per row. They hold the zero-based index for the next button, feed
    /// RefreshNewRibbon, choose the mystery item, and end up in the tab counts. Walls and roofs
    /// have separate counters but share one row.
    /// </summary>
    private int numWalls = 0;
    private int numRoofs = 0;
    private int numDoors = 0;
    private int numOrnaments = 0;
    private int numWindows = 0;
    private int numColors = 0;
    private int numFlags = 0;

    /// <summary>
    /// Last button placed in each row, used to position the next one. Walls and roofs share one
    /// field, so roof buttons continue the same row after wall buttons.
    /// </summary>
    private GameObject previousDoorButton = null;
    private GameObject previousOrnamentButton = null;
    private GameObject previousWindowButton = null;
    private GameObject previousWallOrRoofButton = null;
    private GameObject previousColorButton = null;
    private GameObject previousFlagButton = null;

    /// <summary>
    /// Catalog keyed by item ID. It is filled in Start before any button is built, and IDs missing
    /// from it are skipped.
    /// </summary>
    private Dictionary<int, ADItemCatalog.ADItemData> itemDictionary;

    /// <summary>
    /// Set in Awake, so Instance is null until this component has awoken; if several exist, the
    /// last one to wake wins.
    /// </summary>
    private static DecoratorPopulate instance;
    public static DecoratorPopulate Instance { get { return DecoratorPopulate.instance; } }

    /// <summary>
    /// Setting the singleton in Awake, rather than Start, lets other components' Start methods find
    /// it.
    /// </summary>
    void Awake()
    {
        DecoratorPopulate.instance = this;
    }

    /// <summary>
    /// Prefabs and the catalog must be loaded before GenerateDecoratorPanels runs, because every
    /// button pass reads them.
    /// </summary>
    void Start()
    {
        this.decoratorButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Decorator_Button", false) as GameObject;
        this.decoratorLOCKEDButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Decorator_Button_LOCKED", false) as GameObject;
        this.decoratorMYSTERYButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Decorator_Button_MYSTERY", false) as GameObject;
        this.decoratorPURCHASEButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Decorator_Button_PURCHASE", false) as GameObject;
        this.colorButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Color_Button", false) as GameObject;
        this.colorLOCKEDButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Color_Button_LOCKED", false) as GameObject;
        this.colorMYSTERYButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Color_Button_MYSTERY", false) as GameObject;
        this.colorPURCHASEButtonPrefab = ResourcesUtility.Load("Prefabs/Street/Color_Button_PURCHASE", false) as GameObject;

        // Records the plain prefab's transform values into the shared statics; the first button of
        // each row keeps the prefab's own local position because it has no previous button to
        // offset from.
        DecoratorPopulate.buttonScale = this.decoratorButtonPrefab.transform.localScale;
        DecoratorPopulate.buttonInitialPos = this.decoratorButtonPrefab.transform.localPosition;

        this.itemDictionary = App.StaticGameData.ItemCatalog.itemCatalogDictionary;

        // Built once here; later rebuilds go through RegenerateDecoratorPanels so counters and
        // previous-button links are reset first.
        this.GenerateDecoratorPanels();
        
    }

    //init
    void GenerateDecoratorPanels()
    {
        // Owned items are built first, so they sit at the start of each row. The two flags choose
        // the normal prefab.
        List<int> playerInventory = App.StaticGameData.CurrentProgressData.playerInventory;
        this.GenerateDecoratorButtons(playerInventory, false, false);

        // Both lists are refreshed before they are read below, so the purchaseable and locked
        // passes see current progress.
        App.StaticGameData.CurrentProgressData.UpdateLockedInventory();
        App.StaticGameData.CurrentProgressData.UpdatePurchaseableInventory();

        List<int> purchaseableInventory = App.StaticGameData.CurrentProgressData.purchaseableInventory;
        // Purchaseable items continue each row right after the owned ones, because the
        // previous-button fields and counters are not reset between passes.
        this.GenerateDecoratorButtons(purchaseableInventory, true, false);

        List<int> lockedInventory = App.StaticGameData.CurrentProgressData.lockedInventory;
        // Locked buttons follow the purchaseable ones. Locked wins over purchaseable inside
        // GenerateDecoratorButtons, but here the two flags are never both true.
        this.GenerateDecoratorButtons(lockedInventory, false, true);

        // mystery buttons get generated after complete set is gathered
        this.GenerateMysteryDecoratorButtons();

        // Runs last so the tab counts include the mystery buttons just added.
        this.TabSetNumItems();
    }

    /// <summary>
    /// Undoes everything a build pass creates or tracks. All three groups must be reset together,
    /// or a rebuild would count from stale totals and offset from destroyed buttons.
    /// </summary>
    void ClearDecoratorPanels()
    {
        this.DestroyChildren(this.Decorator_Doors);
        this.DestroyChildren(this.Decorator_Ornaments);
        this.DestroyChildren(this.Decorator_Windows);
        this.DestroyChildren(this.Decorator_Walls);
        this.DestroyChildren(this.Decorator_Colors);
        this.DestroyChildren(this.Decorator_Flags);
        
        // Zeroing the counters makes the next mystery lookup and the ribbon indices start from the
        // beginning of each category again.
        this.numWalls = 0;
        this.numRoofs = 0;
        this.numDoors = 0;
        this.numOrnaments = 0;
        this.numWindows = 0;
        this.numColors = 0;
        this.numFlags = 0;
        
        // With these null, the first new button in each row keeps the prefab's local position
        // instead of offsetting from a destroyed object.
        this.previousDoorButton = null;
        this.previousOrnamentButton = null;
        this.previousWindowButton = null;
        this.previousWallOrRoofButton = null;
        this.previousColorButton = null;
        this.previousFlagButton = null;
    }

    /// <summary>
    /// Destroys every child of the given row and empties it at once.
    /// </summary>
    void DestroyChildren(Transform transform)
    {
        // Walks backwards so the child indices still to visit stay valid.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        // Destroy is deferred to the end of the frame, so detaching here drops childCount to zero
        // right away; buttons built in the same frame are not mixed with the dying ones.
        transform.DetachChildren();
    }

    /// <summary>
    /// Order matters: clearing first resets counters and previous-button links that the generation
    /// passes depend on.
    /// </summary>
    public void RegenerateDecoratorPanels()
    {
        ClearDecoratorPanels();
        GenerateDecoratorPanels();
    }

    /// <summary>
    /// Copies the final counts to the tabs. The walls tab shows walls plus roofs because both share
    /// one row; for example 3 walls, 2 roofs and one mystery button for each gives 4 + 3 = 7.
    /// </summary>
    void TabSetNumItems()
    {
        this.Tab_Walls.GetComponent<UITab>().numItems = this.numWalls + this.numRoofs;
        this.Tab_Doors.GetComponent<UITab>().numItems = this.numDoors;
        this.Tab_Ornaments.GetComponent<UITab>().numItems = this.numOrnaments;
        this.Tab_Windows.GetComponent<UITab>().numItems = this.numWindows;
        this.Tab_Colors.GetComponent<UITab>().numItems = this.numColors;
        this.Tab_Flags.GetComponent<UITab>().numItems = this.numFlags;
    }

    /// <summary>
    /// Adds a padlock under the button's "PadlockAnchor" child and feeds it the reward conditions
    /// that unlock the item. The button must contain that anchor.
    /// </summary>
    private void AttachPadlock(GameObject parentObj, ADRewardConditions conditions, Camera uiCamera)
    {
        // The padlock prefab comes from the shared UI prefab table, not from Resources.
        GameObject padlockPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.Padlock];
        Transform anchor = parentObj.transform.Find("PadlockAnchor");
        // The padlock is spawned as a child of the anchor, so it follows the button when the
        // button is moved.
        parentObj.SpawnUIElementAsChild(padlockPrefab, anchor.gameObject, false);
        // Initializes the first PadlockLogic found under the button, which is the padlock just
        // spawned if the prefab carries none of its own.
        parentObj.GetComponentInChildren<LevelSelect.PadlockLogic>().Initialize(conditions, uiCamera, false);
        // Puts the padlock and all other children on the button's layer, so they are drawn with
        // the button.
        parentObj.SetLayerRecursively(parentObj.layer);
    }

    /// <summary>
    /// Appends one button per recognised item in itemList to the matching row. The locked flag
    /// takes precedence over purchaseable, and each type case follows the same steps: pick a prefab
    /// and mark the state, set the catalog data and preview material, tint, place after the
    /// previous button in the row, then count.
    /// </summary>
    private void GenerateDecoratorButtons(List<int> itemList, bool purchaseable, bool locked)
    {
        // Sorts the caller's list in place, so buttons within a pass appear in ascending item ID
        // order, and the shared progress list stays sorted afterwards.
        itemList.Sort();

        ADRewardManager rewardManager = ADRewardManager.Get();
        // Cameras of the nearest parent Canvas; padlocks are initialized with it, so the panel
        // must sit under a Canvas.
        Camera uiCamera = this.GetComponentInParent<Canvas>().worldCamera;

        for (int i = 0; i < itemList.Count; i++)
        {
            int itemID = itemList[i];

            // Unknown IDs are skipped silently: no button and no count.
            if (this.itemDictionary.ContainsKey(itemID))
            {
                // Fetched for every item but used only by the locked branch to configure the
                // padlock.
                ADRewardConditions conditions = rewardManager.GetRewardConditionsForItem(this.itemDictionary[itemID].id);
                
                // Item types not listed below create no button.
                switch (this.itemDictionary[itemID].type)
                {
                    case (ADItemCatalog.ADItemType.HouseDoor):
                        
                        // The item's quantity value is used as its catalog number in the button
                        // name, the preview name and buttonIndex; itemCatalogNumber keeps the real
                        // item ID.
                        int doorCatalogNumber = this.itemDictionary[itemID].quantity;
                        Color doorPurchaseableColor = Color.white;

                        GameObject doorButton;
                        UIButton doorUIButton;

                        // Locked buttons get the locked prefab, a padlock and a gray tint;
                        // purchaseable ones get the purchase prefab, a price label and a fixed
                        // tint; owned ones keep white.
                        if (locked)
                        {
                            doorButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                            this.AttachPadlock(doorButton, conditions, uiCamera);
                            doorButton.name = "LOCKED_Door_" + doorCatalogNumber.ToString();
                            doorUIButton = doorButton.GetComponent<UIButton>();
                            doorUIButton.bLocked = true;
                            doorPurchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            doorButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                            doorButton.name = "BUY_Door_" + doorCatalogNumber.ToString();
                            doorUIButton = doorButton.GetComponent<UIButton>();
                            doorUIButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, doorButton);
                            // The same purchase tint is repeated in every type case below.
                            doorPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            doorButton = GameObject.Instantiate(decoratorButtonPrefab);
                            doorButton.name = "Button_Door_" + doorCatalogNumber.ToString();
                            doorUIButton = doorButton.GetComponent<UIButton>();
                        }

                        // Child 0 of the prefab is the preview mesh that shows the item.
                        Transform doorXform = doorButton.transform.GetChild(0);
                        doorUIButton.bDoor = true;
                        doorUIButton.buttonIndex = doorCatalogNumber;
                        doorUIButton.itemCatalogNumber = itemID;
                        // Parenting with worldPositionStays false keeps the prefab's local
                        // position, scale and rotation relative to the row.
                        doorButton.transform.SetParent(this.Decorator_Doors, false);
                        doorXform.name = "Door" + doorCatalogNumber.ToString();
                        // Setting .material creates the renderer's own copy, so tinting it below
                        // does not touch the shared catalog material.
                        doorXform.GetComponent<MeshRenderer>().material = 
                            this.itemDictionary[itemID].decoratorMaterial;
                        // For purchaseable buttons the frame gets the tint and the preview child
                        // gets white; otherwise both frame and preview get the same color (gray
                        // for locked, white for owned).
                        if (purchaseable)
                        {
                            this.ApplyColorToMaterials(doorButton.transform, doorPurchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(doorButton.transform, doorPurchaseableColor, false, false);
                        }
                        // Called after tinting, so it works on the already colored materials.
                        doorUIButton.SetInactiveMaterial();

                        // Receives the zero-based position of this door in its row, read before
                        // the counter is incremented.
                        doorUIButton.RefreshNewRibbon(this.numDoors);


                        // The first door in the row has no previous button and stays at the prefab
                        // position; each later one sits one buttonOffset to the right of the last.
                        if (this.previousDoorButton != null)
                            doorButton.transform.localPosition = this.previousDoorButton.transform.localPosition + DecoratorPopulate.buttonOffset;

                        // Read after positioning so the stored start position matches where the
                        // button is placed.
                        doorUIButton.localStartPosition = doorButton.GetComponent<RectTransform>().localPosition;
                    
                        // Remembered so the next door in this pass, in a later pass or the mystery
                        // door continues the row.
                        this.previousDoorButton = doorButton;

                        // Incremented last, so this count is also the catalog index used to look
                        // up the mystery door later.
                        this.numDoors++;
                    break;

                    // Same steps as the door case, with the ornament flag and the ornament row.
                    case (ADItemCatalog.ADItemType.HouseOrnament):
                        
                        // Quantity serves as the ornament's catalog number, as for doors.
                        int ornamentCatalogNumber = this.itemDictionary[itemID].quantity;
                        Color ornamentPurchaseableColor = Color.white;

                        GameObject ornamentButton;
                        UIButton ornamentUIButton;
                        if (locked)
                        {
                            ornamentButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                            this.AttachPadlock(ornamentButton, conditions, uiCamera);
                            ornamentButton.name = "LOCKED_Ornament_" + ornamentCatalogNumber.ToString();
                            ornamentUIButton = ornamentButton.GetComponent<UIButton>();
                            ornamentUIButton.bLocked = true;
                            ornamentPurchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            
                            ornamentButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                            ornamentButton.name = "BUY_Ornament_" + ornamentCatalogNumber.ToString();
                            ornamentUIButton = ornamentButton.GetComponent<UIButton>();
                            ornamentUIButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, ornamentButton);
                            ornamentPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            ornamentButton = GameObject.Instantiate(decoratorButtonPrefab);
                            ornamentButton.name = "Button_Ornament_" + ornamentCatalogNumber.ToString();
                            ornamentUIButton = ornamentButton.GetComponent<UIButton>();
                        }

                        Transform ornamentXform = ornamentButton.transform.GetChild(0);
                        ornamentUIButton.bOrnament = true;
                        ornamentUIButton.buttonIndex = ornamentCatalogNumber;
                        ornamentUIButton.itemCatalogNumber = itemID;
                        ornamentButton.transform.SetParent(this.Decorator_Ornaments, false);
                        ornamentXform.name = "Ornament" + ornamentCatalogNumber.ToString();
                        ornamentXform.GetComponent<MeshRenderer>().material = 
                            this.itemDictionary[itemID].decoratorMaterial;
                        if (purchaseable)
                        {
                            this.ApplyColorToMaterials(ornamentButton.transform, ornamentPurchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(ornamentButton.transform, ornamentPurchaseableColor, false, false);
                        }
                        ornamentUIButton.SetInactiveMaterial();

                        ornamentUIButton.RefreshNewRibbon(this.numOrnaments);

                        if (this.previousOrnamentButton != null)
                            ornamentButton.transform.localPosition = this.previousOrnamentButton.transform.localPosition + DecoratorPopulate.buttonOffset;

                        ornamentUIButton.localStartPosition = ornamentButton.GetComponent<RectTransform>().localPosition;

                        this.previousOrnamentButton = ornamentButton;

                        this.numOrnaments++;
                    break;

                    // Same steps as the door case, with the windows flag and row.
                    case (ADItemCatalog.ADItemType.HouseWindows):
                        
                        int windowsCatalogNumber = this.itemDictionary[itemID].quantity;
                        Color windowsPurchaseableColor = Color.white;

                        GameObject windowsButton;
                        UIButton windowsUIButton;
                        if (locked)
                        {
                            windowsButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                            this.AttachPadlock(windowsButton, conditions, uiCamera);
                            windowsButton.name = "LOCKED_Windows_" + windowsCatalogNumber.ToString();
                            windowsUIButton = windowsButton.GetComponent<UIButton>();
                            windowsUIButton.bLocked = true;
                            windowsPurchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            windowsButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                            windowsButton.name = "BUY_Windows_" + windowsCatalogNumber.ToString();
                            windowsUIButton = windowsButton.GetComponent<UIButton>();
                            windowsUIButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, windowsButton);
                            windowsPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            windowsButton = GameObject.Instantiate(decoratorButtonPrefab);
                            windowsButton.name = "Button_Windows_" + windowsCatalogNumber.ToString();
                            windowsUIButton = windowsButton.GetComponent<UIButton>();
                        }

                        Transform windowsXform = windowsButton.transform.GetChild(0);
                        windowsUIButton.bWindows = true;
                        windowsUIButton.buttonIndex = windowsCatalogNumber;
                        windowsUIButton.itemCatalogNumber = itemID;
                        windowsButton.transform.SetParent(this.Decorator_Windows, false);
                        windowsXform.name = "Windows" + windowsCatalogNumber.ToString();
                        windowsXform.GetComponent<MeshRenderer>().material = 
                            this.itemDictionary[itemID].decoratorMaterial;
                        if (purchaseable)
                        {
                            this.ApplyColorToMaterials(windowsButton.transform, windowsPurchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(windowsButton.transform, windowsPurchaseableColor, false, false);
                        }
                        windowsUIButton.SetInactiveMaterial();

                        windowsUIButton.RefreshNewRibbon(this.numWindows);

                        if (this.previousWindowButton != null)
                            windowsButton.transform.localPosition = this.previousWindowButton.transform.localPosition + DecoratorPopulate.buttonOffset;
                        
                        windowsUIButton.localStartPosition = windowsButton.GetComponent<RectTransform>().localPosition;
                    
                        this.previousWindowButton = windowsButton;

                        this.numWindows++;
                    break;

                    
                    // Walls share their row and previous-button link with roofs, but keep their
                    // own counter.
                    case (ADItemCatalog.ADItemType.HouseWall):
                        
                        int wallCatalogNumber = this.itemDictionary[itemID].quantity;
                        Color wallPurchaseableColor = Color.white;

                        GameObject wallButton;
                        UIButton wallUIButton;
                        if (locked)
                        {
                            wallButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                            this.AttachPadlock(wallButton, conditions, uiCamera);
                            wallButton.name = "LOCKED_Walls_" + wallCatalogNumber.ToString();
                            wallUIButton = wallButton.GetComponent<UIButton>();
                            wallUIButton.bLocked = true;
                            wallPurchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            wallButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                            wallButton.name = "BUY_Walls_" + wallCatalogNumber.ToString();
                            wallUIButton = wallButton.GetComponent<UIButton>();
                            wallUIButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, wallButton);
                            wallPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            wallButton = GameObject.Instantiate(decoratorButtonPrefab);
                            wallButton.name = "Button_Walls_" + wallCatalogNumber.ToString();
                            wallUIButton = wallButton.GetComponent<UIButton>();
                        }

                        Transform wallXform = wallButton.transform.GetChild(0);
                        wallUIButton.bWalls = true;
                        wallUIButton.buttonIndex = wallCatalogNumber;
                        wallUIButton.itemCatalogNumber = itemID;
                        wallButton.transform.SetParent(this.Decorator_Walls, false);
                        wallXform.name = "Walls" + wallCatalogNumber.ToString();
                        wallXform.GetComponent<MeshRenderer>().material = 
                            this.itemDictionary[itemID].decoratorMaterial;
                        if (purchaseable)
                        {
                            this.ApplyColorToMaterials(wallButton.transform, wallPurchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(wallButton.transform, wallPurchaseableColor, false, false);
                        }
                        wallUIButton.SetInactiveMaterial();

                        wallUIButton.RefreshNewRibbon(this.numWalls);

                        // Offsets from whichever wall or roof was placed last, so walls and roofs
                        // interleave in one row in item ID order.
                        if (this.previousWallOrRoofButton != null)
                            wallButton.transform.localPosition = this.previousWallOrRoofButton.transform.localPosition + DecoratorPopulate.buttonOffset;
                        
                        wallUIButton.localStartPosition = wallButton.GetComponent<RectTransform>().localPosition;

                        this.previousWallOrRoofButton = wallButton;

                        // Only walls are counted here; TabSetNumItems adds roofs back for the tab.
                        this.numWalls++;
                    break;

                    
                    // Roofs follow the wall steps but set bRoof and keep their own counter.
                    case (ADItemCatalog.ADItemType.HouseRoof):
                        
                        int roofCatalogNumber = this.itemDictionary[itemID].quantity;
                        Color roofPurchaseableColor = Color.white;
                        
                        GameObject roofButton;
                        UIButton roofUIButton;
                        if (locked)
                        {
                            roofButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                            this.AttachPadlock(roofButton, conditions, uiCamera);
                            roofButton.name = "LOCKED_Roof_" + roofCatalogNumber.ToString();
                            roofUIButton = roofButton.GetComponent<UIButton>();
                            roofUIButton.bLocked = true;
                            roofPurchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            roofButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                            roofButton.name = "BUY_Roof_" + roofCatalogNumber.ToString();
                            roofUIButton = roofButton.GetComponent<UIButton>();
                            roofUIButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, roofButton);
                            roofPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            roofButton = GameObject.Instantiate(decoratorButtonPrefab);
                            roofButton.name = "Button_Roof_" + roofCatalogNumber.ToString();
                            roofUIButton = roofButton.GetComponent<UIButton>();
                        }

                        Transform roofXform = roofButton.transform.GetChild(0);
                        roofUIButton.bRoof = true;
                        roofUIButton.buttonIndex = roofCatalogNumber;
                        roofUIButton.itemCatalogNumber = itemID;
                        // Roofs go into the walls row, not a row of their own.
                        roofButton.transform.SetParent(this.Decorator_Walls, false);
                        roofXform.name = "Roof" + roofCatalogNumber.ToString();
                        roofXform.GetComponent<MeshRenderer>().material =
                            this.itemDictionary[itemID].decoratorMaterial;
                        if (purchaseable)
                        {
                            this.ApplyColorToMaterials(roofButton.transform, roofPurchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(roofButton.transform, roofPurchaseableColor, false, false);
                        }
                        roofUIButton.SetInactiveMaterial();

                        roofUIButton.RefreshNewRibbon(this.numRoofs);

                        // Shares the wall chain, so a roof placed after a wall sits one offset to
                        // its right.
                        if (this.previousWallOrRoofButton != null)
                            roofButton.transform.localPosition = this.previousWallOrRoofButton.transform.localPosition + DecoratorPopulate.buttonOffset;
                        
                        roofUIButton.localStartPosition = roofButton.GetComponent<RectTransform>().localPosition;

                        this.previousWallOrRoofButton = roofButton;

                        // The roof counter drives the roof ribbon index and the mystery roof
                        // lookup separately from walls.
                        this.numRoofs++;
                    break;
                    
                    
                    // Flags use the same steps, but only for non-negative catalog numbers.
                    case (ADItemCatalog.ADItemType.Flag):
                        
                        int flagCatalogNumber = this.itemDictionary[itemID].quantity;
                        
                        // A flag whose quantity is negative gets no button and is not counted; for
                        // example quantity -1 is skipped while 0 is built.
                        if(flagCatalogNumber >= 0)
                        {
                            Color flagPurchaseableColor = Color.white;

                            GameObject flagButton;
                            UIButton flagUIButton;
                            if (locked)
                            {
                                flagButton = GameObject.Instantiate(decoratorLOCKEDButtonPrefab);
                                this.AttachPadlock(flagButton, conditions, uiCamera);
                                flagButton.name = "LOCKED_Flag_" + flagCatalogNumber.ToString();
                                flagUIButton = flagButton.GetComponent<UIButton>();
                                flagUIButton.bLocked = true;
                                flagPurchaseableColor = Color.grey;
                            }
                            else if (purchaseable)
                            {
                                flagButton = GameObject.Instantiate(decoratorPURCHASEButtonPrefab);
                                flagButton.name = "BUY_Flag_" + flagCatalogNumber.ToString();
                                flagUIButton = flagButton.GetComponent<UIButton>();
                                flagUIButton.bPurchaseable = true;
                                this.SetButtonPriceLabel(itemID, flagButton);
                                flagPurchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                            }
                            else
                            {
                                flagButton = GameObject.Instantiate(decoratorButtonPrefab);
                                flagButton.name = "Button_Flag_" + flagCatalogNumber.ToString();
                                flagUIButton = flagButton.GetComponent<UIButton>();
                            }

                            Transform flagXform = flagButton.transform.GetChild(0);
                            flagUIButton.bFlag = true;
                            flagUIButton.buttonIndex = flagCatalogNumber;
                            flagUIButton.itemCatalogNumber = itemID;
                            flagButton.transform.SetParent(this.Decorator_Flags, false);
                            flagXform.name = "Flag" + flagCatalogNumber.ToString();
                            flagXform.GetComponent<MeshRenderer>().material = 
                                this.itemDictionary[itemID].decoratorMaterial;
                            if (purchaseable)
                            {
                                this.ApplyColorToMaterials(flagButton.transform, flagPurchaseableColor, false, true);
                            }
                            else
                            {
                                this.ApplyColorToMaterials(flagButton.transform, flagPurchaseableColor, false, false);
                            }
                            flagUIButton.SetInactiveMaterial();

                            flagUIButton.RefreshNewRibbon(this.numFlags);

                            if (this.previousFlagButton != null)
                                flagButton.transform.localPosition = this.previousFlagButton.transform.localPosition + DecoratorPopulate.buttonOffset;

                            flagUIButton.localStartPosition = flagButton.GetComponent<RectTransform>().localPosition;
                        
                            this.previousFlagButton = flagButton;
                            // Counted only inside the check, so skipped flags do not shift later
                            // ribbon indices.
                            this.numFlags++;
                        }

                    break;

                    // Colors use the color prefabs and, besides the preview, hand the picker the
                    // six house materials this color applies.
                    case (ADItemCatalog.ADItemType.HouseColor):
                    {
                        // material
                        int colorCatalogNumber = this.itemDictionary[itemID].quantity;
                        // The catalog number as text is the suffix of every material path loaded
                        // below.
                        string colorIndexString = colorCatalogNumber.ToString();

                        GameObject colorButton;
                        UIButton uiButton;

                        Color purchaseableColor = Color.white;

                        // Same prefab choice and tinting rules as the other types, applied to the
                        // color prefabs.
                        if (locked)
                        {
                            colorButton = GameObject.Instantiate(this.colorLOCKEDButtonPrefab);
                            this.AttachPadlock(colorButton, conditions, uiCamera);
                            colorButton.name = "LOCKED_Color_" + colorCatalogNumber.ToString();
                            uiButton = colorButton.GetComponent<UIButton>();
                            uiButton.bLocked = true;
                            purchaseableColor = Color.gray;
                        }
                        else if (purchaseable)
                        {
                            colorButton = GameObject.Instantiate(this.colorPURCHASEButtonPrefab);
                            colorButton.name = "BUY_Color_" + colorCatalogNumber.ToString();
                            uiButton = colorButton.GetComponent<UIButton>();
                            uiButton.bPurchaseable = true;
                            this.SetButtonPriceLabel(itemID, colorButton);
                            purchaseableColor = new Color(1f, 0.88235295f, 0.21960784f);
                        }
                        else
                        {
                            colorButton = GameObject.Instantiate(this.colorButtonPrefab);
                            colorButton.name = "Button_Color_" + colorCatalogNumber.ToString();
                            uiButton = colorButton.GetComponent<UIButton>();
                        }

                        // Color buttons set only itemCatalogNumber; no type flag or buttonIndex is
                        // set.
                        uiButton.itemCatalogNumber = itemID;
                        colorButton.transform.SetParent(this.Decorator_Colors, false);
                        Transform colorXform = colorButton.transform.GetChild(0);
                        colorXform.name = "Color" + colorIndexString;
                        // The preview shows the catalog's decorator material for this color.
                        colorXform.GetComponent<MeshRenderer>().material = 
                            this.itemDictionary[itemID].decoratorMaterial;

                        // find the material that should be applied when this color is chosen
                        Material wallsMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWall_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                        // Each of the six material paths ends with the catalog number, so color 3
                        // loads HouseWall_COLOR3, HouseDoor_COLOR3 and so on; these must exist
                        // under Resources for every color in the catalog.
                        Material doorMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseDoor_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                        Material ornamentMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseOrnament_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                        Material windowsMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWindows_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                        Material windowsSmallMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWindowsSmall_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                        Material roofMat = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseRoof_COLOR" + 
                            colorIndexString.ToString(), false) as Material;
                         
                        // The color preview child must carry a ColorButtonBehavior, which receives
                        // everything needed to apply the color.
                        ColorButtonBehavior pickerComp = colorXform.GetComponent<ColorButtonBehavior>();
                        // The picker gets the catalog number; the button itself does not.
                        pickerComp.colorIndex = colorCatalogNumber;
                        pickerComp.AssignDecoratorColorMaterial(this.itemDictionary[itemID].decoratorMaterial);
                        // The six materials are passed in wall, door, ornament, windows, small
                        // windows and roof order.
                        pickerComp.AssignSavedMaterials(wallsMat, doorMat, ornamentMat, windowsMat, windowsSmallMat, roofMat);

                        // Tinting uses the same rules as the other types: frame tint, then white
                        // on the preview for purchaseable, otherwise the same color down to the
                        // preview.
                        if(purchaseable)
                        {
                            this.ApplyColorToMaterials(colorButton.transform, purchaseableColor, false, true);
                        }
                        else
                        {
                            this.ApplyColorToMaterials(colorButton.transform, purchaseableColor, false, false);
                        }

                        // Runs after tinting so it starts from the colored materials.
                        uiButton.SetInactiveMaterial();

                        // Zero-based position of this color within the color row.
                        uiButton.RefreshNewRibbon(this.numColors);

                        // position
                        if (this.previousColorButton != null)
                            colorButton.transform.localPosition = this.previousColorButton.transform.localPosition + new Vector3(0.593f, 0, 0);
                        
                        // The start position is read after placement; color buttons are spaced
                        // with a literal offset of the same size as buttonOffset.
                        uiButton.localStartPosition = colorButton.GetComponent<RectTransform>().localPosition;

                        this.previousColorButton = colorButton;

                        this.numColors++;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Shows the price of a purchaseable item on its button, looked up by item ID among the
    /// decorator products.
    /// </summary>
    private void SetButtonPriceLabel(int itemID, GameObject button)
    {
        Decorator.UI.PriceLabel priceLabel = button.GetComponent<Decorator.UI.PriceLabel>();
        // The lookup uses the item ID, not the quantity-based catalog number.
        App.Purchases.ADProduct product = App.StaticGameData.ADProductConfig.FindADProductOfCatalogID(
            App.Purchases.ADProductType.DecoratorItem, itemID);

        // With no product, or both prices zero or less, the label is left as the prefab made it.
        if (product != null)
        {
            // The coin price takes precedence; the gem price is shown only when the coin price is
            // not positive. For example price 0 and priceHC 5 shows 5 gems.
            if(product.price > 0)
            {
                priceLabel.SetPriceLabel(product.price, Decorator.UI.PriceLabelCurrencyType.Coins);
            }
            else if(product.priceHC > 0)
            {
                // Gem prices use the separate priceHC field.
                priceLabel.SetPriceLabel(product.priceHC, Decorator.UI.PriceLabelCurrencyType.Gems);
            }
        }
    }

    /// <summary>
    /// Adds one mystery button at the end of each row, previewing the next catalog item in that
    /// category after the ones already shown. It must run after the owned, purchaseable and locked
    /// passes, since it uses their final counts as indices.
    /// </summary>
    private void GenerateMysteryDecoratorButtons()
    {
        // MYSTERY BUTTONS
        ADItemCatalog.ADItemData itemData;
        // Shared frame tint for every mystery button; the preview child is turned black by
        // ApplyColorToMaterials.
        Color mysteryColor = new Color(0.35686275f, 0.35686275f, 0.56078434f);

        // The door count is the index of the next door in the catalog category; for example 5
        // doors shown asks for the door at index 5. No button is added when the lookup returns
        // null.
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseDoor, this.numDoors);
        if(itemData != null)
        {
            int doorCatalogNumber = itemData.quantity;
            // Mystery buttons set no buttonIndex or itemCatalogNumber, get no padlock or price
            // label, and no ribbon refresh.
            GameObject doorButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            doorButton.name = "MYSTERY_Door_" + doorCatalogNumber.ToString();
            UIButton doorUIButton = doorButton.GetComponent<UIButton>();
            // Marks the button so UIButton can treat it as a mystery button rather than a
            // selectable item.
            doorUIButton.bMystery = true;
            Transform doorXform = doorButton.transform.GetChild(0);
            doorButton.transform.SetParent(this.Decorator_Doors, false);
            doorXform.name = "Door" + doorCatalogNumber.ToString();
            doorXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            // With mystery true the frame gets mysteryColor and the preview child is painted
            // black, hiding the item.
            this.ApplyColorToMaterials(doorButton.transform, mysteryColor, true, false);
            doorUIButton.SetInactiveMaterial();

            // Continues the door row after the last door built by the earlier passes.
            if (this.previousDoorButton != null)
                doorButton.transform.localPosition = this.previousDoorButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            // Stored after placement, as for the other buttons.
            doorUIButton.localStartPosition = doorButton.GetComponent<RectTransform>().localPosition;
        
            this.previousDoorButton = doorButton;

            // Counted so the tab shows the mystery button too.
            this.numDoors++;
        }
        
        // The mystery wall is placed before the mystery roof, since both extend the same
        // wall-or-roof chain.
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseWall, this.numWalls);
        if(itemData != null)
        {
            int wallCatalogNumber = itemData.quantity;
            GameObject wallButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            wallButton.name = "MYSTERY_Wall_" + wallCatalogNumber.ToString();
            UIButton wallUIButton = wallButton.GetComponent<UIButton>();
            wallUIButton.bMystery = true;
            Transform wallXform = wallButton.transform.GetChild(0);
            wallButton.transform.SetParent(this.Decorator_Walls, false);
            wallXform.name = "Wall" + wallCatalogNumber.ToString();
            wallXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(wallButton.transform, mysteryColor, true, false);
            wallUIButton.SetInactiveMaterial();

            if (this.previousWallOrRoofButton != null)
                wallButton.transform.localPosition = this.previousWallOrRoofButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            wallUIButton.localStartPosition = wallButton.GetComponent<RectTransform>().localPosition;
        
            this.previousWallOrRoofButton = wallButton;

            this.numWalls++;
        }
        
        // Looked up with the roof counter, which is separate from the wall counter even though
        // they share the row.
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseRoof, this.numRoofs);
        if(itemData != null)
        {
            int roofCatalogNumber = itemData.quantity;
            GameObject roofButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            roofButton.name = "MYSTERY_Roof_" + roofCatalogNumber.ToString();
            UIButton roofUIButton = roofButton.GetComponent<UIButton>();
            roofUIButton.bMystery = true;
            Transform roofXform = roofButton.transform.GetChild(0);
            // Goes into the walls row, right after the mystery wall when one was added.
            roofButton.transform.SetParent(this.Decorator_Walls, false);
            roofXform.name = "Roof" + roofCatalogNumber.ToString();
            roofXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(roofButton.transform, mysteryColor, true, false);
            roofUIButton.SetInactiveMaterial();

            if (this.previousWallOrRoofButton != null)
                roofButton.transform.localPosition = this.previousWallOrRoofButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            roofUIButton.localStartPosition = roofButton.GetComponent<RectTransform>().localPosition;
        
            this.previousWallOrRoofButton = roofButton;

            this.numRoofs++;
        }

        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseWindows, this.numWindows);
        if(itemData != null)
        {
            int windowsCatalogNumber = itemData.quantity;
            GameObject windowsButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            windowsButton.name = "MYSTERY_Windows_" + windowsCatalogNumber.ToString();
            UIButton windowsUIButton = windowsButton.GetComponent<UIButton>();
            windowsUIButton.bMystery = true;
            Transform windowsXform = windowsButton.transform.GetChild(0);
            windowsButton.transform.SetParent(this.Decorator_Windows, false);
            windowsXform.name = "Windows" + windowsCatalogNumber.ToString();
            windowsXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(windowsButton.transform, mysteryColor, true, false);
            windowsUIButton.SetInactiveMaterial();

            if (this.previousWindowButton != null)
                windowsButton.transform.localPosition = this.previousWindowButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            windowsUIButton.localStartPosition = windowsButton.GetComponent<RectTransform>().localPosition;
        
            this.previousWindowButton = windowsButton;

            this.numWindows++;
        }
        
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseOrnament, this.numOrnaments);
        if(itemData != null)
        {
            int ornamentCatalogNumber = itemData.quantity;
            GameObject ornamentButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            ornamentButton.name = "MYSTERY_Ornament_" + ornamentCatalogNumber.ToString();
            UIButton ornamentUIButton = ornamentButton.GetComponent<UIButton>();
            ornamentUIButton.bMystery = true;
            Transform ornamentXform = ornamentButton.transform.GetChild(0);
            ornamentButton.transform.SetParent(this.Decorator_Ornaments, false);
            ornamentXform.name = "Ornament" + ornamentCatalogNumber.ToString();
            ornamentXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(ornamentButton.transform, mysteryColor, true, false);
            ornamentUIButton.SetInactiveMaterial();

            if (this.previousOrnamentButton != null)
                ornamentButton.transform.localPosition = this.previousOrnamentButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            ornamentUIButton.localStartPosition = ornamentButton.GetComponent<RectTransform>().localPosition;
        
            this.previousOrnamentButton = ornamentButton;

            this.numOrnaments++;
        }
        
        // Flags look up index numFlags + 1 rather than numFlags; for example 2 flags shown asks
        // the catalog for the flag at index 3.
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.Flag, this.numFlags+1);
        if (itemData != null)
        {
            int flagCatalogNumber = itemData.quantity;
            GameObject flagButton = GameObject.Instantiate(this.decoratorMYSTERYButtonPrefab);
            flagButton.name = "MYSTERY_Flag_" + flagCatalogNumber.ToString();
            UIButton flagUIButton = flagButton.GetComponent<UIButton>();
            flagUIButton.bMystery = true;
            Transform flagXform = flagButton.transform.GetChild(0);
            flagButton.transform.SetParent(this.Decorator_Flags, false);
            flagXform.name = "Flag" + flagCatalogNumber.ToString();
            flagXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(flagButton.transform, mysteryColor, true, false);
            flagUIButton.SetInactiveMaterial();

            if (this.previousFlagButton != null)
                flagButton.transform.localPosition = this.previousFlagButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            flagUIButton.localStartPosition = flagButton.GetComponent<RectTransform>().localPosition;
        
            this.previousFlagButton = flagButton;

            this.numFlags++;
        }

        // Colors use the color mystery prefab but the same tint and placement as the other mystery
        // buttons.
        itemData = App.StaticGameData.ItemCatalog.GetItemInCategory(ADItemCatalog.ADItemType.HouseColor, this.numColors);
        if(itemData != null)
        {
            int colorCatalogNumber = itemData.quantity;
            // The color mystery button gets no ColorButtonBehavior setup, so it has no materials
            // to apply.
            GameObject colorButton = GameObject.Instantiate(this.colorMYSTERYButtonPrefab);
            colorButton.name = "MYSTERY_Color_" + colorCatalogNumber.ToString();
            UIButton uiButton = colorButton.GetComponent<UIButton>();
            uiButton.bMystery = true;
            Transform colorXform = colorButton.transform.GetChild(0);
            colorButton.transform.SetParent(this.Decorator_Colors, false);
            colorXform.name = "Color" + colorCatalogNumber.ToString();
            colorXform.GetComponent<MeshRenderer>().material = itemData.decoratorMaterial;
            this.ApplyColorToMaterials(colorButton.transform, mysteryColor, true, false);
            uiButton.SetInactiveMaterial();

            if (this.previousColorButton != null)
                colorButton.transform.localPosition = this.previousColorButton.transform.localPosition + DecoratorPopulate.buttonOffset;

            uiButton.localStartPosition = colorButton.GetComponent<RectTransform>().localPosition;
        
            this.previousColorButton = colorButton;

            this.numColors++;
        }
    }

    /// <summary>
    /// Tints the _Color of every material on this transform's renderer, then recurses into child 0
    /// only. Purchase and mystery switch the color used for that child: purchase gives white,
    /// mystery black, and purchase wins if both are set. Recursion always passes false for both, so
    /// deeper children get the same color as the child above.
    /// </summary>
    public void ApplyColorToMaterials(Transform parentXform, Color color, bool mystery, bool purchase)
    {
        // A transform without a Renderer stops the walk, so its children are not tinted.
        Renderer renderer = parentXform.GetComponent<Renderer>();
        if(!renderer)
        {
            return;
        }

        // Reading renderer.materials gives this renderer its own copies, so the tint does not leak
        // into shared materials.
        Material[] mats = renderer.materials;
        for(int i = 0; i < mats.Length; ++i)
        {
            // Materials whose shader has no _Color property are left untouched.
            if(mats[i].HasProperty("_Color"))
            {
                mats[i].SetColor("_Color", color);
            }
        }

        // Changes only the color passed down; the materials on this transform were already tinted
        // with the original color above.
        if (mystery)
        {
            color = Color.black;
        }
        // Checked after mystery, so purchase overrides it when both are true.
        if (purchase)
        {
            color = Color.white;
        }

        // Only the first child is visited; other children of the button keep their own colors.
        if(parentXform.childCount > 0)
        {
            // Passing false for both flags keeps the color switch to the top level, so deeper
            // descendants inherit the child's color.
            this.ApplyColorToMaterials(parentXform.GetChild(0), color, false, false);
        }
    }


}
