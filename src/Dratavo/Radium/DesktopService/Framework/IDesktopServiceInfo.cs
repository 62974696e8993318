using System.Collections.Generic;

namespace Dratavo.Radium.DesktopService.Framework
{
    /// <summary>   Interface for desktop service information. </summary>
    public interface IDesktopServiceInfo
    {
        /// <summary>   Gets the actions. </summary>
        ///
        /// <value> The actions. </value>
        DesktopServiceActionInfo[] Actions { get; }

        /// <summary>   Calls the given action name. </summary>
        ///
        /// <param name="actionName">   Name of the action. </param>
        /// <param name="parameters">   Options for controlling the operation. </param>
        ///
        /// <returns>   The result of the action call. </returns>
        object Call(string actionName, IDictionary<string, object> parameters);

        /// <summary>   Gets the events. </summary>
        ///
        /// <value> The events. </value>
        DesktopServiceEventInfo[] Events { get; }

        /// <summary>   Gets the name. </summary>
        ///
        /// <value> The name. </value>
        string Name { get; }

        /// <summary>   Gets the actions. </summary>
        ///
        /// <returns>   An array of desktop service action information. </returns>
        DesktopServiceActionInfo[] GetActions();

        /// <summary>   Gets the events. </summary>
        ///
        /// <returns>   An array of desktop service event information. </returns>
        DesktopServiceEventInfo[] GetEvents();

        /// <summary>
        /// Tells whether the service is exposed as a publish-subscribe source rather than as
        /// callable actions.
        /// </summary>
        bool IsPubSub { get; }
    }
}
