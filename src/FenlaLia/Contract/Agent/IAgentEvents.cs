namespace FenlaLia.Contract.Agent
{
    /// <summary>
    /// The events the agent pushes to its client: the host subscribes to the implementation's
    /// public events by reflection, so no member is named here.
    /// </summary>
    public interface IAgentEvents
    {
    }
}
