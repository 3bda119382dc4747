/*
 * Plays a hero attack as a timed chain of events set up in the inspector. Init must run before
 * StartAttack. It creates each event's particle container, hides its laser, and records one
 * GameplayEffect (offset and radius) for each event that has an effect. StartAttack freezes the
 * source, target and axes, then starts two independent coroutines. NextEvent walks the events one
 * after another, placing visuals and applying map effects. EndBusy frees the hero after
 * `duration`. effectValue is either a literal number or the SPECIALVALUE sentinel, in which case
 * damage, duration and value are read from the hero model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Offset from the attacker and radius of one event that has a gameplay effect; HeroBoostTargeting
/// draws one aiming circle from each of these.
/// </summary>
public struct GameplayEffect
{
	public Vector2 position; // position relative to bot
	public float radius;
	public GameplayEffect(Vector2 position, float radius)
	{
		this.position = position;
		this.radius = radius;
	}
}

[ExecuteInEditMode]
public class HeroAttack : MonoBehaviour
{
	#region inspector

	[System.Serializable]
	public class Event
	{
		public float radius = 1f;
		[Tooltip("Time is in relation to previous event")]
		public float delay = 0f;
		public EffectType effect = EffectType.none;
		[Tooltip("If used, gameplay effect will happen a bit after the particle starts, this will hold all next events")]
		public float effectDelay = 0f;
		public Anchor anchor = Anchor.source;
		public Vector2 offset = new Vector2();
		public AudioClip[] sound;

		[Space(10)]
		[Tooltip("This can be empty")]
		public GameObject particlePrefab;
		[Tooltip("If true, this particle will use the effect duration from code")]
		public bool dynamicParticleDuration;

		[Space(10)]
		[Tooltip("This can be empty")]
		public LineRenderer laser;
		public float laserDuration;

		[Space(10)]
		[Tooltip("Only used for slashing effects")]
		public SlashDir slashDirection;

		/// <summary>
		/// Filled in by Init from particlePrefab; both stay null when no prefab is set.
		/// </summary>
		[HideInInspector] public ParticleSystem particle;
		[HideInInspector] public GameObject particleContainer;
	}

	public enum Anchor
	{
		source,
		target,
	}

	public enum EffectType
	{
		none,
		explosion,
		slash,
		emp,
		reanimate,
		convert,
		beacon,
		rage,
		barricades,
	}

	[Tooltip("The bot will be busy for this ammount of time and will do nothing else")]
	public float duration = 1f;
	public Event[] events;

	#endregion

	/// <summary>
	/// Sentinel for effectValue meaning "read the value from the hero model" instead of using
	/// effectValue itself.
	/// </summary>
	public static readonly int SPECIALVALUE = -10;
	/// <summary>
	/// Rebuilt on every Init, in event order, and holds only the events whose effect is not none.
	/// </summary>
	public List<GameplayEffect> effects { get; private set; }

	/// <summary>
	/// These are snapshotted in StartAttack, so moving or turning the hero mid-attack does not
	/// shift later events.
	/// </summary>
	Vector3 targetPosition;
	Vector3 cachedTransformRight;
	Vector3 cachedTransformUp;

	Vector3 cachedSourcePosition;

	GameMap map;
	NanoBot hero;
	NanoBotModel heroModel;
	bool heroIsEnemy;
	bool isUninterruptible;

	Pos heroPos;
	Transform source;

	/// <summary>
	/// Kept so that Abort can stop the busy timer; the event chain itself is not stopped.
	/// </summary>
	IEnumerator endBusyCoroutine;
	int effectValue;

	/// <summary>
	/// Each call creates new particle containers under the map's particle container, and also
	/// resets the effects list.
	/// </summary>
	public void Init(NanoBot bot, bool uninterruptible, int effectValue)
	{
		map = NanoMainLoop.instance.map;
		hero = bot;
		heroPos = bot.pos;
		heroModel = bot.model;
		heroIsEnemy = bot.isEnemy;
		isUninterruptible = uninterruptible;
		this.effectValue = effectValue;

		gameObject.SetActive(true);
		effects = new List<GameplayEffect>();

		for (int i = 0; i < events.Length; i++)
		{
			var e = events[i];

			if (e.particlePrefab != null)
			{
				e.particleContainer = PUtils.CleanInstantiate(e.particlePrefab, map.mapRoot.particlesContainer, false);
				e.particle = PUtils.GetComponentInChildren<ParticleSystem>(e.particleContainer);
				// Without a ParticleSystem, the container stays active and e.particle stays null;
				// NextEvent still positions the container but never plays it.
				if (e.particle == null)
				{
					Debug.LogError("Could not find a ParticleSystem component in HeroAttack " + gameObject.name + " step:" + i + " particlePrefab name:" + e.particlePrefab.name);
				}
				else
				{
					// Stopped, cleared and hidden so a play-on-awake prefab shows nothing until
					// its event fires.
					e.particle.Stop(true);
					e.particle.Clear(true);
					e.particleContainer.SetActive(false);
				}
			}

			if (e.laser != null)
			{
				e.laser.gameObject.SetActive(false);
			}

			if (e.effect != EffectType.none)
			{
				effects.Add(new GameplayEffect(e.offset, e.radius));
			}
		}
	}

	/// <summary>
	/// True only while the bot still has the model and side captured in Init; otherwise the
	/// position refresh and EndBusy skip it.
	/// </summary>
	bool StillValidHero()
	{
		return hero != null && hero.model == heroModel && hero.isEnemy == heroIsEnemy; 
	}

	public void StartAttack(Vector3 targetPosition)
	{
		if (StillValidHero())
		{
			// When the hero is no longer valid, the position captured at Init is used for slash
			// attacks.
			heroPos = hero.pos;
		}
		this.targetPosition = targetPosition;
		this.cachedSourcePosition = transform.position;
		cachedTransformRight = transform.right;
		cachedTransformUp = transform.up;
		if(NanoMeta.debugLogging) Debug.Log("Doing hero " + hero.model.btype + " attack from " + cachedSourcePosition + " to target " + targetPosition);
		// events[0] is read unconditionally, so events must have at least one entry.
		StartCoroutine(NextEvent(0));

		endBusyCoroutine = EndBusy(duration);
		StartCoroutine(endBusyCoroutine);
	}

	public void Abort()
	{
		if (endBusyCoroutine != null)
		{
			StopCoroutine(endBusyCoroutine);
		}
	}

	/// <summary>
	/// Each event starts the next one as a new coroutine. Only the last event tells the camera the
	/// special attack has ended, and this happens for every attack that uses this component.
	/// </summary>
	IEnumerator NextEvent(int i)
	{
		var e = events[i];

		yield return new WaitForSeconds(e.delay);

		var epos = GetWorldPosition(e);
		if (e.particleContainer != null)
		{
			e.particleContainer.transform.rotation = transform.rotation;
			e.particleContainer.transform.position = epos;
			e.particleContainer.SetActive(true);

			if (e.particle != null) e.particle.Play(true);
			if (e.particle != null && e.dynamicParticleDuration)
			{
				// GetDuration is in turns and is divided by TURNS_PER_SECOND to get seconds; for
				// example, 40 turns at 20 turns per second stops the particle after 2 s.
				if (GetDuration() > 0)
				{
					// must make sure it's not a one shot, because then the particle lifetime is not the effect time
					e.particle.loop = true; 
					StartCoroutine(StopParticle((float)GetDuration()/GameMap.TURNS_PER_SECOND, e.particle));
				}
			}
		}
		if (e.laser != null)
		{
			e.laser.SetPosition(0, cachedSourcePosition);
			e.laser.SetPosition(1, targetPosition - Vector3.forward * 10); // pe cu 10 ridic laserul ca sa nu mai fie 4 raze de laser
			e.laser.gameObject.SetActive(true);
			StartCoroutine(HideLaser(e.laserDuration, e.laser.gameObject));
		}
		// sound must be non-null. Random.Range with ints excludes the upper bound, so any clip in
		// the array can be picked.
		if (e.sound.Length > 0)
		{
			NanoMainLoop.instance.nanoAudio.Play(e.sound[UnityEngine.Random.Range(0, e.sound.Length)], NanoAudio.ChannelType.Fx, false);
		}

		// This also holds back every later event, because the next event is only started below.
		yield return new WaitForSeconds(e.effectDelay);

		// Map effects work on the grid cell under the event's world position.
		if (e.effect == EffectType.explosion)
		{
			map.ExplodeAt(Pos.GetPosFromWorld(epos), e.radius, GetDamage(), heroIsEnemy);
		}
		else if (e.effect == EffectType.emp)
		{
			// EMP uses double the configured radius.
			map.Freeze(Pos.GetPosFromWorld(epos), e.radius * 2f, GetDuration(), heroIsEnemy);
		}
		else if (e.effect == EffectType.rage)
		{
			map.Rage(Pos.GetPosFromWorld(epos), e.radius, GetDuration(), heroIsEnemy);
		}
		else if (e.effect == EffectType.slash)
		{
			map.SlashAttackAt(heroPos, Pos.GetPosFromWorld(epos), GetDamage(), e.slashDirection, heroIsEnemy);
		}
		else if (e.effect == EffectType.reanimate)
		{
			map.ReanimateAt(Pos.GetPosFromWorld(epos), e.radius, GetAttackGenericValue(), heroIsEnemy);
		}
		else if (e.effect == EffectType.barricades)
		{
			map.DropBlocksAt(Pos.GetPosFromWorld(epos), GetAttackGenericValue(), heroIsEnemy);
		}
		else if (e.effect == EffectType.convert)
		{
			map.ConvertAt(Pos.GetPosFromWorld(epos), GetDamage(), heroIsEnemy);
		}
		else if (e.effect == EffectType.beacon)
		{
			// The beacon lasts a fixed 2.5 seconds converted to turns, independent of effectValue.
			map.InitBeacon(hero, Pos.GetPosFromWorld(epos), e.radius, PUtils.RoundToInt(2.5f * GameMap.TURNS_PER_SECOND), heroIsEnemy);
		}

		if (i+1 < events.Length) StartCoroutine(NextEvent(i+1));
		else
		{
			IngameCamera.instance.SpecialAttackEnds();
		}
	}

	/// <summary>
	/// Same pattern as GetDuration and GetAttackGenericValue: the sentinel selects the model's
	/// special value for the hero's side, and any other value is returned as it is.
	/// </summary>
	int GetDamage()
	{
		if (effectValue == SPECIALVALUE)
		{
			return heroModel.HeroSpecialAttackDamage(heroIsEnemy);
		}
		else
		{
			return effectValue;
		}
	}

	int GetDuration()
	{
		if (effectValue == SPECIALVALUE)
		{
			// The model's duration is in seconds and becomes whole turns; a literal effectValue is
			// returned unconverted, so it is taken as turns already.
			return PUtils.RoundToInt(heroModel.HeroSpecialEffectDuration(heroIsEnemy) * GameMap.TURNS_PER_SECOND);
		}
		else
		{
			return effectValue;
		}
	}

	int GetAttackGenericValue()
	{
		if (effectValue == SPECIALVALUE)
		{
			return heroModel.HeroSpecialEffectValue(heroIsEnemy);
		}
		else
		{
			return effectValue;
		}
	}

	IEnumerator StopParticle(float delay, ParticleSystem p)
	{
		yield return new WaitForSeconds(delay);
		if (p != null) { p.Stop(); }
	}

	/// <summary>
	/// The x offset runs along the cached right axis and y along the cached up axis, even for
	/// target-anchored events. For example, source (5,5,0), right (1,0,0), up (0,1,0) and offset
	/// (1,2) give (6,7,0).
	/// </summary>
	Vector3 GetWorldPosition(Event e)
	{
		if (source == null) { UpdateSource(); }
		var worldpos = new Vector3();
		if (e.anchor == Anchor.source)
		{
			worldpos = cachedSourcePosition;
		}
		else if (e.anchor == Anchor.target)
		{
			worldpos = targetPosition;
		}
		worldpos += e.offset.x * cachedTransformRight;
		worldpos += e.offset.y * cachedTransformUp;
		return worldpos;
	}

	IEnumerator HideLaser(float delay, GameObject laser)
	{
		yield return new WaitForSeconds(delay);
		if (laser != null) { laser.gameObject.SetActive(false); }
	}

	/// <summary>
	/// After the delay, frees the hero. For uninterruptible attacks it also clears HeroVisual's
	/// lock so normal attacks can resume.
	/// </summary>
	IEnumerator EndBusy(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (StillValidHero())
		{
			hero.EndBusy();
			if (isUninterruptible)
			{
				hero.visual.heroVisual.UninterruptibleAttackDone();
			}
		}
	}

	void UpdateSource()
	{
		if (source == null)
		{
			source = transform;
		}
	}

	void OnDrawGizmos()
	{
		if (!Application.isPlaying) // don't use update, because update is called from editor even when game is stooped
		{
			// In edit mode no StartAttack runs, so without this the gizmos would use default zero
			// vectors.
			cachedSourcePosition = transform.position;
			cachedTransformRight = transform.right;
			cachedTransformUp = transform.up;
		}
		
		Gizmos.color = Color.red;
		foreach (var e in events)
		{
			// During play, the spheres show positions from the last StartAttack snapshot.
			Gizmos.DrawWireSphere(GetWorldPosition(e), e.radius);
		}
	}
}
