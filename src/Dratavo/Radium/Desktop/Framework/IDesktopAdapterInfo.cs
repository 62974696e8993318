/*
 * Describes an adapter by its name and its lists of actions and events. It invokes an action by
 * name with parameters passed as a name-to-value dictionary and returns the result as object.
 */
using System.Collections.Generic;

namespace Dratavo.Radium.Desktop.Framework
{
    public interface IDesktopAdapterInfo
    {
        DesktopAdapterActionInfo[] Actions { get; }
        DesktopAdapterEventInfo[] Events { get; }
        string Name { get; }

        object Call(string actionName, IDictionary<string, object> parameters);
    }
}
