/*
 * Lists the kinds of operation: install, update, delete, import and export.
 */
namespace Dratavo.Domain.Projects.Operation
{
    public enum OperationType
    {
        Install,

        Update,

        Delete,

        Import,

        Export
    }
}
