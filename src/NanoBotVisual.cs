/*
 * Drives the look of one bot on the board, either as a directional sprite or, for heroes, as an
 * instantiated HeroVisual whose animator state and facing it sets. Spawn picks the mode and must
 * run before the other calls, since they read the stored model, side, hero flag and direction.
 * Status effects spawn objects under fxParent, which are removed by turn counters, by their
 * particle system or all at once by EndFreeze, EndRage and Clear. Die shows the dead sprite and
 * clears the hero flag.
 */
using UnityEngine;

public class NanoBotVisual : MonoBehaviour
{
	[System.Serializable]
	public class BotSprite
	{
		public Sprite[] basic;
		public Sprite[] tank;
		public Sprite[] killer;
		public Sprite[] harvester;
		public Sprite[] infiltrator;
		public Sprite[] supporter;

		/// <summary>
		/// Only harvester, tank and killer have their own arrays; every other type, infiltrator and
		/// supporter included, gets the basic array.
		/// </summary>
		public Sprite[] ByType (NanoBotModel.Type btype)
		{
			switch (btype) {
				case NanoBotModel.Type.harvester:
					return harvester;
				case NanoBotModel.Type.tank:
					return tank;
				case NanoBotModel.Type.killer:
					return killer;
			}
			return basic;
		}
	}

	public HeroVisual heroVisual { get; private set; }

	public enum HeroState
	{
		spawning,
		idling,
		moving,
		attacking,
		dying,
		specialAttacking
	}

	public GameObject freezeFx;
	public GameObject rageFx;
	public GameObject reanimateFx;
	public GameObject turnSideFx;
	[Space(8)]
	public BotSprite playerSprites;
	public BotSprite enemySprites;
	public Sprite deadSprite;
	[Space(8)]
	public SpriteRenderer nanoSprite;
	public SpriteRenderer hud;
	public NanoAnimation anim;
	public Color playerColor;
	public Color enemyColor;
	[Space(8)]
	public GameObject flashPlayer;
	public GameObject flashEnemy;
	[Space(8)]
	public Transform fxParent;
	public GameObject fxDeath;
	public GameObject supporterGlow;

	public HeroVisual heroPrefab;
	public GameObject heroContainer;

	private AnimationClip currentClip;

	private NanoBotModel model;
	private bool isEnemy;
	private bool isHero;
	private GridDir direction;

	public void DoMove (GridDir direction)
	{
		anim.StopCurrentClip();
		this.direction = direction;

		UpdateSprite();

		UpdateHero (HeroState.moving, direction);
	}

	public void DoDrag (GridDir direction)
	{
		anim.StopCurrentClip();
		this.direction = direction;

		UpdateSprite();

		UpdateHero (HeroState.moving, direction);
	}

	public void DoAttack (bool doesBonusDamage, GridDir direction)
	{
		this.direction = direction;

		UpdateSprite();

		UpdateHero (HeroState.attacking, direction);
		// The attack clip starts after the pose update; TakeDamage checks for this clip so it does
		// not shake over it.
		anim.PlayClip("bot_attacks");
		anim.SetDirection(direction);
	}

	public void DoTumble()
	{
		DoNothing();
	}

	public void DoNothing()
	{
		anim.StopCurrentClip();
		UpdateHero (HeroState.idling);
	}

	public void TakeDamage (bool hasBonusDefense, bool byAnotherBot)
	{
		// Damage from another bot, or damage during the attack clip, plays no shake.
		if (!byAnotherBot && anim.currentClip != "bot_attacks") {
			anim.PlayClip ("bot_shakes");
		}
	}

	public void Freeze (int turnToRemove)
	{
		InstantiateFx (freezeFx, turnToRemove);
	}

	public void EndFreeze()
	{
		DestroyFxs();
	}

	public void Rage (int turnToRemove)
	{
		InstantiateFx (rageFx, turnToRemove);
	}

	public void EndRage()
	{
		DestroyFxs();
	}

	/// <summary>
	/// Removes every child of fxParent, not just the effect that ended; EndFreeze and EndRage both
	/// come through here.
	/// </summary>
	private void DestroyFxs()
	{
		foreach (Transform child in fxParent) {
			Destroy (child.gameObject);
		}
	}

	public void Reanimate()
	{
		InstantiateFx (reanimateFx);
	}

	public void TurnSide()
	{
		InstantiateFx (turnSideFx);
	}

	private void InstantiateFx (GameObject particle, int turnToRemove = 0)
	{
		GameObject go = PUtils.CleanInstantiate (particle, fxParent, true);
		// A positive turn count hands removal to DelayedDestroy at that turn. Zero, the default
		// used by Reanimate, TurnSide and the death effect, leaves removal to AutoDestroyParticle
		// on the first particle system found, if there is one.
		if (turnToRemove > 0) {
			go.AddComponent<DelayedDestroy>().turnToDestroy = turnToRemove;
		} else {
			// automatic
			ParticleSystem ps = go.GetComponentInChildren<ParticleSystem>();
			if (ps != null) {
				ps.gameObject.AddComponent<AutoDestroyParticle>();
			}
		}
	}

	public void Clear()
	{
		anim.StopCurrentClip();
		foreach (Transform child in fxParent) {
			Destroy (child.gameObject);
		}
	}

