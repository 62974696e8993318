namespace Dratavo.Domain.IO
{
    /// <summary>
    /// Links let installed content appear at the destination without copying it; isFile defaults to
    /// true, so folder links must pass false.
    /// </summary>
    public interface ISymbolicLinkService
    {
        /// <summary>
        /// Creates a symbolic link from source to the destination.
        /// </summary>
        /// <param name="isFile">Whether it is a file or a folder. Mandatory for Windows.</param>
        void Create(string source, string destination, bool isFile = true);
    }
}
