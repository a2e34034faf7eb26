/*
 * Steers an AI character by the ball it holds. Without a ball it wanders as the base class does.
 * With a small ball it flees the player once closer than 3 units. With a large ball it chases the
 * player on the flat plane, and shoots only when the player lies roughly straight ahead.
 */
using UnityEngine;

public class AIControllerAttackPlayer : AIControllerRandomWalk
{
    protected override void UpdateAiStatus()
    {
        if (character.heldBall == null)
        {
            base.UpdateAiStatus();
            return;
        }

        if (character.heldBall.Size < Random.Range(1.5f, 2.5f))
        {
            this.UpdateIntervalTime = Random.Range(1f, 2.5f);

            // 逃げる
            Vector3 dir = input.transform.position - GameRuleController.Instance.Player.transform.position;
            if (dir.magnitude < 3)
            {
                input.Direction = dir + new Vector3(Random.Range(-0.3f, 0.3f), 0, Random.Range(-0.3f, 0.3f));
            }
            else
            {
                base.UpdateAiStatus();
            }
        }
        else
        {
            this.UpdateIntervalTime = Random.Range(0.1f, 0.7f);

            // 追跡
            Vector3 dir = GameRuleController.Instance.Player.transform.position - input.transform.position;
            dir.y = 0;
            dir = dir.normalized;
            input.Direction = dir;
        }
    }

    protected override void ThoughtShooting()
    {
        if (character == null || character.heldBall == null)
        {
            return;
        }
        if (character.heldBall.Size < Random.Range(2f, 3.5f))
        {
            return;
        }

        // A dot product above 0.95 between facing and the direction to the player means the player
        // is within about 18 degrees of straight ahead.
        if (Vector3.Dot((GameRuleController.Instance.Player.transform.position - input.transform.position).normalized, input.transform.forward) > 0.95f)
        {
            character.Shoot();
        }


        // This runs after UpdateAiStatus in the same tick, so this interval replaces the one
        // chosen there.
        UpdateIntervalTime = Random.Range(1.0f, 1.5f);
    }
}
