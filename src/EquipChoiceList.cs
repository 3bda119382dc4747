using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Equip choice list component for VfG. An equip choice list is the little button to click to start “equipping” a slot on a bot/missile
/// </summary>
public class EquipChoiceList : MonoBehaviour
{
    #region Temp Variables
    public Collection botIconCollection;
    public Text moreLabel;
    public Text nothingToEquipLabel;
    #endregion

    // returns true if part appears to be "needed in the future"
    public bool Init(int partNo)
    {
        bool needed = true;
        int myGearLevel = NanoPart.GearLevel(partNo);
        // The max bot level is the start value for finding the lowest level of any real model.
        int lowestExpansionLevel = Config.MetaBalance.maxBotLevel;
        List<NanoBotModel> liftableModels = new List<NanoBotModel>();
        for (int i = NanoBotModel.FIRST_BASIC; i < NanoBotModel.models.Length; ++i)
        {
            NanoBotModel model = NanoBotModel.models[i];
            if (model.IsReal() && model.level < lowestExpansionLevel)
            {
                lowestExpansionLevel = model.level;
            }
            for (int slot = 0; slot < NanoBotModel.PARTS; ++slot)
            {
                // Only empty slots (part number 0) are checked for a model that could use this
                // part.
                if (model.fittedParts[slot] == 0)
                {
                    if (NanoPart.UsefulPartForNeed(partNo, model.GearToSlot(model.level, slot)))
                    {
                        // A model with several usable slots is listed only once.
                        if (!liftableModels.Contains(model))
                        {
                            liftableModels.Add(model);
                        }
                    }
                }
            }
        }
        int firstCrafted = NanoPart.IsLateGear(partNo) ? 3 : 2;
        if (NanoMeta.debugLogging)
        {
            Debug.Log("-- Part " + partNo + " firstCrafted " + firstCrafted + " vs lowest " + lowestExpansionLevel);
        }
        // Example: with late gear, firstCrafted is 3; a part of gear level 3 while every real
        // model is above level 3 has no foreseen use.
        if (lowestExpansionLevel > firstCrafted && myGearLevel == firstCrafted)
        {
            needed = false;
        }

        if (liftableModels.Count == 0)
        {
            botIconCollection.gameObject.SetActive(false);
            moreLabel.text = string.Empty;
            if (needed)
            {
                nothingToEquipLabel.text = LS.Get("info.part.text.needed_in_future");
            }
            else
            {
                nothingToEquipLabel.text = LS.Get("info.part.text.no_foreseen_use");
            }
            // With no models to equip, the return says whether the part is still needed.
            return needed;
        }

        nothingToEquipLabel.text = string.Empty;
        int iconCount = liftableModels.Count;
        moreLabel.text = string.Empty;
        InventoryIcon[] icons = botIconCollection.Create<InventoryIcon>(iconCount, false);

        for (int i = 0; i < iconCount; i++)
        {
            icons[i].InitAsBot(liftableModels[i]);
        }
        botIconCollection.gameObject.SetActive(true);
        // If any model can use the part now, it always counts as needed.
        return true;
    }
}
