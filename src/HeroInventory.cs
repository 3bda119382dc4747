/*
 * Shows a hero's 3D model in the armoury, or for the dashboard camera when rendering to a texture.
 * ShowHero instantiates the model for the hero's level, swaps its materials for inventory versions
 * and sets the animator controller. The avatar and the extra effects are applied later, in
 * SetAvatar, by a zero-delay Invoke. For basic bots, LateUpdate then adds two slower copies of the
 * animator object to the extra containers.
 */
using UnityEngine;

/// <summary>
/// Hero inventory all in one component for VfG. Helps display hero models in the inventory and play animations.
/// </summary>
public class HeroInventory : MonoBehaviour
{
    #region Temp Variables
    public static HeroInventory instance;
    public Transform heroContainer;
    public Transform heroContainer2;
    public Transform heroContainer3;
    public Animator heroAnimator;
    public GameObject[] unlockedHero;
    public GameObject[] lockedHero;
    public RenderTexture textureToRender;
    public Camera armouryCam;
    public Camera dashboardCam;
    public Color ambientColor;
    public float ambientIntensity;

    private Avatar newAvatar;
    private HeroVisualList.HeroPromoteLevels promoteLvlAssets;
    private bool spawnMoreBasicBots = false;
    #endregion

    #region Awake/LateUpdate
    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (spawnMoreBasicBots)
        {
            spawnMoreBasicBots = false;
            // The flag is cleared first, so the copies are made once per ShowHero. Speeds of 0.9
            // and 0.74 keep the three animations out of step.
            var secondBot = PUtils.CleanInstantiate(this.heroAnimator, this.heroContainer2, true);
            secondBot.speed = 0.9f;
            var thirdBot = PUtils.CleanInstantiate(this.heroAnimator, this.heroContainer3, true);
            thirdBot.speed = 0.74f;
        }
    }
    #endregion

    public void ShowHero(NanoBotModel hero, bool renderToTexture = false)
    {
        RenderSettings.ambientLight = this.ambientColor;
        RenderSettings.ambientIntensity = this.ambientIntensity;

        gameObject.SetActive(true);
        this.armouryCam.gameObject.SetActive(!renderToTexture);
        // The dashboard camera also respects the setting that hides the hero on the dashboard.
        this.dashboardCam.gameObject.SetActive(renderToTexture && !SettingsWindow.instance.hideHeroInDashboard);
        
        HeroVisualList.Assets heroVisuals = NanoMainLoop.instance.meta.heroVisuals.GetVisuals(hero.btype);

        // Level 1 uses the first evolve entry, level 0 clamps to it, and levels past the list use
        // the last entry; level 7 with 5 entries uses index 4.
        int index = Mathf.Clamp(hero.level - 1, 0, heroVisuals.evolveLvls.Length - 1);

        PUtils.CleanInstantiate(heroVisuals.evolveLvls[index].model, this.heroContainer, true);
        promoteLvlAssets = heroVisuals.evolveLvls[index];

        Material[] origMaterials = promoteLvlAssets.originalMaterials;
        Material[] inventoryMaterials = promoteLvlAssets.inventoryMaterials;

        // Materials are swapped pairwise by position, across the shorter of the two arrays.
        for (int i = 0; i < origMaterials.Length && i < inventoryMaterials.Length; i++)
        {
            PUtils.ChangeMaterialInChildren(origMaterials[i], inventoryMaterials[i], this.heroContainer);
        }

        this.heroAnimator.runtimeAnimatorController = heroVisuals.animator;
        // The avatar is cleared now and assigned by SetAvatar, which the zero-delay Invoke runs
        // after this call returns rather than inside it.
        this.heroAnimator.avatar = null;
        this.newAvatar = heroVisuals.avatar;
        Invoke("SetAvatar", 0);

        for (int i = 0; i < unlockedHero.Length; i++)
        {
            // Level 0 means locked: only the locked objects show, and level 1 and above show the
            // unlocked ones.
            unlockedHero[i].SetActive(hero.level > 0);
        }
        for (int i = 0; i < lockedHero.Length; i++)
        {
            lockedHero[i].SetActive(hero.level == 0);
        }

        // extra bots for the 3D render targets
        if (heroContainer2.childCount > 0)
        {
            // destroy old one
            Destroy(heroContainer2.GetChild(0).gameObject);
            // LateUpdate fills both extra containers together, so container 3 is expected to hold
            // a child whenever container 2 does.
            Destroy(heroContainer3.GetChild(0).gameObject);
        }
        // Set only after the old copies are queued for destruction, so LateUpdate adds fresh
        // copies only for basic bots.
        spawnMoreBasicBots = (hero.btype == NanoBotModel.Type.basic);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void SetAvatar()
    {
        this.heroAnimator.avatar = newAvatar;

        // Each extra effect goes under the named child of the model; an effect whose placement
        // name isn't found is skipped. The effect's own position is offset by the placement's
        // world position before parenting.
        for (int i = 0; i < promoteLvlAssets.extraEffects.Length; i++)
        {
            Transform placement = PUtils.FindNamedChildObject(heroContainer.transform, promoteLvlAssets.extraEffects[i].parentName);
            if (placement != null)
            {
                GameObject effect = Instantiate(promoteLvlAssets.extraEffects[i].prefabToAdd);
                effect.transform.position += placement.position;
                effect.transform.parent = placement;
            }
        }
    }
}
