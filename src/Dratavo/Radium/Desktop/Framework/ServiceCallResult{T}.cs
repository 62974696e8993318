namespace Dratavo.Radium.Desktop.Framework
{
    using System;

    /// <summary>
    /// Typed form of ServiceCallResult; a failed result holds default(T) rather than a value.
    /// </summary>
    public class ServiceCallResult<T> : IServiceCallResult<T>
    {
        /// <summary>
        /// Gets a value indicating whether the call failed.
        /// </summary>
        public bool CallFailed { get; private set; }

        /// <summary>
        /// Gets the response of the session's call.
        /// </summary>
        public T Result { get; private set; }

        private readonly Exception _exception;
        
        protected ServiceCallResult(bool failed, T result, Exception exception)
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
            // Meaningful only for failed results, since Success stores no exception.
            get
            {
                return this._exception.Message;
            }
        }

        /// <summary>
        /// Result is default(T), so for value types a failure still exposes a value such as 0 or
        /// false.
        /// </summary>
        public static ServiceCallResult<T> Failed(Exception ex)
        {
            return new ServiceCallResult<T>(true, default(T), ex);
        }

        public static ServiceCallResult<T> Success(T result)
        {
            return new ServiceCallResult<T>(false, result, null);
        }
    }
}
