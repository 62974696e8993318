namespace Dratavo.Plugin
{
    /// <summary>
    /// The object through which the app reports back to the plugin host; the adapter implements it
    /// beside the backend delegate interfaces, and the container hands it out under this name.
    /// </summary>
    public interface IDratavoDelegate
    {
    }
}
