using UnityEngine;

namespace Game.Profiling
{
    /// <summary>
    /// Scene object of the street used for profiling: each flag, cleared in the editor, skips one
    /// initialisation step of the street. Without this object every step runs.
    /// </summary>
    public class StreetProfilerHelper : MonoBehaviour
    {
        public bool initFMOD = true;
        public bool initStatic = true;
        public bool initNetworkManager = true;
        public bool initStreetTuto = true;

        private static StreetProfilerHelper instance;

        public static StreetProfilerHelper Get()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<StreetProfilerHelper>();
            }
            return instance;
        }
    }
}
