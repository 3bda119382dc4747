/*
 * Loads small icon sprites from Resources by name and puts them on the required Image. Each InitAs
 * method turns its input into a type name and an item name. LoadImage builds "icon_<type>_<item>"
 * from them, adding "missing_" before the item when isMissingIcon is set. When no sprite matches,
 * the type's "default" sprite is used and any given placeholder text is shown upper-cased. Prewarm
 * loads the bot and special icons of each model from FIRST_BASIC up.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

// SmallItemImage

[RequireComponent(typeof(Image))]
public class SmallItemImage : MonoBehaviour {

    /// <summary>
    /// Set on first LoadImage; the color setters that follow LoadImage rely on it being set by
    /// then.
    /// </summary>
    public Image image { get; private set; }
    public Text placeholder;

    public bool isMissingIcon;

    public void InitAsBot(NanoBotModel model, Color color, bool forced = false, bool isAttack = false) {

        // A model with a negative level hides the icon unless forced or isMissingIcon is set.
        if (isMissingIcon || forced || model.level >= 0) {
            gameObject.SetActive(true);

        }
        else {
            gameObject.SetActive(false);
            return;
        }

        LoadImage(isAttack ? "special": "bot",model.btype.ToString());
        if (!isMissingIcon) { // Set colours for "proper" icons.
            image.color = color;
        }
    }

    public void InitAsPart(int partNo) {
		string icon;

		if (NanoPart.IsGear(partNo)) {
			icon = NanoPart.BonusClass(partNo).ToString();
            if (!NanoPart.BotGear(partNo)) {
                var lv = NanoPart.GearLevel(partNo);
                if (NanoPart.IsDrop (partNo)) {
                    // Drop gear uses half the level rounded up: level 1 gives _d1, level 4 gives
                    // _d2, level 5 gives _d3.
                    icon += "_d" + ((lv + 1) / 2);
                }
                else {
                    // Other gear uses half the level rounded down, capped at 3: level 5 gives _c2,
                    // level 9 gives _c3.
                    icon += "_c" + Mathf.Min(lv / 2, 3);
                }
            }
            LoadImage("gear", icon, icon);
		}
		else if (NanoPart.IsHack(partNo)) {
			icon = NanoPart.EffectAsHack(partNo).ToString();
            LoadImage("hack", icon, icon);
        }
        else {
			icon = ((NanoPart.Core)partNo).ToString();
            LoadImage("part", icon, icon);
        }
    }

    public void InitAsWorld(NanoWorld world) {
        LoadImage("world", world.no.ToString());
    }

    public void InitAsSkill(NanoBotModel model, int skillIndex) {
        // Skill index 0 is the bot's special, loaded from the same "special" icons InitAsBot uses
        // for attacks.
        if (skillIndex == 0) {
            LoadImage("special", model.btype.ToString());
        }
        else {
            var skill = model.skillType[skillIndex];
            LoadImage("skill", skill.ToString());
        }
    }

    public void InitAsRankIcon(int rankNo) {
        var fileName = rankNo.ToString();
        LoadImage("rank", fileName, fileName);
    }
    
    public void InitAsHeroRole(NanoBotModel.HeroRole role) {
        LoadImage("role", role.ToString());
    }

    public void InitAsGuildEmblemBg(int no) {
        LoadImage("emblem_bg", no.ToString());
    }

    public void InitAsGuildDetail(int no, Color color) {
        LoadImage("emblem_detail", no.ToString());
        image.color = color;
    }
    
    public void InitAsGuildSymbol(int no, Color color) {
        LoadImage("emblem_symbol", no.ToString());
        image.color = color;
    }

    private static string MakeFileName(string typeName, string itemName, bool missingIcon = false) {
        // For example ("rank", "3", true) gives "icon_rank_missing_3".
        return string.Format("icon_{0}_{1}{2}", typeName, missingIcon ? "missing_" : string.Empty,itemName);    
    }
    
    private void LoadImage(string typeName, string itemName, string placeholderText = "") {
        var imgName = MakeFileName(typeName, itemName, isMissingIcon);
        var sprite = Resources.Load<Sprite>(imgName);
        if (sprite == null) {
            if (NanoMeta.debugLogging) Debug.Log("XXX cannot find '" + imgName + "'");
            // The fallback keeps the missing prefix, so missing icons fall back to the missing
            // default.
            sprite = Resources.Load<Sprite>(MakeFileName(typeName, "default", isMissingIcon));
            if (placeholder != null) {
                placeholder.gameObject.SetActive(! string.IsNullOrEmpty(placeholderText));
                if (!string.IsNullOrEmpty(placeholderText)) placeholder.text = LS.ToMyUpper(placeholderText);
            }
        }
        else {
            if (placeholder != null) {
                placeholder.gameObject.SetActive(false);
            }
        }
        
        // The Image is looked up once and then reused.
        if (image == null) image = GetComponent<Image>();
        image.sprite = sprite;
    }

    public static void Prewarm() {
        for (var id = NanoBotModel.FIRST_BASIC; id < NanoBotModel.models.Length; id++) {
            Resources.Load<Sprite>(MakeFileName("bot", NanoBotModel.models[id].btype.ToString()));
            Resources.Load<Sprite>(MakeFileName("special", NanoBotModel.models[id].btype.ToString()));
        }
    }
}
