using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Decorator;
using Decorator.UI;
using Util;
using Street;
using App;
using App.UI;
using Game.Social;
using Game.UI;
using Game.Rewards;

/// <summary>
/// Builds the street with the player's house, the neighbours' houses and the fences.
/// </summary>
public class PopulateNeighborhood : MonoBehaviour 
{ 
    /// <summary>
    /// The camera boundary object, scaled to the length of the street.
    /// </summary>
    public GameObject CameraBounds;

	/// <summary>
	/// The parent of the color buttons.
	/// </summary>
	public Transform ColorButtonsParent = null;
	
	/// <summary>
	/// May need in inspector all available colors here.
	/// </summary>
	private ColorButtonBehavior[] colors;

	/// <summary>
	/// The Houses.
	/// </summary>
	public Transform[] Houses;
	
	/// <summary>
	/// Reference to fence object.
	/// </summary>
	public Transform EndStreet;
	
	/// <summary>
	/// How close should the FB sign be to the Mailbox on the Z.
	/// </summary>
	private const float facebookSignDepthOffset = -2.65f;
	
	/// <summary>
	/// How much space should be added between the neighbours.
	/// </summary>
	private const float facebookSignHorizontalOffset = 0.22f;
	
	/// <summary>
	/// Distance of the giftbox from defined point.
	/// </summary>
	private const float giftBoxDepthOffset = -1.36f;

	/// <summary>
	/// Left fence.
	/// </summary>
	private GameObject leftFence;
	
	/// <summary>
	/// Right fence.
	/// </summary>
	private GameObject rightFence;
	
	/// <summary>
	/// Initial right boundary.
	/// </summary>
	private float rightZ;
	
	/// <summary>
	/// Initial left boundary.
	/// </summary>
	private float leftZ;

	/// <summary>
	/// Main house root.
	/// </summary>
	public Transform mainHouseRoot;
	
	/// <summary>
	/// Object containing all information about the player house information.
	/// </summary>
	public static HouseData myHouseData;
	
	/// <summary>
	/// List of neighbor positions to use as a look-up.
	/// </summary>
	public List<Vector3> neighborhoodHousePositions;
	
	/// <summary>
	/// References to cache of houses.
	/// </summary>
	private List<GameObject> housesCache = new List<GameObject>();

	/// <summary>
	/// References to cache of Facebook signs.
	/// </summary>
	private List<GameObject> facebookSignsCache = new List<GameObject>();
	
	/// <summary>
	/// Left boundary point.
	/// </summary>
	private Vector3 boundaryLeft = Vector3.zero;
	
	/// <summary>
	/// Right boundary point.
	/// </summary>
	private Vector3 boundaryRight = Vector3.zero;
	
	/// <summary>
	/// List of neighbors in the order they are placed on the street.
	/// </summary>
	public List<FacebookUserInfo> unorderedNeighbourList;

	/// <summary>
	/// FB sign, possibly refactor to be more agnostic.
	/// </summary>
	private FacebookSignLogic mainFBSign = null;
	
	/// <summary>
	/// Invoked when all the houses have been created.
	/// </summary>
	public static UnityAction OnInitialize;
	
	/// <summary>
	/// Called after the list of friends have been acquired from Facebook.
	/// </summary>
	public static UnityAction OnLateInitialize;
	
	/// <summary>
	/// Invokes cleanup methods before a new level has requested it.
	/// </summary>
	private UnityAction OnCleanUp = null;

	/// <summary>
	/// The instance of this class.
	/// </summary>
	private static PopulateNeighborhood instance = null;

	/// <summary>
	/// Gets the instance for PopulateNeighborhood.
	/// </summary>
	public static PopulateNeighborhood Instance
	{
		get 
		{
			return instance;
		}
	}

	/// <summary>
	/// The player house door indicator.
	/// </summary>
	public PlayerDoorIndicator playerDoorIndicator;

