/*
 * Shows a season reward count and a tier image. Tier is 1-based and clamped into lootByTier, so
 * tier 0 uses the first sprite; with no sprites the image stays unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

// SeasonRewardItem

public class SeasonRewardItem : MonoBehaviour {
    
    public Image rewardImage;
    public Sprite[] lootByTier;
    public Text rewardCount;

    public void Init(int tier, int count)
    {
        rewardCount.text = count.ToString();
        if (lootByTier.Length > 0) {
            rewardImage.sprite = lootByTier[Mathf.Clamp(tier-1, 0, lootByTier.Length-1)];
        }
    }
}
