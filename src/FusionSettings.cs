/// <summary>
/// Settings shared by the whole library.
/// </summary>
public static class FusionSettings
{
    /// <summary>
    /// TCP port of the forecourt controller; every connection, the twin's included, uses it.
    /// </summary>
    public const int port = 3011;
}
