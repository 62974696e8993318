namespace Dratavo.Domain.Analytics
{
    /// <summary>
    /// Named analytics property; each implementation holds its own kind of value.
    /// </summary>
    public interface IAnalyticsPropertyPair
    {
        string Name { get; set; }
    }
}
