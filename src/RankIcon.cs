/*
 * Shows one rank icon relative to the current rank. Ranks above current are tinted with
 * futureRankImageColor and others are white, and only the current rank shows its indicator.
 */
using JetBrains.Annotations;
using UnityEngine;

// RankIcon

public class RankIcon : MonoBehaviour {

    public SmallItemImage rankImage;
    public GameObject currentIndicator;
    public Color futureRankImageColor;

    public void Init(int rank, int current)
    {
        rankImage.InitAsRankIcon(rank);

        if (rank > current) {
            rankImage.image.color = futureRankImageColor;
        }
        else {
            rankImage.image.color = Color.white;
        }
        
        currentIndicator.SetActive(rank == current);
    }
}
