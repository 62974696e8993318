/*
 * Names the two kinds of project operation: install and update.
 */
namespace FenlaLia.Contract.Project.Operation
{
	public enum OperationType
	{
		Install,
		Update
	}
}
