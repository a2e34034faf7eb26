/*
 * Shows the end-of-game results screen. Start builds one row per player, then fills rows from the
 * bottom up as ScoreManager reports each finished player, counting confirmedTopOrder down from the
 * player count, and marks the local player's row when its name arrives. One frame after the Result
 * state starts, it shows an interstitial ad, picks the kill-cam or top panel, fills the header,
 * exp, kill count and killer name, and animates the continue button in. When Result ends it hides,
 * resets every row and restores the counter.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UniRx;

public class ResultUI : MonoBehaviour
{
    /// <summary>
    /// Kill-cam mode needs the setting enabled and the player placed 2nd or lower.
    /// </summary>
    private bool isKillCamMode => SettingManager.Instance.EnableKillCameraResult && 2 <= ScoreManager.Instance.PlayerOrder;

    [SerializeField] private BallHolderController player;
    [SerializeField] private GameObject UIforTop, UIforUnder2;
    [SerializeField] private Transform orderListBase;
    [SerializeField] private Order orderItemPrefab;
    [SerializeField] private Image OrderHeaderBase;
    [SerializeField] private Text OrderHeaderText;
    [SerializeField] private Text ExpText;
    [SerializeField] private Text KillCount;
    [SerializeField] private Text PlayerKillerName;
    [SerializeField] private Sprite HeaderImageTop3;
    [SerializeField] private Sprite HeaderImageUnder4;
    [SerializeField] private Button ContinueButton;
    [SerializeField] private Color[] orderColor;
    [SerializeField] private Transform RouletteButotnIcon;
    [SerializeField] private Button RewardRouletteButton;

    private List<Order> orders = new List<Order>();
    private Order playersElement;
    /// <summary>
    /// Next slot to fill, counted down from PlayerNum, so the first player reported lands in the
    /// last row.
    /// </summary>
    private int confirmedTopOrder;

    private void Start() {
        gameObject.SetActive(false);
        confirmedTopOrder = GameRuleController.Instance.PlayerNum;

        ContinueButton.gameObject.SetActive(false);

        StateManager.Result.OnStart.DelayFrame(1, FrameCountType.Update).Subscribe(_ => {
            NativeClass.ShowInterstitialAd();
            var killCamMode = isKillCamMode;
            UIforTop.SetActive(!killCamMode);
            UIforUnder2.SetActive(killCamMode);

            SetHeaderImage();
            gameObject.SetActive(true);
            StartCoroutine(ShowButtonAnimation());
            ExpText.text = string.Format("+{0}", ScoreManager.Instance.currentExp);
            KillCount.text = string.Format("{0}", ScoreManager.Instance.KillPerOneGame);

            // Left blank when no player landed the last blow.
            PlayerKillerName.text = player.LastBlowPlayer != null ? string.Format("killed by {0}", player.LastBlowPlayer.PlayerName) : string.Empty;
        });

        StateManager.Result.OnEnd.Subscribe(_ => {
            gameObject.SetActive(false);
            ContinueButton.gameObject.SetActive(false);
            // Restored so the next game's names again fill from the bottom row.
            confirmedTopOrder = GameRuleController.Instance.PlayerNum;
            foreach (var order in orders) {
                order.Reset();   
            }
        });

        ScoreManager.Instance.OnAddPlayerName += player => {
            SetConfirmedOrderData(player);
            if (player.PlayerName == this.player.PlayerName) {
                // The local player is recognised by name and takes the row just filled by
                // SetConfirmedOrderData.
                playersElement = orders[confirmedTopOrder];
                playersElement.SetIsPlayer();
            }
        };

        // Row i shows order i+1; colours clamp at index 3, so the 4th place and all lower places
        // share the fourth colour.
        for (int i = 0; i < GameRuleController.Instance.PlayerNum; ++i)
        {
            var el = Instantiate(orderItemPrefab, orderListBase);
            orders.Add(el);
            el.SetOrder(i + 1, orderColor[Mathf.Min(i, 3)]);
        }

        StateManager.Result.OnUpdate.Subscribe(_ => {

        });

        foreach (var order in orders) {
            order.Reset();
        }
    }

    IEnumerator ShowButtonAnimation() {
        // The continue button appears after half a second, growing from zero to full size over 0.4
        // seconds.
        yield return new WaitForSeconds(.5f);
        ContinueButton.transform.localScale = Vector3.zero;
        ContinueButton.transform.DOScale(Vector3.one, 0.4f);
        ContinueButton.gameObject.SetActive(true);
    }

    private void SetConfirmedOrderData(BallHolderController player) {
        // With 4 players, the first call sets 3 and fills the "4th" row, and the next fills "3rd";
        // below zero nothing is written.
        confirmedTopOrder -= 1;
        if (confirmedTopOrder < 0) return;

        var element = orders[confirmedTopOrder];
        element.SetName(player.PlayerName);
        element.SetIcon(player.Rank);
    }

    private void SetHeaderImage() {
        var order = ScoreManager.Instance.PlayerOrder;
        OrderHeaderText.text = NumToOrderText(order);
        // Order 1 uses colour 0 and order 6 clamps to colour 3; orders 4 and above also switch to
        // the lower header sprite.
        OrderHeaderBase.color = orderColor[Mathf.Clamp(order - 1, 0, 3)];
        OrderHeaderBase.sprite = order >= 4 ? HeaderImageUnder4 : HeaderImageTop3;
    }

    private void backToTitle() {
        StateManager.Instance.ShiftTo(StateManager.Back);
    }

    /// <summary>
    /// Orders 1 to 3 get special suffixes, and the rest get "th", so 4 gives "4th".
    /// </summary>
    public static string NumToOrderText(int order) {
        switch(order) {
            case 1: return "1st";
            case 2: return "2nd";
            case 3: return "3rd";
            default: return string.Format("{0}th", order);
        }
    }

    public void OnClickContinueButton() {
        backToTitle();
    }

    public void OnClickDoubleExpButton() {
        
    }
}
