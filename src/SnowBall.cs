/*
 * Moves, grows and rolls a pooled snowball and resolves its collisions. While HolderAnchor is set,
 * the ball is snapped to it each physics step; AccelDirection then pushes it further, and the
 * distance travelled makes it bigger. A hit on another snowball either destroys this ball, leaves
 * it alone or bounces it free of its holder, and a hit on a player pushes that player and reports
 * to the owner. Crash is the common exit that returns the ball to the pool and detaches it from
 * its owner.
 */
using System;
using UniRx;
using UnityEngine;

public class SnowBall : MonoBehaviour {

    #region constants
    [SerializeField] private float speed = 0.28f;
    [SerializeField] private Transform mainCamera;
    [SerializeField] private Transform modelTransform;
    public Transform HolderAnchor;
    private Vector3 prevPos;
    private Rigidbody rigid;
    public float SizeUpRatio { get; set; }
    public Vector3 AccelDirection { get; set; }
    public float Size { get; set; }
    public BallHolderController owner { get; private set; }

    bool isInited;
    #endregion

    #region pool
    // プールされると呼ばれる
    void OnEnable()
    {
        // The Title subscription is made once per object, because OnEnable runs again each time
        // the pool reuses the ball.
        if (!isInited)
        {
            isInited = true;
            StateManager.Title.OnStart.Subscribe(_ =>
            {
                if (gameObject.activeSelf)
                {
                }
            });
        }
        prevPos = transform.position;
        if (rigid == null)
        {
            rigid = GetComponent<Rigidbody>();
        }
        AccelDirection = Vector3.zero;
        rigid.velocity = Vector3.zero;
        rigid.angularVelocity = Vector3.zero;
        transform.rotation = Quaternion.identity;
    }
    #endregion

