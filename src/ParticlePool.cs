/*
 * Plays pooled particle effects. Play restarts every listed particle system, records the pool and
 * an optional target to follow, and starts a lifetime timer. Update returns the effect to its pool
 * once the timer passes the given time, and the start of the title state returns it early.
 */
using UniRx;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticlePool : MonoBehaviour
{
    private ComponentPool<ParticlePool> pool;
    private bool isFirstStart = true;
    public ParticleSystem[] particles;
    private Transform target;
    private float time;
    private float deleteTime;

    void OnEnable()
    {
        // Setup runs on the first enable only, so reusing the effect from the pool adds no further
        // title-state subscriptions.
        if (this.isFirstStart is false)
        {
            return;
        }

        this.isFirstStart = false;

        if(this.particles[0] == null)
        {
            this.particles[0] = this.GetComponent<ParticleSystem>();
        }

        StateManager.Title.OnStart.Subscribe(_ =>
        {
            if (this.pool != null)
            {
                this.pool.Return(this);
            }
        });
    }

    // 毎フレームタイマ加算、一定時間経過すると削除
    void Update()
    {
        // The check comes before the increment, so the effect is returned on the frame after time
        // exceeds deleteTime.
        if (time > deleteTime && this.pool != null)
        {
            this.pool.Return(this);
        }

        time += Time.deltaTime;

        if (this.target != null)
        {
            this.transform.position = target.transform.position;
        }
    }

    // エフェクト再生用メソッド
    public void Play(float deleteTime, ComponentPool<ParticlePool> pool, Transform target)
    {
        if (this.particles[0] == null)
        {
            this.particles[0] = this.GetComponent<ParticleSystem>();
        }

        time = 0;
        this.deleteTime = deleteTime;
        this.pool = pool;
        this.target = target;

        foreach (ParticleSystem p in particles)
        {
            p.Stop();
            p.Play();
        }
    }
}
