/*
 * Chart styles for showing a poll; BarGraph is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupPollDisplayType
    {
        BarGraph = 0,
        PieChart
    }
}
