/*
 * Plays the matchmaking screen: one slot and one joined message per player are built up front,
 * filled with the player and the active enemies, then revealed one by one before the state moves
 * to the countdown. When the setting disables this screen, matching start skips straight to the
 * countdown instead. Both matching-start handlers check the setting, because each runs
 * independently and the second runs two frames later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MatchingUI : MonoBehaviour {
    [SerializeField] BallHolderController Player;
    [SerializeField] Transform matchingPlayerBase;
    [SerializeField] Transform matchingPlayerObj;
    [SerializeField] Transform joinedPlayerNameBase;
    [SerializeField] Text joinedPlayerNameText;

    List<Transform> matchingPlayerUIs = new List<Transform>();
    List<Text> joinedPlayerNames = new List<Text>();
    int joinedIndex = 0;

    void Start()
    {
        gameObject.SetActive(false);
        InitUI(GameRuleController.Instance.PlayerNum);
        StateManager.Matching.OnStart.Subscribe(_ => {
            if (!SettingManager.Instance.EnableMatchingUI)
            {
                StateManager.Instance.ShiftTo(StateManager.CountDown);
                gameObject.SetActive(false);
                return;
            }
            joinedIndex = 0;
            gameObject.SetActive(true);
        });

        StateManager.Matching.OnStart.DelayFrame(2).Subscribe(_ => {
            if (!SettingManager.Instance.EnableMatchingUI) return;
            AddEnemy(Player, true);

            foreach (var enemy in GameRuleController.Instance.ActiveEnemies)
            {
                AddEnemy(enemy);
            }

            StartCoroutine(StartMatchingAnimation());
        });

        StateManager.Matching.OnEnd.Subscribe(_ => gameObject.SetActive(false));
    }

    void InitUI(int playerNum)
    {
        for (int i = 0; i < playerNum; i++)
        {
            var pt = Instantiate(matchingPlayerObj, matchingPlayerBase);
            var t = Instantiate(joinedPlayerNameText, joinedPlayerNameBase);
            pt.gameObject.SetActive(false);
            t.gameObject.SetActive(false);
            matchingPlayerUIs.Add(pt);
            joinedPlayerNames.Add(t);
        }
    }

    void AddEnemy(BallHolderController enemy, bool isPlayer = false)
    {
        // Slots are filled in call order, so the local player, added first, takes slot 0; more
        // players than PlayerNum would run past the lists. The character object itself is moved
        // under the slot, placed at local (0, -60, -50) and scaled by 40, with its facing mirrored
        // for the player.
        var t = matchingPlayerUIs[joinedIndex];
        t.GetComponentInChildren<Image>().sprite = RankIcons.Instance.GetImageFromIdx(enemy.Rank);
        enemy.transform.SetParent(t.transform, false);
        enemy.transform.localPosition = new Vector3(0, -60f, -50);
        enemy.transform.localRotation = (!isPlayer)? Quaternion.Euler(10, -150, 5) : Quaternion.Euler(10, 150, -5);
        enemy.transform.localScale = Vector3.one * 40;
        enemy.gameObject.SetActive(true);

        joinedPlayerNames[joinedIndex].text = $"{enemy.PlayerName}  已加入";
        joinedPlayerNames[joinedIndex].gameObject.SetActive(false);
        joinedIndex++;
    }

    IEnumerator StartMatchingAnimation()
    {
        yield return new WaitForEndOfFrame();
        // Only the first joined message appears at once; every slot, slot 0 included, is shown in
        // the loop after its own random wait.
        matchingPlayerUIs[0].gameObject.SetActive(false);
        joinedPlayerNames[0].gameObject.SetActive(true);
        for (int i = 0; i < matchingPlayerUIs.Count; i++)
        {
            // Squaring a uniform value biases the wait toward short gaps. A value of 0.5 gives
            // 0.25 times 1.4 plus 0.01, about 0.36 seconds, and the longest wait is 1.41 seconds.
            float t = Random.value;
            t *= t;
            yield return new WaitForSeconds(t * 1.4f + 0.01f);
            matchingPlayerUIs[i].localScale = new Vector3(1, 1, 0.4f);
            matchingPlayerUIs[i].gameObject.SetActive(true);
            joinedPlayerNames[i].gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(1.3f);
        StateManager.Instance.ShiftTo(StateManager.CountDown);
    }
}
