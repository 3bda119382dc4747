/*
 * Keeps the top bar in step with the player data. Each frame, Update compares cached values with
 * the data, or with a target set by a caller, and rewrites and punches a label when a value
 * changes; it also refreshes both energy cooldown timers. A target of -1 means follow the live
 * data, so callers can hold a shown value and release it with ResetTargets or Refresh. SetShown
 * picks which parts of the bar appear.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerDataHud : MonoBehaviour
{
	public GameObject debugIndicator;
	
	//Exit button
	public Button exitButton;
	public Text exitButtonLabel;
	public GameObject exitAlertIndicator;

	//Data
	public GameObject dataContainer;
		
	//Player lvl
	public GameObject totalStarContainer;
	public Text totalStarsLabel;
	public Collection playerLevelCollection;
	PlayerLevelBadge playerLevelBadge;
	public Image teamLevelBar;

	public GameObject lifeRow;
	public Text lifeLabel;
	public Text lifeTotalLabel;
	public Text lifeCooldownLabel;

	public GameObject multiplayerEnergyContainer;
	public Text multiplayerEnergyLabel;
	public Text multiplayerEnergyTotalLabel;
	public Text multiplayerEnergyCooldownLabel;

	public Text tokenLabel;
	public Text cashLabel;
	public Text versionLabel;

	public bool showDebugIndicatorWhenInDebug = false;

	/// <summary>
	/// Cached values last written to the labels; any difference from the source triggers a rewrite
	/// and a punch.
	/// </summary>
	int myEnergy;
	int myPvpEnergy;
	int myTokens;
	int myCash;
	int myTotalStars;
	int myTeamLevel;
	float myBarFill;

	/// <summary>
	/// Overrides for the shown values, where -1 follows the live data. They start at 0 until the
	/// first Refresh(true) sets them to -1.
	/// </summary>
	int targetCash;
	int targetStars;
	int targetTokens;
	int targetTeamLevel;
	float targetBarFill;

	bool shown;

	NanoMainLoop master;

	void Start()
	{
		master = NanoMainLoop.instance;
		// -1 makes the first Update with player data run Refresh(true), which shows every value
		// without punches and clears all targets.
		myTokens = -1;

		versionLabel.text = NanoMainLoop.instance.meta.fullVersionString;
		lifeTotalLabel.text = string.Format("/{0}", Config.MetaBalance.maxEnergy);
		multiplayerEnergyTotalLabel.text = string.Format("/{0}", Config.Multiplayer.maxPvpEnergy);

		playerLevelBadge = playerLevelCollection.GetFirstObject<PlayerLevelBadge>();
		iTween.Init(playerLevelBadge.gameObject);
		iTween.Init(tokenLabel.gameObject);
		iTween.Init(cashLabel.gameObject);
		iTween.Init(lifeLabel.gameObject);
		iTween.Init(multiplayerEnergyLabel.gameObject);
		iTween.Init(totalStarsLabel.gameObject);
	}

	void Update()
	{
		NanoPlayerData pdata = NanoMainLoop.instance.pdata;
		// Nothing is shown until player data exists.
		if (pdata == null)
		{
			return;
		}

		if (myTokens < 0)
		{
			Refresh(true);
		}

		UpdateLifeCooldownStrings();

		// Energies have no target and always follow the data.
		if (myEnergy != pdata.energy)
		{
			myEnergy = pdata.energy;
			lifeLabel.text = myEnergy.ToString();
			PunchLabel(lifeLabel);
		}

		if (myPvpEnergy != pdata.pvpEnergy)
		{
			myPvpEnergy = pdata.pvpEnergy;
			multiplayerEnergyLabel.text = myPvpEnergy.ToString();
			PunchLabel(multiplayerEnergyLabel);
		}

		int tokens = targetTokens < 0 ? pdata.tokens : targetTokens;
		if (myTokens != tokens)
		{
			myTokens = tokens;
			tokenLabel.text = tokens.ToString();
			PunchLabel(tokenLabel);
		}

		// A level change redraws the badge skin and punches the whole badge.
		int level = targetTeamLevel < 0 ? pdata.PlayerLevel() : targetTeamLevel;
		if (myTeamLevel != level)
		{
			myTeamLevel = level;
			playerLevelBadge.ShowLevel(level);
			playerLevelBadge.gameObject.PunchGO(1.5f);
		}

		float fill = targetBarFill < 0 ? pdata.PlayerCurrentXpPercent() : targetBarFill;
		// The bar fill changes without a punch, unlike the labels.
		if (myBarFill != fill)
		{
			myBarFill = fill;
			teamLevelBar.fillAmount = fill;
		}

		int stars = targetStars < 0 ? pdata.totalStarmapStars : targetStars;
		if (myTotalStars != stars)
		{
			myTotalStars = stars;
			totalStarsLabel.text = stars.ToString();
			PunchLabel(totalStarsLabel);
		}

		int cash = targetCash < 0 ? pdata.cash : targetCash;
		if (myCash != cash)
		{
			myCash = cash;
			cashLabel.text = myCash.ToString();
			PunchLabel(cashLabel);
		}
	}

	void PunchLabel(Text label)
	{
		label.gameObject.PunchGO(1.5f);
	}

	void UpdateLifeCooldownStrings()
	{
		int timeNow = master.meta.ServerTimeNow();
		master.pdata.UpdateEnergies(timeNow);
		// Energies are brought up to date with server time before their cooldowns are read.
		UpdateCooldownLabel(lifeCooldownLabel, master.pdata.HasMaxEnergy(), master.pdata.SecondsToNextEnergyPoint(timeNow));
		UpdateCooldownLabel(multiplayerEnergyCooldownLabel, master.pdata.HasMaxPvpEnergy(), master.pdata.SecondsToNextPvpEnergyPoint(timeNow));
	}

	void UpdateCooldownLabel(Text cooldownLabel, bool maxed, int left)
	{
		// A full meter hides the timer, and a meter that is not full with 0 seconds left shows
		// "--".
		if (maxed)
		{
			cooldownLabel.text = string.Empty;
		}
		else if (left == 0)
		{
			cooldownLabel.text = "--";
		}
		else
		{
			cooldownLabel.text = PUtils.CooldownToMinSecString(left);
		}
	}

	public void ResetTargets()
	{
		targetTeamLevel = -1;
		targetBarFill = -1;
		targetTokens = -1;
		targetCash = -1;
		targetStars = -1;
	}

	public void Refresh(bool noAnimation)
	{
		NanoPlayerData pdata = NanoMainLoop.instance.pdata;
		if (noAnimation)
		{
			ResetTargets();
			myTeamLevel = pdata.PlayerLevel();
			playerLevelBadge.ShowLevel(myTeamLevel);
			myBarFill = pdata.PlayerCurrentXpPercent();
			teamLevelBar.fillAmount = myBarFill;
			myTokens = pdata.tokens;
			tokenLabel.text = myTokens.ToString();
			myCash = pdata.cash;
			cashLabel.text = myCash.ToString();
			myTotalStars = pdata.totalStarmapStars;
			totalStarsLabel.text = myTotalStars.ToString();
			myEnergy = pdata.energy;
			lifeLabel.text = myEnergy.ToString();
			myPvpEnergy = pdata.pvpEnergy;
			multiplayerEnergyLabel.text = myPvpEnergy.ToString();
		}
		else
		{
			// An animated refresh releases only the cash target; the other targets stay held.
			targetCash = -1;
		}
		debugIndicator.SetActive(master.meta.debugMode && showDebugIndicatorWhenInDebug);
		bool alert = master.AlertToReturnToMainMenu();
		// In game planning, wanted items in the equip popup also raise the exit alert.
		if (!alert && master.popups.IsActive(PopupId.gamePlanning) && EquipPopup.instance.HasWanted())
		{
			alert = true;
		}
		exitAlertIndicator.SetActive(alert);
	}

	public void SetTargetCash(int cash)
	{
		targetCash = cash;
	}

	public void SetTargetXpBar(int teamLevel, float fillPercent)
	{
		targetTeamLevel = teamLevel;
		targetBarFill = fillPercent;
	}

	public void SetTargetStars(int stars)
	{
		targetStars = stars;
	}

	public void SetTargetTokens(int tokens)
	{
		targetTokens = tokens;
	}

	public void SetBackButonText(string text)
	{
		exitButtonLabel.text = text.ToMyUpper();
	}

	public void SetShown(bool dataShown, string exitLabel = "", bool showTotalStars = false)
	{
		exitButtonLabel.text = exitLabel.ToMyUpper();
		exitButton.interactable = true;
		// An empty exit label hides the exit button.
		if (string.IsNullOrEmpty(exitLabel))
		{
			exitButton.gameObject.SetActive(false);
		}
		else
		{
			exitButton.gameObject.SetActive(true);
			exitAlertIndicator.SetActive(NanoMainLoop.instance.AlertToReturnToMainMenu());
		}

		dataContainer.SetActive(dataShown);
		if (dataShown)
		{
			Refresh(false);
			totalStarContainer.SetActive(showTotalStars);
			// The total stars and pvp energy containers are never shown together, and pvp energy
			// also needs pvp to be unlocked.
			multiplayerEnergyContainer.SetActive(!showTotalStars && master.pvp.Unlocked());
		}
	}

	public void TeamLevelClicked()
	{
		PlayerLevelPopup.Activate(playerLevelBadge.gameObject);
	}

	public void AddTokensClicked()
	{
		if (!master.popups.IsActive(PopupId.premiumShop))
		{
			PremiumShopWindow.Activate();
		}
	}
}
