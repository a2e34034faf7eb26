/*
 * Maps a rank to its icon sprite, clamping out-of-range ranks to the first or last entry; at least
 * one sprite is needed.
 */
using UnityEngine;

public class RankIcons : SingletonMonoBehaviour<RankIcons>
{
    [SerializeField]
    Sprite[] rankIcons;

    public Sprite GetImageFromIdx(int rank)
    {
        return rankIcons[Mathf.Clamp(rank, 0, rankIcons.Length - 1)];
    }
}
