/*
 * Entry screen for the warp mode, switching between a closed view with a reopen countdown and
 * token price, and an open view with lives, name, player level and shards. Refresh derives the
 * open flag from player data and itself opens a new warp once the countdown has run out. While
 * closed, ExtraUpdate updates the countdown on each update and calls Refresh when it reaches zero.
 * Players can pay tokens to reopen early, close the warp for a cash reward, plan the current warp
 * map, or open the Google Play leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine.SocialPlatforms;

public class WarpEntryScreen : PanelWindow {
    public GameObject warpClosedContent;
    public Text reopenTimerLabel;
    public Text reopenNowCostLabel;
    public GameObject normalContent;
    public Text livesLeft;
    public Text playerName;
    public GameObject closeButton;
    public WarpScroll warpScroll;
    public Collection playerLevelCollection;
    /// <summary>
    /// Cached result of the last Refresh; ExtraUpdate polls the timer only while it is false.
    /// </summary>
    private bool open;

    public GameObject GooglePlayButton;

    public Text GoogleButtonText;

    public static WarpEntryScreen instance;

    protected override void ExtraUpdate() {
        if (!open) {
            int secondsToOpen = master.pdata.SecondsToWarpOpen(master.meta.ServerTimeNow());
            if (secondsToOpen > 0) {
                reopenTimerLabel.text = PUtils.CooldownToString(secondsToOpen, true);
                reopenNowCostLabel.text = Config.MetaBalance.TokenCostOfTimeJump(secondsToOpen).ToString();
            } else {
                Refresh();
            }
        }
    }

    public override void Prepare() {
        instance = this;
        base.Prepare();
    }

    protected override void ExtraShow() {
        // Showing an open warp with no lives left, given a known server time, closes it at once
        // instead of refreshing.
        if (open && master.pdata.warpLives < 1 && master.meta.ServerTimeNow() > 0) {
            CloseWarp();
            return;
        }

        Refresh();
    }

    private void Refresh() {
        if (master.pdata.WarpOpen()) {
            open = true;
        } else if (master.pdata.SecondsToWarpOpen(master.meta.ServerTimeNow()) > 0) {
            open = false;
        } else {
            // Closed but the wait is over: the warp is opened and a new one generated here, so
            // merely showing the screen can start a warp.
            master.pdata.OpenWarp();
            warpScroll.NewWarp();
            open = true;
        }

        warpClosedContent.SetActive(!open);
        normalContent.SetActive(open);

        reopenTimerLabel.text = string.Empty;

        if (open) {
            warpScroll.UpdateShards();
            int shardsGained = master.pdata.warpShardsGained;
            int rewardCash = Config.MetaBalance.WarpCashReward(shardsGained);
            // The close button appears only once the shards gained would earn a cash reward.
            closeButton.SetActive(rewardCash > 0);

            livesLeft.text = master.pdata.warpLives.ToString();
            playerName.text = NanoMeta.instance.playerAlias;

            PlayerLevelBadge badge = playerLevelCollection.GetFirstObject<PlayerLevelBadge>();
            badge.ShowLevel(master.pdata.PlayerLevel());
        }


        GooglePlayButton.SetActive(true);
        SettingsWindow.instance.SignInButtonRefresh();
    }

    public void OpenClicked() {
        if (!master.popups.IsActive(PopupId.warpEntry)) {
            return;
        }

        int secondsToOpen = master.pdata.SecondsToWarpOpen(master.meta.ServerTimeNow());
        if (secondsToOpen > 0) {
            int cost = Config.MetaBalance.TokenCostOfTimeJump(secondsToOpen);
            // While the timer runs, opening costs tokens, so the player confirms first and the
            // confirmation calls ReallyOpenWarp.
            ConfirmGenericPopup.instance.Activate(LS.Get("w.warp.title.skip_timer_confirmation"), LS.Get("w.warp.text.skip_timer"), ReallyOpenWarp, cost);
        } else {
            ReallyOpenWarp();
        }
    }

    private void ReallyOpenWarp() {
        // Time and cost are recomputed at confirmation, since the timer kept running while the
        // dialog was open.
        int secondsToOpen = master.pdata.SecondsToWarpOpen(master.meta.ServerTimeNow());
        if (secondsToOpen > 0) {
            int cost = Config.MetaBalance.TokenCostOfTimeJump(secondsToOpen);

            bool success = master.pdata.UseTokens(cost, AnalyticsHub.SINK_WARP_REFRESH);
            if (!success) {
                // A failed payment shows the out-of-tokens popup and leaves the warp closed.
                master.popups.Show(PopupId.outOfTokens, true);
                return;
            }
        }

        master.pdata.OpenWarp();
        warpScroll.NewWarp();
        Refresh();
    }

    public void PlanClicked() {
        if (!master.popups.IsActive(PopupId.warpEntry)) {
            return;
        }

        PlanNextWarpMap();
    }

    public void CloseWarp() {
        int serverTimeNow = master.meta.ServerTimeNow();

        if (NanoMeta.debugLogging) {
            Debug.Log("Closing warp at " + serverTimeNow);
        }

        // Without a server time nothing is closed or awarded.
        if (serverTimeNow > 0) {
            // The reward is computed from the shards before player data closes the warp.
            int rewardCash = Config.MetaBalance.WarpCashReward(master.pdata.warpShardsGained);
            master.pdata.CloseWarp(serverTimeNow);
            NewUnlockPopup.instance.ActivateForWarp(rewardCash);
            if (rewardCash > 0) {
                master.pdata.AwardCash(rewardCash, AnalyticsHub.GAIN_WARP_REWARD);
            }
            Refresh();
        }
    }

    public void CloseWarpClicked() {
        if (!master.popups.IsActive(PopupId.warpEntry)) {
            return;
        }

        // Confirmation is asked only while more warp play is still possible; otherwise the warp
        // closes directly.
        if (master.pdata.CanPlayMoreWarp()) {
            ConfirmGenericPopup.instance.Activate(LS.Get("w.warp.title.close_confirmation"), LS.Get("w.warp.text.close_confirmation"), CloseWarp);
        } else {
            CloseWarp();
        }
    }

    public void RulesClicked() {
        if (!master.popups.IsActive(PopupId.warpEntry)) {
            return;
        }

        // warpClosedTime is divided by 60 twice, giving hours: 86400 becomes 24.
        GenericPopup.instance.Activate(LS.Get("w.warp.text.rules_title"), LS.Format("w.warp.text.rules", Config.MetaBalance.warpClosedTime / 60 / 60));
    }

    public void PlanNextWarpMap() {
        NanoLevelMap warpMap = NanoWorld.FindMapByNo(master.pdata.warpCurrentMapNo);

        // If no map matches the current warp map number, planning does nothing.
        if (warpMap != null) {
            master.map.SetActiveMap(warpMap);
            PlanningWindow.PrepareForReturn(PopupId.warpEntry);
            master.map.LoadLevel();
        }
    }


    public void GPGSLeaderboardClicked() {
        if (NanoMeta.debugLogging) {
            Debug.Log("GPGS Show Leaderboard clicked");
        }

        // Unauthenticated players are sent to sign-in instead; the leaderboard opens only when
        // Play Games reports them authenticated.
        if (!PlayGamesPlatform.Instance.IsAuthenticated()) {
            SettingsWindow.instance.SignInClicked();
        } else {
            PlayGamesPlatform.Instance.ShowLeaderboardUI("YOUR_LEADERBOARD_ID");
        }
    }
}
