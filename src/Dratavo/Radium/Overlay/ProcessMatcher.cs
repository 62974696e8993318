using Dratavo.Common;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Overlay
{
    /// <summary>
    /// Returns a score for how well a process matches what we want to search for.
    /// </summary>
    /// <param name="p">Process being scored.</param>
    /// <returns>Value between 0 and 1 with higher scores being better.  Return zero if no match is good.</returns>
    public delegate float ProcessMatcher(ProcessEx p);
}
