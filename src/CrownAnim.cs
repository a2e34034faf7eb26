/*
 * Shows a crown only during the win sequence. It is hidden at start and after Back ends. When
 * Success starts, it pops up from zero scale with a one-second elastic tween. It spins at 90
 * degrees per second during the Success and Result fixed updates.
 */
using System;
using UniRx;
using UnityEngine;
using DG.Tweening;

public class CrownAnim : MonoBehaviour
{
    void Start()
    {
        this.gameObject.SetActive(false);

        StateManager.Back.OnEnd.Subscribe(_ =>
        {
            this.gameObject.SetActive(false);
        });

        StateManager.Success.OnStart.Subscribe(_ =>
        {
            this.gameObject.SetActive(true);

            this.transform.localScale = Vector3.zero;
            this.transform.DOScale(new Vector3(0.8f, 0.35f, 0.8f), 1.0f)
                .SetEase(Ease.OutElastic);
        });

        StateManager.Success.OnFixedUpdate.Subscribe(_ =>
        {
            this.Rotate();
        });

        StateManager.Result.OnFixedUpdate.Subscribe(_ =>
        {
            this.Rotate();
        });

        StateManager.RouletteUI.OnFixedUpdate.Subscribe(_ =>
        {
        });
    }

    private void Rotate()
    {
        this.transform.Rotate(0f, 90 * Time.deltaTime, 0f);
    }
}
