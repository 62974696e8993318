namespace Dratavo.Radium.Desktop.Framework
{
    using System;

    /// <summary>
    /// Wraps the outcome of a service call as either a failure carrying an exception or a success
    /// carrying a result.
    /// </summary>
    public class ServiceCallResult : IServiceCallResult, IServiceCallResult<object>
    {
        /// <summary>
        /// Gets a value indicating whether the call failed.
        /// </summary>
        public bool CallFailed { get; private set; }

        /// <summary>
        /// Gets the response of the session's call.
        /// </summary>
        public object Result { get; private set; }

        private readonly Exception _exception;
        
        /// <summary>
        /// Protected so instances come only from Failed or Success, which keep CallFailed and the
        /// presence of an exception in step.
        /// </summary>
        protected ServiceCallResult(bool failed, object result, Exception exception)
        {
            this._exception = exception;
            this.CallFailed = failed;
            this.Result = result;
        }

        /// <summary>
        /// Gets a string value indicating the reasoning behind the failure.
        /// </summary>
        public string FailureReason
        {
            // Reads the stored exception's message, so it is meaningful only when CallFailed is
            // true.
            get
            {
                return this._exception.Message;
            }
        }

        public static ServiceCallResult Failed(Exception ex)
        {
            return new ServiceCallResult(true, null, ex);
        }

        public static ServiceCallResult Success(object result)
        {
            return new ServiceCallResult(false, result, null);
        }
    }
}
