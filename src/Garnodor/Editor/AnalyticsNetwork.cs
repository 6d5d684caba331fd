/*
 * Two analytics networks, garnodor and adjust, as enum values.
 */
namespace Garnodor.Editor
{
    public enum AnalyticsNetwork
    {
        garnodor,
        adjust
    }
}
