/*
 * Turns this object toward the swipe direction on every update of the countdown and game states,
 * and resets its yaw to 135 degrees when the title starts.
 */
using UniRx;
using UnityEngine;

public class InputDirector : MonoBehaviour
{
    [SerializeField] SwipeController input;

    // Start is called before the first frame update
    void Start()
    {
        StateManager.Title.OnStart.Subscribe(_=>{
            transform.rotation = Quaternion.Euler(0,135,0);
        });

        Observable.Merge(StateManager.CountDown.OnUpdate, StateManager.Game.OnUpdate)
        .Subscribe(_ =>
        {
            // Doubling the direction does not change where the object faces; only the direction
            // counts.
            transform.LookAt(transform.position + 2 * input.Direction);
        });
    }
}