    #region FixedUpdate
    void FixedUpdate()
    {
        UpdateRolling();
        RollModel();
    }
    #endregion
    public void Init(BallHolderController owner, Transform anchor, float size)
    {
        this.owner = owner;
        Move(anchor);
        // Setting prevPos to the new position keeps the first roll from spinning the model across
        // the jump.
        prevPos = anchor.position;
        Size = size;
        transform.localScale = Vector3.one * size;
        HolderAnchor = anchor;
    }
    #region events
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("SnowBall"))
        {
            OnHitSnowBall(collision.gameObject.GetComponent<SnowBall>(),collision);
        }
        else if (collision.gameObject.CompareTag("Player"))
        {
            OnHitPlayer(this.Size, collision.gameObject);
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("DeadArea"))
        {
            OnExitField();
        }
    }
    #endregion
    #region update-process
    void Move(Transform holder)
    {
        transform.position = holder.position;
        transform.rotation = holder.rotation;
    }
    void UpdateRolling()
    {
        // prevPos is taken before the snap to the anchor, so RollModel also rolls for movement
        // caused by the holder.
        prevPos = transform.position;
        if (HolderAnchor != null)
        {
            Move(HolderAnchor);
        }
        if (AccelDirection.magnitude <= 0)
        {
            return;
        }
        // Each physics step moves the ball speed units along a unit direction, for example 0.28,
        // and that distance feeds the growth.
        var nextPos = transform.position + AccelDirection*speed;
        var diff = nextPos - transform.position;
        transform.position = nextPos;
        UpdateSize(diff.magnitude);
    }

    public void UpdateSize(float distance)
    {
        // Growth slows as the ball gets bigger: with SizeUpRatio 1, moving 0.28 at size 1 adds
        // 0.28/1.1 ≈ 0.25, but at size 3 it adds only about 0.09.
        this.Size += (SizeUpRatio * distance) /(Size + 0.1f);
        transform.localScale = new Vector3(Size, Size, Size);
    }

    void RollModel()
    {
        var preDiff = transform.position - prevPos;
        var verticalRotation = Vector3.Cross(Vector3.up, preDiff.normalized);
        // Rolls the model about the horizontal axis that is perpendicular to the movement, by 140
        // × distance / size degrees; for example, 0.28 at size 1 gives 39.2 degrees.
        modelTransform.Rotate(verticalRotation, preDiff.magnitude * 140 / (Size), Space.World);
    }
    #endregion
    #region private method
    void OnHitSnowBall(SnowBall otherBall, Collision collision)
    {
        /* case of <1: other is light     => cross + cross        => break me
         * case of >1: other is heavy     => cross + reflection   => My accel ++
         * case of same size              => cross + cross+reflect
         */
        if (SettingManager.Instance.EnableSnowballBounce)
        {
            const float finishRange = 1.5f;
            //自分の方が" finishRange " 倍ほどデカかったら，自分の方が勝つ．
            if(otherBall.Size / Size > finishRange)
            {
                AttackedDirectlyBySnowball();
            }else if(Size / otherBall.Size > finishRange)
            {
                return;
            }
            else
            {
                Bound(collision);
            }
        }
        else
        {
            const float error = 0.2f;
            // Each ball handles its own collision, so when the sizes are within 0.2 of each other
            // both balls break; otherwise only the smaller one does.
            if (Size - otherBall.Size < -error) //バウンドさせないなら，（相対的に）小さい方は自分が壊される．
            {
                AttackedDirectlyBySnowball();
            }
            else if(Size - otherBall.Size > error)
            {
                return;
            }else
            {
                AttackedDirectlyBySnowball();
            }
        }
    }
    void OnHitPlayer(float size, GameObject player)
    {
        if (player == null || owner == null)
        {
            Crash();
            return;
        }
        // A ball never hurts its own holder.
        if (player.Equals(this.owner.gameObject)) { return; }

        //方向を決める．ダメージが-sizeに比例するように．
        Vector3 horizontalDirection = player.transform.position -
            (transform.position + transform.forward * 0.5f);
        horizontalDirection = horizontalDirection.normalized;
        // The vertical part is replaced, not kept: a horizontal unit direction (1, 0, 0) becomes
        // (1, 0.7, 0), then is scaled by 750 and by (1 + size), giving (1500, 1050, 0) at size 1.
        horizontalDirection.y = Mathf.Abs(horizontalDirection.x) + Mathf.Abs(horizontalDirection.z);
        horizontalDirection.y *= 0.7f;
        horizontalDirection *= 750;
        var damage = (1+size) * horizontalDirection;

        player.GetComponent<BallHolderController>().OnHitBySnowBall(damage, this.Size, owner);
        owner.HitSnowballToEnemy();
        Crash();
    }

    #region public method
    public void AttackedDirectlyBySnowball()
    { //じぶんのスノボールが自分と同じ大きさor大きい相手に当たった時にだけ呼ばれる．
        if (owner != null)
        {
            owner.OnDestroyOwnsBall(this);
        }
        Crash();
    }

    public void Crash()
    {
        // The owner is notified and then cleared after the return, so later calls on this ball no
        // longer reach the old holder.
        PoolManager.Instance.snowballPool.Return(this);
        if(owner != null)
        {
            owner.OnDestroyOwnsBall(this);
        }
        owner = null;
    }

    public void Bound(Collision collision)
    {
        var inDirection = -collision.relativeVelocity;
        inDirection.y = 0;
        inDirection = inDirection.normalized;
        // The incoming horizontal direction gets a fixed 1.3 upward part before the push of 400 as
        // acceleration, so every bounce lifts the ball.
        inDirection.y = 1.3f;
        rigid.AddForce(inDirection * 400, ForceMode.Acceleration);
        
        // A nearly still ball takes the bounce direction before that direction is reflected off
        // the first contact normal.
        if (AccelDirection.magnitude < 0.1f)
        {
            AccelDirection = inDirection;
        }
        rigid.useGravity = true;
        AccelDirection = Vector3.Reflect(AccelDirection, collision.contacts[0].normal);
        if (owner != null)
        {
            owner.OnDestroyOwnsBall(this);
        }
        // Clearing the anchor stops UpdateRolling from snapping the ball back to its holder.
        HolderAnchor = null;
    }
    #endregion

    void OnExitField()
    {
        Crash();
    }
    #endregion
}
