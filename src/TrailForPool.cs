/*
 * Runs a pooled trail that follows an anchor until it is cast off. It then returns itself to its
 * pool once the given delay has passed, or when the result state ends. Init arms it with a very
 * long delay so it stays while attached, and CastOffTrail detaches it and starts the real
 * countdown.
 */
using UnityEngine;
using UniRx;

[RequireComponent(typeof(TrailRenderer))]
public class TrailForPool : MonoBehaviour
{
    ComponentPool<TrailForPool> pool;
    TrailRenderer trail;
    Transform target;
    public float startWidth { get => trail.startWidth; set => trail.startWidth = value; }
    public float time { get => trail.time; set => trail.time = value; }
    float lifeTime;
    float deleteTime;

    bool isFirstStart = true;
    void OnEnable()
    {
        trail = GetComponent<TrailRenderer>();
        // The state subscriptions are added only on the first enable and live until this object is
        // destroyed, so reuse from the pool does not stack them.
        if (this.isFirstStart is false) return;
        isFirstStart = false;

        StateManager.Result.OnEnd.Subscribe(_ => {
            trail.time = 0;
            if (pool != null)
                pool.Return(this);
        }).AddTo(this);

        StateManager.Game.OnStart.Subscribe(_ => {
            trail.time = 3;
        }).AddTo(this);
    }

    void Update()
    {
        if (lifeTime > deleteTime)
        {
            trail.time = 0;
            if (pool != null)
                pool.Return(this);
        }
        lifeTime += Time.deltaTime;

        if (target != null)
        {
            transform.position = target.transform.position;
        }
    }

    public void Init(float lifetime, Transform anchor, ComponentPool<TrailForPool> pool)
    {
        if (trail == null)
        {
            trail = GetComponent<TrailRenderer>();
        }
        deleteTime = 10000;
        trail.time = lifetime;
        lifeTime = 0;
        this.pool = pool;
        target = anchor;
    }

    public void CastOffTrail(float deletetime)
    {
        target = null;
        deleteTime = deletetime;
        lifeTime = 0;
    }
}
