/*
 * Writes the days field of the build number into this object's Text on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Util {
  public class BuildVersionTextLogic : MonoBehaviour {

    void Awake() {
      Text buildText = GetComponent<Text>();
      buildText.text = "Build number: " + App.BuildNumber.days;
    }
  }
}
