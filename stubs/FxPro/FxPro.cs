// Stand-in for FxPro (global FxPro): the post-processing component; enabling it changes nothing on screen.
using UnityEngine;

public class FxPro : MonoBehaviour { }
