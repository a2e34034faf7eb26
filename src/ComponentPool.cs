/*
 * Pools components by cloning one prefab. UniRx's ObjectPool calls CreateInstance when it needs a
 * new instance, and each clone is parented under the given transform.
 */
using UnityEngine;
using UniRx.Toolkit;

public class ComponentPool<T> : ObjectPool<T> where T : Component
{
    private readonly T prefab;
    private readonly Transform parentTransform;

    public ComponentPool(Transform parentTransform, T prefab)
    {
        this.parentTransform = parentTransform;
        this.prefab = prefab;
    }
    protected override T CreateInstance()
    {
        var instance = GameObject.Instantiate(prefab);
        instance.transform.SetParent(this.parentTransform);
        return instance;
    }
}
