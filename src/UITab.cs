using UnityEngine;

/// <summary>
/// A tab of the decorator's item menu; numItems is the number of items listed under it.
/// </summary>
public class UITab : MonoBehaviour
{
    public int numItems;
}
