/*
 * Spawns UI image bubbles from a fixed-size pool at a steady rate; each drifts sideways and rises
 * past the top of the screen while spinning, then goes back to the pool when its tween ends.
 * Initialize clears any live bubbles, can pre-simulate some seconds of emission, and starts the
 * emission enumerator. Update steps that enumerator by hand each frame, then every live tween.
 * Finish callbacks only queue their image in deadAnims, and ClearDeadObjects drops those from
 * bubbleAnims after the loop, so a callback fired while Update walks bubbleAnims does not change
 * the dictionary mid-enumeration. StopEmittion halts new spawns and lets existing bubbles finish.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using Util.Tweens;

namespace Util {

  public class BubblerLogic : MonoBehaviour {

    public int bubblesPerSecond = 50;
    public float speedMultiplier = 1;

    public RectTransform bubbleOriginNode;
    public Object[] bubbleSpritePrefabs;

    public float pregenerateTime;
    public float pushAmount;

    private IEnumerator anim;
    private RectTransform[] prefabTransforms;
    private ImagePool imagePool;

    private Dictionary<PooledImage, Tweener> bubbleAnims = new Dictionary<PooledImage, Tweener>();
    private Dictionary<PooledImage, int> bubbleToPoolIdx = new Dictionary<PooledImage, int>();
    private HashSet<PooledImage> deadAnims = new HashSet<PooledImage>();

    private bool emit;

    private static readonly int BubbleLimit = 170;
    private static int bubbleSpawnAmount;

    private void Awake() {
      // Every pooled image is built from the first prefab, and the other prefabs only lend their
      // size at spawn. With autoAllocate off the pool holds at most BubbleLimit images, so
      // SpawnImage can return null once that many are alive.
      imagePool = new ImagePool(bubbleSpritePrefabs[0], BubbleLimit, transform);
      imagePool.autoAllocate = false;

      prefabTransforms = new RectTransform[bubbleSpritePrefabs.Length];

      for (int i = 0; i < prefabTransforms.Length; i++) {
        prefabTransforms[i] = ((GameObject)bubbleSpritePrefabs[i]).GetComponent<RectTransform>();
      }

      if (bubbleOriginNode == null) {
        bubbleOriginNode = (RectTransform)transform;
      }
    }

    public void Initialize() {
      ClearAll();

      if (pregenerateTime > 0f) {
        PreGenerate(pregenerateTime);
      }

      anim = AnimateBubbles();

      emit = true;
    }

    // Update is called once per frame
    void Update() {

      if (anim != null) {
        anim.MoveNext();
      }

      foreach (var kvp in bubbleAnims) {
        kvp.Value.Update();
      }

      ClearDeadObjects();
    }

    IEnumerator AnimateBubbles() {
      Canvas parentCanvas = gameObject.FindInParents<Canvas>();
      float screenHeightScaled = 0;

      if (parentCanvas.renderMode == RenderMode.WorldSpace) {
        screenHeightScaled = parentCanvas.GetComponent<RectTransform>().sizeDelta.y /
            this.transform.lossyScale.x;
      } else {
        screenHeightScaled = Screen.height / parentCanvas.scaleFactor;
      }

      float accum = 0f;

      while (true) {
        // Fixed-rate emission with carry-over: at 50 per second the delay is 0.02 s, so a 0.05 s
        // frame spawns two bubbles and keeps 0.01 s for the next frame.
        float delay = 1 / (float)bubblesPerSecond;

        accum += Time.deltaTime;

        while (accum >= delay) {
          // While stopped, accumulated time is kept but not spent.
          if (!emit) break;
          accum -= delay;
          GenerateSingleBubble(screenHeightScaled);
        }

        yield return null;
      }
    }

    void GenerateSingleBubble(float screenHeightScaled, float startTime = 0f) {
      // A random point inside the origin node's rect, centred on its local position.
      Vector3 position = bubbleOriginNode.localPosition +
          new Vector3(bubbleOriginNode.sizeDelta.x * (Random.value - 0.5f),
              bubbleOriginNode.sizeDelta.y * (Random.value - 0.5f));
      int prefabIdx = Random.Range(0, bubbleSpritePrefabs.Length);
      PooledImage obj = imagePool.SpawnImage(null, position, 0, null);

      if (obj != null) {
        obj.imageComponent.rectTransform.sizeDelta = prefabTransforms[prefabIdx].sizeDelta;
        // 2 to 2.8 seconds at multiplier 1; a multiplier of 2 gives 1 to 1.4 seconds.
        float duration = Random.Range(2f, 2.8f) / speedMultiplier;
        float endDelta = Random.value - 0.5f;

        if (pushAmount > 0f) {
          // Pushes bubbles outward in proportion to their offset: x = 100 in a 400-wide origin
          // with pushAmount 0.5 adds 0.125 of the width to the drift.
          endDelta += pushAmount * (position.x / bubbleOriginNode.sizeDelta.x);
        }

        float endXPos = obj.transform.localPosition.x + bubbleOriginNode.sizeDelta.x * endDelta;
        // The target height is 1.2 screen heights, so the bubble clears the top edge before it
        // finishes.
        Vector3 endPos = (new Vector3(0,
                screenHeightScaled * 1.2f,
                0) +
            obj.transform.rotation * new Vector3(endXPos,
                0f,
                0f)) * obj.transform.lossyScale.x;

        endPos.z = obj.transform.position.z;

        MultiTweener tweener = new MultiTweener(
            new LocalAngleAxisTweener(obj.transform,
                    Random.Range(-90f, 90f),
                    Vector3.forward)
                .SetDuration(duration),
            new PositionTweener(obj.transform,
                    endPos)
                .SetEasingCurve(
                    Tweener.EasingCurve.IN_QUADRATIC)
                .SetDuration(duration)
                .SetOnFinish(GetSuicideFunc(obj, prefabIdx)));

        bubbleAnims.Add(obj, tweener);
        bubbleToPoolIdx[obj] = prefabIdx;

        // A non-zero start time moves the tween forward so pre-generated bubbles appear
        // mid-flight.
        if (startTime != 0f) {
          tweener.AdvanceToTime(startTime);
        }
      }
    }

    /// <summary>
    /// Fills the screen as if emission had already run for the given time. At 50 per second and 2
    /// seconds, it spawns 100 bubbles, with the first advanced 2 s and the last 0.02 s. Canvases
    /// are forced to update first, so the scale factor and rect sizes it reads are current.
    /// </summary>
    public void PreGenerate(float time) {
      Canvas.ForceUpdateCanvases();

      float screenHeightScaled = Screen.height / gameObject.FindInParents<Canvas>().scaleFactor;
      int spawnCount = Mathf.RoundToInt(bubblesPerSecond * time);

      for (int i = 0; i < spawnCount; i++) {
        GenerateSingleBubble(screenHeightScaled, time - (i / (float)bubblesPerSecond));
      }
    }

    /// <summary>
    /// Returns the image to the pool at once, but only queues its removal from bubbleAnims.
    /// </summary>
    Tweener.Callback GetSuicideFunc(PooledImage obj, int poolID) {
      return () => {
          imagePool.DestroyImage(obj);
          deadAnims.Add(obj);
        };
    }

    void ClearDeadObjects() {
      foreach (var obj in deadAnims) {
        bubbleAnims.Remove(obj);
      }

      deadAnims.Clear();
    }

    void ClearAll() {
      // The keys are copied first, because removing entries from a Dictionary while enumerating it
      // throws.
      var keys = new List<PooledImage>();

      foreach (var kvp in bubbleAnims) {
        keys.Add(kvp.Key);
      }

      foreach (var key in keys) {
        bubbleAnims.Remove(key);
        int poolID = bubbleToPoolIdx[key];
        imagePool.DestroyImage(key);
      }
    }

    public void StopEmittion() {
      emit = false;
    }
  }
}
