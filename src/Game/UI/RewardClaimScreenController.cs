/*
 * Shows a reward being claimed. Initialize looks up the reward and its description from an ID,
 * fills in the amount and name labels, and hides the rays and the reward object.
 * SetPrespawnedPackages must hand over the prefab-to-instance map before ShowUp. ShowUp turns on
 * the matching package and tweens the rays and the reward object in. Update advances the tweens
 * and spins the rays. Once the show-up tween finishes, Update waits for a click or touch, plays a
 * short scale tween and then calls onItemTapCallback. Hide deactivates the reward object and calls
 * onFinishCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

namespace Game.UI
{
  public class RewardClaimScreenController : MonoBehaviour
  {
    public TMPro.TMP_Text upperText;
    public TMPro.TMP_Text lowerText;

    private Util.Tweens.Tweener raysShowUpTween;
    private Util.Tweens.Tweener raysHideTween;

    private Util.Tweens.Tweener purchaseShowUpTween;
    private Util.Tweens.Tweener purchaseHideTween;

    /// <summary>
    /// Uniform scale the rays grow to, starting from 0 over 0.5 s, on the first ShowUp after each
    /// Initialize.
    /// </summary>
    public float raysScale = 10f;

    private Rewards.ADRewardType rewardType;

    /// <summary>
    /// Invoked when the post-tap scale tween finishes; onFinishCallback is invoked from Hide;
    /// onReadyForTap is invoked when the show-up tween ends and taps start to count.
    /// </summary>
    public UnityEngine.Events.UnityAction onItemTapCallback;
    public UnityEngine.Events.UnityAction onFinishCallback;
    public UnityEngine.Events.UnityAction onReadyForTap;

    /// <summary>
    /// Set true by Initialize and cleared at the end of ShowUp, so the ray grow-in plays only once
    /// per Initialize even if ShowUp runs again for further items.
    /// </summary>
    private bool firstItem = true;

    public Transform purchaseRaysTransform;
    public Transform rewardPackageContainer;
    private Vector3 purchaseRaysBaseScale;
    private Vector3 purchaseRaysParticlesBaseScale;
    /// <summary>
    /// Captured in Initialize; Update multiplies a growing Z rotation onto this base rather than
    /// accumulating onto the current rotation.
    /// </summary>
    private Quaternion purchaseRaysBaseRotation;

    public GameObject rewardObject;

    /// <summary>
    /// Maps a package prefab to an already spawned instance under rewardPackageContainer;
    /// EnablePackage indexes it by prefab, so it has to be set before ShowUp.
    /// </summary>
    private Dictionary<GameObject, GameObject> prespawnedRewardPackages;

    public void Initialize(int rewardID)
    {
      Debug.Log("Reward claim initialize");

      adReward = Rewards.ADRewardManager.Get().GetRewardForID(rewardID);
      adRewardDescription = Rewards.ADRewardManager.Get().GetRewardDescription(adReward);

      // The gifting manager may rewrite the reward through the ref argument, and this happens
      // before the label text is built, so the label shows the updated amount.
      if (adReward.rewardCondition.rewardEvent == Rewards.ADRewardEventType.GiftReceived)
      {
        Social.GiftingManager.Instance.UpdateRewardAmount(ref adReward);
      }

      // GetChild(0) requires the rays object to have at least one child.
      purchaseRaysBaseRotation = purchaseRaysTransform.localRotation;
      purchaseRaysBaseScale = purchaseRaysTransform.localScale;
      purchaseRaysParticlesBaseScale = purchaseRaysTransform.GetChild(0).localScale;

      // Labels are set only here; ShowUp does not refresh them.
      SetRewardDescriptionLabelText(adReward, adRewardDescription);

      purchaseRaysTransform.gameObject.SetActive(false);
      rewardObject.gameObject.SetActive(false);

      // Taps are ignored until the show-up tween completes.
      listenForTap = false;

      firstItem = true;
    }

    public void SetPrespawnedPackages(Dictionary<GameObject, GameObject> prespawnedRewardPackages)
    {
      this.prespawnedRewardPackages = prespawnedRewardPackages;
    }

    public void ShowUp()
    {
      Debug.Log("RewardClaim screen show up");

      gameObject.SetActive(true);
      rewardObject.gameObject.SetActive(true);
      purchaseRaysTransform.gameObject.SetActive(true);

      // Runs before the tweens so the right package is already visible while the reward object
      // scales up.
      EnablePackage();

      if (firstItem)
      {
        // Rays grow from 0 to raysScale over 0.5 s; the immediate Update call applies the starting
        // value now, and later frames are advanced by Update, which drops the tween when it is
        // done.
        raysShowUpTween = new Util.Tweens.FloatTweener(0.0f, raysScale, (float val) =>
        {
          purchaseRaysTransform.localScale = new Vector3(val, val, val);
        }).SetDuration(0.5f);
        raysShowUpTween.Update();
      }

      // Reward object scales from 0 to 1 over 0.3 s; on finish it enables tap handling and
      // notifies onReadyForTap.
      purchaseShowUpTween = new Util.Tweens.FloatTweener(0f, 1f, (float val) =>
      {
        rewardObject.transform.localScale = new Vector3(val, val, val);
      }).SetDuration(0.3f)
      .SetOnFinish(() =>
      {
        listenForTap = true;
        if (onReadyForTap != null)
        {
          onReadyForTap();
        }
      });
      purchaseShowUpTween.Update();

      firstItem = false;
    }

    /// <summary>
    /// Set true only by the show-up tween's finish handler and cleared by the first tap, so each
    /// ShowUp accepts one tap.
    /// </summary>
    private bool listenForTap;

    private Rewards.ADReward adReward;
    private Rewards.ADRewardCatalog.ADRewardDescription adRewardDescription;
    /// <summary>
    /// Hides every package, then activates one. An itemCatalogID of -1 uses the description's
    /// fallback prefab and material; any other ID uses that catalog entry's prefab and material.
    /// HouseColor items also copy the decorator's colors and textures, while decoration types only
    /// swap the main texture.
    /// </summary>
    private void EnablePackage()
    {
      DisableAllPackages();

      if (adReward.rewardItem.itemCatalogID == -1)
      {
        // special handling for lives, coins, etc
        Debug.Log("Primitive item!");

        // A missing fallback prefab is only logged; a missing item prefab shows nothing and logs
        // nothing.
        if (prespawnedRewardPackages.ContainsKey(adRewardDescription.fallbackPackagePrefab))
        {
          GameObject go = prespawnedRewardPackages[adRewardDescription.fallbackPackagePrefab];
          if (adRewardDescription.fallbackPackageMaterial != null)
          {
            ItemPackage itemPackageLogic = go.GetComponent<ItemPackage>();
            itemPackageLogic.meshRenderer.material = adRewardDescription.fallbackPackageMaterial;
          }
          go.SetActive(true);
        }
        else
        {
          Debug.Log("Could not find item!");
        }
      }
      else
      {
        ADItemCatalog.ADItemData itemData = App.StaticGameData.ItemCatalog.itemCatalogDictionary[adReward.rewardItem.itemCatalogID];

        if (prespawnedRewardPackages.ContainsKey(itemData.packagePrefab))
        {
          GameObject go = prespawnedRewardPackages[itemData.packagePrefab];
          ADItemCatalog.ADItemData item = App.StaticGameData.ItemCatalog.itemCatalogDictionary[adReward.rewardItem.itemCatalogID];
          go.SetActive(true);

          if (itemData.packageMaterial != null)
          {
            ItemPackage itemPackageLogic = go.GetComponent<ItemPackage>();
            // The package material is replaced first, so the decorator changes below land on the
            // newly assigned material, which Unity's renderer material getter turns into a
            // per-renderer copy.
            itemPackageLogic.meshRenderer.material = itemData.packageMaterial;
          }

          if (item.type == ADItemCatalog.ADItemType.HouseColor)
          {
            ItemPackage itemPackageLogic = go.GetComponent<ItemPackage>();
            ApplyDecoratorMaterial(itemPackageLogic.meshRenderer.material, item.decoratorMaterial);
          }
          else if (item.type == ADItemCatalog.ADItemType.Flag || item.type == ADItemCatalog.ADItemType.HouseOrnament || item.type == ADItemCatalog.ADItemType.HouseDoor || item.type == ADItemCatalog.ADItemType.HouseRoof || item.type == ADItemCatalog.ADItemType.HouseWindows || item.type == ADItemCatalog.ADItemType.HouseWall)
          {
            ItemPackage itemPackageLogic = go.GetComponent<ItemPackage>();
            itemPackageLogic.meshRenderer.material.SetTexture("_MainTex", item.decoratorMaterial.mainTexture);
          }
        }
      }
    }

    /// <summary>
    /// Covers every child of the container, including any not present in the prespawned map.
    /// </summary>
    private void DisableAllPackages()
    {
      for (int i = 0; i < rewardPackageContainer.childCount; i++)
      {
        Transform child = rewardPackageContainer.GetChild(i);
        child.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Leaves the rays and the screen object active; only the reward object is hidden before the
    /// finish callback.
    /// </summary>
    public void Hide()
    {
      rewardObject.gameObject.SetActive(false);
      
      if (onFinishCallback != null)
      {
        onFinishCallback();
      }
    }

    /// <summary>
    /// When displayAmount is set, catalog items show the catalog quantity instead of the reward
    /// amount. For example, an amount of 1 with a quantity of 3 shows "3" and the plural name.
    /// Boosters replace the name with the BoosterController title and index the catalog by
    /// itemCatalogID.
    /// </summary>
    private void SetRewardDescriptionLabelText(Rewards.ADReward reward, Rewards.ADRewardCatalog.ADRewardDescription adRewardDescription)
    {
      bool isPlural = false;
      if (adRewardDescription.displayAmount)
      {
        int actualRewardAmount = reward.rewardItem.amount;

        if (reward.rewardItem.itemCatalogID != -1)
        {
          ADItemCatalog.ADItemData itemData = App.StaticGameData.ItemCatalog.itemCatalogDictionary[reward.rewardItem.itemCatalogID];
          actualRewardAmount = itemData.quantity;
        }

        upperText.text = actualRewardAmount + string.Empty;
        if (actualRewardAmount > 1)
        {
          isPlural = true;
        }
      }
      else
      {
        upperText.text = string.Empty;
      }

      string default_rewardName = adRewardDescription.rewardName;
      string default_rewardNamePlural = adRewardDescription.rewardNamePlural;

      string rewardTitle = isPlural ? default_rewardNamePlural : default_rewardName;
      if (reward.rewardItem.rewardType == Rewards.ADRewardType.Booster)
      {
        ADItemCatalog.ADItemData itemData = App.StaticGameData.ItemCatalog.itemCatalogDictionary[reward.rewardItem.itemCatalogID];
        rewardTitle = Boosters.BoosterController.GetBoosterTitleForBoosterItem(itemData.type, isPlural);
      }

      lowerText.text = StringUtility.Translate(rewardTitle);
    }

    /// <summary>
    /// Copies five color slots, the shadow color and two textures; renderQueue is set one above the
    /// decorator's so the package draws after it.
    /// </summary>
    private void ApplyDecoratorMaterial(Material packageMaterial, Material decoratorMaterial)
    {
      packageMaterial.SetColor("_Color", decoratorMaterial.GetColor("_Color"));
      packageMaterial.SetColor("_Color1", decoratorMaterial.GetColor("_Color1"));
      packageMaterial.SetColor("_Color2", decoratorMaterial.GetColor("_Color2"));
      packageMaterial.SetColor("_Color3", decoratorMaterial.GetColor("_Color3"));
      packageMaterial.SetColor("_Color4", decoratorMaterial.GetColor("_Color4"));
      packageMaterial.SetColor("_ShadowColor", decoratorMaterial.GetColor("_ShadowColor"));
      packageMaterial.SetTexture("_BaseTex", decoratorMaterial.GetTexture("_BaseTex"));
      packageMaterial.SetTexture("_BaseShadow", decoratorMaterial.GetTexture("_BaseShadow"));
      packageMaterial.renderQueue = decoratorMaterial.renderQueue + 1;
    }

    void Update()
    {
      if (raysShowUpTween != null)
      {
        raysShowUpTween.Update();
        if (raysShowUpTween.IsDone)
        {
          raysShowUpTween = null;
        }
      }

      if (raysHideTween != null)
      {
        Debug.Log(" purchaseRaysTransform.localScale : " + purchaseRaysTransform.localScale.x);
        raysHideTween.Update();
        if (raysHideTween.IsDone)
        {
          raysHideTween = null;
        }
      }

      if (purchaseRaysTransform != null)
      {
        if (purchaseRaysTransform.gameObject.activeInHierarchy)
        {
          // Spins at 9 degrees per second of level time, independent of the tweens, but only while
          // the rays are active in the hierarchy.
          purchaseRaysTransform.localRotation = purchaseRaysBaseRotation * Quaternion.Euler(0f, 0f, Time.timeSinceLevelLoad * 9.0f);
        }

        if (purchaseShowUpTween != null && !purchaseShowUpTween.IsDone)
        {
          purchaseShowUpTween.Update();
        }

        if (purchaseHideTween != null && !purchaseHideTween.IsDone)
        {
          purchaseHideTween.Update();
        }
      }

      if (listenForTap)
      {
        // Fires on a mouse-button release or while any touch is present; clearing listenForTap
        // first stops a touch that lasts several frames from starting more hide tweens.
        if (Input.GetMouseButtonUp(0) || Input.touches.Length > 0)
        {
          listenForTap = false;

          // A 0.2 s scale tween on the reward object; its finish handler clears the field and then
          // calls onItemTapCallback.
          purchaseHideTween = new Util.Tweens.FloatTweener(0.0001f, 1f, (float val) =>
          {
            rewardObject.transform.localScale = new Vector3(val, val, val);
          }, true).SetDuration(0.2f)
          .SetOnFinish(() =>
          {
            purchaseHideTween = null;
            if (onItemTapCallback != null)
            {
              onItemTapCallback();
            }
          });
        }
      }
    }
  }
}
