using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the goal track and best-score markers down while counting shards up. The component is
/// enabled only while that animation runs, and Update turns it off again.
/// </summary>
public class WarpScroll : MonoBehaviour
{
  public WarpGoalNode goalNodePrefab;
  public WarpBestScoreNode bestScoreNodePrefab;
  public float scrollSpeed = 10;
  public int newPos;

  public RectTransform scrollRectContent;
  public RectTransform bgEve;
  public RectTransform bgsContainer;
  public RectTransform goalsContainer;
  public RectTransform bestScoresContainer;
  public GameObject goalReachedAnim;
  public Text displayedShardsLabel, currentRewardLabel;

  private int newShards;
  private float displayedShards;
  private int nextShardGoal;
  private float shardIncreaseSpeed;
  private static int distanceBetweenGoals = 260;
  private int initialYOffset;
  private bool nodesBuilt;
  private bool initialized;
  private WarpGoalNode[] goalNodes;
  private int[] goals, rewards;

  private void Start()
  {
    if (!initialized)
      Init();
  }

  private void Init()
  {
    goals = Config.MetaBalance.warpShardThresholds;
    rewards = Config.MetaBalance.warpRewards;
    // Sized to all thresholds, but slot 0 is never filled because the first goal (0 shards) gets
    // no node.
    goalNodes = new WarpGoalNode[goals.Length];
    int shardSteps = goals.Length;
    // ignore first goal at 0.
    for (int i = 1; i < shardSteps; i++)
    {
      WarpGoalNode goalNode = PUtils.CleanInstantiate(goalNodePrefab, goalsContainer.transform, false);
      goalNode.Init(rewards[i], goals[i]);
      // Goal i sits i steps up the track, e.g. goal 3 at 3 * 260 = 780.
      int posY = i * distanceBetweenGoals;
      goalNode.transform.localPosition = new Vector2(0, posY);
      goalNodes[i] = goalNode;

      // Last one is open ended, no need to show it in the list, it would just say "x+".
      if (i == goals.Length - 1)
        goalNode.gameObject.SetActive(false);
    }

    // set correct number of backgrounds (at least enough to fill the entire goal track, plus 1 for nice margin)
    int totalBgs = PUtils.RoundToInt((shardSteps * distanceBetweenGoals / bgEve.sizeDelta.y) / 2f) + 1;

    // one bg already exists. Add N more 
    for (int i = 1; i < totalBgs; i++)
    {
      // Copies start at 1 because bgEve itself is the first tile. E.g. 10 goals with a 260-high
      // tile gives 10*260/260/2 = 5, plus 1, so 6 tiles and 5 copies.
      GameObject bgGO = Instantiate(bgEve.gameObject);
      bgGO.transform.SetParent(bgsContainer.transform);
      bgGO.transform.localScale = Vector3.one;
      RectTransform bgRect = bgGO.GetComponent<RectTransform>();
      bgRect.anchoredPosition = new Vector2(0, i * bgEve.sizeDelta.y);
      // Every odd copy is flipped vertically so neighbouring tiles mirror each other at the seams.
      if (i % 2 != 0)
        bgRect.localScale = new Vector2(bgRect.localScale.x, -bgRect.localScale.y);
    }

    // Need to make the scroll container for paging forth and back
    scrollRectContent.sizeDelta = new Vector2(scrollRectContent.sizeDelta.x, goals.Length * distanceBetweenGoals);

    // Done 
    iTween.Init(currentRewardLabel.gameObject);
    // Start and NewWarp both call Init. This flag keeps nodes and backgrounds from being built
    // twice.
    initialized = true;
  }

  public void NewWarp()
  {
    if (!initialized)
      Init();

    // Re-shows goals hidden as reached in the last warp. The last goal stays hidden and slot 0 has
    // no node.
    for (int i = 1; i < goals.Length - 1; i++)
    {
      goalNodes[i].gameObject.SetActive(true);
    }

    // The next UpdateShards counts up from zero again.
    displayedShards = 0;
  }

