/*
 * Inspector table of visuals per hero type. GetVisuals returns the first entry matching a type, or
 * null (with an optional warning) when none matches. For non-basic types it also builds, once per
 * level, an enemy material by copying the first in-game material and applying enemyTexture. That
 * material is stored on the entry, so later lookups reuse it.
 */
using System;
using UnityEngine;

public class HeroVisualList : MonoBehaviour
{
	public GameObject spawnVisualEffect;
	public float spawnDelayTime;
	public Assets[] heroes;

	[System.Serializable]
	public class Assets
	{
		public NanoBotModel.Type type;
		public HeroPromoteLevels[] evolveLvls;
		public RuntimeAnimatorController animator;
		public Avatar avatar;

		public HeroAttack normalAttack;
		public HeroAttack specialAttack;
		public HeroAttack onDropAttack;
		public HeroAttack onDeathAttack;
	}

	[System.Serializable]
	public class HeroPromoteLevels
	{
		public GameObject model;
		public Material[] originalMaterials;
		public Material[] ingameMaterials;
		public Material[] inventoryMaterials;
		/// <summary>
		/// Filled in at runtime by GetVisuals rather than in the inspector.
		/// </summary>
		[HideInInspector] public Material enemyMaterial;
		public Texture2D enemyTexture;
		public ExtraEffects[] extraEffects;
	}

	[System.Serializable]
	public class ExtraEffects
	{
		public string parentName;
		public GameObject prefabToAdd;
	}

	public Assets GetVisuals(NanoBotModel.Type type)
	{
		for (int i = 0; i < heroes.Length; i++)
		{
			if (heroes[i].type == type)
			{
				var found = heroes[i];
				// Basic bots are skipped, so their enemyMaterial is never built here.
				if (type != NanoBotModel.Type.basic)
				{
					for (int j = 0; j < found.evolveLvls.Length; j++)
					{
						if (found.evolveLvls[j].enemyMaterial == null)
						{
							// ingameMaterials must have at least one entry for every level of a
							// non-basic hero.
							found.evolveLvls[j].enemyMaterial = new Material(found.evolveLvls[j].ingameMaterials[0]);
							found.evolveLvls[j].enemyMaterial.mainTexture = found.evolveLvls[j].enemyTexture;
						}
					}
				}
				return found;
			}
		}
		if(NanoMeta.debugLogging) Debug.LogWarning("visuals for " + type.ToString() + " not found");
		return null;
	}
}
