/*
 * Controls one snowball-carrying character. It moves and turns its Rigidbody along an
 * ISnowBallInput direction, grows the held ball by the distance travelled, rents a new ball from
 * the pool after a delay once grounded, and shoots it forward on request. A hit from a large
 * enough ball pushes the character, breaks its ball and records the thrower. Falling into a
 * DeadArea spends a life and tweens the character back above the centre; with no lives left, it
 * credits the last thrower with a kill and raises OnDead. The countdown start resets counters, and
 * the start of Back returns the held ball to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Rigidbody))]
public class BallHolderController : MonoBehaviour
{
    [SerializeField]
    private float MoveSensitivity = 1.0f;
    [SerializeField]
    private float RotateSensitivity = 1.0f;
    [SerializeField]
    private float DefScale = 1.0f;

    [SerializeField]
    private SnowBall snowBallPrefab;
    [SerializeField]
    private GameObject snowballHoldPos;
    [SerializeField]
    private ISnowBallInput input;

    public string PlayerName { get; set; }
    public int Rank { get; set; }
    public bool isDead { get; private set; }
    public int KillCount { get; private set; }
    public int LifeCount { get; set; }

    public SnowBall heldBall { get; private set; }
    public BallHolderController LastBlowPlayer { get; private set; }

    //アニメーションイベント用変数
    public event Action OnDead;
    public event Action<int> OnKillPlayer;
    public event Action<Vector3> OnJumping;
    public event Action OnLanding;
    public event Action OnHitSnowballToSnowball;
    public event Action OnHitSnowballToPlayer;

    private Rigidbody rigid;
    private bool isStanding = true;
    private bool isRescued = false;

    private int onGroundConditionLayerMask;

    //入力で他の雪玉作成処理が走るときにscaleを見間違うのをrefするときは回避するため。
    private Coroutine snowballMakingReserve;

    private void Start()
    {
        this.rigid = GetComponent<Rigidbody>();
        this.onGroundConditionLayerMask = LayerMask.GetMask("FieldCollider");

        StateManager.CountDown.OnStart.Subscribe(_ =>
         {
             this.Init();
         }).AddTo(this);

        // The killer receives the victim's kill count and adds one: a victim with 2 kills makes
        // the killer grow by 1.5 in scale over 0.3 seconds.
        this.OnKillPlayer += (enemyKillCount) =>
         {
             this.KillCount++;
             enemyKillCount++;

             this.transform.DOScale(this.transform.localScale.x + enemyKillCount * 0.5f, 0.3f)
                 .SetEase(Ease.OutBack)
                 .OnComplete(() =>
                 {
                     this.transform.position += new Vector3(0, 0.01f, 0);
                 });
         };

        StateManager.Back.OnStart.Subscribe(_ =>
        {
            try
            {
                if (this.heldBall != null && this.heldBall.gameObject.activeSelf)
                {
                    PoolManager.Instance.snowballPool.Return(heldBall);
                    this.heldBall = null;
                }

                // Stops the pending ball-making coroutine, if one was started, so that no ball
                // appears after Back.
                if (this.isDead is false && this.snowballMakingReserve != null)
                {
                    this.StopCoroutine(this.snowballMakingReserve);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        }).AddTo(this);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("DeadArea"))
        {
            print("Dead");
            // With lives left, the character is made kinematic, tweened to (0, 4, 0) over 2
            // seconds after a 0.3-second delay, and only then handed back to physics.
            if (0 < this.LifeCount)
            {
                this.LifeCount--;
                this.rigid.isKinematic = true;
                this.transform.DOMoveX(0, 2f).SetEase(Ease.InOutQuint).SetDelay(0.3f);
                this.transform.DOMoveZ(0, 2f).SetEase(Ease.InOutQuint).SetDelay(0.3f);
                this.transform.DOMoveY(4, 2).SetEase(Ease.OutQuad).SetDelay(0.3f)
                 .OnComplete(() =>
                 {
                     this.rigid.isKinematic = false;
                 });
                return;
            }

            // With no lives left, the last thrower, if any, is credited before this character is
            // marked dead.
            if (this.LastBlowPlayer != null)
            {
                this.LastBlowPlayer.OnKillPlayer?.Invoke(this.KillCount);
            }
            this.isDead = true;
            this.OnDead?.Invoke();
        }

        if (other.gameObject.CompareTag("Player"))
        {
            Vector3 dir = this.transform.position - other.transform.position;
            // The push grows with the offset between the two centres, scaled by 100 as an
            // acceleration.
            this.rigid.AddForce(dir * 100, ForceMode.Acceleration);
        }
    }

    public void _FixedUpdate()
    {
        this.UpdateStatus();
        this.UpdatePosition();
    }

    public void SetSnowBall()
    {
        this.MakeSnowBall(size: 0.3f);
    }

    public void initAttitude()
    {
        this.transform.position = new Vector3(0f, 10f, -15f);
        this.transform.rotation = Quaternion.Euler(0, 0, 0);
        this.transform.localScale = Vector3.one * this.DefScale;
    }

    /// <summary>
    /// True when the ball is too small (under 0.6) or absent; Shoot then does not shoot.
    /// </summary>
    public bool CannotShoot()
    {
        //雪玉があるかどうか、あればサイズが規定値を超えているかどうか
        return (this.heldBall?.Size ?? 0) < 0.6f;
    }

    public void Shoot()
    {
        if (this.CannotShoot())
        {
            return;
        }

        //雪玉を発射して新規生成
        this.ShootSnowBall();
        // If ShootSnowBall kept the ball because the countdown is running, the new-ball coroutine
        // later finds heldBall set and stops.
        this.MakeSnowBall();
    }

    public void Init()
    {
        this.isStanding = true;
        this.isDead = false;
        this.KillCount = 0;
    }

    public void OnHitBySnowBall(Vector3 shotDir, float snowballSize, BallHolderController blowPlayer)
    {
        // Balls smaller than 40% of this character's X scale are ignored: at scale 2, a ball of
        // size 0.8 or more is needed.
        if (snowballSize < transform.localScale.x * 0.4f)
        {
            return;
        }

        this.rigid.AddForce(shotDir, ForceMode.Acceleration);
        this.OnJumping?.Invoke(shotDir);

        if (this.heldBall != null)
        {
            // heldBall is cleared before Crash, so OnDestroyOwnsBall finds no match for this ball;
            // a replacement follows after one second.
            SnowBall b = this.heldBall;
            this.heldBall = null;
            b.Crash();
            this.MakeSnowBall(delayTime: 1.0f);
        }

        this.LastBlowPlayer = blowPlayer;
    }

    public void Destroy()
    {
        GameObject.Destroy(this.gameObject);
    }

    public void HitSnowballToSnowball()
    {
        this.OnHitSnowballToSnowball?.Invoke();
    }

    public void HitSnowballToEnemy()
    {
        this.OnHitSnowballToPlayer?.Invoke();
    }

    public void OnDestroyOwnsBall(SnowBall destroyedBall)
    {
        if (this.heldBall == null)
        {
            return;
        }
        // Balls that are no longer the held one, such as one already shot, are ignored.
        if (this.heldBall != destroyedBall)
        {
            return;
        }

        this.heldBall = null;
        this.MakeSnowBall();
    }

    private void UpdateStatus()
    {
        // A 0.2-unit ray cast down from 0.2 above the pivot tests for field colliders underfoot.
        bool nowGrounded = Physics.Raycast(transform.position + Vector3.up * 0.2f, Vector3.down, 0.2f, onGroundConditionLayerMask);

        // Only the change from airborne to grounded raises OnLanding and starts a new ball when
        // none is held.
        if (nowGrounded != isStanding && nowGrounded == true)
        {
            this.OnLanding?.Invoke();

            if (heldBall == null)
            {
                MakeSnowBall();
            }
        }

        isStanding = nowGrounded;
    }

    private void UpdatePosition()
    {
        var moveSensitivity = 0.5f;
        if (this.heldBall != null)
        {
            // The speed factor falls as the ball grows: 0.5 with no ball, 1.5 at size 0.2, and 1.1
            // at size 1.8.
            moveSensitivity = 0.2f / (0.2f + heldBall.Size) + 1;
        }

        var inputDir = input.Direction;
        // Squaring each component while keeping its sign softens small inputs: 0.5 becomes 0.25
        // and -0.5 becomes -0.25.
        inputDir.x = Mathf.Abs(inputDir.x) * inputDir.x;
        inputDir.z = Mathf.Abs(inputDir.z) * inputDir.z;

        if (inputDir.magnitude > 0)
        {
            // RotateSensitivity is the Slerp fraction, so a value of 1 turns fully to the input at
            // once; the result also serves as the step vector.
            var dir = Vector3.Slerp(transform.forward, inputDir, this.RotateSensitivity);
            var playerRot = Quaternion.LookRotation(dir, Vector3.up);
            this.rigid.MoveRotation(playerRot);

            var oldPos = transform.position;
            // The step grows by 20% per unit of scale above 1, so at scale 2 the character moves
            // 1.2 times as far.
            this.rigid.MovePosition(this.rigid.position + moveSensitivity * this.MoveSensitivity * dir * ((transform.localScale.x - 1) * 0.2f + 1));

            if (this.heldBall != null)
            {
                var diffPos = this.rigid.position - oldPos;
                // The ball grows by the distance actually moved, multiplied by the character's X
                // scale.
                this.heldBall.UpdateSize(diffPos.magnitude * ((transform.localScale.x - 1) * 1 + 1));
            }
        }
    }

    private void ShootSnowBall()
    {
        if (StateManager.Instance.NowStateIs(StateManager.CountDown)) //カウントダウン中は発射できない
        {
            return;
        }

        if (this.heldBall == null)
        {
            return;
        }

        // On release the ball gets a forward heading and gravity, grows faster than while held,
        // and loses its anchor.
        this.heldBall.AccelDirection = this.transform.forward.normalized;
        this.heldBall.GetComponent<Rigidbody>().useGravity = true;
        this.heldBall.SizeUpRatio = 0.05f;
        this.heldBall.HolderAnchor = null;
        this.heldBall = null;
    }

    private void MakeSnowBall(float size = 0f, float delayTime = 0.5f)
    {
        this.snowballMakingReserve = this.StartCoroutine(this._MakeSnowBall(size, delayTime));
    }

    private IEnumerator _MakeSnowBall(float size, float delayTime)
    {
        // Waits for the delay, then until the character is grounded, then stops if a ball appeared
        // in the meantime or a title, skin or settings screen is showing.
        yield return new WaitForSeconds(delayTime);

        yield return new WaitUntil(() => { return this.isStanding; });

        if (this.heldBall != null)
        {
            yield break;
        }

        if (StateManager.Instance.NowStateIs(StateManager.Title)) //タイトル時は雪玉は作らない
        {
            yield break;
        }

        if( StateManager.Instance.NowStateIs( StateManager.SkinUI ) ) //スキン選択時は雪玉は作らない
        {
            yield break;
        }

        if (StateManager.Instance.NowStateIs(StateManager.SettingUI)) //設定時は雪玉は作らない
        {
            yield break;
        }

        this.heldBall = PoolManager.Instance.snowballPool.Rent();
        heldBall.Init(this, this.snowballHoldPos.transform, size);
        this.heldBall.SizeUpRatio = 0.03f;
    }

}
