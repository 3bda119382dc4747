/*
 * Sends the player from the out-of-tokens popup to the premium shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class TokenShopPopup : PanelWindow {

    public void ToTokenShopClicked() {
        master.popups.Pop(PopupId.outOfTokens);
        PremiumShopWindow.Activate();
    }
}
