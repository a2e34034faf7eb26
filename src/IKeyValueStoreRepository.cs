/// <summary>
/// Returns a KeyValueStore for a string key; implementers decide how lookups resolve.
/// </summary>
public interface IKeyValueStoreRepository
{
    KeyValueStore Get(string key);
}