	/// <summary>
	/// Awake runs before any Start, so the UI pools, the game data and the color list must be ready
	/// here; SpawnFacebookSign, SpawnAvailableGiftBoxes and SetColor all read them later.
	/// </summary>
	void Awake()
	{
		App.UI.UIManager.Instance.InitializeUIPools();
		StaticGameData.InitializeGameDataOnce();
		
		//Get all available colors
		GetAllColors();
		
		neighborhoodHousePositions = new List<Vector3>();
		
		unorderedNeighbourList = new List<FacebookUserInfo>();
		
		instance = this;
	}

	// Use this for initialization
	void Start () 
	{
		// OnCleanUp holds one delegate per spawned sign and gift box; it is run and then dropped
		// so that pooled objects are despawned before the street is built again.
		if (OnCleanUp != null) 
		{
			OnCleanUp();
		}
		
		OnCleanUp = null;
		
		Initialize();
	}


	void Initialize()
	{
		// The cleanup runs first so a rebuild never leaves houses, fences or the main house from
		// an earlier pass in the scene.
		DestroyAll();
		
		if (myHouseData == null) 
		{
			myHouseData = new HouseData();
		}
		
		CreatePlayerHouse(myHouseData);
		
		// The gift box is placed relative to mainHouseRoot, so it must be spawned after
		// CreatePlayerHouse.
		SpawnAvailableGiftBoxes(Vector3.zero);
		
		// The main sign is created before PopulateNeighborhoodFromData, which calls SetFBInfo on
		// it once friends are loaded.
		mainFBSign = SpawnFacebookSign(Vector3.zero, null, true).GetComponent<FacebookSignLogic>();

		PopulateNeighborhoodFromData();
		
		// Houses must exist before decoration, because DecorateHouse skips any house whose
		// houseObject is null.
		DecorateHouses();
		
		// Fences read boundaryLeft and boundaryRight as PopulateNeighborhoodFromData leaves them,
		// so they must come after it.
		GenerateFences();
		
		
		//If we missed the player list event (a hug), do this
		if (FriendsManager.Instance.initialized) 
		{
			// If friends finished loading before this object started, the event below has already
			// fired, so the rebuild is called directly.
			LateInitialize();
		}
		
		SimpleEventManager.Instance.StartListening("FriendsManagerLoaded", LateInitialize);
		
		//Only invoke for the first time around.
		if (OnInitialize != null) 
		{
			OnInitialize();
		}

        //Only Getting gifts after we are on the street
        GiftingManager.Instance.FetchInventory();
	}
	
	/// <summary>
	/// Called after the name list has been acquired from FB.
	/// </summary>
	void LateInitialize()
	{
		// The main house and all neighbour houses are destroyed and rebuilt. The main sign and
		// gift box are not respawned here, so mainFBSign keeps pointing at the instance from
		// Initialize.
		DestroyAll();
		
		// The player's Facebook entry then shares the same HouseData instance, so DecorateHouses
		// decorates the object that was just created.
		FriendsManager.Instance.playerFbInfo.HouseInfo = myHouseData;
		CreatePlayerHouse(FriendsManager.Instance.playerFbInfo.HouseInfo);
			
        //Only Getting gifts after we are on the street
        GiftingManager.Instance.FetchInventory();
		        
		PopulateNeighborhoodFromData();

		DecorateHouses();
		GenerateFences();

		if (OnLateInitialize != null) 
		{
			OnLateInitialize();
		}
	}
	
	/// <summary>
	/// Creates the player's house.
	/// </summary>
	/// <param name='houseInfo'>
	/// House data.
	/// </param>
	public void CreatePlayerHouse(HouseData houseInfo)
	{
		// houseInfo.level is used directly as an index into Houses, with no range check as in
		// CreateHouseAtLocation, so it must be below Houses.Length.
		mainHouseRoot = (Transform)Instantiate(Houses[houseInfo.level], new Vector3(0, 0, 0), Quaternion.identity);
        DecoratorLogic.SetFlagVisiblity(houseInfo.flag >= 0);
		houseInfo.houseObject = mainHouseRoot.gameObject;

		InitPlayerHouseIndicator();
	}

