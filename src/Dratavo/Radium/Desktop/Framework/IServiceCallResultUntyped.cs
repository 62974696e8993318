namespace Dratavo.Radium.Desktop.Framework
{
	/// <summary>
	/// The untyped outcome of a service call (Router.Call's result): Result as an object.
	/// </summary>
	public interface IServiceCallResult : IServiceCallResult<object>
	{
	}
}
