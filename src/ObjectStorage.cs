/*
 * Saves and loads objects as JsonUtility JSON files in a folder under a DataPath root, one file
 * per key, with the text passed through enc when EncryptData is on. Every path is built through
 * Dir, which creates the folder the first time it is read. Keys can be given directly or taken
 * from a type's full name. Loads return default(T) or false rather than throwing when the file is
 * missing or unreadable.
 */
using System.IO;
using UnityEngine;

public class ObjectStorage
{
    const string EncryptKey = "YOUR_ENCRYPTION_KEY";
    Enc enc;
    public ObjectStorage(string dir, DataPath dataPath = null)
    {
        this.dir = dir;
        this.dataPath = dataPath;
        // A null dataPath falls back to the Unity persistent data path, and encryption starts
        // switched on.
        if (this.dataPath == null)
        {
            this.dataPath = UnityPersistentDataPath.Instance;
        }
        EncryptData = true;
        enc = new Enc(EncryptKey, dir);
    }

    static ObjectStorage defaultInstance;
    const string DefaultDirName = "ObjectStorage";
    public static ObjectStorage Default
    {
        get
        {
            if (defaultInstance == null)
            {
                defaultInstance = new ObjectStorage(DefaultDirName, UnityPersistentDataPath.Instance);
            }
            return defaultInstance;
        }
    }

    string dir;
    DataPath dataPath;

    bool isInitDir;
    public bool EncryptData { get; set; }

    string Dir
    {
        get {
            if (!isInitDir)
            {
                InitDir();
            }
            return dir;
        }
    }

    public string DataPath
    {
        get {
            return dataPath.Path;
        }
    }

    public void InitDir()
    {
        if (isInitDir)
        {
            return;
        }
        var p = Path.Combine(DataPath, dir);
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }
        isInitDir = true;
    }

    string GetPath(string key)
    {
        // For key "DefaultKVS" in the default storage, this is the data root, then ObjectStorage,
        // then DefaultKVS.
        return Path.Combine(Path.Combine(DataPath, Dir), key);
    }
    public void Save<T>(T obj)
    {
        var key = typeof(T).FullName;
        Save(key, obj);
    }

    public void Save(string key, object obj)
    {
        string json = JsonUtility.ToJson(obj);
        if (EncryptData)
        {
            json = enc.EncryptString(json);
        }
        // WriteAllText replaces any existing file, so each save stores the whole object.
        File.WriteAllText(GetPath(key), json);
    }

    public T Load<T>(string key)
    {
        string path = GetPath(key);
        if (File.Exists(path))
        {
            string json = null;
            try
            {
                json = File.ReadAllText(path);
                if (EncryptData)
                {
                    json = enc.DecryptString(json);
                }
                return JsonUtility.FromJson<T>(json);
            }
            catch (System.Exception ex)
            {
                // Read, decryption and parse failures all land here and give default(T), the same
                // as a missing file, so callers cannot tell the two apart.
                Debug.LogWarningFormat("Fail to parse json for key:{0}", key);
                Debug.LogWarning(ex);
                return default(T);
            }

        }
        return default(T);
    }

    public T Load<T>()
    {
        return Load<T>(typeof(T).FullName);
    }

    public bool OverWrite(string key, object obj)
    {
        string path = GetPath(key);
        if (File.Exists(path))
        {
            string json = null;
            try
            {
                json = File.ReadAllText(path);
                if (EncryptData)
                {
                    json = enc.DecryptString(json);
                }
                // Fills fields of the existing object in place instead of creating a new one, so
                // fields absent from the JSON keep their current values.
                JsonUtility.FromJsonOverwrite(json, obj);
                return true;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarningFormat("Fail to parse json for key:{0}", key);
                Debug.LogWarning(ex);
                return false;
            }

        }
        return false;
    }
    public bool Overwrite<T>(T obj)
    {
        return OverWrite(typeof(T).FullName, obj);
    }
    public bool Remove(string key)
    {
        string path = GetPath(key);
        if (File.Exists(path))
        {
            File.Delete(path);
            return true;
        }
        return false;
    }
    public bool Remove<T>()
    {
        return Remove(typeof(T).FullName);
    }

    public bool RemoveAll()
    {
        string path = Path.Combine(DataPath, Dir);
        if (Directory.Exists(path))
        {
            Debug.Log("Remove all object in" + path);
            // Deletes the folder with everything in it and recreates it empty so later saves still
            // find it; returns false only if the folder was missing.
            Directory.Delete(path, true);
            Directory.CreateDirectory(path);

            return true;
        }
        return false;
    }
}
