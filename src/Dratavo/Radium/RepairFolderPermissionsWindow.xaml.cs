/*
 * Callback that reports a success flag; when no error text is passed, error defaults to an empty
 * string.
 */
namespace Dratavo.Radium
{
    public delegate void RepairFolderPermissionsCallback(bool success, string error = "");
}
