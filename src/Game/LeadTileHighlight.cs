/*
 * A Unity component exposing a ShowUp method whose body is empty.
 */
using UnityEngine;

namespace Game
{
    public class LeadTileHighlight : MonoBehaviour
    {
        public void ShowUp()
        {
        }
    }
}
