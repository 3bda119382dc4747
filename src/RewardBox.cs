/*
 * Runs a reward box animation. Init shows one loot part icon, and Open and Collect fire animator
 * triggers. BoxCollectAnimationEnds hands off to TitanMissionEndPopup to claim rewards and close.
 */
using JetBrains.Annotations;
using UnityEngine;

// RewardBox
[UsedImplicitly]
public class RewardBox : MonoBehaviour {
    public Animator animator;
    public Collection partIconCollection;

    public void Init(int lootPartId) {
        // Clearing first keeps repeated Init calls from stacking several icons.
        partIconCollection.Clear(true);
        partIconCollection.GetNewObject<PartIcon>()
            .Init(lootPartId,false,1,false);
    }

    [UsedImplicitly]
    public void Open() {
        animator.SetTrigger("open");
    }

    [UsedImplicitly]
    public void Collect() {
        animator.SetTrigger("collect");
    }

    [UsedImplicitly]
    public void BoxCollectAnimationEnds() {
        TitanMissionEndPopup.instance.ClaimRewardsAndClose();
    }
}
