/*
 * Gives each settings ScriptableObject type a lazily created shared instance. The first Instance
 * access loads the asset from Resources under settings/<type name>, or builds a fresh unsaved one
 * when none is found, and then calls Init on it once.
 */
using System.IO;

using UnityEngine;

/// <summary>
/// 設定やその他の，null参照を簡単に作りたい
/// </summary>
public abstract class SettingsObject<T> : ScriptableObject
    where T : ScriptableObject, IInitializable
{
    public const string SettingDirectory = "setting"; //resources+path => Unity-path

    /// <summary>
    /// NonSerialized keeps the flag out of the asset, so a loaded asset starts with it false.
    /// </summary>
    [System.NonSerialized] private bool isInitialized;

    /// <summary>
    /// 初期化が行われているかどうか．
    /// </summary>
    public bool IsInitialized { get { return isInitialized; } protected set { isInitialized = value; } }
    /// <summary>
    /// This is a static field of a generic class, so each closed type T caches its own instance.
    /// </summary>
    private static T instance;

    public static T Instance
    {
        get {
            if (SettingsObject<T>.instance == null)
            {
                SettingsObject<T>.instance = SettingsObject<T>.Load();
                SettingsObject<T>.instance.Init();
            }
            return SettingsObject<T>.instance;
        }
    }
    
    public static T Load()
    {
        T asset = LoadFromResources();

        if (asset == null) asset = Create();

        return asset;
    }

    public static bool Exists()
    {
        // Loads without caching, so it neither sets Instance nor calls Init.
        return LoadFromResources() != null;
    }

    static T LoadFromResources()
    {
        T resource = Resources.Load(GetResourcesPath(), typeof(T)) as T;

        return resource;
    }

    static string GetResourcesPath()
    {
        return Path.Combine("settings", typeof(T).Name);
    }


    /// <summary>
    /// リソースフォルダにアセットが見つからなかった時，ユーザの操作はめんどくさい．
    /// そこで，このメソッドを利用して，settings-assetを作る.
    /// </summary>
    /// <returns>settings-asset</returns>
    static T Create()
    {
        return ScriptableObjectCreator.CreateInstance<T>();

    }
}
