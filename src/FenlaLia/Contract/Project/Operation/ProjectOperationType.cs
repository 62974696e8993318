/*
 * Kinds of project operation: Unspecified is 0, and the rest are 1 through 6.
 */
namespace FenlaLia.Contract.Project.Operation
{
    public enum ProjectOperationType
    {
        Unspecified = 0,

        Install,

        Update,

        Delete,

        Import,

        Export,

        Download
    }
}
