/*
 * Keeps string key-value pairs in memory and persists the whole set as one JSON file through
 * ObjectStorage under the store's key. Unity's serializer cannot write the dictionary, so
 * OnBeforeSerialize copies it into the parallel keys and values lists, and OnAfterDeserialize
 * rebuilds it from them; Save and Load rely on this. Setters and Remove mark the store dirty and
 * save immediately while AutoSave is on. Typed getters parse the stored text and fall back to a
 * default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class KeyValueStore :
ISerializationCallbackReceiver
{
    static KeyValueStoreRepository repository;
    KeyValueStore() { }
    protected internal KeyValueStore(string key, ObjectStorage storage)
    {
        this.key = key;
        this.storage = storage;
        AutoSave = true;
    }

    public static KeyValueStore Get(string key = "DefaultKVS")
    {
        return Repo.Get(key);
    }

    /// <summary>
    /// Creates the repository over ObjectStorage.Default on first access and reuses it afterwards;
    /// Get forwards every lookup to it.
    /// </summary>
    public static IKeyValueStoreRepository Repo
    {
        get
        {
            if (repository == null)
            {
                repository = new KeyValueStoreRepository(ObjectStorage.Default);
            }
            return repository;
        }
    }

    [SerializeField]
    private List<string> keys;
    [SerializeField]
    private List<string> values;
    public bool AutoSave { get; set; }
    bool isDirty = false;
    string key;
    ObjectStorage storage;
    Dictionary<string, string> keyValues = new Dictionary<string, string>();

    public void OnAfterDeserialize()
    {
        keyValues.Clear();
        // The lists are paired by index, so keys[i] maps to values[i]; a repeated key in the list
        // would make Add throw.
        for (int i = 0; i < keys.Count; i++)
        {
            keyValues.Add(keys[i], values[i]);
        }
    }

    public void OnBeforeSerialize()
    {
        keys = new List<string>();
        values = new List<string>();
        foreach (KeyValuePair<string, string> item in keyValues)
        {
            keys.Add(item.Key);
            values.Add(item.Value);
        }
    }

    public void Set<T>(string key, T value)
    {
        // Primitives and strings are stored as their ToString text, so 3 becomes "3" and true
        // becomes "True". Any other type is stored as JsonUtility JSON and read back by Get<T>.
        if (typeof(T).IsPrimitive || typeof(T) == typeof(string))
        {
            keyValues[key] = value.ToString();
        } else {
            keyValues[key] = UnityEngine.JsonUtility.ToJson(value);
        }

        isDirty = true;
        if (AutoSave)
        {
            Save();
        }
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        string result = null;
        // A missing key and text that does not parse as an int both return defaultValue, so "abc"
        // yields the default rather than an error.
        if (!keyValues.TryGetValue(key, out result))
        {
            return defaultValue;
        }
        int convertedValue = 0;
        if (int.TryParse(result, out convertedValue))
        {
            return convertedValue;
        }
        return defaultValue;
    }
    public string GetString(string key, string defaultValue = null)
    {
        string result = null;
        if (keyValues.TryGetValue(key, out result))
        {
            return result;
        }
        return defaultValue;
    }
    public float GetFloat(string key, float defaultValue = 0)
    {
        string result = null;
        if (!keyValues.TryGetValue(key, out result))
        {
            return defaultValue;
        }
        float convertedValue = 0;
        if (float.TryParse(result, out convertedValue))
        {
            return convertedValue;
        }
        return defaultValue;
    }
    public bool GetBool(string key, bool defaultValue = false)
    {
        string result = null;
        if (!keyValues.TryGetValue(key, out result))
        {
            return defaultValue;
        }
        bool convertedValue = false;
        if (bool.TryParse(result, out convertedValue))
        {
            return convertedValue;
        }
        return defaultValue;
    }
    public T Get<T>(string key)
    {
        T value;
        if (keyValues.ContainsKey(key))
        {
            var tt = typeof(T);
            // Only int, long, float, double and bool are parsed. Other primitives such as char log
            // an error and give default(T), as do parse failures caught below.
            if (tt.IsPrimitive)
            {
                try
                {
                    if (tt == typeof(int))
                    {
                        value = (T)(object)int.Parse(keyValues[key]);
                    } else if (tt == typeof(long)) {
                        value = (T)(object)long.Parse(keyValues[key]);
                    } else if (tt == typeof(float)) {
                        value = (T)(object)float.Parse(keyValues[key]);
                    } else if (tt == typeof(double)) {
                        value = (T)(object)double.Parse(keyValues[key]);
                    } else if (tt == typeof(bool)) {
                        value = (T)(object)bool.Parse(keyValues[key]);
                    } else {
                        Debug.LogError("Unsupported primitive type:" + tt);
                        return default(T);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    return default(T);
                }
            } else {
                if (tt == typeof(string))
                {
                    return (T)(object)keyValues[key];
                } else {
                    try
                    {
                        value = UnityEngine.JsonUtility.FromJson<T>(keyValues[key]);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                        return default(T);
                    }
                }

            }
        } else {
            return default(T);
        }
        return value;
    }

    public void SetMultiKeysScope(Action scope)
    {
        // Turning AutoSave off makes each Set or Remove inside scope only mark the store dirty, so
        // the batch is written by the single Save afterwards; the previous AutoSave value is then
        // restored.
        if (AutoSave)
        {
            AutoSave = false;
            scope();
            Save();
            AutoSave = true;
        }
        else
        {
            scope();
            Save();
        }
    }

    public IEnumerator<string> Keys { get { return keyValues.Keys.GetEnumerator(); } }
    public bool HasKey(string key)
    {
        return keyValues.ContainsKey(key);
    }
    public bool Remove(string key)
    {
        if (keyValues.ContainsKey(key))
        {
            keyValues.Remove(key);
            isDirty = true;
            if (AutoSave)
            {
                Save();
            }
            return true;
        } else {
            return false;
        }
    }
    public void Save()
    {
        // Writes only when something changed since the last save or load. ToJson triggers
        // OnBeforeSerialize, so the file holds the lists built from the dictionary.
        if (isDirty)
        {
            storage.Save(key, this);
            isDirty = false;
        }
    }

    public void Load()
    {
        if (isDirty)
        {
            Debug.LogFormat("KVS:{0} is marked dirty", key);
        }
        // FromJsonOverwrite fills the lists and OnAfterDeserialize rebuilds the dictionary. If no
        // file exists, the in-memory pairs stay as they are, yet the dirty flag is still cleared.
        storage.OverWrite(key, this);
        isDirty = false;
    }

    public void RemoveAll()
    {
        Debug.Log("Remove all keys of KVS:" + key);
        keyValues.Clear();
        storage.Remove(key);
        isDirty = false;
    }

    [ContextMenu("DeleteData")]
    public void DeleteData()
    {
        // Acts on the store returned for the default key, not necessarily on this instance.
        Get("DefaultKVS").RemoveAll();
    }
}
