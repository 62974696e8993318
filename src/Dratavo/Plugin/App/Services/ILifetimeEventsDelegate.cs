/*
 * Declares one parameterless notification, OnInitialized, for lifetime-event receivers.
 */
namespace Dratavo.Plugin.App.Services
{
    public interface ILifetimeEventsDelegate
    {
        void OnInitialized();
    }
}
