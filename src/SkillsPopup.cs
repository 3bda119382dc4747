/*
 * Lists an elite bot's skill rows and its count of unassigned skill points. It is opened through
 * one of two static entry points, and both set the bot before Refresh reads it. ActivateAfterEquip
 * also remembers an equipped part, so that closing the popup refreshes the inventory and reports
 * that part to the inventory details. A partNo of zero marks the plain entry, which does nothing
 * on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillsPopup: PanelWindow
{
    public Collection heroSkillRowCollection;
    public Text skillPointsLabel;
    public GameObject skillPointsContainer;

    public GameObject pickASkillContainer;
    public GameObject displaySkillsContainer;

    public HeroSkillRow[] skillRows { get; private set; }
    public NanoBotModel bot { get; private set; }

	public static SkillsPopup instance;
    /// <summary>
    /// A value of zero means the popup was not opened after an equip, so Deactivated skips the
    /// inventory update.
    /// </summary>
    int partNo;
    int partIndex;

    public override void Prepare()
    {
        instance = this;
        base.Prepare();
    }

	public void Refresh()
	{
        // The rows are recreated on every refresh, one for each of the NanoBotModel.SKILLS skill
        // slots.
        skillRows = heroSkillRowCollection.Create<HeroSkillRow>(NanoBotModel.SKILLS);
		for(int i=0; i < skillRows.Length; i++)
		{
            GameObject go = skillRows[i].gameObject;
            // The rows appear only for elite bots. For any other bot every row is hidden and left
            // uninitialised.
            bool canHaveSkill = bot.Elite();
            go.SetActive(canHaveSkill);
            if( canHaveSkill )
                skillRows[i].Init(bot, i);
		}
        // Bots at level 0 have no skill-point display at all.
        skillPointsContainer.SetActive(bot.level > 0);
        if( bot.level > 0 )
        {
            int skillPoints = bot.UnassignedSkillPoints();
            skillPointsLabel.color = skillPoints > 0 ? master.styles.goodAmountText : master.styles.neutralAmountText;
            skillPointsLabel.text = skillPoints.ToString();
            // With points to spend, the pick-a-skill prompt replaces the plain skill display.
            pickASkillContainer.SetActive(skillPoints > 0);
            displaySkillsContainer.SetActive(skillPoints <= 0);
        }
	}

    protected override void Deactivated()
    {
        if( partNo > 0 )
        {
            Inventory.instance.Refresh();
            Inventory.instance.details.PartEquipped(partNo, partIndex);
        }
    }

    public static void Activate(NanoBotModel bot)
	{
        instance.bot = bot;
		instance.Refresh();
        // Resetting partNo keeps a close after a plain open from replaying an earlier equip.
        instance.partNo = 0;
		instance.master.popups.Show(PopupId.skillsPopup, true);
	}

    public static void ActivateAfterEquip(NanoBotModel bot, int partNo, int partIndex)
    {
        instance.bot = bot;
        instance.Refresh();
        instance.partNo = partNo;
        instance.partIndex = partIndex;
        instance.master.popups.Show(PopupId.skillsPopup, true);
    }
}
