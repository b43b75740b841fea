/*
 * Registers the most recently awakened instance statically, then enables this object's FxPro
 * component only when the game data's enableFxPro flag is set.
 */
using UnityEngine;

public class FXProToggle : MonoBehaviour
{

    static FXProToggle instance;

    public static FXProToggle Instance{ get { return instance; } }

    void Awake ()
    {
        instance = this;

        ToggleFxPro ();
    }

    void ToggleFxPro ()
    {
        FxPro fxPro = gameObject.GetComponent<FxPro> ();
        // Without an FxPro component, nothing is changed.
        if (fxPro != null) { 
            if (!App.StaticGameData.enableFxPro) {
                fxPro.enabled = false;
                return;
            }
            fxPro.enabled = true;
        }
    }



}
