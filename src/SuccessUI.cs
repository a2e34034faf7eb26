/*
 * Pops in a success header when the Success state starts, fading it in from transparent and
 * shrinking it from triple size to normal over 0.4 seconds. Three seconds after Success starts, it
 * shifts to the Result state, and it hides itself when Success ends.
 */
using System;
using UniRx;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SuccessUI : MonoBehaviour
{
    [SerializeField] private ParticleSystem Confetti;
    [SerializeField] private Transform HeaderTransform;
    [SerializeField] private CanvasGroup HeaderCanvasGroup;

    void Start() {
        // Hidden until the Success state begins.
        gameObject.SetActive(false);

        StateManager.Success.OnStart.Subscribe(_ => {
            gameObject.SetActive(true);
            HeaderCanvasGroup.alpha = 0f;
            HeaderTransform.localScale = Vector3.one * 3f;
            HeaderCanvasGroup.DOFade(1f, 0.4f).SetEase(Ease.OutCubic);
            HeaderTransform.DOScale(1f, 0.4f).SetEase(Ease.OutQuad);
        });

        StateManager.Success.OnStart.Delay(TimeSpan.FromSeconds(3)).Subscribe(_ => {
            StateManager.Instance.ShiftTo(StateManager.Result);
        });

        StateManager.Success.OnEnd.Subscribe(_ => {
            gameObject.SetActive(false);
        });

        StateManager.Title.OnStart.Subscribe(_ => {
        });
    }
}
