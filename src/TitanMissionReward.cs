/*
 * Shows one chest reward from a titan mission, either as a part icon or, for blueprints, as the
 * blueprint's bot icon.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

// TitanMissionReward
[UsedImplicitly]
public class TitanMissionReward : MonoBehaviour {
    public GameObject regularGlow;
    public GameObject jackpotGlow;
    public GameObject blueGlow;
    
    public GameObject blueprintContainer;
    public SmallItemImage blueprintBotIcon;

    public Collection partIconCollection;

    public void Init(ChestItem ci) {
        // Glow shows for jackpots, parts and blueprints. Jackpots get the jackpot glow and the
        // other glowing items get the blue one.
        var glow = (ci.lrarity == ChestItem.Rarity.jackpot ||
                    ci.ltype == ChestItem.Type.part ||
                    ci.ltype == ChestItem.Type.blueprint);

        regularGlow.SetActive(glow);
        jackpotGlow.SetActive(glow && ci.lrarity == ChestItem.Rarity.jackpot);
        blueGlow.SetActive(glow && ci.lrarity != ChestItem.Rarity.jackpot);

        // Anything but a blueprint, jackpots included, goes through the part icon with the item's
        // count.
        var part = (ci.ltype != ChestItem.Type.blueprint);
        partIconCollection.gameObject.SetActive(part);
        blueprintContainer.SetActive(!part);
        
        if (part) {
            partIconCollection.GetFirstObject<PartIcon>()
                .Init(ci.partNo,false,ci.count,false);
        }
        else {
            // forced makes the bot icon show even for a model whose level is negative.
            blueprintBotIcon.InitAsBot(ci.model, Color.white, forced:true);
        }

    }
}
