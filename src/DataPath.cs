/// <summary>
/// Exposes one read-only string, Path, which each implementer supplies.
/// </summary>
public interface DataPath
{
    string Path { get; }
}