	public void Spawn (NanoBot bot, bool isEnemy, bool isHero, float health, bool asCorpse = false)
	{
		// A corpse stores NanoBotModel.none instead of the bot's own model.
		this.model = asCorpse ? NanoBotModel.none : bot.model;
		this.isEnemy = isEnemy;
		this.isHero = isHero;

		nanoSprite.gameObject.SetActive (!isHero);
		heroContainer.SetActive (isHero);

		if (isHero) {
			// Each hero spawn instantiates a new HeroVisual under heroContainer; AfterMatch
			// destroys these children.
			heroVisual = PUtils.CleanInstantiate (heroPrefab, heroContainer.transform, true);
			heroVisual.Init (bot);

			int turn = NanoMainLoop.instance.map.turn;
			// The drop attack starts only after turn zero of a played game.
			if (turn > 0 && NanoMainLoop.instance.map.GamePlayed()) {
				heroVisual.StartOnDropAttack();
			}

			iTween.Init (heroVisual.heroContainer); // to kill other scale tweens
			// Enemy heroes start facing south and player heroes north, so the two sides face
			// each other.
			UpdateHero (HeroState.spawning, isEnemy ? GridDir.south : GridDir.north);
		} else {
			flashPlayer.SetActive (!isEnemy);
			flashEnemy.SetActive (isEnemy);

			// A corpse skips UpdateSprite and shows deadSprite directly.
			if (asCorpse) {
				nanoSprite.sprite = deadSprite;
			} else {
				UpdateSprite();
			}
		}

		anim.StopCurrentClip();
	}

	public void UpdateSide (bool isEnemy)
	{
		this.isEnemy = isEnemy;
		UpdateSprite();
	}

	public void Die()
	{
		if (isHero) {
			NanoMainLoop.instance.nanoAudio.Play (NanoMainLoop.instance.nanoAudio.fx.titanDeath, NanoAudio.ChannelType.Fx);
		} else {
			NanoMainLoop.instance.nanoAudio.Play (NanoMainLoop.instance.nanoAudio.fx.botDies, NanoAudio.ChannelType.Fx);
		}

		nanoSprite.sprite = deadSprite;
		anim.StopCurrentClip ();
		UpdateHero (HeroState.dying);
		if (!isHero) {
			InstantiateFx(fxDeath);
		}
		// Cleared only after UpdateHero has sent the dying state. From here on, UpdateHero returns
		// at once and the sprite path is used.
		isHero = false;
	}

	public void SpawnAsCorpse (NanoBot bot)
	{
		Spawn (bot, false, false, 1, true);
	}


	private void UpdateSprite()
	{
		// Sprite index: northWest is 1, rising through west, southWest and south to northEast at
		// 7. GridDir.none and any unlisted value use 0. For example, south gives 4.
		int pos = 0;

		if (direction == GridDir.none) {
			pos = 0;
		} else if (direction == GridDir.northEast) {
			pos = 7;
		} else if (direction == GridDir.east) {
			pos = 6;
		} else if (direction == GridDir.southEast) {
			pos = 5;
		} else if (direction == GridDir.south) {
			pos = 4;
		} else if (direction == GridDir.southWest) {
			pos = 3;
		} else if (direction == GridDir.west) {
			pos = 2;
		} else if (direction == GridDir.northWest) {
			pos = 1;
		}

		Sprite[] src;

		if (isEnemy) {
			src = enemySprites.ByType (model.btype);
		} else {
			src = playerSprites.ByType (model.btype);
		}

		// Arrays shorter than the index fall back to 0; for example, a one-sprite array shows its
		// only sprite for every direction.
		if (pos >= src.Length)
			pos = 0;

		nanoSprite.sprite = src[pos];
		hud.color = isEnemy ? enemyColor : playerColor;
	}

	public void AfterMatch()
	{
		PUtils.DestroyChildren (heroContainer.transform);
	}

	private void UpdateHero (HeroState state, GridDir dir = GridDir.none)
	{
		// Sprite bots have no hero animator, so every hero update is skipped for them.
		if (! isHero) return;

		if (heroVisual.heroAnimator.isActiveAndEnabled) {
			// The state is the enum's numeric value; for example, dying sends 4.
			heroVisual.heroAnimator.SetInteger ("state", (int)state);
		}

		// Calls without a direction, such as idling and dying, change only the animator state and
		// keep the current facing.
		if (dir == GridDir.none) return;

		// Angles run clockwise from north in 45-degree steps; for example, southWest gives 225.
		float angle = 0;

		if (dir == GridDir.none) {
			angle = 0;
		}
		if (dir == GridDir.northEast) {
			angle = 45;
		}
		if (dir == GridDir.east) {
			angle = 90;
		}
		if (dir == GridDir.southEast) { 
			angle = 135;
		} 
		if (dir == GridDir.south) {
			angle = 180;
		}
		if (dir == GridDir.southWest) {
			angle = 225;
		}
		if (dir == GridDir.west) {
			angle = 270;
		}
		if (dir == GridDir.northWest) {
			angle = 315;
		}

		// Running tweens are stopped first so an older rotation does not keep going. Only the
		// local Y angle changes, at speed 60.
		iTween.Stop(heroVisual.heroContainer);
		iTween.RotateTo(heroVisual.heroContainer, iTween.Hash(
			"rotation", new Vector3(heroVisual.heroContainer.transform.localEulerAngles.x, angle, heroVisual.heroContainer.transform.localEulerAngles.z),
			"speed", 60f,
			"islocal", true));
	}
}
