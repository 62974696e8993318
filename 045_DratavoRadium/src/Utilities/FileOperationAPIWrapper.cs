namespace Dratavo.Radium.Utilities
{
    /// <summary>
    /// File Operation API Wrapper
    /// </summary>
    public class FileOperationAPIWrapper
    {
    }
}
