/*
 * Lists the kinds of operation task, such as the TaskType recorded in an install journal.
 */
namespace Dratavo.Domain.Operation
{
    public enum OperationTaskType
    {
        MinecraftModpackInstall,
        MinecraftModpackImport,
        MinecraftClone,
        ProfileInstall,
        ModpackInstall,
        ModpackImport,
    }
}
