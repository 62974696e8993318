namespace FenlaLia.Contract.Agent
{
    /// <summary>
    /// The agent's API as the host sees it: the host finds its calls by reflection over the
    /// implementation's public lower-case methods, so no member is named here.
    /// </summary>
    public interface IAgentApi
    {
    }
}
