/*
 * Holds one house's appearance choices and property value as integers, with JsonProperty naming
 * the keys they map to in serialized data. Scene objects for the house and its sign ride
 * alongside. ToString formats the numeric fields for logging, leaving out flag.
 */
using PlayFab.Json;
using UnityEngine;

public class HouseData
{
    [JsonProperty(PropertyName = "MyHouseLevel")]
    public int level;

    [JsonProperty(PropertyName = "MyHouseColor")]
    public int color;

    [JsonProperty(PropertyName = "MyHouseWall")]
    public int wall;
    
    [JsonProperty(PropertyName = "MyHouseOrnament")]
    public int ornament;
    
    [JsonProperty(PropertyName = "MyHouseDoor")] 
    public int door;

    [JsonProperty(PropertyName = "MyHouseWindows")]
    public int windows;
    
    [JsonProperty(PropertyName = "MyHouseRoof")] 
    public int roof;
    
    [JsonProperty(PropertyName = "MyHouseFlag")]
    public int flag = -1;

    public GameObject houseObject;
    public GameObject fbSignObject;
    
    [JsonProperty(PropertyName = "propertyValue")]
    public int propertyValue = 100000;

    public override string ToString()
    {
        return "level: " + level + " color: " + color + " wall: " +
               wall + " ornament: " + ornament + " door: " + door + " window: " + windows + " roof: " + roof + " PV: " + propertyValue;
    }
}
