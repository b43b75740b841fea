using System;
using System.Collections.Generic;
using UnityEngine;


namespace Util
{
    /// <summary>
    /// Hands scene objects to scripts that have no other link to them.
    /// </summary>
    public class ReferenceHolder : MonoBehaviour
    {
		/// <summary>
		/// A list of arbitrary object references that can be used to connect Unity's loose connected scripts (GUI/GameState).
		/// </summary>
		public List<UnityEngine.Object> references;
    }
}