  /// <summary>
  /// Snaps the scroll to the top, works out the target position and shard count, places best-score
  /// markers, then starts Update.
  /// </summary>
  public void UpdateShards()
  {
    // Start scroll 
    scrollRectContent.anchoredPosition = new Vector2(scrollRectContent.anchoredPosition.x, 0);

    displayedShardsLabel.text = PUtils.RoundToInt(displayedShards).ToString();
    currentRewardLabel.text = Config.MetaBalance.WarpCashReward(PUtils.RoundToInt(displayedShards)).ToString();

    // Set new number of shards to reach 
    newShards = NanoMainLoop.instance.pdata.warpShardsGained;

    // Get the new scroll position to reach target, center it in the middle. 
    newPos = -GetScrollPosition(newShards);

    // The next goal is taken from the displayed count, which is where counting resumes.
    nextShardGoal = Config.MetaBalance.WarpNextThreshold(PUtils.RoundToInt(displayedShards));

    // Create my own best score node? 
    WarpBestScoreNode scoreNode;
    // The player's own marker shows only after more than one warp and a best result above 5.
    if (NanoMainLoop.instance.pdata.warpsOpened > 1 && NanoMainLoop.instance.pdata.warpBestResult > 5)
    {
      scoreNode = PUtils.CleanInstantiate(bestScoreNodePrefab, bestScoresContainer.transform, true);
      scoreNode.Init(NanoMainLoop.instance.meta.playerAlias, NanoMainLoop.instance.pdata.PlayerLevel());
      scoreNode.transform.localPosition = new Vector2(0, GetScrollPosition(NanoMainLoop.instance.pdata.warpBestResult));
    }

    // Create friend list of best scores
    var friendList = Alliance.Friends();
    // Ascending by best result. Friends with no result get no marker.
    friendList.Sort((p1, p2) => p1.warpBestResult.CompareTo(p2.warpBestResult));
    for (int i = 0; i < friendList.Count; i++)
    {
      if (friendList[i].warpBestResult == 0)
        continue;

      scoreNode = PUtils.CleanInstantiate(bestScoreNodePrefab, bestScoresContainer.transform, false);
      scoreNode.Init(friendList[i].alias, friendList[i].teamLevel);
      scoreNode.transform.localPosition = new Vector2(0, GetScrollPosition(friendList[i].warpBestResult));
    }

    goalReachedAnim.SetActive(false);

    // This could theoretically result in a divide by zero - we guard against that here for safety
    float duration = Mathf.Abs(newPos - goalsContainer.anchoredPosition.y) / scrollSpeed;

    if (duration > 0)
    {
      // The rate is set so the counter reaches newShards in the time the scroll takes to travel.
      // E.g. 100 shards over a 78 s scroll is about 1.28 shards per second.
      shardIncreaseSpeed = (newShards - displayedShards) / duration;
      // Ready? 
      enabled = true;
    }
  }

  /// <summary>
  /// Unscaled time keeps the animation moving when the time scale is 0. Stopping depends on the
  /// shard count, and then the position snaps to newPos.
  /// </summary>
  private void Update()
  {
    // Keep going down until we reach the new pos. 
    float posY = goalsContainer.anchoredPosition.y - scrollSpeed * Time.unscaledDeltaTime;
    // Also go up shard counter 
    displayedShards += shardIncreaseSpeed * Time.unscaledDeltaTime;

    // If we reached the shard count, then stop
    if (displayedShards >= newShards)
    {
      displayedShards = newShards;
      posY = newPos;

      // Done! We are good
      enabled = false;
    }

    // Both containers move together so friends' markers stay lined up with the goals.
    goalsContainer.anchoredPosition = bestScoresContainer.anchoredPosition = new Vector2(goalsContainer.anchoredPosition.x, posY);
    displayedShardsLabel.text = PUtils.RoundToInt(displayedShards).ToString();

    // Did we reach a new threshold? 
    if (displayedShards >= nextShardGoal)
    {
      // goalNodes was built from the same thresholds array, so the indexes match.
      int index = Array.IndexOf(Config.MetaBalance.warpShardThresholds, nextShardGoal);
      goalNodes[index].gameObject.SetActive(false);
      goalReachedAnim.SetActive(true);
      nextShardGoal = Config.MetaBalance.WarpNextThreshold(PUtils.RoundToInt(displayedShards));
    }
  }

  /// <summary>
  /// Not called from this class. The running tween is stopped and the scale reset first so repeated
  /// punches don't add up.
  /// </summary>
  void AnimEventGoalAnimationDone()
  {
    goalReachedAnim.SetActive(false);
    currentRewardLabel.text = Config.MetaBalance.WarpCashReward(PUtils.RoundToInt(displayedShards)).ToString();
    iTween.Stop(currentRewardLabel.gameObject);
    currentRewardLabel.transform.localScale = Vector3.one;
    iTween.PunchScale(currentRewardLabel.gameObject, Vector3.one * 1.5f, 1);
  }

  /// <summary>
  /// Maps a shard count to a track height, placing it between the goals around it. E.g. with
  /// thresholds 0, 10, 30, prev 10 and next 30, 20 shards gives idx 1 and 0.5, so 260 + 130 = 390.
  /// When next equals prev, a full step is added.
  /// </summary>
  private int GetScrollPosition(int shards)
  {
    var prev = Config.MetaBalance.WarpPrevThreshold(shards);
    var next = Config.MetaBalance.WarpNextThreshold(shards);
    var prevNextDiff = next - prev;
    var prevToShards = shards - prev;
    float percOfNext = prevNextDiff > 0 ? (float)prevToShards / prevNextDiff : 1;

    var idx = Array.IndexOf(Config.MetaBalance.warpShardThresholds, prev);

    return PUtils.RoundToInt(idx * distanceBetweenGoals + distanceBetweenGoals * percOfNext);
  }
}
