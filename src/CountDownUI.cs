/*
 * Drives the countdown overlay from state events. On countdown start it pops in a ready label, and
 * two seconds later it moves the state machine to the game state. The game state's start then
 * swaps the ready label for a go label, and one second after that the whole overlay hides itself.
 * The subscriptions are not tied to this object, so they keep firing after Start deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UniRx;

public class CountDownUI : MonoBehaviour
{
    [SerializeField]
    Transform ReadyText;
    [SerializeField]
    GameObject GoText;
    [SerializeField]
    GameObject TutorialViewer;

    int flagCount;
    void Start()
    {
        gameObject.SetActive(false);
        StateManager.CountDown.OnStart.Subscribe(_ =>
        {
            flagCount = 0;
            gameObject.SetActive(true);
            TutorialViewer.SetActive(true);
            GoText.SetActive(false);
            ReadyText.gameObject.SetActive(true);
            ReadyText.localScale = Vector3.one * 0.1f;
            // Grows from 0.1 to full size over 0.7 seconds; the back ease overshoots slightly
            // before settling.
            ReadyText.DOScale(1, 0.7f).SetEase(Ease.OutBack);
        });

        StateManager.CountDown.OnStart
                      .Delay(TimeSpan.FromSeconds(2))
                      .Subscribe(_ =>
                      {
                          StateManager.Instance.ShiftTo(StateManager.Game);
                      });
        StateManager.Game.OnStart.Subscribe(_ =>
        {
            ReadyText.gameObject.SetActive(false);
            GoText.SetActive(true);
            GoText.transform.localScale = Vector3.one * 0.1f;
            GoText.transform.DOScale(1, 0.4f).SetEase(Ease.OutBack);
        });

        StateManager.Game.OnStart
                      .Delay(TimeSpan.FromSeconds(1))
                      .Subscribe(_ =>
                      {
                          GoText.gameObject.SetActive(false);
                          gameObject.SetActive(false);
                      });
    }
}
