/// <summary>
/// Pairs an Init method with an IsInitialized flag for implementers to report setup.
/// </summary>
public interface IInitializable
{
    void Init();
    bool IsInitialized { get; }
}