	/// <summary>
	/// Initializes the player neighbourhood indicator.
	/// </summary>
	private void InitPlayerHouseIndicator()
	{
		Transform playerDoor = mainHouseRoot.Find("DoorIndicator");
		
		if (playerDoor != null)
		{
			playerDoorIndicator = playerDoor.GetComponent<PlayerDoorIndicator>();
		}
	}
	
	/// <summary>
	/// Spawns the facebook sign.
	/// </summary>
	/// <param name='horizontalOffset'>
	/// Horizontal offset.
	/// </param>
	private FacebookSignLogic SpawnFacebookSign(Vector3 horizontalOffset, FacebookUserInfo fbInfo, bool isMainPlayer)
	{
		GameObject fbSignPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.FacebookSign];
		
		GameObject facebookSignInstance = gameObject.SpawnUIElement(fbSignPrefab, false);
		
		// Both offsets are measured along the sign's own axes. The constant named for depth moves
		// it along right, and the one named for horizontal spacing moves it along forward.
		facebookSignInstance.transform.position += horizontalOffset + 
			facebookSignInstance.transform.forward * facebookSignHorizontalOffset + 
				facebookSignInstance.transform.right * facebookSignDepthOffset;
		
		FacebookSignLogic logic = facebookSignInstance.GetComponent<FacebookSignLogic>();
		logic.SetFBInfo(fbInfo);
		logic.isMainPlayer = isMainPlayer;
		
		// The pooled instance is captured by the closure so the next cleanup can return it to the
		// pool.
		OnCleanUp += delegate { facebookSignInstance.Despawn(); };

