using PlayFab.ClientModels;
using UnityEngine;

//Will not work properly unless the UIButton has been placed on the parent object of the children
public class UIButtonItem : MonoBehaviour {

	/// <summary>
	/// Plain text read back through getItemText.
	/// </summary>
	public	string		itemText;

	// Use this for initialization
	void Start () {
	
	}
	
	public string getItemText()
	{
		return itemText;
	}

}
