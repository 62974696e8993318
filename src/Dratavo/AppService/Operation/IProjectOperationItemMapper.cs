/*
 * Converts project operation items into ProjectOperationItemModel contract objects, one at a time
 * or into an array.
 */
using System.Collections.Generic;
using FenlaLia.Contract.Project.Operation;
using Dratavo.Domain.Projects.Operation;

namespace Dratavo.AppService.Operation
{
	public interface IProjectOperationItemMapper
	{
		ProjectOperationItemModel[] Map(IEnumerable<ProjectOperationItem> operations);

		ProjectOperationItemModel Map(ProjectOperationItem operation);
	}
}
