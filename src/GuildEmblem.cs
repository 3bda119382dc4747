using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guild emblem component for VfG. A guild emblem is the badge on the top left of an alliance row within the alliance window
/// </summary>
public class GuildEmblem : MonoBehaviour
{
	#region Temp Variables
	public Text guildLevelLabel;
	public SmallItemImage guildBackground1;
	public SmallItemImage guildBackground2;
	public SmallItemImage guildDetail1;
    public SmallItemImage guildDetail2;
    public SmallItemImage guildSymbol;
    public Image symbolColorOverlay;
    public Color[] detailColor;
    public Color[] symbolColor;
    #endregion

    public void Init(string gid, int level)
    {
        this.guildLevelLabel.text = level.ToString();

        // read code
        string last5hex = gid.Substring(gid.Length - 5);
        int number = System.Convert.ToInt32(last5hex, 16);
        // The fields are bit slices of the number; the modulo folds 5-bit values into 9 or 11
        // choices, so some types come up more often.
        int background = ((number >> 12) & 0x3) + 1; // 4 types
        int detail = ((number >> 8) & 0x1F) % 9 + 1; // 9 types
        int symbol = ((number >> 4) & 0x1F) % 11 + 1; // 11 types
        // The two color fields index detailColor and symbolColor, so each array needs at least 4
        // entries.
        int lightColor = number & 0x3;
        int darkColor = (number >> 2) & 0x3;

        this.guildBackground1.InitAsGuildEmblemBg(background);
        this.guildBackground2.InitAsGuildEmblemBg(background);
        this.guildDetail1.InitAsGuildDetail(detail, detailColor[lightColor]);
        this.guildDetail2.InitAsGuildDetail(detail, detailColor[lightColor]);
        this.guildSymbol.InitAsGuildSymbol(symbol, symbolColor[darkColor]);
        this.symbolColorOverlay.color = symbolColor[darkColor];
    }
}
