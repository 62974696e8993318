
/*
 * Declares one callback that receives whether internet access is available.
 */
namespace Dratavo.Plugin.App.Services
{
    public interface INetworkStatusDelegate
    {
        void OnNetworkStatusChange(bool isInternetAvailable);
    }
}
