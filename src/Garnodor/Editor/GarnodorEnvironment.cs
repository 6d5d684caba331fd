namespace Garnodor.Editor
{
    /// <summary>
    /// Which endpoint plain events go to; lines up with EndpointType by position (plugin is
    /// BIGQUERY, Dashboard DELTADNA).
    /// </summary>
    public enum GarnodorEnvironment
    {
        plugin,
        Dashboard
    }
}
