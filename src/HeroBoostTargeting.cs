/*
 * Shows the aiming overlay for a hero's special attack. InitTargetAt places it on the hero and
 * draws one circle per effect of the special attack. UpdateTargetAt turns the aim and the hero
 * toward the chosen cell. DoSpecialAttack fires using the last angle and target stored by
 * UpdateTargetAt. DoEnemySpecialAttack does the same aim-and-fire for an enemy hero without using
 * the overlay.
 */
using UnityEngine;

public class HeroBoostTargeting : MonoBehaviour
{
	public GameObject aimRotation;
	public Collection targetCircleCollection;

	NanoBot hero;
	Vector3 origin;
	Vector3 target;
	float angle;

	void Awake()
	{
		// The circles are enabled once here and the overlay stays hidden until InitTargetAt.
		targetCircleCollection.gameObject.SetActive(true);
		gameObject.SetActive(false);
	}

	public void InitTargetAt(NanoBot hero)
	{
		origin = hero.pos.GetWorldPosition();
		transform.position = origin;

		gameObject.SetActive(true);
		this.hero = hero;

		targetCircleCollection.Clear(false);
		var effects = hero.visual.heroVisual.specialAttack.effects;

		for (int i = 0; i < effects.Count; i++)
		{
			var circle = targetCircleCollection.GetNewObject<Transform>();

			circle.localPosition = effects[i].position;
			// Each circle is scaled to the radius plus 0.5, so a radius of 2 becomes 2.5.
			circle.localScale = new Vector2(effects[i].radius + 0.5f, effects[i].radius + 0.5f);
		}
	}

	public void UpdateTargetAt(Pos targetPos)
	{
		target = targetPos.GetWorldPosition();
		// Degrees from Atan2 minus 90, so a target straight above gives 0 and one straight to the
		// right gives -90.
		angle = Mathf.Atan2(target.y - origin.y, target.x - origin.x) * 180 / Mathf.PI - 90;
		aimRotation.transform.localEulerAngles = new Vector3(0, 0, angle);
		hero.visual.heroVisual.UpdateRotation(angle);
	}

	public void DoSpecialAttack()
	{
		if (hero.visual.heroVisual != null)
		{
			// The hero is only triggered when its HeroVisual exists; otherwise the call does
			// nothing.
			hero.DoSpecialAttack();
			hero.visual.heroVisual.StartSpecialAttack(angle, target);
		}
	}

	public void EndTargeting()
	{
		gameObject.SetActive(false);
	}

	public void DoEnemySpecialAttack(NanoBot enemyHero, Pos targetPos)
	{
		var source = enemyHero.pos.GetWorldPosition();
		var target = targetPos.GetWorldPosition();

		var angle = Mathf.Atan2(target.y - source.y, target.x - source.x) * 180 / Mathf.PI - 90;

		enemyHero.visual.heroVisual.UpdateRotation(angle);
		enemyHero.DoSpecialAttack();
		enemyHero.visual.heroVisual.StartSpecialAttack(angle, target);
	}
}
