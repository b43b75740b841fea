using Backend;
using Game.Social;
using UnityEngine;

public class GiftingSandbox : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Logs in on start so that the key actions below have a player ID.
        ADConnectionManager.TryAutoLogin();
       
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.G))
        {
            // G sends a gift to the current player's own ID.
            GiftingManager.Instance.Gift(BackEndController.playFabId, () =>
            {
                //Refetching data seems to be necessary for the item to show up
                GiftingManager.Instance.FetchInventory();

            }, null, false);
        }

        if (Input.GetKeyUp(KeyCode.C))
        {
            GiftingManager.Instance.ClaimGift(() => {
                
            });
        }

        // ID input
        if (Input.GetKeyUp(KeyCode.I))
        {
            // Logged as an error so the ID shows up in release logs.
            Debug.LogError(BackEndController.playFabId);
        }
    }
}
