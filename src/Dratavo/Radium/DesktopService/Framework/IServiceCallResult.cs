using System.Runtime.CompilerServices;

namespace Dratavo.Radium.DesktopService.Framework
{
    /// <summary>   Interface for service call result holder. </summary>
    ///
    /// <typeparam name="T">    The type of the service call result. </typeparam>

    public interface IServiceCallResult<out T>
    {
        /// <summary>   Gets a value indicating whether the call failed. </summary>
        ///
        /// <value> True if call failed, false if not. </value>

        bool CallFailed { get; }

        /// <summary>   Gets the result. </summary>
        ///
        /// <value> The result, only valid if call succeeded. </value>

        T Result { get; }

        /// <summary>   Gets the failure reason. </summary>
        ///
        /// <value> The failure reason. This is only valid if CallFailed is true. </value>

        string FailureReason { get; }
    }
}
