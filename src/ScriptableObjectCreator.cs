using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
/// <summary>
/// エクスプローラー上からScriptableObjectを作る．
/// </summary>

public static class ScriptableObjectCreator
{
    public static T CreateAsset<T>(string directoryPath) where T:ScriptableObject
    {
        T asset = CreateInstance<T>();

        Debug.LogFormat("Creating {0} asset at{1}.",asset.name,directoryPath);

        return asset;
        
    }

    public static T CreateInstance<T>() where T: ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = typeof(T).Name;

        return asset;
    }
}
