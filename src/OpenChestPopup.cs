/*
 * Holds scene references for a chest-opening popup: token and cash blocks with amount labels, a
 * parts collection and a hack-or-bot image.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenChestPopup : PanelWindow
{
	public GameObject tokenLootContent;

	public Text tokenAmountLabel;

	public GameObject cashLootContent;

	public Text cashAmountLabel;

	public Collection partLootCollection;

	public GameObject hackOrBotContainer;

	public SmallItemImage hackOrBotImage;
}
