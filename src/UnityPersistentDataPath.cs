/*
 * Provides the Unity persistent data folder as a DataPath through one shared instance, reading
 * Application.persistentDataPath once and caching it in a static field.
 */
using UnityEngine;


public class UnityPersistentDataPath: DataPath
{
    public static readonly UnityPersistentDataPath Instance = new UnityPersistentDataPath();
    static string path;
    UnityPersistentDataPath() { }

    public string Path {
        get {
            if (path == null)
            {
                path = Application.persistentDataPath;
            }
            return path;
        }
    }
}
