/*
 * Drives an AI character through a shared input object. A timer triggers a new heading and a
 * shooting decision at random intervals, while ground probes run every frame and turn the
 * character away from edges. Subclasses override UpdateAiStatus and ThoughtShooting, and Init must
 * run before Update because every step reads the input and character set there.
 */
using UnityEngine;

public class AIControllerRandomWalk
{
    public float UpdateIntervalTime { get; set; } = 2.0f;
    protected AIInputWrapper input;
    protected float timer;
    protected BallHolderController character;

    readonly Quaternion leftTurn = Quaternion.Euler(0f, -5f, 0f);
    Quaternion rightTurn = Quaternion.Euler(0f, 5f, 0f);
    private int layerMask;

    public virtual void Init(AIInputWrapper input, BallHolderController character, int layerMask)
    {
        this.input = input;
        this.character = character;
        this.layerMask = layerMask;
        this.UpdateIntervalTime = Random.Range(1.0f, 2.5f);
    }

    public virtual void Update()
    {
        timer += Time.deltaTime;
        if (timer >= UpdateIntervalTime)
        {
            // Subtracting keeps the overshoot, and UpdateAiStatus may then pick a new interval for
            // the next cycle.
            timer -= UpdateIntervalTime;
            UpdateAiStatus();
            ThoughtShooting();
        }
        AvoidFalling();
    }

    protected virtual void UpdateAiStatus()
    {
        UpdateIntervalTime = Random.Range(0.7f, 2.5f);
        // The heading lies on the XZ plane, with a length from 0.2 to 1.
        input.Direction = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized * Random.Range(0.2f, 1);
    }

    protected void AvoidFalling()
    {
        if (input.Direction.magnitude <= 0f) //停止方向の場合はここで処理を終える
        {
            return;
        }

        Vector3 targetDirection = input.Direction.normalized;

        // Probes start half a unit up and 2 units ahead. The forward ray is cast 5 units ahead and
        // the side rays 3 units along the character's right axis, each reaching 1 unit down.
        Vector3 origin = input.transform.position + Vector3.up * 0.5f + targetDirection * 2f;
        RaycastHit hit;

        bool isForwardHit = Physics.Raycast(origin + targetDirection * 3, Vector3.down, out hit, 1f, layerMask);
        bool isLeftHit = Physics.Raycast(origin - input.transform.right * 3, Vector3.down, out hit, 1f, layerMask);
        bool isRightHit = Physics.Raycast(origin + input.transform.right * 3, Vector3.down, out hit, 1f, layerMask);

        if (isForwardHit is false && isLeftHit is false && isRightHit is false) //前方・左右に地面がなければUターンを必ず行う
        {
            // With no ground nearby, the rays look farther out: they start 7 units ahead, then go
            // 3 more forward and 6 to each side, and each is 10 units long.
            origin += targetDirection * 5; //危ないので例外的に遠くを見る
            bool IsForwardStageEnd = Physics.Raycast(origin + targetDirection * 3, Vector3.down, out hit, 10f, layerMask);
            bool IsLeftStageEnd = Physics.Raycast(origin - input.transform.right * 6, Vector3.down, out hit, 10f, layerMask);
            bool IsRightStageEnd = Physics.Raycast(origin + input.transform.right * 6, Vector3.down, out hit, 10f, layerMask);

            if (IsForwardStageEnd is false && IsLeftStageEnd is false && IsRightStageEnd is false)
            {
                // If nothing is found even far away, the heading turns 90 degrees; if both far
                // sides hit, the heading stays as it is.
                input.Direction = Quaternion.Euler(0, 90, 0) * input.Direction;
                return;
            }

            // When exactly one side has ground, the heading turns 5 degrees toward it.
            if(IsLeftStageEnd ^ IsRightStageEnd)
            {
                if (IsLeftStageEnd)
                {
                    input.Direction = leftTurn * input.Direction;
                }
                if (IsRightStageEnd)
                {
                    input.Direction = rightTurn * input.Direction;
                }

                return;
            }

        }
        else //前方に地面がなければ直前に方向転換
        {
            if (isForwardHit is false)
            {
                bool isLeft = Random.value < 0.5f;
                var dir = input.Direction;
                var buf = dir.x;
                // Turns the heading 90 degrees in the XZ plane: (1,0,0) becomes (0,0,1) for a left
                // turn and (0,0,-1) for a right turn.
                dir.x = (isLeft) ? -1 * dir.z : 1 * dir.z;
                dir.z = (isLeft) ? 1 * buf : -1 * buf;
                input.Direction = dir;

                // Resetting the timer keeps this new heading for a full interval.
                this.timer = 0f;
            }

            if (isLeftHit ^ isRightHit)
            {
                if (isLeftHit is false)
                {
                    input.Direction = rightTurn * input.Direction;
                }
                else
                {
                    input.Direction = leftTurn * input.Direction;
                }
            }
        }

        return;
    }

    protected virtual void ThoughtShooting()
    {
        SnowBall heldBall = character.heldBall;
        if (heldBall == null)
        {
            return;
        }
        // The threshold is drawn anew on each call, so a ball between 1.0 and 2.5 in size may or
        // may not be shot.
        if (heldBall.Size > Random.Range(1.0f, 2.5f))
        {
            character.Shoot();
        }
    }
}
