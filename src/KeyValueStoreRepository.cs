/*
 * Caches KeyValueStore instances by key; the first request for a key builds one over the shared
 * ObjectStorage and loads it, and later requests return that same instance.
 */
using System.Collections.Generic;
public class KeyValueStoreRepository : IKeyValueStoreRepository
{
    private ObjectStorage objectStorage;

    private Dictionary<string, KeyValueStore> keyValueStores;

    public KeyValueStoreRepository(ObjectStorage objectStorage)
    {
        this.objectStorage = objectStorage;
    }
    public KeyValueStore Get(string key)
    {
        // The dictionary is created lazily here on the first Get.
        if(keyValueStores == null)
        {
            keyValueStores = new Dictionary<string, KeyValueStore>();
        }

        if (keyValueStores.ContainsKey(key))
        {
            return keyValueStores[key];
        }
        KeyValueStore keyValueStore = new KeyValueStore(key, objectStorage);
        // Load runs before the store is cached, so if it throws, nothing is cached for that key.
        keyValueStore.Load();
        keyValueStores[key] = keyValueStore;
        return keyValueStore;
    }
}
