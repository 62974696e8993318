namespace FenlaLia.Contract
{
    /// <summary>
    /// What getAgentState reports: the agent is still initializing, or it is initialized and idle.
    /// The host sends it by name.
    /// </summary>
    public enum AgentState
    {
        Initializng,
        Idle
    }
}
