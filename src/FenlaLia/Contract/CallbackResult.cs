/*
 * Carries a success flag with error text, and in the generic form a data payload, as the result of
 * a callback; none of the constructors sets exception, so it stays null unless assigned later.
 */
namespace FenlaLia.Contract
{
	/// <summary>Represent a callback result.</summary>
	public class CallbackResult
	{
		public CallbackResult(bool success = true, string error = "", string errorReason = "")
		{
			this.success = success;
			this.error = error;
			this.errorReason = errorReason;
		}

		public bool success { get; set; }

		public string error { get; set; }

		public string errorReason { get; set; }

		public string exception { get; set; }
	}

	/// <summary>Represent a callback result with a result.</summary>
	public class CallbackResult<T> : CallbackResult
	{
		public CallbackResult(bool success = true, string error = "", string errorReason = "") : base(success, error, errorReason)
		{
		}

		public T data { get; set; }

		public CallbackResult(T data) : base(true, "", "")
		{
			this.data = data;
		}

		/// <summary>
		/// Passes fixed values to the base and then overwrites success and error, so errorReason is
		/// always empty when this overload is used.
		/// </summary>
		public CallbackResult(bool success, string error, T data) : base(true, "", "")
		{
			this.success = success;
			this.error = error;
			this.data = data;
		}
	}
}
