using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using App;
using App.Purchases;
using App.UI;
using Game.Analytics;
using Street;

/// <summary>
/// The house decorator: raises and lowers the builder panels, switches the category tabs, scrolls
/// and highlights the item buttons, buys for-sale items, and previews parts on a house.
/// A house is decorated through the static part calls after AssignHouseObjects. Its parts are
/// groups found by name anywhere under the house: "Doors", "Windows", "Ornaments", "Roofs" and
/// "Flags", each holding one child per variant named like the decorator buttons ("Door0",
/// "Windows2", "Ornament1", "Roof3", "Flag1"); the wall variants ("Wall0"...) sit under
/// "Ornaments", where ColorButtonBehavior colours walls. A Set call shows the variant with that
/// number and hides the others of its kind. Owned items are written to myHouseData by UIButton,
/// which sets the dirty flag; the progress is then saved here at most once every 3 seconds.
/// </summary>
public class DecoratorLogic : MonoBehaviour
{
    /// <summary>
    /// Shortest time between two saves of the house, in seconds.
    /// </summary>
    public const float SaveInterval = 3.0f;

    private class Category
    {
        public Transform tab;
        public Transform panel;
        public ADItemCatalog.ADItemType[] types;
    }

    public UIButton DecoratorOptionsButton;
    public DecoratorOrient orient;
    public DecoratorPopulate populate;

    /// <summary>
    /// Authoring mode: colour buttons write the house's current colours back into their preset
    /// materials instead of painting the house.
    /// </summary>
    public bool saveColors = false;

    public Material optionsButtonActiveMaterial;
    public Material optionsButtonInactiveMaterial;
    public Material panelButtonActiveMaterial;

    [HideInInspector]
    public bool bBuilderUp = false;

    public UnityAction OnDecoratorOpened;
    public UnityAction OnDecoratorClosed;
    public UnityAction OnDecoratorInitialized;

    public static Material activeButtonMaterial;
    public static Material inactiveButtonMaterial;
    public static Material activePanelMaterial;

    /// <summary>
    /// Seconds since the house was last saved; UIButton reads it to throttle its backend save and
    /// sets it back to 0 when it saves.
    /// </summary>
    public static float timeSinceLastSave;

    public static GameObject HouseDoor { get; private set; }
    public static GameObject HouseWindows { get; private set; }
    public static GameObject HouseOrnament { get; private set; }
    public static GameObject HouseRoof { get; private set; }

    private static GameObject houseRoofs;
    private static GameObject houseFlags;

    private static DecoratorLogic instance;

    public static DecoratorLogic Instance
    {
        get
        {
            return instance;
        }
    }

    private bool dirty;
    private bool houseChanged;
    private bool panelsOutdated;
    private List<Category> categories = new List<Category>();
    private int selectedCategory = -1;
    private Transform draggedPanel;
    private Vector3 tabGroupRestPosition;

    void Awake()
    {
        instance = this;
        timeSinceLastSave = SaveInterval;

        activeButtonMaterial = optionsButtonActiveMaterial;
        inactiveButtonMaterial = optionsButtonInactiveMaterial;
        activePanelMaterial = panelButtonActiveMaterial;

        if (orient != null && orient.tabGroup != null)
        {
            tabGroupRestPosition = orient.tabGroup.localPosition;
        }
    }

    void Start()
    {
        if (populate == null)
        {
            populate = DecoratorPopulate.Instance;
        }

        BuildCategories();
        SelectCategory(0);

        if (DecoratorOptionsButton != null)
        {
            DecoratorOptionsButton.onPointerUp.AddListener(OnOptionsButtonReleased);
        }

        if (OnDecoratorInitialized != null)
        {
            OnDecoratorInitialized();
        }
    }

    void Update()
    {
        timeSinceLastSave += Time.deltaTime;
        if (dirty && timeSinceLastSave >= SaveInterval)
        {
            SaveHouse();
        }
    }