		return logic;
	}
	
	/// <summary>
	/// Spawns giftboxes if there are any available for the player.
	/// </summary>
	/// <param name='horizontalOffset'>
	/// How much to offset next to the end point.
	/// </param>
	private void SpawnAvailableGiftBoxes(Vector3 horizontalOffset)
	{
		GameObject giftboxPrefab = UIManager.Instance.UIPrefabs[UIPrefabKey.Giftbox];
		
		GameObject giftboxInstance = gameObject.SpawnUIElement(giftboxPrefab, false);
		
		//Check to see if there is a giftpile anchor
		Transform giftpileAnchor = mainHouseRoot.Find("GiftPileAnchor");
		
		if (giftpileAnchor != null)
		{
			// An anchor in the house prefab takes priority; the offset below is the fallback for
			// prefabs without one.
			giftboxInstance.transform.position = giftpileAnchor.transform.position;
		}
		else
		{
			giftboxInstance.transform.position += horizontalOffset + 
				giftboxInstance.transform.right * giftBoxDepthOffset;
		}
	
		OnCleanUp += delegate { giftboxInstance.Despawn(); };
	}
	
	/// <summary>
	/// Returns the farthest left position of a neighbor.
	/// </summary>
	/// <returns>
	/// The far left neighbor position.
	/// </returns>
	public Vector3 GetFarLeftNeighborPosition()
	{
		//Return first node because it is the closest to the left endpoint.
		if (neighborhoodHousePositions.Count > 0)
		{
			// Left-side houses are inserted at index 0 while the street is built, so the first
			// entry is the leftmost house.
			return neighborhoodHousePositions[0];
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Returns the farthest right position of a neighbor.
	/// </summary>
	/// <returns>
	/// The far right neighbor position.
	/// </returns>
	public Vector3 GetFarRightNeighborPosition()
	{
		//Return last node because it is the closest to the right endpoint.
		if (neighborhoodHousePositions.Count > 0)
		{
			return neighborhoodHousePositions[neighborhoodHousePositions.Count - 1];
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Returns the left neighbors position given the currently influenced fb sign depth. 
	/// </summary>
	/// <returns>
	/// The left neighbor position.
	/// </returns>
	/// <param name='positionZ'>
	/// The depth of  the fb sign.
	/// </param>
	public Vector3 GetLeftNeighborPosition(float positionZ)
	{
		// This throws on an empty list. It walks from the left end and stops at the first house
		// that is not more than 0.5 past positionZ, which relies on the list staying sorted by z.
		Vector3 selectedPosition = neighborhoodHousePositions[0];
		
		for (int i = 0; i < neighborhoodHousePositions.Count; i ++)
		{
			if (neighborhoodHousePositions[i].z > positionZ + 0.5f)
			{
				selectedPosition = neighborhoodHousePositions[i];
			}
			else
			{
				break;
			}
		}
		
		return selectedPosition;
	}
	
	/// <summary>
	/// Returns the right neighbors position given the currently influenced fb sign depth. 
	/// </summary>
	/// <returns>
	/// The right neighbor position.
	/// </returns>
	/// <param name='positionZ'>
	/// The depth of the fb sign.
	/// </param>
	public Vector3 GetRightNeighborPosition(float positionZ)
	{
		// This mirrors GetLeftNeighborPosition from the right end and also throws on an empty
		// list.
		Vector3 selectedPosition = neighborhoodHousePositions[neighborhoodHousePositions.Count - 1];

		for (int i = neighborhoodHousePositions.Count - 1; i >= 0; i --)
		{
			if (neighborhoodHousePositions[i].z < positionZ - 0.5f)
			{
				selectedPosition = neighborhoodHousePositions[i];
			}
			else
			{
				break;
			}
		}
		
		return selectedPosition;
	}

	/// <summary>
	/// Centers the camera on a neighbor.
	/// </summary>
	/// <param name='index'>
	/// Index of the neighbor.
	/// </param>
	public void CenterOnFriend(int index)
	{
		// The index refers to street build order, and that house must already be spawned, or
		// houseObject is null.
		Vector3 headPosition = unorderedNeighbourList[index].HouseInfo.houseObject.transform.position;
		
		StreetCameraLogic.Instance.streetCameraCtrl.CenterOnTarget(headPosition);
	}

	/// <summary>
	/// Gets the selected friend.
	/// </summary>
	/// <returns>
	/// The selected friend.
	/// </returns>
	public int GetSelectedFriend()
	{
		Vector3 streetCameraPosition = StreetCameraLogic.Instance.streetCameraCtrl.mainCamera.transform.position;
		
		float leastDistance = float.MaxValue;
		
		// -1 means no neighbour lies within 4.66 units of the camera.
		int selectedIndex = -1;
		
		for (int i = 0; i < unorderedNeighbourList.Count; i ++)
		{
			Vector3 neighborPosition = unorderedNeighbourList[i].HouseInfo.houseObject.transform.position;
			
			float distance = (neighborPosition - streetCameraPosition).magnitude;
			
			//Check if the person is in the radius of detection
			if (distance < leastDistance && distance < 4.66f)
			{
				leastDistance = distance;
				
				selectedIndex = i;
			}
		}
		
		return selectedIndex;
	}

	
	/// <summary>
	/// Populates the neighborhood from a list of FB objects.
	/// </summary>
	private void PopulateNeighborhoodFromData()
	{   
		neighborhoodHousePositions.Clear();
		
		//Add the main player to the cached list
		neighborhoodHousePositions.Add(mainHouseRoot.position);
		
		bool isRight = true;

		// The first boundaries are the edges of the player's house; neighbours are then chained
		// outward from them.
		rightZ = DecoratorLogic.FindTransform(mainHouseRoot, "BoundaryRight").position.z;
		leftZ = DecoratorLogic.FindTransform(mainHouseRoot, "BoundaryLeft").position.z;
		
		//Set the first right and left boundaries. Here, we start with the main player house.
		boundaryLeft = new Vector3(0, 0, leftZ);
		boundaryRight = new Vector3(0, 0, rightZ);
		
		if (FriendsManager.Instance.initialized)
		{
		    mainFBSign.SetFBInfo(FriendsManager.Instance.playerFbInfo);
		}
		
		//Get friendslist and see how many friend objects are available from FB and return to the return object
		Dictionary<string, FacebookUserInfo>.ValueCollection neighbours = FriendsManager.Instance.neighbours.Values;

		List<FacebookUserInfo> onlyFriendsList = FriendsManager.Instance.FriendsOnly;
		
		//Reorder by last name if possible, then first name. 
		onlyFriendsList.Sort((FacebookUserInfo a, FacebookUserInfo b) =>
		{
			if (a.lastName.CompareTo(b.lastName) == 0)
			{
				return a.firstName.CompareTo(b.firstName);
			}
			
			return a.lastName.CompareTo(b.lastName);
		});
		
		//Clear the cache to ensure nothing was duplicated, it should be empty still if this is the first time around.
		unorderedNeighbourList.Clear();
		
		//Iterate through all neighbors in the current friendslist (no random npcs), alternate left and right on the sidewalk
		
		int i = 0;
		int j = 0;
		for (; i < onlyFriendsList.Count; i ++)
		{
			//If right is empty, insert the current neighbor in the neighbour list to the front of the list.
			if (isRight)
			{
				// Even-numbered steps take from the front of the sorted list. Odd steps take Count
				// - j, so with 4 friends the indices taken are 0, 3, 1, 2. Because every item goes
				// in at index 0, the result comes out reversed.
				unorderedNeighbourList.Insert(0, onlyFriendsList[j++]);
			}
			else //Insert from the end of the friends list. This implies that if the friend was unordered, we now have an ordered list.
			{
				unorderedNeighbourList.Insert(0, onlyFriendsList[onlyFriendsList.Count - j]);
			}
			
			//Toggle boolean.
			isRight = !isRight;
		}
		
		foreach (FacebookUserInfo neighbor in neighbours )
		{
			// Entries with ID -1 go after the friends. Fake entries added on earlier runs are
			// already in neighbours and come back through this loop, so a later pass creates no
			// new ones.
			if (neighbor.ID == -1)
			{
				unorderedNeighbourList.Add(neighbor);
			}
		}
		
		//Create fake friends
		int fillIterator = 0;
		// The street always holds at least 10 neighbours; any gap is filled with random houses.
		while (unorderedNeighbourList.Count < 10)
		{
			FacebookUserInfo info = new FacebookUserInfo("fake" + fillIterator, string.Empty, string.Empty);
			info.HouseInfo = new HouseData();
			// The level is randomised between two below and two above the player's level, clamped
			// to 0..5; the upper bound of Random.Range(int,int) is exclusive.
			info.HouseInfo.level = UnityEngine.Random.Range(Mathf.Max(0, myHouseData.level - 2), Mathf.Min(myHouseData.level + 3, 6));
			info.HouseInfo.color = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseColor);
			info.HouseInfo.flag = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.Flag);
			info.HouseInfo.door = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseDoor);
			info.HouseInfo.windows = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseWindows);
			info.HouseInfo.ornament = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseOrnament);
			info.HouseInfo.roof = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseRoof);
			info.HouseInfo.wall = StaticGameData.ItemCatalog.GetRandomPurchasableItemNumber(ADItemCatalog.ADItemType.HouseWall);

            ADReward currentPropertyValueReward = ADRewardManager.Get().GetHouseRewardForLevel(info.HouseInfo.level);
            ADReward newPropertyValueReward = ADRewardManager.Get().GetHouseRewardForLevel(info.HouseInfo.level + 1);
            // The value falls between this level's reward threshold and the next one. With no
            // reward for the next level, the range runs from the current threshold to 500000 above
            // it.
            info.HouseInfo.propertyValue = UnityEngine.Random.Range(
                    (currentPropertyValueReward == null) ? 100000 : currentPropertyValueReward.rewardCondition.propertyValue,
                    (newPropertyValueReward == null) ? currentPropertyValueReward.rewardCondition.propertyValue + 500000 : newPropertyValueReward.rewardCondition.propertyValue
            );
            info.basicProgress = new FacebookUserInfo.ScoreHighlight();
			
			// Adding to neighbours makes DecorateHouses decorate these houses too. The key is
			// playfabId, so a duplicate key would throw.
			FriendsManager.Instance.neighbours.Add(info.playfabId, info);
			unorderedNeighbourList.Add(info);
			
			fillIterator ++;
		}
		
		isRight = true;
		
		//Iterate through the sorted list. 
		foreach (FacebookUserInfo neighbor in unorderedNeighbourList)
		{
			GameObject neighborHouse;
			
			//If for some reason we did not manage to download the neighbour's house data, place the default house instead.
			if (neighbor.HouseInfo.level < Houses.Length)
            {
                // A house's BoundaryLeft and BoundaryRight z values are its extents relative to
                // its pivot, read from the prefab, so houses of different widths fit edge to edge.
                leftZ = DecoratorLogic.FindTransform(Houses[neighbor.HouseInfo.level], "BoundaryLeft").position.z;
                rightZ = DecoratorLogic.FindTransform(Houses[neighbor.HouseInfo.level], "BoundaryRight").position.z;

            }
			else //House data not found.
			{
                leftZ = DecoratorLogic.FindTransform(Houses[0], "BoundaryLeft").position.z;
                rightZ = DecoratorLogic.FindTransform(Houses[0], "BoundaryRight").position.z;
			}

			if (isRight)
			{
				//Shift to right.
				boundaryRight -= new Vector3(0, 0, leftZ);

				neighborHouse = CreateHouseAtLocation(neighbor.HouseInfo, boundaryRight);

				housesCache.Add(neighborHouse);

				neighbor.HouseInfo.houseObject = neighborHouse;

				//Insert at back.
				neighborhoodHousePositions.Insert(neighborhoodHousePositions.Count, neighborHouse.transform.position);
				
				neighbor.HouseInfo.fbSignObject = 
					SpawnFacebookSign(boundaryRight, neighbor, false).gameObject;

				PropertyValueDisplayController pvdc = neighborHouse.GetComponentInChildren<PropertyValueDisplayController>();
				pvdc.SetCurrentPropertyValue(neighbor.HouseInfo.propertyValue);
				pvdc.DeactivateHouseIcon();

				//After spawning the new neighbor, let's re-calclulate the next boundary and assign it to the global.
				boundaryRight += new Vector3(0, 0, rightZ);
			}
			else
			{
				//Shift to left.
				boundaryLeft -= new Vector3(0, 0, rightZ);

				neighborHouse = CreateHouseAtLocation(neighbor.HouseInfo, boundaryLeft);

				housesCache.Add(neighborHouse);
				
				neighbor.HouseInfo.houseObject = neighborHouse;

				//Insert at front.
				neighborhoodHousePositions.Insert(0, neighborHouse.transform.position);
				
				neighbor.HouseInfo.fbSignObject = 
					SpawnFacebookSign(boundaryLeft, neighbor, false).gameObject;

				PropertyValueDisplayController pvdc = neighborHouse.GetComponentInChildren<PropertyValueDisplayController>();
				pvdc.SetCurrentPropertyValue(neighbor.HouseInfo.propertyValue);
				pvdc.DeactivateHouseIcon();

				//After spawning the new neighbor, let's re-calclulate the next boundary and assign it to the global.
				boundaryLeft += new Vector3(0, 0, leftZ);
			}

			//Toggle boolean.
			isRight = !isRight;
		}
	}
	
	/// <summary>
	/// Generates the fences by instantiating a new fence with the appropriate coordinates.
	/// Also appropriately calculates the new scaling of the bounds object for camera movement.
	/// </summary>
	public void GenerateFences()
	{
		// Each fence is placed with the same edge-to-edge step as the houses, one at each end of
		// the street.
		leftZ = DecoratorLogic.FindTransform(EndStreet, "BoundaryLeft").position.z;
		rightZ = DecoratorLogic.FindTransform(EndStreet, "BoundaryRight").position.z;
		
		boundaryRight -= new Vector3(0, 0, leftZ);
		
		leftFence = Instantiate(EndStreet.gameObject, boundaryRight, Quaternion.identity) as GameObject;
		
		boundaryLeft -= new Vector3(0, 0, rightZ);
		
		rightFence = Instantiate(EndStreet.gameObject, boundaryLeft, Quaternion.identity) as GameObject;
		
		// The camera bounds span the z distance between the two fence pivots, less 2 units.
		Vector3 bounds = new Vector3(
			(boundaryLeft - boundaryRight).z - 2.0f, CameraBounds.transform.localScale.y, CameraBounds.transform.localScale.z);
		
		//Subtract a tad bit for the scaling
		CameraBounds.transform.localScale = bounds;
	}
	
	/// <summary>
	/// Clears any house, fence, and fb signs cache.
	/// </summary>
	public void DestroyAll()
	{
		//Destroy fences
		if (leftFence != null)
		{
			Destroy(leftFence);
		}
		if (rightFence != null)
		{
			Destroy(rightFence);
		}
		
		//Destroy started object
		foreach ( GameObject o in housesCache )
		{
			Destroy(o);
		}
		
		// Signs are despawned through the neighbour list of the previous build, before
		// PopulateNeighborhoodFromData clears that list.
		foreach (FacebookUserInfo info in unorderedNeighbourList)
		{
			if (info.HouseInfo != null && info.HouseInfo.fbSignObject != null)
			{
				info.HouseInfo.fbSignObject.Despawn();
			}
		}

		housesCache.Clear();

		facebookSignsCache.Clear();
		
		FacebookUserInfo playerFBInfo = FriendsManager.Instance.playerFbInfo;

		//Destroy main house
		if (mainHouseRoot != null)
		{
			Destroy(mainHouseRoot.gameObject);
		}
	}
	
	/// <summary>
	/// Get all the color materials we set in the Materials folder.
	/// </summary>
	public void GetAllColors()
	{
		Dictionary<int, ADItemCatalog.ADItemData> itemData = StaticGameData.ItemCatalog.itemCatalogDictionary;

		int countColors = 0;
		foreach (KeyValuePair<int, ADItemCatalog.ADItemData> entry in itemData)
		{
			if (entry.Value.type == ADItemCatalog.ADItemType.HouseColor)
			{
				++countColors;
			}
		}

		// One button is made per HouseColor entry in the catalog. The material files are loaded by
		// a sequential index 0..count-1, so the color numbers must be contiguous.
		colors = new ColorButtonBehavior[countColors];
		
		string colorIndex = "0";
		for (int i = 0; i < countColors; i ++)
		{
			colorIndex = i.ToString();
			
			ColorButtonBehavior colorButton = gameObject.AddComponent<ColorButtonBehavior>();
			
			Material wall = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWall_COLOR" + colorIndex, false) as Material;
			
			Material door = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseDoor_COLOR" + colorIndex, false) as Material;
			
			Material ornament = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseOrnament_COLOR" + colorIndex, false) as Material;
			
			Material windows = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWindows_COLOR" + colorIndex, false) as Material;

			Material windows_small = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseWindowsSmall_COLOR" + colorIndex, false) as Material;

			Material roof = ResourcesUtility.Load("Materials/COLORS/HOUSE/HouseRoof_COLOR" + colorIndex, false) as Material;
			
			colorButton.AssignSavedMaterials(wall, door, ornament, windows, windows_small, roof);
			
			colorButton.colorIndex = i;
			
			colors[i] = colorButton;
		} 
	}

	/// <summary>
	/// Creates the house at location.
	/// </summary>
	/// <returns>
	/// The house at location.
	/// </returns>
	/// <param name="houseInfo">House information</param>
	/// <param name="position">Position.</param>
	public GameObject CreateHouseAtLocation(HouseData houseInfo, Vector3 position)
	{
		// Out-of-range levels fall back to the first house prefab.
		int level = houseInfo.level < Houses.Length ? houseInfo.level : 0;
		return ((Transform)Instantiate(Houses[level], position, Quaternion.identity)).gameObject;
	}
	
	/// <summary>
	/// Swaps a neighbor's house and fb sign with another's at the same location.
	/// </summary>
	/// <param name='userFrom'>
	/// Current user
	/// </param>
	/// <param name='userTo'>
	/// User that replaces the current user
	/// </param>
	public void SwapHouse (FacebookUserInfo userFrom, FacebookUserInfo userTo)
	{
		HouseData hdUserFrom = userFrom.HouseInfo;
		HouseData hdUserTo = userTo.HouseInfo;
		
		Vector3 position = hdUserFrom.houseObject.transform.position;
		
		//Get neighbour index
		int index = unorderedNeighbourList.IndexOf(userFrom);
		
		Destroy(hdUserFrom.houseObject);
		
		unorderedNeighbourList.Remove(userFrom);
		
		GameObject neighbor = CreateHouseAtLocation(hdUserTo, position);
		
		housesCache.Add(neighbor);
		
		hdUserTo.houseObject = neighbor;
		
		// The replacement takes the same slot, so the street order and the index used by
		// CenterOnFriend stay the same.
		unorderedNeighbourList.Insert(index, userTo);
		
		//Remove current sign
		hdUserFrom.fbSignObject.Despawn();
		
		// The new sign is spawned only once friends are loaded; otherwise fbSignObject keeps its
		// old value.
		if (FriendsManager.Instance.initialized)
		{
	 		hdUserTo.fbSignObject = 	
				SpawnFacebookSign (position, userTo, false).gameObject;
		}
		
		PropertyValueDisplayController pvdc = neighbor.GetComponentInChildren<PropertyValueDisplayController>();
		pvdc.SetCurrentPropertyValue(userTo.HouseInfo.propertyValue);

		DecorateHouse(neighbor, hdUserTo);
	}
	
	/// <summary>
	/// Creates the house with a specific decoration.
	/// </summary>
	public void DecorateHouses()
	{
		Dictionary<string, FacebookUserInfo> neighbors = FriendsManager.Instance.neighbours;
		
		foreach (FacebookUserInfo neighbor in neighbors.Values)
		{
			DecorateHouse(neighbor.HouseInfo.houseObject, neighbor.HouseInfo);
		}
		
		FacebookUserInfo playerFBInfo = FriendsManager.Instance.playerFbInfo;

		if (playerFBInfo != null && playerFBInfo.HouseInfo != null)
		{
		    DecorateHouse(playerFBInfo.HouseInfo.houseObject, playerFBInfo.HouseInfo);
		}
		else
		{
			DecorateHouse(myHouseData.houseObject, myHouseData);
		}
	}

	public void DecorateHouse(GameObject houseObject, HouseData houseData)
	{
		if (houseObject == null)
			return;

		// DecoratorLogic works on the house given here, and every Set call below, including
		// SetColor, applies to that house.
		DecoratorLogic.AssignHouseObjects(houseObject);
		
		DecoratorLogic.SetWindows(houseData.windows);
		
		DecoratorLogic.SetDoor(houseData.door);
		
		DecoratorLogic.SetOrnament(houseData.ornament);
		
		DecoratorLogic.SetWall(houseData.wall);
		
		DecoratorLogic.SetRoof(houseData.roof);

        DecoratorLogic.SetFlag(houseData.flag);

        DecoratorLogic.SetFlagVisiblity(houseData.flag >= 0);

		SetColor(houseData.color);
	}

	public void UpdateMyHouse(HouseData houseData)
	{
		myHouseData = houseData;
		// The main house is replaced, but the neighbours and fences are left as they are.
		Destroy(PopulateNeighborhood.Instance.mainHouseRoot.gameObject);
        CreatePlayerHouse(myHouseData);
		DecorateHouse(myHouseData.houseObject, myHouseData);
	}
	
	/// <summary>
	/// Assigns colors to a house
	/// </summary>
	private void SetColor(int index)
	{
		// Color indices at or above the number of loaded colors are skipped, leaving the house
		// uncolored.
		if (index < colors.Length)
		{
			colors[index].AssignDoorColors   ( DecoratorLogic.HouseDoor    ) ;
			colors[index].AssignOrnamentColors(DecoratorLogic.HouseOrnament.transform);
			colors[index].AssignWindowColors (DecoratorLogic.HouseWindows.transform) ;
			colors[index].AssignRoofColor    ( DecoratorLogic.HouseRoof    ) ;
		}
	}

    /// <summary>
    /// Pooled signs and gift boxes are returned when this object is destroyed, and the event
    /// listener is removed.
    /// </summary>
    public void OnDestroy()
    {
		if (OnCleanUp != null) 
		{
			OnCleanUp();
		}

		SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", LateInitialize);
    }
}
