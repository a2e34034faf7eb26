/// <summary>
/// Lists banner placements; HomeBanner is the only member defined.
/// </summary>
public enum BannerLocation
{
    HomeBanner
}
