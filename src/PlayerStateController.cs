/*
 * Moves the player's BallHolderController through the state flow. Outside play, physics stays
 * kinematic. Matching start sets the rank and a default name. CountDown start reparents the player
 * under GameRuleController, enables physics and resets its pose and snowball. Game fixed updates
 * step the player. Result end zeroes the lives, and Back end resets the pose and makes the body
 * kinematic again. ChangeSkin swaps the attached model.
 */
using UniRx;
using UnityEngine;

[RequireComponent(typeof(BallHolderController))]
public class PlayerStateController : SingletonMonoBehaviour<PlayerStateController>
{
    BallHolderController player;
    Model skinModel;

    void Awake()
    {
        player = GetComponent<BallHolderController>();
        // The body stays kinematic from Awake until CountDown start.
        player.GetComponent<Rigidbody>().isKinematic = true;

        StateManager.Matching.OnStart.Subscribe(_ =>
        {
            player.Rank = ScoreManager.Instance.Rank;

            if (string.IsNullOrEmpty(player.PlayerName))
                player.PlayerName = $"newPlayer {UnityEngine.Random.Range(1, 5)}";
        });

        StateManager.CountDown.OnStart.Subscribe(_ =>
        {
            this.transform.SetParent(GameRuleController.Instance.transform);
            player.GetComponent<Rigidbody>().isKinematic = false;

            player.initAttitude();
            player.SetSnowBall();
        });

        StateManager.Game.OnFixedUpdate.Subscribe(_ =>
        {
            player._FixedUpdate();
        });

        StateManager.Result.OnEnd.Subscribe(_ =>
        {
            player.LifeCount = 0;
        });

        StateManager.Back.OnEnd.Subscribe(_ =>
        {
            player.initAttitude();
            player.GetComponent<Rigidbody>().isKinematic = true;
        });
    }




    public void ChangeSkin(Model newModel)
    {
        // Destroying the old model also runs its destroy hooks, which unhook it from the player's
        // events.
        if (skinModel != null) Destroy(skinModel.gameObject);

        this.skinModel = newModel;
        skinModel.RegisterController(player);
    }

}
