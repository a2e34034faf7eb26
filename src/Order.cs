/*
 * Fills one row of a results list: the background for player or enemy, the placing text, name,
 * rank icon and experience value. Reset returns a row to the enemy look with the rank icon fully
 * transparent, and SetIcon makes the icon visible again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class Order : MonoBehaviour
{
    [SerializeField]
    Sprite BaseImageForPlayer, BaseImageForEnemy;
    [SerializeField]
    Image Base;
    [SerializeField]
    Text orderText;
    [SerializeField]
    Image rankIcon;
    [SerializeField]
    Text playerName;
    [SerializeField]
    Text expText;
    /// <summary>
    /// Adds the experience text's local offset to the row's own local position. This gives the
    /// text's position relative to the row's parent when neither is rotated or scaled.
    /// </summary>
    public Vector3 StarPos { get => expText.transform.localPosition + transform.localPosition; }
    public void Reset()
    {
        Base.sprite = BaseImageForEnemy;
        playerName.text = string.Empty;
        expText.text = string.Empty;
        rankIcon.color = new Color(0, 0, 0, 0);
    }
    public void SetIsPlayer()
    {
        Base.sprite = BaseImageForPlayer;
        rankIcon.sprite = RankIcons.Instance.GetImageFromIdx(ScoreManager.Instance.Rank);
    }

    public void SetOrder(int order, Color color)
    {
        if (order >= 4) color = Color.white;
        orderText.text = ResultUI.NumToOrderText(order);
        orderText.color = color;
    }

    public void SetName(string name)
    {
        playerName.text = name;
    }

    public void SetIcon(int rank)
    {
        rankIcon.sprite = RankIcons.Instance.GetImageFromIdx(rank);
        rankIcon.color = Color.white;
    }

    public void SetExp(int exp)
    {
        expText.text = exp.ToString();
    }
}
