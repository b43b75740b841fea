/*
 * Plays scale-bounce animations on GameObjects through enumerators stored per object, which the
 * owner must advance by calling Update every frame. Starting a new wobble on the same object
 * replaces its running one. Enumerators that report completion are collected during the loop and
 * removed afterwards, since the dictionary cannot change while it is being enumerated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Util.Tweens;

namespace Util {
  public class ButtonWobbler {

    Dictionary<GameObject, IEnumerator> wobbleAnims = new Dictionary<GameObject, IEnumerator>();
    HashSet<GameObject> deletedList = new HashSet<GameObject>();

    public void MakeButtonWobble(GameObject button) {
      wobbleAnims[button] = AnimateButtonWobble(button);
    }

    IEnumerator AnimateButtonWobble(GameObject button) {
      button.transform.SetUniformLocalScale(0.7f);
      Tweener wobbleTween = new UniformLocalScaleTweener(button.transform, 1f)
          .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC);

      // The first step only yields, so the tween starts advancing on the following Update call.
      while (!wobbleTween.IsDone) {
        yield return null;

        wobbleTween.Update();
      }

      yield break;
    }

    public void MakeScoreWobble(GameObject scoreTextObj, bool multiplyByBaseScale = false) {
      wobbleAnims[scoreTextObj] = AnimateScoreWobble(scoreTextObj, multiplyByBaseScale);
    }

    IEnumerator AnimateScoreWobble(GameObject scoreTextObj, bool multiplyByBaseScale = false) {
      // With multiplyByBaseScale and a current scale of 2, the object starts at 1.4, overshoots
      // toward 2.4, then settles back at 2.
      float baseScale = multiplyByBaseScale ? scoreTextObj.transform.localScale.x : 1f;

      ExponentialInterpolator scaleDuration = new ExponentialInterpolator(1, 0.3f, 0.5f);
      scaleDuration.endTime = 1f;

      scoreTextObj.transform.SetUniformLocalScale(0.7f * baseScale);
      Tweener wobbleTween = new UniformLocalScaleTweener(scoreTextObj.transform, 1.2f * baseScale)
          .SetEasingCurve(Tweener.EasingCurve.LINEAR_TO_EASE_OUT_ELASTIC, scaleDuration);

      while (!wobbleTween.IsDone) {
        yield return null;

        wobbleTween.Update();
      }

      yield return new WaitForSeconds(2);

      wobbleTween = new UniformLocalScaleTweener(scoreTextObj.transform, baseScale)
          .SetEasingCurve(Tweener.EasingCurve.SHARP_ELASTIC);

      while (!wobbleTween.IsDone) {
        yield return null;

      wobbleTween.Update();
    }

    yield break;
  }

  public void Update() {
    if (wobbleAnims.Count == 0) {
      return;
    }

    foreach (var kvp in wobbleAnims) {
      // MoveNext returning false means the animation finished, so the object is queued for
      // removal.
      if (kvp.Value.MoveNext() == false) {
        deletedList.Add(kvp.Key);
      }
    }

    if (deletedList.Count > 0) {
      foreach (var deleted in deletedList) {
        wobbleAnims.Remove(deleted);
      }

        deletedList.Clear();
      }
    }
  }
}
