/*
 * Bit flags combined with OR; All sets every bit, so it covers each defined metric.
 */
using System;

namespace Dratavo.Common
{
    [Flags]
    public enum PerformanceMetrics : uint
    {
        None = 0,
        SmoothPanel = 1 << 0,
        SmoothPanelDetails = 1 << 1,
        SmoothPanelInvalidateMeasure = 1 << 2,

        All = uint.MaxValue
    }
}
