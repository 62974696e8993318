namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Members have no explicit values, so their order sets the numbers.
    /// </summary>
    public enum FolderType
    {
        Temp,
        Documents,
        AppDir,
        AppAssetsDir,
        Applications //specific to platforms, not available on all platforms (OSX has it)
    }
}
