/*
 * Shows the in-match HUD: floating name labels over every player, direction guides toward each
 * opponent, a pop-up when the player knocks someone out, and a running kill count. Start first
 * registers the state handlers, then builds PlayerNum labels and PlayerNum minus one guides. The
 * handlers bind these to players one frame after the countdown begins. The HUD is visible from
 * countdown start until the title, lose or success state starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;
using UnityEngine.UI;

public class InGameUI : SingletonMonoBehaviour<InGameUI>
{
    [SerializeField]
    NameAnchor nameAnchorPrefab;
    [SerializeField] DirectionGuide directionGuidePrefab;
    List<NameAnchor> enemyNameList = new List<NameAnchor>();
    List<DirectionGuide> dirGuideList = new List<DirectionGuide>();
    [SerializeField]
    BallHolderController player;
    [SerializeField]
    Camera Camera;
    [SerializeField]
    Text scaleUpText;
    [SerializeField]
    Text killCountText;

    Vector3 scaleupTextDefPos;
    void Start()
    {
        gameObject.SetActive(false);
        scaleupTextDefPos = scaleUpText.transform.position;
        scaleUpText.gameObject.SetActive(false);
        StateManager.Title.OnStart.Subscribe(_ => gameObject.SetActive(false));
        StateManager.CountDown.OnStart.Subscribe(_ => gameObject.SetActive(true));
        StateManager.CountDown.OnStart.DelayFrame(1).Subscribe(_ =>
        {
            // Label 0 goes to the local player, and each active enemy takes the next label and the
            // guide one index lower. With PlayerNum 4 and three enemies, labels 1 to 3 and guides
            // 0 to 2 are filled. More active enemies than PlayerNum minus one would run past the
            // lists.
            int i = 0;
            enemyNameList[i].Camera = Camera;
            enemyNameList[i++].SetPlayer(player);
            foreach (var enemy in GameRuleController.Instance.ActiveEnemies)
            {
                enemyNameList[i].SetPlayer(enemy);
                dirGuideList[i - 1].Init(enemy, Random.ColorHSV());
                i++;
            }
        });

        StateManager.CountDown.OnFixedUpdate.Subscribe(_ =>
        {
            foreach (var dg in dirGuideList)
            {
                dg.UpdatePosition();
            }
        });

        StateManager.Game.OnFixedUpdate.Subscribe(_ =>
        {
            foreach (var dg in dirGuideList)
            {
                dg.UpdatePosition();
            }
        });

        StateManager.LosePlayer.OnStart.Subscribe(_ => gameObject.SetActive(false));
        StateManager.Success.OnStart.Subscribe(_ => gameObject.SetActive(false));

        for (int i = 0; i < GameRuleController.Instance.PlayerNum; i++)
        {
            var na = Instantiate(nameAnchorPrefab, transform);
            na.Camera = Camera;
            enemyNameList.Add(na);
        }

        for (int i = 0; i < GameRuleController.Instance.PlayerNum - 1; i++)
        {
            var dg = Instantiate(directionGuidePrefab, transform);
            dg.camera = Camera;
            dirGuideList.Add(dg);
        }

        player.OnKillPlayer += (count) =>
        {
            // Resetting the position first lets a new kill restart the rise even if the previous
            // one is still running.
            scaleUpText.transform.position = scaleupTextDefPos;
            scaleUpText.gameObject.SetActive(true);
            // The shown number is count plus one, so a count of 2 displays +3. The text then jumps
            // 30 units up in 0.2 seconds and is reset after a further second.
            scaleUpText.text = $"+{count + 1}";
            scaleUpText.transform.DOMoveY(scaleupTextDefPos.y + 30, 0.2f, false).SetEase(Ease.OutExpo).OnComplete(() => {
                DOVirtual.DelayedCall(1f, () =>
                {
                    scaleUpText.transform.position = scaleupTextDefPos;
                    scaleUpText.gameObject.SetActive(false);
                });
            });
        };

        ScoreManager.Instance.OnUpdateKillPerOneGame.Subscribe(count => 
        {
            killCountText.text = $" 击倒:{count}";
        });
    }
}
