/*
 * Builds the snowball and wheel-trail pools in Awake and preloads them from the match size. With 9
 * players that is 27 snowballs, 3 per player, and 36 trails, 2 × 2 per player. This reads
 * GameRuleController.Instance during Awake.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using UniRx;

public class PoolManager : SingletonMonoBehaviour<PoolManager>
{
    [SerializeField] SnowBall snowballPrefab;
    [SerializeField] TrailForPool wheelTrailPrefab;
    public ComponentPool<SnowBall> snowballPool { get; private set; }

    public ComponentPool<TrailForPool> wheelTrailPool { get; private set; }
    public void Awake()
    {
        snowballPool = new ComponentPool<SnowBall>(transform, snowballPrefab);
        wheelTrailPool = new ComponentPool<TrailForPool>(transform, wheelTrailPrefab);

        snowballPool.PreloadAsync(GameRuleController.Instance.PlayerNum * 3, 1).Subscribe();
        wheelTrailPool.PreloadAsync(GameRuleController.Instance.PlayerNum * 2 * 2, 1).Subscribe();
    }
}
