/*
 * Makes the attached holder shoot when the left mouse button is released, checked only during Game
 * state updates.
 */
using System;

using UnityEngine;

using UniRx;

[RequireComponent(typeof(BallHolderController))]
public class ShootController : MonoBehaviour {
    [SerializeField]
    private BallHolderController player;
    void Start()
    {
        // Replaces any inspector value with the required component on this object.
        player = GetComponent<BallHolderController>();

        StateManager.Game
            .OnUpdate
            .Subscribe(_ => {
                if (Input.GetMouseButtonUp(0))
                {
                    player.Shoot();
                }
            });
    }
}
