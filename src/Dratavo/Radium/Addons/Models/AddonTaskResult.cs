/*
 * Wraps one OperationErrorReason as an addon task's outcome; it can be changed after construction.
 */
using Dratavo.Domain.Projects.Operation;

namespace Dratavo.Radium.Addons.Models
{
	public class AddonTaskResult
	{
		public OperationErrorReason ErrorCode { get; set; }

		public AddonTaskResult(OperationErrorReason errorCode)
		{
			ErrorCode = errorCode;
		}
	}
}
