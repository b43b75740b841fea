using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
  public class TileObjectiveLogic : MonoBehaviour
  {
    public Image tileImage;
    public Image tileHightlight;
    public TMPro.TMP_Text numberText;
    public Image checkMarkImage;
    /// <summary>
    /// When true, Initialize shows the highlight and Update pulses its alpha without a null check,
    /// so tileHightlight must be assigned.
    /// </summary>
    public bool enableHighlight;

    Util.Tweens.Tweener scaleTween;

    public GameObject slime;
    public GameObject slimeAnimation;
    public GameObject particles;

    /// <summary>
    /// Sets up an objective icon for a goal. It handles the count text, checkmark, highlight and
    /// tile sprite, plus colors from the character color preset of the given or active scene. It
    /// also shows slime or particles depending on whether the count is zero. It then asks
    /// GoalIconsManager for a 3D icon, scales the children, runs any returned callback and calls
    /// the overridable OnPostInitialize hook. Update pulses the highlight and drives the
    /// count-and-pop tween started by UpdateNumberAndAnimate.
    /// </summary>
    public void Initialize(Goals.GoalType relatedGoalType, int numTiles, int tileColor, bool showOnlyIcon, float iconScale, string levelScene = null)
    {
      if (numberText != null && numberText.gameObject != null)
        numberText.gameObject.SetActive(numTiles != 0);

      if (checkMarkImage != null)
        checkMarkImage.gameObject.SetActive(false);

      // The spritesheet is loaded once, on the first icon that needs it.
      if (TileGridResources.spritesheet == null)
      {
        TileGridResources.Init(levelScene);
      }

      List<Color> colors;

      // tileColor indexes this list, so a non-negative tileColor must be within its range.
      if (levelScene != null)
      {
        colors = CharacterColorPresetConfig.GetCharacterColorsForLevelScene(levelScene);
      }
      else
      {
        colors = CharacterColorPresetConfig.GetCharacterColorsForActiveLevelScene();
      }

      if (tileHightlight != null)
        tileHightlight.gameObject.SetActive(enableHighlight);

      if (relatedGoalType == Goals.GoalType.ClearTiles)
      {
        // Only ClearTiles gets a random sheet sprite; other goal types keep their sprite.
        tileImage.sprite = TileGridResources.spritesheet[UnityEngine.Random.Range(0, (int)TileGridResources.spritesheet.Length)];
      }

      if (numberText != null)
        numberText.text = numTiles.ToString();

      // A negative tileColor means no color: the tile image keeps its color, the highlight and
      // slime turn white, and the slime animation turns black.
      if (tileColor >= 0)
      {
        tileImage.color = colors[tileColor];

        if (tileHightlight != null)
          tileHightlight.color = colors[tileColor];
      }
      else
      {
        if (tileHightlight != null)
          tileHightlight.color = Color.white;
      }

      if (numTiles != 0 && checkMarkImage != null)
      {
        checkMarkImage.gameObject.SetActive(false);
      }

      // if only showing the icon, hide the text and checkmark
      if (showOnlyIcon)
      {
        if (numberText != null)
          numberText.gameObject.SetActive(false);
        if (checkMarkImage != null)
          checkMarkImage.gameObject.SetActive(false);
      }

      if (slime != null)
      {
        // Slime shows while tiles remain; particles show only when the count is zero.
        slime.SetActive(numTiles != 0);

        if (slime.GetComponent<SpriteRenderer>() == null)
        {
          slime.GetComponent<Renderer>().material.color = tileColor >= 0 ? colors[tileColor] : Color.white;

          // Range(0, 2) returns 0 or 1, so about half the icons get the 0.125 _AlphaHard offset.
          if (UnityEngine.Random.Range(0, 2) == 0)
          {
            slime.GetComponent<Renderer>().material.SetTextureOffset("_AlphaHard", new Vector2(0.125f, 0));
          }
        }
      }

      if (slimeAnimation != null)
      {
        slimeAnimation.SetActive(false);
        slimeAnimation.GetComponent<SpriteRenderer>().color = tileColor >= 0 ? colors[tileColor] : Color.black;
      }

      if (particles != null)
      {
        particles.SetActive(numTiles == 0);
      }

      string sceneName = levelScene != null ? levelScene : UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
      var goalIconsInstance = GoalIconsManager.Instance;

      // Negative tileColor is clamped to 0 for the icon lookup; any returned callback runs after
      // SetScale.
      var callback = goalIconsInstance.Setup3DIcon(sceneName, relatedGoalType, Mathf.Max(0, tileColor), gameObject);

      SetScale(iconScale);

      if (callback != null)
      {
        callback();
      }

      OnPostInitialize(numTiles);
    }

    public bool GetCleared()
    {
      // Reads the displayed text, so during a count tween it sees the intermediate number.
      return int.Parse(numberText.text) == 0;
    }

    public void SetScale(float scale)
    {
      // make sure the root and any children that are ui are scaled
      for (int i = 0; i < this.gameObject.transform.childCount; i++)
      {
        // Only direct children are scaled; the root's own scale is left as it is.
        this.gameObject.transform.GetChild(i).transform.localScale = new Vector3(scale, scale, scale);
      }
    }

    public void Update()
    {
      if (enableHighlight)
        tileHightlight.SetAlpha(Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 0.8f)) * 0.5f + 0.5f);

      if (scaleTween != null)
      {
        // A finished tween is dropped one frame after it completes.
        if (!scaleTween.IsDone)
          scaleTween.Update();
        else
          scaleTween = null;
      }
    }

    /// <summary>
    /// Counts the shown number from oldNumber down to newNumber while the icon pops up and back;
    /// Update drives the tween.
    /// </summary>
    public void UpdateNumberAndAnimate(int oldNumber, int newNumber)
    {
      Transform iconTransform = tileImage.transform;
      // The base scale is read at call time, so a call made during a pop uses the enlarged scale
      // as its base.
      scaleTween = new Util.Tweens.MultiTweener(
        new Util.Tweens.NumberTextMeshProTweener(numberText, oldNumber, newNumber).SetDuration(0.4f),
        new Util.Tweens.SequenceTweener(
          new Util.Tweens.UniformLocalScaleTweener(iconTransform, iconTransform.localScale.x * 1.2f).SetDuration(0.2f),
          new Util.Tweens.UniformLocalScaleTweener(iconTransform, iconTransform.localScale.x).SetDuration(0.2f)));
    }

    /// <summary>
    /// Starts the slime animation before the objective is marked cleared.
    /// </summary>
    public virtual void AnimateOnPreClear()
    {
      if (slimeAnimation != null)
      {
        slimeAnimation.SetActive(true);
      }
    }

    /// <summary>
    /// After clearing, hides the slime and count and shows the particles.
    /// </summary>
    public virtual void AnimateOnPostClear()
    {
      if (slime != null)
      {
        slime.SetActive(false);
      }

      if (numberText != null)
      {
        numberText.gameObject.SetActive(false);
      }

      if (particles != null)
        particles.SetActive(true);
    }

    /// <summary>
    /// Empty hook run at the end of Initialize with the tile count.
    /// </summary>
    public virtual void OnPostInitialize(int numTiles)
    {

    }
  }
}
