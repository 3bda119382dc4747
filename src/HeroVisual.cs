/*
 * Presents one hero on the map: its model and materials by level and side, the health bar, four
 * HeroAttack instances and the death explosion. Attacks are two-step. StartNormalAttack or
 * StartSpecialAttack sets an animator trigger, and an animation event then calls the matching
 * AnimEvent method, which starts the HeroAttack. inUninterruptibleAttack blocks normal attacks
 * until HeroAttack's busy timer calls UninterruptibleAttackDone. exploding blocks attacks and
 * rotations. The second Init only sets up model, materials and animator, with no attacks or
 * health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class HeroVisual : MonoBehaviour
{
	public enum FXType
	{
		shield,
		overdrive
	}

	public GameObject heroContainer;
	public Transform attackContainer;
	public Animator heroAnimator;
	public GameObject shadow;
	public GameObject fxShield;
	public GameObject fxOverdrive;
	public Transform fxContainer;
	public GameObject explosionFx;
	public GameObject explosionTrailFx;

	[Header("HealthBar")]
	public Transform heroHealth;
	public Transform heroRegenerateHealth;
	public GameObject heroHealthContainer;
	public SpriteRenderer heroHealthSprite;
	public Color heroEnemyHealthColor;

	public HeroAttack normalAttack { get; private set; }
	public HeroAttack specialAttack { get; private set; }
	public HeroAttack onDropAttack { get; private set; }
	public HeroAttack onDeathAttack { get; private set; }

	public float angle { get; private set; }

	NanoMainLoop master;
	Vector3 targetPosition;
	Camera cam;
	Vector3 originalCamPos;

	NanoBot hero;
	bool inUninterruptibleAttack = false;
	bool exploding = false;

	public void Init(NanoBot bot)
	{
		master = NanoMainLoop.instance;

		hero = bot;
		inUninterruptibleAttack = false;

		var visual = master.meta.heroVisuals.GetVisuals(hero.model.btype);

		SetModelVisual(visual, bot.model.level, bot.isEnemy);

		// The normal attack uses the bot's atk as a literal value, while the special attack uses
		// the sentinel, so its values come from the model.
		normalAttack = PUtils.CleanInstantiate<HeroAttack>(visual.normalAttack, attackContainer, true);
		normalAttack.Init(bot, false, hero.atk);

		specialAttack = PUtils.CleanInstantiate<HeroAttack>(visual.specialAttack, attackContainer, false);
		specialAttack.Init(bot, true, HeroAttack.SPECIALVALUE);

		int dropValue = hero.model.DropEffectValue(hero.isEnemy);
		// A value of -1 means this hero has no drop attack. onDropAttack then stays null and
		// StartOnDropAttack does nothing.
		if (dropValue != -1)
		{
			onDropAttack = PUtils.CleanInstantiate<HeroAttack>(visual.onDropAttack, attackContainer, false);
			onDropAttack.Init(bot, true, dropValue);
		}

		int deathValue = hero.model.DieEffectValue(hero.isEnemy);
		if (deathValue != -1)
		{
			onDeathAttack = PUtils.CleanInstantiate<HeroAttack>(visual.onDeathAttack, attackContainer, false);
			onDeathAttack.Init(bot, true, hero.model.DieEffectValue(hero.isEnemy));
		}
	}

	public void SetModelVisual(HeroVisualList.Assets assets, int evolveLevel, bool isEnemy)
	{
		// An out-of-range level is clamped; for example, level 5 with three levels uses index 2.
		var lvl = Mathf.Clamp(evolveLevel, 0, assets.evolveLvls.Length - 1);
		PUtils.CleanInstantiate(assets.evolveLvls[lvl].model, heroContainer.transform, true);
		var modelMaterials = assets.evolveLvls[lvl].originalMaterials;

		for (int i = 0; i < modelMaterials.Length; i++)
		{
			// Enemies get one shared enemy material for every slot. ingameMaterials is indexed in
			// parallel with originalMaterials, so it must be at least as long.
			var mat = isEnemy ? assets.evolveLvls[lvl].enemyMaterial : assets.evolveLvls[lvl].ingameMaterials[i];
			PUtils.ChangeMaterialInChildren(modelMaterials[i], mat, heroContainer.transform);
		}

		// Shows a full bar when no hero is assigned yet.
		UpdateHeroHealth(hero != null? hero.hpLeft / hero.body : 1f);
		if (isEnemy)
		{
			heroHealthSprite.color = heroEnemyHealthColor;
		}

		heroAnimator.runtimeAnimatorController = assets.animator;
		heroAnimator.avatar = assets.avatar;
	}

	public void StartNormalAttack(Pos targetPos)
	{
		// Ignored during special, drop or death attacks and once exploding.
		if (inUninterruptibleAttack || exploding) { return; }
		angle = hero.pos.GetAngle(targetPos);
		targetPosition = targetPos.GetWorldPosition();
		iTween.Stop(heroContainer);
		UpdateRotation(angle);
		heroAnimator.SetTrigger("attack");
	}

	public void StartSpecialAttack(float angle, Vector3 target)
	{
		if (exploding) { return; }
		// stop all atacks immediately
		normalAttack.Abort();
		// Abort only cancels the busy timers, so an older EndBusy cannot clear the uninterruptible
		// flag that is set below.
		specialAttack.Abort();

		iTween.Stop(heroContainer);
		UpdateRotation(angle);
		inUninterruptibleAttack = true;
		targetPosition = target;

		heroAnimator.SetTrigger("specialAttack");
		// A point 120 units toward -z from the hero, pulled 6 units back along the model's forward
		// axis.
		Vector3 specialAttackPosition = (transform.position + Vector3.forward * -120) + heroContainer.transform.forward * -6;
		IngameCamera.instance.SpecialAttackStarts(specialAttackPosition);
	}

	public void StartOnDropAttack()
	{
		if (onDropAttack == null) { return; }
		inUninterruptibleAttack = true;
		normalAttack.Abort();
		specialAttack.Abort();
		// Drop and death attacks start immediately at the hero's own position, without an
		// animation event.
		onDropAttack.StartAttack(transform.position);
	}

	public void StartOnDeathAttack()
	{
		if (onDeathAttack == null) { return; }
		inUninterruptibleAttack = true;
		normalAttack.Abort();
		specialAttack.Abort();
		onDeathAttack.StartAttack(transform.position);
	}

	// called from anim event trigger
	public void NormalAttackAnimEvent()
	{
		// Drops a normal attack whose animation event arrives after an uninterruptible attack has
		// begun.
		if(inUninterruptibleAttack) { return; }
		normalAttack.StartAttack(targetPosition);
	}

	// called from anim event trigger
	public void SpecialAttackAnimEvent()
	{
		specialAttack.StartAttack(targetPosition);
	}

	public void UpdateRotation(float angle)
	{
		if (exploding || heroContainer == null) { return; }
		iTween.Stop(heroContainer);
		// The attack container turns in the map plane around z, while the model turns around its
		// own y by the negated angle.
		attackContainer.localEulerAngles = new Vector3(0, 0, angle);
		heroContainer.transform.localEulerAngles = new Vector3(0, -angle, 0);
	}

	public void UpdateHeroHealth(float normalizedHealth, float regenerateTarget = 0)
	{
		// Both bars scale along x by a 0 to 1 fraction; the regenerate bar defaults to 0, which
		// hides it.
		heroHealth.localScale = new Vector3(normalizedHealth, 1, 1);
		heroRegenerateHealth.localScale = new Vector3(regenerateTarget, 1, 1);
	}

	/// <summary>
	/// Hides the health bar, fires the death attack, and breaks the model's "Root" into physics
	/// pieces. It then moves this object under the map's particle container and destroys it after
	/// 10 s. exploding is set last, and from then on attacks and rotations are ignored.
	/// </summary>
	public void Explode()
	{
		heroHealthContainer.SetActive(false);
		StartOnDeathAttack();

		var heroRoot = PUtils.FindNamedChildObject(heroContainer.transform, "Root");
		if (heroRoot == null)
		{
			return;
		}
		// Goes backwards because PreparePiece reparents each child out of Root, which shifts the
		// indices of the children after it.
		for (int i = heroRoot.childCount - 1; i >= 0; i--)
		{
			PreparePiece(heroRoot.GetChild(i).gameObject);
		}

		// The animator is removed so it stops driving the bones that now fly as pieces.
		Destroy(heroAnimator);
		PreparePiece(heroRoot.gameObject);

		if (hero != null)
		{
			transform.parent = NanoMainLoop.instance.map.mapRoot.particlesContainer.transform;
		}

		PUtils.CleanInstantiate(explosionFx, transform, false);
		shadow.SetActive(false);

		IngameCamera.instance.Shake(2.5f, 0.2f);

		StartCoroutine(DestroyMe(10));

		exploding = true;
	}

	IEnumerator DestroyMe(float delay)
	{
		yield return new WaitForSeconds(delay);
		Destroy(gameObject);
	}

	void PreparePiece(GameObject piece)
	{
		PUtils.CleanInstantiate(explosionTrailFx, piece.transform, false);
		piece.transform.SetParent(heroContainer.transform);
		var body = piece.AddComponent<Rigidbody>();

		var direction = UnityEngine.Random.onUnitSphere * 15;
		// Random impulse of length 15 in the piece's local space. Its y is halved and raised by
		// 15, so it always lies between 7.5 and 22.5; a direction y of -15 gives 7.5.
		body.AddRelativeForce(new Vector3(direction.x, direction.y / 2 + 15, direction.z), ForceMode.Impulse);
		body.AddRelativeTorque(direction * 10, ForceMode.Impulse);
		body.drag = 0.7f;
	}

	/// <summary>
	/// Sets up the model, in-game materials and animator for a given level only, with no attacks,
	/// health or enemy colouring.
	/// </summary>
	public void Init(NanoBotModel model, int lvl, HeroVisualList heroVisualList)
	{
		master = NanoMainLoop.instance;
		var visual = heroVisualList.GetVisuals(model.btype);

		PUtils.CleanInstantiate(visual.evolveLvls[lvl].model, heroContainer.transform, true);

		var modelMaterials = visual.evolveLvls[lvl].originalMaterials;
		var additionalMaterials = visual.evolveLvls[lvl].ingameMaterials;

		for (int i = 0; i < modelMaterials.Length; i++)
		{
			PUtils.ChangeMaterialInChildren(modelMaterials[i], additionalMaterials[i], heroContainer.transform);
		}

		heroAnimator.runtimeAnimatorController = visual.animator;
		heroAnimator.avatar = visual.avatar;
	}

	public void UninterruptibleAttackDone()
	{
		inUninterruptibleAttack = false;
	}

	/// <summary>
	/// With turnToRemove above 0, DelayedDestroy removes the effect at that turn. Otherwise the
	/// first ParticleSystem found gets AutoDestroyParticle, and an effect with no particle system
	/// stays. Unknown types fall back to the shield.
	/// </summary>
	public void InstantiateFx(FXType fx, int turnToRemove = 0)
	{
		GameObject prefab;
		switch (fx)
		{
			case FXType.overdrive:
				prefab = fxOverdrive;
				break;
			case FXType.shield:
				prefab = fxShield;
				break;
			default:
				prefab = fxShield;
				break;
		}

		var newFx = PUtils.CleanInstantiate(prefab, fxContainer, true);

		if (turnToRemove > 0)
		{
			newFx.AddComponent<DelayedDestroy>().turnToDestroy = turnToRemove;
		}
		else
		{
			var particle = newFx.GetComponentInChildren<ParticleSystem>();
			if (particle != null)
			{
				particle.gameObject.AddComponent<AutoDestroyParticle>();
			}
		}
	}
}