    /// <summary>
    /// A change still waiting for its save is written when the decorator goes away.
    /// </summary>
    void OnDisable()
    {
        if (dirty)
        {
            SaveHouse();
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    // House parts ----------------------------------------------------------------------------

    /// <summary>
    /// Finds the transform with that name in the hierarchy under root, root included, depth
    /// first; null when there is none.
    /// </summary>
    public static Transform FindTransform(Transform root, string name)
    {
        if (root == null)
        {
            return null;
        }
        if (root.name == name)
        {
            return root;
        }
        foreach (Transform child in root)
        {
            Transform found = FindTransform(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Makes the given house the one that the part and colour calls change.
    /// </summary>
    public static void AssignHouseObjects(GameObject house)
    {
        HouseDoor = FindGroup(house, "Doors");
        HouseWindows = FindGroup(house, "Windows");
        HouseOrnament = FindGroup(house, "Ornaments");
        houseRoofs = FindGroup(house, "Roofs");
        houseFlags = FindGroup(house, "Flags");

        // The roof is coloured through its own renderer, so HouseRoof is the visible variant.
        HouseRoof = houseRoofs;
        if (houseRoofs != null)
        {
            foreach (Transform child in houseRoofs.transform)
            {
                if (child.name.StartsWith("Roof") && child.gameObject.activeSelf)
                {
                    HouseRoof = child.gameObject;
                    break;
                }
            }
        }
    }

    public static void SetDoor(int number)
    {
        ShowVariant(HouseDoor, "Door", number);
    }

    public static void SetWindows(int number)
    {
        ShowVariant(HouseWindows, "Windows", number);
    }

    public static void SetOrnament(int number)
    {
        ShowVariant(HouseOrnament, "Ornament", number);
    }

    public static void SetWall(int number)
    {
        ShowVariant(HouseOrnament, "Wall", number);
    }

    /// <summary>
    /// The new roof takes over the tint of the roof it replaces.
    /// </summary>
    public static void SetRoof(int number)
    {
        GameObject shown = ShowVariant(houseRoofs, "Roof", number);
        if (shown == null)
        {
            return;
        }

        Renderer oldRenderer = HouseRoof != null ? HouseRoof.GetComponent<Renderer>() : null;
        Renderer newRenderer = shown.GetComponent<Renderer>();
        if (oldRenderer != null && newRenderer != null && oldRenderer != newRenderer
            && oldRenderer.material.HasProperty("_Color"))
        {
            newRenderer.material.SetColor("_Color", oldRenderer.material.GetColor("_Color"));
        }
        HouseRoof = shown;
    }

    public static void SetFlag(int number)
    {
        ShowVariant(houseFlags, "Flag", number);
    }

    /// <summary>
    /// A house with no flag (-1) hides the whole flag group.
    /// </summary>
    public static void SetFlagVisiblity(bool visible)
    {
        if (houseFlags != null)
        {
            houseFlags.SetActive(visible);
        }
    }

    public static void PlaySoundEvent(string eventName, float volume)
    {
        FMODManager.ParamEventInstance soundEvent = StaticGameData.FMODManager.GetEvent(eventName);
        if (soundEvent == null || soundEvent.eventInstance == null)
        {
            return;
        }
        soundEvent.eventInstance.setVolume(volume);
        soundEvent.Start();
    }

    private static GameObject FindGroup(GameObject house, string name)
    {
        Transform group = house != null ? FindTransform(house.transform, name) : null;
        return group != null ? group.gameObject : null;
    }

    /// <summary>
    /// Shows the child named prefix + number and hides the other children of that kind; returns
    /// the shown child, or null when the group has none with that number.
    /// </summary>
    private static GameObject ShowVariant(GameObject group, string prefix, int number)
    {
        if (group == null)
        {
            return null;
        }

        string wanted = prefix + number;
        GameObject shown = null;
        foreach (Transform child in group.transform)
        {
            if (child.name.StartsWith(prefix))
            {
                bool match = child.name == wanted;
                child.gameObject.SetActive(match);
                if (match)
                {
                    shown = child.gameObject;
                }
            }
        }
        return shown;
    }

    // Saving ---------------------------------------------------------------------------------

    /// <summary>
    /// Marks myHouseData as changed; the change is saved by Update once the save interval has
    /// passed.
    /// </summary>
    public void SetDirtyFlag(bool isDirty)
    {
        dirty = isDirty;
        if (isDirty)
        {
            houseChanged = true;
        }
    }

    /// <summary>
    /// The progress file holds myHouseData, and the save passes it on to the backend when logged
    /// in.
    /// </summary>
    private void SaveHouse()
    {
        StaticGameData.SaveProgressDataToFile();
        dirty = false;
        timeSinceLastSave = 0.0f;
    }

    // Opening and closing --------------------------------------------------------------------

    /// <summary>
    /// Away from the player's house the options button brings the camera home; at home it opens
    /// or closes the builder.
    /// </summary>
    private void OnOptionsButtonReleased()
    {
        TMP_Street_CameraController cameraController = TMP_Street_CameraController.Instance;
        if (!bBuilderUp && cameraController != null && !cameraController.withinHomeBounds)
        {
            cameraController.ReturnHome();
            return;
        }

        if (bBuilderUp)
        {
            CloseDecorator();
        }
        else
        {
            OpenDecorator();
        }
    }

    public void ForceDecoratorOpen()
    {
        if (TMP_Street_CameraController.Instance != null)
        {
            TMP_Street_CameraController.Instance.ReturnHome();
        }
        OpenDecorator();
    }

    public void ForceDecoratorClose()
    {
        CloseDecorator();
    }

    /// <summary>
    /// The street camera turns its input off and hides StreetCameraLogic once it sees the builder
    /// up.
    /// </summary>
    private void OpenDecorator()
    {
        if (bBuilderUp)
        {
            return;
        }

        bBuilderUp = true;
        houseChanged = false;

        if (PopulateNeighborhood.myHouseData != null)
        {
            AssignHouseObjects(PopulateNeighborhood.myHouseData.houseObject);
        }

        PlaceLayout(true);

        if (OnDecoratorOpened != null)
        {
            OnDecoratorOpened();
        }
        AnalyticsManager.Event_DecoratorOpened();
    }

    /// <summary>
    /// Previews are dropped by decorating the house again from myHouseData, and the street gets
    /// its input back.
    /// </summary>
    private void CloseDecorator()
    {
        if (!bBuilderUp)
        {
            return;
        }

        bBuilderUp = false;
        draggedPanel = null;
        UnfocusPriceLabels(null);

        HouseData myHouse = PopulateNeighborhood.myHouseData;
        if (PopulateNeighborhood.Instance != null && myHouse != null)
        {
            PopulateNeighborhood.Instance.DecorateHouse(myHouse.houseObject, myHouse);
        }

        if (TMP_Street_CameraController.Instance != null)
        {
            TMP_Street_CameraController.Instance.inputDisabled = false;
        }
        if (StreetCameraLogic.Instance != null)
        {
            StreetCameraLogic.Instance.gameObject.SetActive(true);
        }

        // Bought items move into the owned part of the panels.
        if (panelsOutdated && populate != null)
        {
            panelsOutdated = false;
            populate.RegenerateDecoratorPanels();
        }

        PlaceLayout(false);

        if (OnDecoratorClosed != null)
        {
            OnDecoratorClosed();
        }
        AnalyticsManager.Event_DecoratorClosed(houseChanged);
    }

    public void OnOrientationChange()
    {
        if (orient == null)
        {
            return;
        }

        orient.ChangeOrientation(UIManager.Instance.CurrentOrientation);
        // ChangeOrientation puts the tab group at its closed place for the new orientation.
        tabGroupRestPosition = orient.tabGroup.localPosition;
        PlaceLayout(bBuilderUp);

        if (selectedCategory >= 0)
        {
            ClampPanel(categories[selectedCategory].panel);
        }
    }

    /// <summary>
    /// Puts the builder button, the tab group and the options button at their open or closed
    /// places.
    /// </summary>
    private void PlaceLayout(bool up)
    {
        if (orient == null)
        {
            return;
        }

        orient.decoratorButton.localPosition = up ? orient.decoratorButtonUP : orient.decoratorButtonDOWN;
        orient.tabGroup.localPosition = up ? orient.tabGroupGOAL.localPosition : tabGroupRestPosition;

        if (DecoratorOptionsButton != null)
        {
            Vector3 optionsPosition = up ? orient.Options_ON_AnchorPos : orient.Options_OFF_AnchorPos;
            DecoratorOptionsButton.transform.localPosition = optionsPosition;
            DecoratorOptionsButton.localStartPosition = optionsPosition;
        }
    }

    // Tabs and panels ------------------------------------------------------------------------

    /// <summary>
    /// One category per tab of DecoratorPopulate; walls and roofs share a tab and a panel.
    /// </summary>
    private void BuildCategories()
    {
        categories.Clear();
        if (populate == null)
        {
            return;
        }

        AddCategory(populate.Tab_Walls, populate.Decorator_Walls, ADItemCatalog.ADItemType.HouseWall, ADItemCatalog.ADItemType.HouseRoof);
        AddCategory(populate.Tab_Doors, populate.Decorator_Doors, ADItemCatalog.ADItemType.HouseDoor);
        AddCategory(populate.Tab_Ornaments, populate.Decorator_Ornaments, ADItemCatalog.ADItemType.HouseOrnament);
        AddCategory(populate.Tab_Windows, populate.Decorator_Windows, ADItemCatalog.ADItemType.HouseWindows);
        AddCategory(populate.Tab_Colors, populate.Decorator_Colors, ADItemCatalog.ADItemType.HouseColor);
        AddCategory(populate.Tab_Flags, populate.Decorator_Flags, ADItemCatalog.ADItemType.Flag);
    }

    private void AddCategory(Transform tab, Transform panel, params ADItemCatalog.ADItemType[] types)
    {
        if (tab != null && panel != null)
        {
            categories.Add(new Category { tab = tab, panel = panel, types = types });
        }
    }

    /// <summary>
    /// Shows the panel of the category and hides the others.
    /// </summary>
    private void SelectCategory(int index)
    {
        if (index < 0 || index >= categories.Count)
        {
            return;
        }

        selectedCategory = index;
        for (int i = 0; i < categories.Count; i++)
        {
            categories[i].panel.gameObject.SetActive(i == index);
        }
        UnfocusPriceLabels(null);
    }

    /// <summary>
    /// Opens the tab of the catalog item's category, e.g. the doors tab for a door; an item of no
    /// decorator category (a house level) leaves the tabs as they are.
    /// </summary>
    public void SelectCategoryTabMatchingCatalogItemID(int catalogItemID)
    {
        ADItemCatalog.ADItemData item = StaticGameData.ItemCatalog.GetItemForCatalogItemID(catalogItemID);
        if (item == null)
        {
            return;
        }

        for (int i = 0; i < categories.Count; i++)
        {
            if (System.Array.IndexOf(categories[i].types, item.type) >= 0)
            {
                SelectCategory(i);
                return;
            }
        }
    }

    /// <summary>
    /// Runs on the release of a tab or item button. A tab opens its category. In an item panel the
    /// released button is enlarged by scaleFactor and the others go back to the normal button
    /// scale; a for-sale button gets its price focused, so that a second tap buys it.
    /// </summary>
    public void RearrangeDecoratorPanels(Transform panel, Transform selected, float scaleFactor)
    {
        for (int i = 0; i < categories.Count; i++)
        {
            if (categories[i].tab == selected)
            {
                SelectCategory(i);
                return;
            }
        }

        if (panel == null)
        {
            return;
        }

        foreach (Transform child in panel)
        {
            child.localScale = child == selected ? DecoratorPopulate.buttonScale * scaleFactor : DecoratorPopulate.buttonScale;
        }

        UIButton selectedButton = selected != null ? selected.GetComponent<UIButton>() : null;
        UnfocusPriceLabels(selectedButton);
        if (selectedButton != null && selectedButton.bPurchaseable && !selectedButton.IsPriceLabelFocused())
        {
            selectedButton.FocusPriceLabel();
        }
    }

    private void UnfocusPriceLabels(UIButton except)
    {
        foreach (Category category in categories)
        {
            foreach (Transform child in category.panel)
            {
                UIButton button = child.GetComponent<UIButton>();
                if (button != null && button != except && button.bPurchaseable && button.IsPriceLabelFocused())
                {
                    button.UnfocusPriceLabel();
                }
            }
        }
    }

    /// <summary>
    /// Buys the item of a for-sale button with coins or gems. On success the button counts as
    /// owned, so the release that follows applies the item to the house.
    /// </summary>
    public void OnItemPurchaseButtonConfirmTap(UIButton button)
    {
        ADProduct product = StaticGameData.ADProductConfig.FindADProductOfCatalogID(ADProductType.DecoratorItem, button.itemCatalogNumber);
        if (product == null)
        {
            return;
        }

        PurchaseController purchaseController = new PurchaseController();
        if (purchaseController.AttemptPurchase(product.uniqueProductID) == PurchaseController.PurchaseStatus.Succeeded)
        {
            button.UnfocusPriceLabel();
            button.bPurchaseable = false;
            panelsOutdated = true;
        }
    }

    // Panel scrolling ------------------------------------------------------------------------

    public void OnBeginDragButton(UIButton button)
    {
        draggedPanel = null;
        foreach (Category category in categories)
        {
            if (button.transform.parent == category.panel)
            {
                draggedPanel = category.panel;
            }
        }
    }

    /// <summary>
    /// Moves the panel sideways by the finger's movement on the panel's plane.
    /// </summary>
    public void OnDragButton(UIButton button)
    {
        if (draggedPanel == null || button.pointerData == null)
        {
            return;
        }

        Camera eventCamera = button.pointerData.pressEventCamera;
        if (eventCamera == null)
        {
            eventCamera = Camera.main;
        }
        if (eventCamera == null)
        {
            return;
        }

        Vector2 position = button.pointerData.position;
        Vector2 previous = position - button.pointerData.delta;
        float depth = Vector3.Dot(draggedPanel.position - eventCamera.transform.position, eventCamera.transform.forward);
        Vector3 worldDelta = eventCamera.ScreenToWorldPoint(new Vector3(position.x, position.y, depth))
            - eventCamera.ScreenToWorldPoint(new Vector3(previous.x, previous.y, depth));
        Vector3 localDelta = draggedPanel.parent != null ? draggedPanel.parent.InverseTransformVector(worldDelta) : worldDelta;

        draggedPanel.localPosition += new Vector3(localDelta.x, 0.0f, 0.0f);
        ClampPanel(draggedPanel);
    }

    public void OnEndDragButton(UIButton button)
    {
        if (draggedPanel != null)
        {
            ClampPanel(draggedPanel);
        }
        draggedPanel = null;
    }

    /// <summary>
    /// The panel's x stays between Slider_RIGHT_Limit, where the row starts in view, and
    /// Slider_LEFT_Limit less the length of the row (its tab's numItems buttons), where it ends in
    /// view.
    /// </summary>
    private void ClampPanel(Transform panel)
    {
        if (orient == null || panel == null)
        {
            return;
        }

        int numItems = 0;
        foreach (Category category in categories)
        {
            if (category.panel == panel)
            {
                UITab tab = category.tab.GetComponent<UITab>();
                numItems = tab != null ? tab.numItems : panel.childCount;
            }
        }

        float rowLength = Mathf.Max(0, numItems - 1) * DecoratorPopulate.buttonOffset.x * panel.localScale.x;
        float max = orient.Slider_RIGHT_Limit;
        float min = Mathf.Min(max, orient.Slider_LEFT_Limit - rowLength);
        Vector3 position = panel.localPosition;
        position.x = Mathf.Clamp(position.x, min, max);
        panel.localPosition = position;
    }
}
