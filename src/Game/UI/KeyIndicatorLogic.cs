using TMPro;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Key counter label: shows the keys the player has earned whenever it is enabled.
    /// </summary>
    public class KeyIndicatorLogic : MonoBehaviour
    {
        public TextMeshProUGUI amountText;

        private void OnEnable()
        {
            amountText.text = App.StaticGameData.GetTotalKeysEarned().ToString();
        }
    }
}
