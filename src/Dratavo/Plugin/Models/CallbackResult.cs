/*
 * Defines the result object passed to callbacks: a success flag, error text, an exception string,
 * and, in the generic form, a data payload.
 */
namespace Dratavo.Plugin.Models
{
    public class CallbackResult
    {
        /// <summary>
        /// With no arguments, the result is success true and error "", which is an empty string
        /// rather than null.
        /// </summary>
        public CallbackResult(bool success = true, string error = "")
        {
            this.success = success;
            this.error = error;
        }

        public bool success { get; set; }
        public string error { get; set; }
        /// <summary>
        /// No constructor shown here sets exception, so it stays null unless a caller assigns it.
        /// </summary>
        public string exception { get; set; }
    }

    public class CallbackResult<T> : CallbackResult
    {
        public CallbackResult(bool success = true, string error = ""): base(success, error)
        {
        }

        public T data { get; set; }
        /// <summary>
        /// A data-only result always means success, with empty error text.
        /// </summary>
        public CallbackResult(T data) : base(success:true)
        {
            this.data = data;
        }

        /// <summary>
        /// The base call passes success true, and the next line then overwrites it with the given
        /// flag.
        /// </summary>
        public CallbackResult(bool success, string error, T data) : base(success: true)
        {
            this.success = success;
            this.error = error;
            this.data = data;
        }
    }
}
