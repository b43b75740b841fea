#if UNITY_EDITOR
using UnityEditor;
#endif
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Game.UI
{
  [RequireComponent(typeof(Util.CatmullRomTrackLogic))]
  public class StreakPanelPath : MonoBehaviour
  {
    public RectTransform dotsContainer;

    private Util.CatmullRomTrackLogic pathController;

    public UnityEngine.Object filledCirclePrefab;
    public UnityEngine.Object unfilledCirclePrefab;

    public int checkedNummber = 7;
    public int totalNumber = 20;

    public int startIndex = 1;

    private void Awake()
    {
      pathController = GetComponent<Util.CatmullRomTrackLogic>();
    }

    // Use this for initialization
    void Start()
    {
      Initialize();
    }

    void Initialize()
    {
      float containerWidth = dotsContainer.rect.width;
      float containerHeight = dotsContainer.rect.height;
      float aspectRatio = containerWidth / containerHeight;

      int rows = Mathf.Max(1, Mathf.FloorToInt(Mathf.Sqrt((float)(totalNumber / aspectRatio))));

      int cols = Mathf.Max(Mathf.CeilToInt(rows * aspectRatio), Mathf.CeilToInt((float)totalNumber / rows));

      float cw = containerWidth / cols;

      dotsContainer.GetComponent<UnityEngine.UI.GridLayoutGroup>().cellSize = new Vector2(cw, cw);

      // despawn any dots added or created during testing
      for (int i = 0; i < dotsContainer.childCount; i++)
      {
        dotsContainer.GetChild(i).gameObject.Despawn();
      }

      for (int i = 0; i < checkedNummber; i++)
      {
        GameObject go = this.gameObject.SpawnUIElementAsChild(filledCirclePrefab, dotsContainer.gameObject);
        go.transform.localScale = new Vector3(cw, cw, cw);
        go.GetComponentInChildren<TMP_Text>().text = (i + startIndex) + string.Empty;
      }
      for (int i = checkedNummber; i < totalNumber; i++)
      {
        GameObject go = this.gameObject.SpawnUIElementAsChild(unfilledCirclePrefab, dotsContainer.GetComponent<RectTransform>().gameObject);
        go.transform.localScale = new Vector3(cw, cw, cw);
      }

      StartCoroutine(LateStart(0.1f));
    }

    void LateInitialize()
    {
      // Create track points after Unity's UI system has run so that positions of dot graphics are correct
      if (pathController != null && dotsContainer != null)
      {
        pathController.positionList = new Vector3[dotsContainer.childCount];
        for (int i = 0; i < dotsContainer.childCount; i++)
        {
          pathController.positionList[i] = dotsContainer.GetChild(i).GetComponent<RectTransform>().localPosition;
        }

        pathController.GenerateMesh();
      }
    }

    IEnumerator LateStart(float waitTime)
    {
      yield return new WaitForSeconds(waitTime);
      LateInitialize();
    }

    // Update is called once per frame
    void Update()
    {
    }
  }
}
