/*
 * Fills one world's icon on the map. Init shows either the locked or the open containers and
 * writes either the star count or the stars needed to unlock. It then tints the planet and shows
 * the selection marker. Clicked passes the stored world to the map selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldIcon : MonoBehaviour
{
  public SmallItemImage planetImage;
  public GameObject lockedContainer;
  public Text lockStarTargetLabel;
  public GameObject openExtraIndicator;
  public GameObject normalContainer;
  public Text starsLabel;
  public GameObject allStarsGainedContent;
  public GameObject selectedIndicator;

  /// <summary>
  /// Set only by Init, so Clicked relies on Init having run first.
  /// </summary>
  private NanoWorld world;
  private NanoMainLoop master;
  // Use this for initialization
  public void Init(NanoWorld world, bool selected)
  {
    this.world = world;
    master = NanoMainLoop.instance;
    bool open = world.IsOpen();

    lockedContainer.SetActive(!open);
    openExtraIndicator.SetActive(open);
    normalContainer.SetActive(open);

    if (open)
    {
      // Training worlds show an empty star label instead of a count.
      if (world.IsTraining())
        starsLabel.text = string.Empty;
      else
        starsLabel.text = string.Format("{0}/{1}", world.totalStars, world.MaxStars());
    }
    else
    {
      lockStarTargetLabel.text = world.starsNeededToUnlock.ToString();
    }

    planetImage.InitAsWorld(world);
    planetImage.image.color = open ? Color.white : master.styles.lockedPlanetColor;

    selectedIndicator.SetActive(selected);
  }

  public void Clicked()
  {
    MapSelection.instance.SelectWorld(world, true);
  }
}
