/*
 * Carries the outcome of a service call as a failed flag, a failure reason and a typed result.
 */
namespace Dratavo.Radium.Desktop.Framework
{
	/// <summary>
	/// The out modifier makes T covariant, so an IServiceCallResult&lt;string&gt; can be used where
	/// an IServiceCallResult&lt;object&gt; is expected.
	/// </summary>
	public interface IServiceCallResult<out T>
	{
		bool CallFailed { get; }
		T Result { get; }
		string FailureReason { get; }
	}
}
