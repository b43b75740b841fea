/*
 * Shows progress on one clearing goal using a sponge that slides between two markers, a fill bar,
 * a dirt bar that empties as the fill grows, and a remaining count. Initialize picks the sponge
 * material by goal type, tints and chooses the dirt smear, and stores the goal. SetProgress then
 * turns the remaining count into a completion fraction and decides which side shows the count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{
  public class SpongePanelLogic : MonoBehaviour
  {
    public GameObject spongeMesh;
    public GameObject spongeMin;
    public GameObject spongeMax;
    public Image fillBar;
    public Image dirtBar;
    public TMP_Text leftText;
    public TMP_Text rightText;

    public UnityEngine.Object sparkleImagePrefab;

    /// <summary>
    /// Read from the marker objects in Initialize before SetProgress starts moving spongeMin.
    /// </summary>
    private Vector3 spongeMinPos;
    private Vector3 spongeMaxPos;

    public Sprite[] smearVariations;
    public Material[] goalMaterialVariants;

    Util.ButtonWobbler buttonWobbler = new Util.ButtonWobbler();

    private float sparkleDelay = 0.4f;
    private int maxSparkles = 50;

    Util.Tweens.Tweener spongeTween;

    int goalAmount;
    int numLeft;
    int lastNumLeft;
    float sparkleTime;

    private Dictionary<GameObject, Util.Tweens.Tweener> sparkles = new Dictionary<GameObject, Util.Tweens.Tweener>();

    public void Initialize(Color spongeColor, int goalAmount, int numLeft, Goals.GoalType goalType, int index = 0)
    {
      spongeMinPos = spongeMin.transform.localPosition;
      spongeMaxPos = spongeMax.transform.localPosition;

      spongeMax.gameObject.SetActive(false);

      switch (goalType)
      {
        case Goals.GoalType.ClearHiders:
          // ClearHiders and ClearMold use variants 0 and 1; every other type tints the existing
          // material's _TintColor with spongeColor.
          spongeMesh.GetComponent<MeshRenderer>().material = goalMaterialVariants[0];
          break;
        case Goals.GoalType.ClearMold:
          spongeMesh.GetComponent<MeshRenderer>().material = goalMaterialVariants[1];
          break;
        case Goals.GoalType.ClearTiles:
        default:
          spongeMesh.GetComponent<MeshRenderer>().material.SetColor("_TintColor", spongeColor);
          break;
      }

      // Brightened 1.5 times, then alpha forced to 0.5; index must be valid for smearVariations.
      dirtBar.color = spongeColor * 1.5f;
      dirtBar.color = new Color(dirtBar.color.r, dirtBar.color.g, dirtBar.color.b, 0.5f);
      dirtBar.GetComponent<Image>().sprite = smearVariations[index];

      this.goalAmount = goalAmount;
      this.numLeft = numLeft;
      lastNumLeft = numLeft;

      SetProgress(numLeft);
    }

    public void SetProgress(int numLeft)
    {
      this.numLeft = numLeft;

      // With goalAmount 10: numLeft 4 gives 0.6, so leftText shows "4"; numLeft 8 gives 0.2, so
      // rightText shows it; numLeft 0 gives 1, so both are hidden.
      float percentage = 1f - (float)numLeft / (float)this.goalAmount;

      if (percentage >= 1f)
      {
        rightText.gameObject.SetActive(false);
        leftText.gameObject.SetActive(false);
      }
      else if (percentage > 0.333f)
      {
        rightText.gameObject.SetActive(false);
        leftText.gameObject.SetActive(true);
        leftText.text = numLeft.ToString();
      }
      else
      {
        rightText.gameObject.SetActive(true);
        leftText.gameObject.SetActive(false);
        rightText.text = numLeft.ToString();
      }

      SetProgressPct(percentage);
    }

    public bool GetCleared()
    {
      // Uses the value from the most recent SetProgress or Initialize.
      return numLeft == 0;
    }

    void SetProgressPct(float amount)
    {
      spongeMin.transform.localPosition = Vector3.Lerp(spongeMinPos, spongeMaxPos, amount);
      fillBar.fillAmount = amount;
      dirtBar.fillAmount = 1f - amount;
    }

    public void SetPanelIcon(Sprite icon)
    {
    }
  }
}
